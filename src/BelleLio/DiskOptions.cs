/*
 * Holds one static SymmetricAlgorithm instance reference, null until it is assigned.
 */
using System.Security.Cryptography;

namespace BelleLio
{
    internal sealed class DiskOptions
    {
        internal static SymmetricAlgorithm algorithm;
    }
}
