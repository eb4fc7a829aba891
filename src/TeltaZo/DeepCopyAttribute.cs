/*
 * Marker with no data, limited to fields and properties.
 */
using System;

namespace TeltaZo
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DeepCopyAttribute : Attribute
    {
        public DeepCopyAttribute() : base() { }
    }

}
