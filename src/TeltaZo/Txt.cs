/*
 * Error texts of the binary reader.
 */
namespace TeltaZo
{
    /// <summary>
    /// Holds only constant strings; being internal, they are visible within this assembly and not
    /// to code that references it.
    /// </summary>
    internal static class Txt
    {
        internal const string INVALID_ENCODE = "Not a binary serialized stream";
        internal const string INVALID_REC = "Invalid record: a node was expected";
        internal const string INVALID_REC_DEF = "Invalid record kind";
        internal const string INVALID_NODE = "Invalid value in node";
        internal const string INVALID_NAME = "Unexpected node name";
    }
}
