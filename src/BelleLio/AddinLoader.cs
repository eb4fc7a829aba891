/*
 * Keeps one static SerializeAttribute, at its default value until assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class AddinLoader
    {
        internal static SerializeAttribute attribute;
    }
}
