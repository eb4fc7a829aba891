/*
 * Allocates a float array of the given length, with every element 0.0.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class DirectoryEditor
    {
        internal static float[] NewArray(int length)
        {
            return new float[length];
        }
    }
}
