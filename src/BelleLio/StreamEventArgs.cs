/*
 * Holds one static NameValueCollection reference, null until a collection is assigned.
 */
namespace BelleLio
{
    internal sealed class StreamEventArgs
    {
        internal static System.Collections.Specialized.NameValueCollection collection;
    }
}
