/*
 * Keeps one node's named attributes in a dictionary, and its child elements in lists grouped by
 * each child's InternalName, next to the node's own name, value, content and parent. Elements
 * flattens those groups, and Element searches the flattened sequence, so lookups see children in
 * group order. Attribute returns null for an unknown name. GetAttributeValue and SetAttributeValue
 * index the dictionary directly and throw KeyNotFoundException instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using TeltaZo;
using EvlaBex.Elastic;

namespace EvlaBex.Elastic.Lib
{
    public class SimpleHierarchyWrapper : IElasticHierarchyWrapper
    {
        Dictionary<string, ElasticObject> attributes = new Dictionary<string, ElasticObject>();
        /// <summary>
        /// The group key is read from InternalName when an element is added. Renaming an element
        /// afterwards leaves it in its old group, where RemoveElement, which looks under the new
        /// name, cannot find it. Groups emptied by removals stay in the dictionary.
        /// </summary>
        Dictionary<string, List<ElasticObject>> children = new Dictionary<string, List<ElasticObject>>();

        public SimpleHierarchyWrapper()
        {

        }

        public IEnumerable<KeyValuePair<string,ElasticObject>> Attributes
        {
            get { return this.attributes; }
        }

        public bool HasAttribute(string name)
        {
            return this.attributes.ContainsKey(name);
        }

        public ElasticObject Attribute(string name)
        {
            if (HasAttribute(name))
                return this.attributes[name];
            return null;
        }

        public ElasticObject Element(string name)
        {
            // Returns the first child whose InternalName equals name, or null when none does. With
            // two children named x, the one added first is returned.
            return this.Elements.FirstOrDefault(element => element.InternalName == name);
        }


        public IEnumerable<ElasticObject> Elements
        {
            // Concatenates the groups, so children with the same name come out together: adding x,
            // y, x yields the two x children next to each other.
            get { return children.SelectMany(n => n.Value, (n, element) => element); }
        }


        public void AddAttribute(string key, ElasticObject value)
        {
            // Dictionary.Add throws ArgumentException when the key already exists, so an existing
            // attribute cannot be replaced this way.
            this.attributes.Add(key, value);
        }


        public void RemoveAttribute(string key)
        {
            this.attributes.Remove(key);
        }

        public void AddElement(ElasticObject element)
        {
            if (!this.children.ContainsKey(element.InternalName))
            {
                this.children[element.InternalName] = new List<ElasticObject>();
            }

            this.children[element.InternalName].Add(element);
        }

        public void RemoveElement(ElasticObject element)
        {
            if (this.children.ContainsKey(element.InternalName))
            {
                // List.Remove drops only the first match by Equals, so an element added twice
                // needs two calls.
                if (this.children[element.InternalName].Contains(element))
                {
                    this.children[element.InternalName].Remove(element);
                }
            }
        }




        object m_InternalContent;
        public object InternalContent
        {
            get
            {
                return m_InternalContent;
            }
            set
            {
                m_InternalContent = value;
            }
        }

        object m_InternalValue;
        public object InternalValue
        {
            get
            {
                return m_InternalValue;
            }
            set
            {
                m_InternalValue = value;
            }
        }

        string m_InternalName;

        public string InternalName
        {
            get
            {
                return m_InternalName;
            }
            set
            {
                m_InternalName = value;
            }
        }

        ElasticObject m_InternalParent;

        public ElasticObject InternalParent
        {
            get
            {
                return m_InternalParent;
            }
            set
            {
                m_InternalParent = value;
            }
        }

        public void SetAttributeValue(string name, Object obj)
        {
            this.attributes[name].InternalValue = obj;
        }

        public Object GetAttributeValue(string name)
        {
            return this.attributes[name].InternalValue;
        }

    }
}
