/*
 * Collects up to four key/value pairs for one field into a dictionary and lets callers test for
 * and read them by key. A field may carry only one such attribute, so every pair for it must go
 * through a single constructor call.
 */
using System;
using System.Collections.Generic;

using BelleLio;

namespace TeltaZo
{
    /// <summary>
    /// 用来指明字段的扩展参数
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ParamsAttribute : Attribute
    {
        internal class ParamEntry
        {
            public ParamEntry(string key, Object value)
            {
                this.key = key;
                this.value = value;
            }

            public string key;
            public Object value;
        }

        /// <summary>
        /// Filled only by the constructors; a null key makes the dictionary assignment throw.
        /// </summary>
        Dictionary<string, object> vParams = new Dictionary<string, object>();

        public ParamsAttribute(String key1, Object value1) => vParams[key1] = value1;
        /// <summary>
        /// Each larger constructor chains to the next smaller one and then adds its last pair, so
        /// pairs are stored first to last and a repeated key keeps the later value, e.g.
        /// ("a",1,"a",2) stores a=2.
        /// </summary>
        public ParamsAttribute(String key1, Object value1, String key2, Object value2) :
            this(key1, value1) => vParams[key2] = value2;
        public ParamsAttribute(String key1, Object value1, String key2, Object value2, String key3, Object value3) :
            this(key1, value1, key2, value2) => vParams[key3] = value3;
        public ParamsAttribute(String key1, Object value1, String key2, Object value2, String key3, Object value3, String key4, Object value4) :
            this(key1, value1, key2, value2, key3, value3) => vParams[key4] = value4;


        /// <summary>
        /// 指定的<paramref name="name"/>是否被添加
        /// </summary>
        public Boolean HasParam(String name)
        {
            // The indexer returns null both for a missing key and for a stored null, so this check
            // is the only way to tell them apart.
            return vParams.ContainsKey(name);
        }

        /// <summary>
        /// 获得指定<paramref name="name"/>的参数实例，如果没有，则为<b>null</b>
        /// </summary>
        public object this[String name] => HasParam(name) ? vParams[name] : null;
    }
}
