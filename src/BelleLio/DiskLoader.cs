/*
 * Orders doubles ascending; equal values give -1, so it never returns 0.
 */
using System.Collections.Generic;

namespace BelleLio
{
    class DiskLoader : IComparer<double>
    {
        public int Compare(double x, double y)
        {
            if (x <= y) return -1;

            return 1;
        }
    }
}
