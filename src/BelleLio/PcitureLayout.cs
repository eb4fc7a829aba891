/*
 * Allocates an array of System.Drawing.Point of the given length, with each point at the origin
 * (0, 0).
 */
using System.Drawing;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class PcitureLayout
    {
        internal static System.Drawing.Point[] NewArray(int length)
        {
            return new System.Drawing.Point[length];
        }
    }
}
