/*
 * Declares a single parameterless RebuildVector method that implementers must provide.
 */
using TeltaZo;

namespace BelleLio
{
    internal interface AddinAttribute
    {
        void RebuildVector();
    }
}
