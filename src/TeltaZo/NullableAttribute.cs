/*
 * Marker with no data and no usage limit.
 */
using System;

namespace TeltaZo
{
    public class NullableAttribute : Attribute
    {
        public NullableAttribute() : base() { }
    }

}
