/*
 * Creates a default Guid and reads its type, so the returned handle is always Guid's whatever the
 * value.
 */
using System;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class MenuService
    {
        internal static RuntimeTypeHandle GuidTypeHandle()
        {
            Guid value = new Guid();


            return value.GetType().TypeHandle;
        }
    }
}
