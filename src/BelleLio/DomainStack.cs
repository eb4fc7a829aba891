/*
 * Returns the runtime type handle of ISerializableAsValue, taken through typeof so no implementing
 * instance is needed.
 */
using System;
using System.Data.Common;
using System.Management;
using System.Web;
using TeltaZo;

namespace BelleLio
{
    internal sealed class DomainStack
    {
        internal static RuntimeTypeHandle ISerializableAsValueTypeHandle()
        {
            return typeof(ISerializableAsValue).TypeHandle;
        }
    }
}
