/*
 * Holds one static INumericField reference, null until an implementation is assigned.
 */
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class SelectionFactory
    {
        internal static TeltaZo.INumericField field;
    }
}
