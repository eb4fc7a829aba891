/*
 * Holds one static String array reference, null until an array is assigned.
 */
using System;
using System.Dynamic;
using System.Management;
 

namespace BelleLio
{
    internal sealed class DeviceManager
    {
        internal static String[] strings;
    }
}
