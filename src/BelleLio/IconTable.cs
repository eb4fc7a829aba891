/*
 * Holds one static RecordInterface, at its default value until assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class IconTable
    {
        internal static RecordInterface records;
    }
}
