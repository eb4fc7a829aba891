/*
 * Bundles a Type, a name and a flag into one value; the defaults are null, null and false.
 */
using System;

namespace BelleLio
{
    internal struct StreamSerializer
    {
        public Type type;
        public String name;
        public Boolean ignoreCase;
    }
}
