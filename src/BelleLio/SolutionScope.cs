/*
 * Returns the runtime type handle of the ISerializable interface declared in the TeltaZo
 * namespace, via typeof.
 */
using System;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using TeltaZo;

namespace BelleLio
{
    internal sealed class SolutionScope
    {
        internal static RuntimeTypeHandle ISerializableTypeHandle()
        {
            return typeof(TeltaZo.ISerializable).TypeHandle;
        }
    }
}
