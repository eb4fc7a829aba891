/*
 * Attaches one key and value to a field; AllowMultiple lets one field carry several pairs, kept
 * internal to the assembly.
 */
using System;

namespace TeltaZo
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ParamAttribute : Attribute
    {
        internal string key;
        internal object value;

        public ParamAttribute(string key, object value)
        {
            this.key = key;
            this.value = value;
        }
    }
}
