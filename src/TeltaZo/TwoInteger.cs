/*
 * A pair of integers (MathUti.Factorize: factor and exponent).
 */
namespace TeltaZo
{
    public class TwoInteger
    {
        public int i1;
        public int i2;
    }
}
