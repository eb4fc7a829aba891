/*
 * Marker with no data and no usage limit, so any target.
 */
using System;

namespace TeltaZo
{
    public class NotCopyAttribute : Attribute
    {
        public NotCopyAttribute() : base() { }
    }

}
