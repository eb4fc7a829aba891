/*
 * Holds one static Mutex reference, shared by all code in the domain.
 */
using System.Management;
using System.Threading;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class ComponentHelper
    {
        internal static Mutex mutex;
    }
}
