/*
 * What an ElasticObject keeps of its node: attributes, child elements, name, value, content and
 * parent. SimpleHierarchyWrapper implements it.
 */
using System;
using System.Collections.Generic;

namespace EvlaBex.Elastic
{
    /// <summary>
    /// This interface holds the node data an ElasticObject reads and writes as its dynamic members.
    /// </summary>
    public interface IElasticHierarchyWrapper
    {
        /// <summary>
        /// ElasticObject.GetDynamicMemberNames lists only these keys.
        /// </summary>
        IEnumerable<KeyValuePair<string, ElasticObject>> Attributes { get; }
        bool HasAttribute(string name);
        ElasticObject Attribute(string name);
        /// <summary>
        /// ElasticObject.TryGetMember falls back to this when no attribute matches, and a null
        /// result means the member is missing.
        /// </summary>
        ElasticObject Element(string name);
        IEnumerable<ElasticObject> Elements { get; }
        /// <summary>
        /// ElasticObject.Add and AddElement set the child's InternalParent before calling these.
        /// </summary>
        void AddAttribute(string key, ElasticObject value);
        void RemoveAttribute(string key);
        void AddElement(ElasticObject element);
        void RemoveElement(ElasticObject element);
        object InternalContent { get; set; }
        object InternalValue { get; set; }
        string InternalName { get; set; }
        ElasticObject InternalParent { get; set; }
        /// <summary>
        /// ElasticObject.TrySetMember calls this only after HasAttribute is true. Otherwise it adds
        /// a new attribute.
        /// </summary>
        void SetAttributeValue(string name, Object obj);
        Object GetAttributeValue(string name);
    }
}
