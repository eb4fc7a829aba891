/*
 * Holds a single static System.Net.IWebProxy reference, null until it is assigned.
 */
using System.Security.Cryptography;

namespace BelleLio
{
    internal sealed class BookmarkCollection
    {
        internal static System.Net.IWebProxy proxy;
    }
}
