/*
 * Static helpers for numbers, plus a small replaceable host interface. Generic clamp, min and max
 * skip arguments that IsNull flags. Integer helpers cover gcd, lcm and fraction reduction. Floor,
 * ceiling and equality checks allow a 1e-8 tolerance. Factorization grows a shared, cached prime
 * list on demand before reading it, and the divisor lists are built from that factorization.
 * Scaling looks up a multiplier for a unit type in a caller's dictionary and applies it to int,
 * double or decimal values. ApplicationManager forwards Wait and Show to an ApplicationBase whose
 * default methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaZo
{
    /// <summary>
    /// Mathematic functions
    /// </summary>
    public static class MathUti
    {
        #region "generic"

        /// <summary>
        /// Returns a value if inside the specified range
        /// </summary>
        public static T Range<T>(T v, T Min, T Max) where T : IComparable
        {
            // Clamps the value: Range(15, 0, 10) gives 10 and Range(-3, 0, 10) gives 0; Min is
            // tested first, so with Min greater than Max a low value returns Min.
            if (v.CompareTo(Min) < 0) return Min;
            if (v.CompareTo(Max) > 0) return Max;
            return v;
        }

        /// <summary>
        /// Swap values
        /// </summary>
        public static void Swap<T>(ref T v1, ref T v2)
        {
            T vt = v2;
            v2 = v1;
            v1 = vt;
        }

        /// <summary>
        /// Returns the smalest value. Any item can be null
        /// </summary>
        public static T Min<T>(T v1, T v2) where T : IComparable
        {
            // A flagged v1 yields v2 even if v2 is flagged too; on a tie v1 is returned.
            if (v1.IsNull()) return v2;
            if (v2.IsNull()) return v1;
            if (v1.CompareTo(v2) > 0) return v2;
            return v1;
        }

        /// <summary>
        /// Returns the smalest value. Any item can be null
        /// </summary>
        public static T Min<T>(T v1, T v2, T v3) where T : IComparable
        {
            // Each pairwise call drops flagged items, so the result is flagged only when all three
            // are.
            return Min(v1, Min(v2, v3));
        }

        /// <summary>
        /// Returns the smalest value. Any item can be null
        /// </summary>
        public static T Min<T>(T v1, T v2, T v3, T v4) where T : IComparable
        {
            return Min(Min(v1, v2), Min(v3, v4));
        }

        /// <summary>
        /// Returns the bigest value. Any item can be null
        /// </summary>
        public static T Max<T>(T v1, T v2) where T : IComparable
        {
            // Mirror of Min: a flagged argument is skipped and a tie returns v1.
            if (v1.IsNull()) return v2;
            if (v2.IsNull()) return v1;
            if (v1.CompareTo(v2) < 0) return v2;
            return v1;
        }

        /// <summary>
        /// Returns the smalest abs value. Any item can be null
        /// </summary>
        public static double MinSgn(double v1, double v2)
        {
            if (v1.IsNull()) return v2;
            if (v2.IsNull()) return v1;
            // Compares magnitudes but returns the signed original: MinSgn(-2, 3) gives -2, and
            // equal magnitudes return v2, so MinSgn(-3, 3) gives 3.
            if (Math.Abs(v1) < Math.Abs(v2)) return v1;
            return v2;
        }

        /// <summary>
        /// Returns the bigest abs value. Any item can be null
        /// </summary>
        public static double MaxSgn(double v1, double v2)
        {
            if (v1.IsNull()) return v2;
            if (v2.IsNull()) return v1;
            // MaxSgn(-5, 4) gives -5; equal magnitudes return v2.
            if (Math.Abs(v1) > Math.Abs(v2)) return v1;
            return v2;
        }

        /// <summary>
        /// Returns the bigest abs value. Any item can be null
        /// </summary>
        public static double MaxSgn(double v1, double v2, double v3)
        {
            return MaxSgn(MaxSgn(v1, v2), v3);
        }

        /// <summary>
        /// Returns the bigest abs value. Any item can be null
        /// </summary>
        public static double MaxSgn(double v1, double v2, double v3, double v4)
        {
            return MaxSgn(MaxSgn(v1, v2), MaxSgn(v3, v4));
        }

        /// <summary>
        /// Returns the bigest value. Any item can be null
        /// </summary>
        public static T Max<T>(T v1, T v2, T v3) where T : IComparable
        {
            return Max(v1, Max(v2, v3));
        }

        /// <summary>
        /// Returns the bigest value. Any item can be null
        /// </summary>
        public static T Max<T>(T v1, T v2, T v3, T v4) where T : IComparable
        {
            return Max(Max(v1, v2), Max(v3, v4));
        }

        /// <summary>
        /// Returns the bigest value. Any item can be null
        /// </summary>
        public static T Max<T>(T v1, T v2, T v3, T v4, T v5) where T : IComparable
        {
            return Max(Max(Max(v1, v2), Max(v3, v4)), v5);
        }

        /// <summary>
        /// Returns the bigest value. Any item can be null
        /// </summary>
        public static T Max<T>(T v1, T v2, T v3, T v4, T v5, T v6) where T : IComparable
        {
            return Max(Max(Max(v1, v2), Max(v3, v4)), Max(v5, v6));
        }
        #endregion

        #region "interi"

        /// <summary>
        /// Maximum comun divisor
        /// </summary>
        public static int MCD(int v1, int v2)
        {
            // Euclid by repeated remainder of the larger value. MCD(12, 18) sets v2 = 6, then v1 =
            // 12 % 6 = 0, so it returns 6. Equal inputs stop at once (MCD(7, 7) = 7), MCD(0, 5) =
            // 5 and MCD(0, 0) = 0.
            if (v1 < 0) v1 = -v1;
            if (v2 < 0) v2 = -v2;
            while (v1 != v2 && v1 != 0 && v2 != 0)
                if (v1 > v2) v1 = v1 % v2;
                else v2 = v2 % v1;
            if (v1 == 0) return v2;
            return v1;
        }

        /// <summary>
        /// Maximum comun divisor
        /// </summary>
        public static long MCD(long v1, long v2)
        {
            // Same algorithm on long values.
            if (v1 < 0) v1 = -v1;
            if (v2 < 0) v2 = -v2;
            while (v1 != v2 && v1 != 0 && v2 != 0)
                if (v1 > v2) v1 = v1 % v2;
                else v2 = v2 % v1;
            if (v1 == 0) return v2;
            return v1;
        }

        /// <summary>
        /// Minimum common multiple
        /// </summary>
        public static int MCM(int v1, int v2)
        {
            int mcd = MCD(v1, v2);
            // Divides by the gcd before multiplying to keep the product small: MCM(4, 6) has gcd
            // 2, giving 2 * 3 * 2 = 12. The sign of the product is kept, and with both inputs zero
            // the gcd is 0 and the division throws DivideByZeroException.
            return v1 / mcd * (v2 / mcd) * mcd;
        }
        #endregion

        #region "conv,round.."
        public static bool IsInteger(this decimal Value)
        {
            // Exact test with no tolerance, unlike Floor and Ceil.
            return decimal.Truncate(Value) == Value;
        }
        public static bool IsInteger(this double Value)
        {
            return Math.Truncate(Value) == Value;
        }
        public static int ToInteger(this double Value)
        {
            // Math.Round defaults to banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4 before
            // the cast.
            return (int)Math.Round(Value);
        }
        public static int ToInteger(this decimal Value)
        {
            return (int)Math.Round(Value);
        }
        public static long ToLong(this double Value)
        {
            return (long)Math.Round(Value);
        }
        public static long ToLong(this decimal Value)
        {
            return (long)Math.Round(Value);
        }
        public static double ToDouble(this decimal value)
        {
            return (double)value;
        }

        public static decimal ToDecimal(this double value)
        {
            return (decimal)value;
        }

        /// <summary>
        /// Rounded down
        /// </summary>
        public static double Floor(this double Value)
        {
            // The 1e-8 nudge lets a value just below an integer, from floating error, floor to
            // that integer: 2.9999999999 gives 3.
            return Math.Floor(Value + 0.00000001);
        }
        /// <summary>
        /// Rounded down
        /// </summary>
        public static decimal Floor(this decimal Value)
        {
            // The decimal goes through double, so only double precision is kept.
            return Convert.ToDecimal(Math.Floor((double)Value + 0.00000001));
        }


        /// <summary>
        /// Rounded up
        /// </summary>
        public static double Ceil(this double Value)
        {
            // Subtracting 1e-8 keeps exact integers in place: Ceil(3.0) is Floor(2.99999999) + 1 =
            // 3, Ceil(3.2) is 4, and Ceil(3.000000001) is 3.
            return Math.Floor(Value - 0.00000001) + 1;
        }

        /// <summary>
        /// Rounded up
        /// </summary>
        public static decimal Ceil(this decimal Value)
        {
            return Convert.ToDecimal(Math.Floor((double)Value - 0.00000001) + 1);
        }
        //------------------------------------------
        public static double Fractional(this double value)
        {
            // Uses the tolerant Floor, so 2.9999999999 gives about -1e-10 rather than a value near
            // 1.
            return value - Floor(value);
        }
        public static decimal Fractional(this decimal value)
        {
            return value - Floor(value);
        }
        //--------------------------------------------------
        public static void NumberToFraction(decimal value, out int n, out int d)
        {
            // Integers map to n/1. Other values are cut to millionths and reduced: 0.75 becomes
            // 750000/1000000, then 3/4, while 1/3 becomes 333333/1000000. The checked cast throws
            // OverflowException when the numerator exceeds int.
            if (value.IsInteger())
            {
                //intero
                n = (int)value;
                d = 1;
            }
            else
            {
                long ln = (long)(value * 1000000), ld = 1000000;
                FractionSimplify(ref ln, ref ld);
                n = checked((int)ln);
                d = (int)ld;
            }
        }
        public static bool FractionSimplify(ref int n, ref int d)
        {
            // A zero numerator normalizes the denominator to 1. The sign is taken off n while
            // reducing and put back after, so (-6, 8) becomes (-3, 4) and returns true; an already
            // reduced pair returns false.
            if (n == 0)
            {
                d = 1;
                return false;
            }
            if (d == 1) return false;

            int n1 = n;
            bool segno = n < 0;
            if (segno) n = -n;

            int MaxComunDiv = MCD(n, d);
            if (MaxComunDiv != 1) { n = n / MaxComunDiv; d = d / MaxComunDiv; }

            if (segno) n = -n;
            return n1 != n;
        }
        public static bool FractionSimplify(ref long n, ref long d)
        {
            // Long version with the same rules.
            if (n == 0)
            {
                d = 1;
                return false;
            }
            if (d == 1) return false;

            long n1 = n;
            bool segno = n < 0;
            if (segno) n = -n;

            long MaxComunDiv = MCD(n, d);
            if (MaxComunDiv != 1) { n = n / MaxComunDiv; d = d / MaxComunDiv; }

            if (segno) n = -n;
            return n1 != n;
        }

        #endregion

        #region "factorization"

        public static int PowInt(int b, int e)
        {
            // Square-and-multiply over the exponent's bits. PowInt(3, 5): bit 1 gives r = 3 and b
            // = 9, then b = 81, then the top bit gives r = 243. A zero base is tested before a
            // zero exponent, so PowInt(0, 0) returns 0.
            if (e < 0) throw new Exception(Messages.NegativeExponent);
            if (b == 0) return 0;
            if (e == 0) return 1;
            if (e == 1) return b;
            int r = 1;
            while (e > 0)
            {
                if ((e & 1) != 0) r *= b;
                e >>= 1;
                b *= b;
            }
            return r;
        }
        public static long PowInt(long b, long e)
        {
            if (e < 0) throw new Exception(Messages.NegativeExponent);
            if (b == 0) return 0;
            if (e == 0) return 1;
            if (e == 1) return b;
            long r = 1;
            while (e > 0)
            {
                if ((e & 1) != 0) r *= b;
                e >>= 1;
                b *= b;
            }
            return r;
        }

        /// <summary>
        /// Prime cache shared by every Factorize call; lastChecked is the highest candidate tested
        /// so far, so each number is tested only once over the process lifetime.
        /// </summary>
        private static List<long> primes = new List<long>();
        private static long lastChecked = 1;

        /// <summary>
        /// Enlarge the vector of prime numbers
        /// </summary>
        private static void EnlargePrimes(long max)
        {
            // Trial division by all primes found so far, starting at 2 because lastChecked begins
            // at 1; a max not above lastChecked adds nothing.
            for (long i = lastChecked + 1; i <= max; i++)
            {
                bool ok = true;
                for (int j = 0; j < primes.Count && ok; j++)
                    if (i % primes[j] == 0) ok = false;
                if (ok) primes.Add(i);
                lastChecked = i;
            }
        }

        /// <summary>
        /// Divide by prime numbers
        /// </summary>
        public static List<TwoInteger> Factorize(int Number)
        {
            List<TwoInteger> sc = new List<TwoInteger>();
            // Primes up to the square root of the original number suffice. Each one is divided out
            // fully, and any remainder above 1 is a single larger prime. 360 has root 18 and gives
            // (2,3), (3,2), (5,1); 14 gives (2,1), and the remainder 7 is appended as (7,1). An
            // input of 1 gives an empty list.
            int np, m = (int)Math.Sqrt(Number);
            EnlargePrimes(m);
            for (int i = 0; i < primes.Count && primes[i] <= m; i++)
            {
                TwoInteger n = null;
                for (np = (int)(primes[i]); Number % np == 0; Number /= np)
                {
                    if (n == null)
                    {
                        n = new TwoInteger();
                        n.i1 = np;
                        n.i2 = 1;
                    }
                    else n.i2++;
                }
                if (n != null) sc.Add(n);
            }
            if (Number != 1)
            {
                TwoInteger n = new TwoInteger();
                n.i1 = Number;
                n.i2 = 1;
                sc.Add(n);
            }
            return sc;
        }

        /// <summary>
        /// Divide by prime numbers
        /// </summary>
        public static List<TwoLong> Factorize(long Number)
        {
            List<TwoLong> sc = new List<TwoLong>();
            long np, m = (long)Math.Sqrt(Number);
            EnlargePrimes(m);
            for (int i = 0; i < primes.Count && primes[i] <= m; i++)
            {
                TwoLong n = null;
                // Same as the int version, with long values.
                for (np = (primes[i]); Number % np == 0; Number /= np)
                {
                    if (n == null)
                    {
                        n = new TwoLong();
                        n.i1 = np;
                        n.i2 = 1;
                    }
                    else n.i2++;
                }
                if (n != null) sc.Add(n);
            }
            if (Number != 1)
            {
                TwoLong n = new TwoLong();
                n.i1 = Number;
                n.i2 = 1;
                sc.Add(n);
            }
            return sc;
        }
        /// <summary>
        /// Enumerate all the divisors
        /// </summary>
        public static List<int> GetAllDivisors(int Value)
        {
            // Starts from [1] and, for each prime power, multiplies every divisor so far by the
            // prime once per exponent step, dropping duplicates. For 12 = 2^2 * 3 this gives [1,
            // 2], then [1, 2, 4], then [1, 2, 4, 3, 6, 12]. The list comes out unsorted.
            List<int> ret = new List<int>();
            if (Value < 0) Value = -Value;
            List<TwoInteger> v = Factorize(Value);
            ret.Add(1);
            foreach (TwoInteger ti in v)
            {
                int r = ti.i1;
                for (int k = 0; k < ti.i2; k++)
                {
                    int n = ret.Count;
                    for (int i = 0; i < n; i++)
                    {
                        int d = r * ret[i];
                        if (!ret.Contains(d)) ret.Add(d);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Enumerate all the divisors
        /// </summary>
        public static List<long> GetAllDivisors(long Value)
        {
            List<long> ret = new List<long>();
            if (Value < 0) Value = -Value;
            List<TwoLong> v = Factorize(Value);
            ret.Add(1);
            foreach (TwoLong ti in v)
            {
                long r = ti.i1;
                for (int k = 0; k < ti.i2; k++)
                {
                    int n = ret.Count;
                    for (int i = 0; i < n; i++)
                    {
                        long d = r * ret[i];
                        if (!ret.Contains(d)) ret.Add(d);
                    }
                }
            }
            return ret;
        }
        #endregion

        #region "eps"

        /// <summary>
        /// Returns True if the value is NaN
        /// </summary>
        public static bool IsNaN(this double v)
        {
            return double.IsNaN(v);
        }

        /// <summary>
        /// Round to 'decimals'
        /// </summary>
        public static double Round(this double v, int decimals)
        {
            // Values flagged by IsNull pass through. Negative decimals round to a multiple of
            // -decimals, not of a power of ten: Round(37, -5) is 5 * Round(7.4) = 35. Midpoints
            // use banker's rounding, so Round(2.5, 0) gives 2.
            if (v.IsNull()) return v;
            if (decimals >= 0)
                return Math.Round(v, decimals);
            else return -decimals * Math.Round(v / -decimals, 0);
        }

        /// <summary>
        /// Round to 'decimals'
        /// </summary>
        public static decimal Round(this decimal v, int decimals)
        {
            // Same rules for decimal, including the multiple-of rule for negative decimals.
            if (v.IsNull()) return v;
            if (decimals >= 0)
                return Math.Round(v, decimals);
            else return -decimals * Math.Round(v / -decimals, 0);
        }

        /// <summary>
        /// Round to 'decimals'
        /// </summary>
        public static float Round(this float v, int decimals)
        {
            // Works differently from the double version: it rounds half away from zero, and
            // negative decimals use powers of ten. Round(1.25f, 1) gives (int)13.0 / 10 = 1.3, and
            // Round(37f, -1) gives 4 / 0.1 = 40.
            float mul = (float)Math.Pow(10, decimals);
            return (int)(v * mul + (v < 0 ? -0.5f : 0.5f)) / mul;
        }

        public static bool TryParseUSA(this string text, out double v)
        {
            // NumberStyles.Float accepts a sign, a decimal point, an exponent and surrounding
            // whitespace but no thousands separators; CultureUti.ciUSA is used instead of the
            // current culture.
            return double.TryParse(text, System.Globalization.NumberStyles.Float, CultureUti.ciUSA, out v);
        }

        public static bool TryParseUSA(this string text, out decimal v)
        {
            return decimal.TryParse(text, System.Globalization.NumberStyles.Float, CultureUti.ciUSA, out v);
        }

        /// <summary>
        /// Returns True if the value is near 0
        /// </summary>
        public static bool IsZero(this double v)
        {
            // Absolute threshold with strict comparison: exactly 1e-8 is not zero.
            return (Math.Abs(v) < 1e-8);
        }

        /// <summary>
        /// Returns True if the value is near 0 with specified epsilon
        /// </summary>
        public static bool IsZero(this double v, double tollerance)
        {
            return (Math.Abs(v) < tollerance);
        }

        /// <summary>
        /// Returns True if the value is near 0
        /// </summary>
        public static bool IsZero(this float v)
        {
            return (Math.Abs(v) < 1e-8);
        }

        /// <summary>
        /// Returns True if the value is near 0 with specified epsilon
        /// </summary>
        public static bool IsZero(this float v, float tollerance)
        {
            return (Math.Abs(v) < tollerance);
        }

        /// <summary>
        /// Returns True if the value is near 0
        /// </summary>
        public static bool IsZero(this decimal v)
        {
            // The same 1e-8 threshold, written as a decimal literal.
            return (Math.Abs(v) < 0.00000001m);
        }

        /// <summary>
        /// Returns True if the value is near 0 with specified epsilon
        /// </summary>
        public static bool IsZero(this decimal v, decimal tollerance)
        {
            return (Math.Abs(v) < tollerance);
        }

        /// <summary>
        /// A = B ?
        /// </summary>
        public static bool IsEqualTo(this double v1, double v2)
        {
            // The tolerance is absolute, not relative: 1e-9 and 5e-9 count as equal, while large
            // values must match almost exactly.
            return Math.Abs(v1 - v2) < 1e-8;
        }

        /// <summary>
        /// A = B ?
        /// </summary>
        public static bool IsEqualTo(this float v1, float v2)
        {
            return IsEqualTo((double)v1, (double)v2);
        }

        /// <summary>
        /// A = B ?
        /// </summary>
        public static bool IsEqualTo(this decimal v1, decimal v2)
        {
            // Compared through double, so decimal digits beyond double precision are lost.
            return IsEqualTo((double)v1, (double)v2);
        }
        #endregion

        #region "scale"
        public static object ScaleValue(object value, ScaleAttribute sa, Dictionary<object, double> vScale, bool invert = false)
        {
            // A null attribute gives a null unit type, for which FindScale finds nothing, so the
            // value comes back unchanged.
            return ScaleValue(value, (sa == null) ? null : sa.unitType, vScale, invert);
        }
        /// <summary>
        /// Scales the value for 'sa.unitType'
        /// </summary>
        public static object ScaleValue(object value, IScaleAttribute sa, Dictionary<object, double> vScale, bool invert)
        {
            return ScaleValue(value, (sa == null) ? null : sa.unitType, vScale, invert);
        }
        /// <summary>
        /// Returns the scaling multiplier for 'sa.unitType'
        /// </summary>
        public static double ScaleValue(object unitType, Dictionary<object, double> vScale)
        {
            // Returns the neutral multiplier 1 when no scale matches.
            double scale = FindScale(unitType, vScale);
            if (scale.IsNull()) return 1;
            return scale;
        }
        /// <summary>
        /// Scales the value for 'unitType'
        /// </summary>
        public static object ScaleValue(object value, object unitType, Dictionary<object, double> vScale, bool invert = false)
        {
            // A null value or a missing scale returns the input unchanged; invert applies the
            // reciprocal. Ints round half away from zero: 7 * 0.5 gives 4 and -7 * 0.5 gives -4.
            // Values flagged by IsNull become int.MaxValue, NaN or decimal.MaxValue instead of
            // being scaled, and other types are returned as they are.
            if (value == null) return value;
            double scale = FindScale(unitType, vScale);
            if (scale.IsNull()) return value;
            if (invert) scale = 1 / scale;
            if (value is int)
            {
                int nv = (int)value;
                value = nv.IsNull() ? int.MaxValue : (int)(nv * scale + (nv * scale < 0 ? -0.5 : 0.5));
            }
            else if (value is double)
            {
                double nv = (double)value;
                value = nv.IsNull() ? double.NaN : nv * scale;
            }
            else if (value is decimal)
            {
                decimal nv = (decimal)value;
                value = nv.IsNull() ? decimal.MaxValue : nv * (decimal)scale;
            }
            return value;
        }

        public static object ScaleValue(object value, decimal scale, bool invert)
        {
            if (value == null) return value;
            decimal sc = scale;
            if (invert) sc = 1.0m / scale;
            if (value is int)
            {
                // Int input comes back as decimal: 3 with scale 2 gives 6m. With invert and a zero
                // scale, the division throws DivideByZeroException.
                value = ((int)value).IsNull() ? new decimal(int.MaxValue) : (decimal)(int)value * sc;
            }
            else if (value is double)
            {
                value = ((double)value).IsNull() ? double.NaN : (double)value * (double)sc;
            }
            else if (value is decimal)
            {
                value = ((decimal)value).IsNull() ? decimal.MaxValue : (decimal)value * sc;
            }
            return value;
        }

        public static double FindScale(object unitType, Dictionary<object, double> vScale)
        {
            // A direct key hit wins first. Otherwise an enum unit is turned into its ToName(true)
            // text and compared against the names of enum keys and against string keys, and the
            // first match in dictionary order is returned. The fallback is Defs.Null cast to
            // double, which callers test with IsNull.
            if (vScale == null || unitType == null) return (double)Defs.Null;
            if (vScale.ContainsKey(unitType)) return vScale[unitType];
            Enum en = unitType as Enum;
            if (en != null) unitType = en.ToName(true);
            else
            {
                string s = unitType as string;
                if (s != null) unitType = s;
            }
            string ut = unitType as string;
            if (ut == null) return (double)Defs.Null;
            foreach (var key in vScale.Keys)
            {
                Type tt = key.GetType();
                if (tt.IsEnum)
                {
                    if (((Enum)key).ToName(true) == ut) //unit
                        return vScale[key];
                }
                else if (tt == typeof(string))
                {
                    if ((string)key == ut)
                        return vScale[key];
                }
            }
            return (double)Defs.Null;
        }

        /// <summary>
        /// Scales the decimals for 'unittype'
        /// </summary>
        public static int ScaleDecimals(int decimals, object unitType, Dictionary<object, double> vScale, bool invert = false)
        {
            // An attribute passed as the unit type is unwrapped to its own unitType.
            if (unitType is IScaleAttribute) unitType = ((IScaleAttribute)unitType).unitType;
            double scale = FindScale(unitType, vScale);
            if (scale.IsNull()) return decimals;
            if (invert) { scale = 1.0 / scale; }

            return ScaleDecimals(decimals, scale);
        }
        /// <summary>
        /// Decimal relative to the value of 'scale'
        /// </summary>
        public static int ScaleDecimals(int decimals, decimal scale)
        {
            // Always uses the default canUseNegativeDecimals = false.
            return ScaleDecimals(decimals, (double)scale);
        }
        /// <summary>
        /// Decimal relative to the value of 'scale'
        /// </summary>
        public static int ScaleDecimals(int decimals, double scale, bool canUseNegativeDecimals = false)
        {
            // diff is the size of the last shown digit after scaling, and d is the count of
            // decimals that keeps that digit visible, capped at 8. The limits sit just below
            // powers of ten to absorb floating error. Decimals 3 with scale 0.001 gives diff 1e-6
            // and d = 6. Decimals 2 with scale 1000 gives diff 10 and d = 0, or -1 when negative
            // decimals are allowed.
            double diff = Math.Pow(10, -decimals) * scale;
            int d;
            if (diff < 0.000000099) d = 8;
            else if (diff < 0.000000999) d = 7;
            else if (diff < 0.000009999) d = 6;
            else if (diff < 0.000099999) d = 5;
            else if (diff < 0.000999999) d = 4;
            else if (diff < 0.009999999) d = 3;
            else if (diff < 0.099999999) d = 2;
            else if (diff < 0.999999999) d = 1;
            else
            if (canUseNegativeDecimals && diff > 99999.999999999) d = -5;
            else if (canUseNegativeDecimals && diff > 9999.999999999) d = -4;
            else if (canUseNegativeDecimals && diff > 999.999999999) d = -3;
            else if (canUseNegativeDecimals && diff > 99.999999999) d = -2;
            else if (canUseNegativeDecimals && diff > 9.999999999) d = -1;
            else
                d = 0;
            return d;
        }
        #endregion

        #region "inside"
        /// <summary>
        /// Returns True if the value is inside the specified range
        /// </summary>
        public static bool IsInside(this double v, double min, double max)
        {
            // Values flagged by IsNull are never inside; a flagged bound leaves that side open.
            // Both limits allow a 1e-8 margin, so IsInside(1.000000005, 0, 1) is true.
            if (v.IsNull()) return false;
            if (!min.IsNull() && v < min - 0.00000001) return false;
            if (!max.IsNull() && v > max + 0.00000001) return false;
            return true;
        }
        #endregion

        #region "interpolate"
        /// <summary>
        /// Interpolates values
        /// Item1:Weight (0-> weight resetted)
        /// Item2:Value
        /// </summary>
        public static double Interpolate(List<(double, double)> values)
        {
            // Weights act like distances: each becomes 1/w, and weights up to 1e-8 become 1e10 so
            // that item dominates. Then a weighted mean is taken. For [(1, 10), (3, 20)] the
            // weights are 1 and 1/3, so (10 + 6.667) / 1.333 = 12.5. An empty list gives 0/0,
            // which is NaN.
            List<(double, double)> dd = new List<(double, double)>();
            foreach ((double w, double v) d in values)
            {
                dd.Add((d.w > 0.00000001 ? 1 / d.w : 1e10, d.v));
            }
            double w0 = dd.Sum(x => x.Item1);
            double v0 = 0;
            // Here w is already the inverted weight from dd.
            foreach ((double w, double v) d in dd)
            {
                v0 += d.w * d.v;
            }
            v0 /= w0;
            return v0;
        }
        #endregion

        #region "floor/ceiling"
        /// <summary>
        /// Ceiling
        /// </summary>
        public static int CeilingInt(double value)
        {
            // Plain Math.Ceiling without the 1e-8 tolerance that Ceil applies.
            return (int)Math.Ceiling(value);
        }
        /// <summary>
        /// Floor
        /// </summary>
        public static int FloorInt(double value)
        {
            return (int)Math.Floor(value);
        }
        #endregion

        #region "sig figures"
        /// <summary>
        /// Number of significant figures
        /// </summary>
        public static int SignificantFigures(this double value, int significant = 3)
        {
            // Number of decimals for the requested figures: 0.00456 has floor(log10) = -3, giving
            // 3 + 3 = 6 decimals (0.004560), while 123.4 has floor 2, giving 1 decimal.
            return -(int)Math.Floor(Math.Log10(Math.Abs(value))) + significant;
        }
        #endregion
    }

    #region "TeltaZo application interface"

    /// <summary>
    /// Static host hook: library code calls Wait and Show here, and the program may install an
    /// ApplicationBase subclass to act on them.
    /// </summary>
    public static class ApplicationManager
    {
        public class ApplicationBase
        {
            public virtual IDisposable Wait()
            {
                // The default returns EmptyWait, whose Dispose does nothing.
                return new EmptyWait();
            }
            public virtual void Show(string message)
            {
                
            }
        }

        private class EmptyWait : IDisposable
        {
            public EmptyWait()
            {
            }
            public void Dispose()
            {
            }
        }

        private static ApplicationBase application = new ApplicationBase();

        /// <summary>
        /// Imposta l'interfaccia grafica del programma "application"
        /// </summary>
        public static void SetApplicationBase(ApplicationBase _application)
        {
            // A null argument is ignored, so application is never null and Wait and Show always
            // have a target.
            if (_application != null) application = _application;
        }

        public static IDisposable Wait()
        {
            return application.Wait();
        }

        public static void Show(string message)
        {
            application.Show(message);
        }
    }
    #endregion
}
