/*
 * A dynamic object whose members are attributes kept in an IElasticHierarchyWrapper (by default a
 * SimpleHierarchyWrapper): reading a member gives the attribute's value, or the first child element
 * of that name; setting a member sets the attribute, adding it when missing. SqlUti.GetRecords
 * builds one a row with Add.
 */
using System.Collections.Generic;
using System.Dynamic;
using EvlaBex.Elastic.Lib;

namespace EvlaBex.Elastic
{
    public class ElasticObject : DynamicObject
    {
        private readonly IElasticHierarchyWrapper node;

        public ElasticObject() : this(null, null)
        {
        }

        public ElasticObject(string name, object value)
        {
            node = new SimpleHierarchyWrapper();
            node.InternalName = name;
            node.InternalValue = value;
        }

        public string InternalName { get { return node.InternalName; } set { node.InternalName = value; } }
        public object InternalValue { get { return node.InternalValue; } set { node.InternalValue = value; } }
        public object InternalContent { get { return node.InternalContent; } set { node.InternalContent = value; } }
        public ElasticObject InternalParent { get { return node.InternalParent; } set { node.InternalParent = value; } }
        public IElasticHierarchyWrapper Hierarchy { get { return node; } }

        /// <summary>
        /// Adds an attribute with the given name and value.
        /// </summary>
        public void Add(string name, object value)
        {
            ElasticObject attribute = new ElasticObject(name, value);
            attribute.InternalParent = this;
            node.AddAttribute(name, attribute);
        }

        /// <summary>
        /// Adds a child element.
        /// </summary>
        public void AddElement(ElasticObject element)
        {
            element.InternalParent = this;
            node.AddElement(element);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            foreach (KeyValuePair<string, ElasticObject> a in node.Attributes)
                yield return a.Key;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (node.HasAttribute(binder.Name))
            {
                result = node.GetAttributeValue(binder.Name);
                return true;
            }
            result = node.Element(binder.Name);
            return result != null;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (node.HasAttribute(binder.Name))
                node.SetAttributeValue(binder.Name, value);
            else
                Add(binder.Name, value);
            return true;
        }
    }
}
