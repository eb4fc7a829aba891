/*
 * A pair of longs (MathUti.Factorize: factor and exponent).
 */
namespace TeltaZo
{
    public class TwoLong
    {
        public long i1;
        public long i2;
    }
}
