/*
 * Holds one static TeltaZo.HtmlElement, at its default value until assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class MemoryAttribute
    {
        internal static TeltaZo.HtmlElement element;
    }
}
