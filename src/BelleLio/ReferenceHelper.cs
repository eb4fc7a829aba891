/*
 * Holds one static RecordReader, at its default value until it is assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class ReferenceHelper
    {
        internal static RecordReader record;
    }
}
