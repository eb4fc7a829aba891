/*
 * Stores an angle as a single radian value, where the Defs null marker stands for an empty angle.
 * Constructors take degrees, radians, another angle or a cosine/sine pair, and the DegType and
 * RadType tag objects only pick the overload. The trigonometric getters and deg pass the null
 * marker through unchanged, and the arithmetic operators return a null angle if either side is
 * null. Normalize rewrites the value in place into a chosen range, while Normalized and Dist work
 * on copies. Its text form is in degrees, both for display and for XML value serialisation.
 */
using BelleLio;
using System;
using System.Xml.Serialization;

namespace TeltaZo
{
    [XmlRoot(ElementName = "TeltaZo.Angle"), Serialize(null, null, true, int.MaxValue, false, 0, false, false, false), AlternateNames("TeltaZo.TAngle")]
    public class Angle : ICopyable<Angle>, ISerializableAsValue, ICloneable<Angle>, IDeepCopy
    {
        /// <summary>
        /// Radians, unbounded until normalised; holds the null marker when the angle is empty.
        /// </summary>
        private double angleRad;

        public Angle()
        {
            angleRad = 0;
        }

        public Angle(Angle a)
        {
            angleRad = a.angleRad;
        }

        public Angle(Defs.TNull Null)
        {
            angleRad = Defs.Null;
        }

        /// <summary>
        /// type is unused; the tag only selects the degree overload, which stores the value through
        /// the deg setter.
        /// </summary>
        public Angle(double v, DegType type)
        {
            deg = v;
        }

        public Angle(double v, RadType type)
        {
            angleRad = v;
        }

        /// <summary>
        /// Builds the angle from a direction vector, giving a value in [0, 2π); vectors shorter
        /// than 1E-8 give a null angle. Example: cos -1 and sin -1 give mod √2 and a negative asin,
        /// and acos is 3π/4, so the result is 2π - 3π/4 = 5π/4 (225°).
        /// </summary>
        public Angle(double cos, double sin)
        {
            double mod = Math.Sqrt(cos * cos + sin * sin);
            if (mod < 1E-8)
            {
                angleRad = Defs.Null;
                return;
            }
            // A near-vertical vector is snapped to π/2 when sin is positive and to 3π/2 otherwise.
            if (Math.Abs(cos) < 1E-8)
            {
                angleRad = (sin > 1E-8 ? Math.PI / 2 : 3 * (Math.PI / 2));
                return;
            }
            double seno = sin / mod;
            double coseno = cos / mod;
            angleRad = (Math.Asin(seno) < 0 ? Math.PI * 2 - Math.Acos(coseno) : Math.Acos(coseno));
        }

        public override bool Equals(object obj)
        {
            Angle a = obj as Angle;
            if (a == null)
                return false;

            return ReferenceEquals(this, a);
        }

        public static implicit operator Angle(Defs.TNull @null)
        {
            return new Angle(@null);
        }

        public bool IsNull()
        {
            return isNull;
        }

        public override int GetHashCode()
        {
            return angleRad.GetHashCode();
        }

        public double deg
        {
            // A null angle returns the marker itself rather than converting it; for example, π/3
            // rad reads as 60.
            get { return (isNull ? angleRad : 180 * angleRad / Math.PI); }
            set { angleRad = Math.PI * value / 180; }
        }

        public void Assign(Defs.TNull @null)
        {
            angleRad = @null;
        }

        public void Assign(Angle a)
        {
            if (a == null)
                return;
            angleRad = a.angleRad;
        }


        [Serialize(null, null, true, int.MaxValue, false, 0, false, false, false)]
        public double rad
        {
            get { return angleRad; }
            set { angleRad = value; }
        }

        public override string ToString()
        {
            if (isNull)
                return AssemblySite.RebuildVector(10886);
            // Degrees rounded to two places, so 1 rad gives 57.3 before formatting with the
            // current culture.
            return Math.Round(deg, 2).ToString();
        }

        public double sin
        {
            get { return (isNull ? angleRad : Math.Sin(angleRad)); }
        }

        public double cos
        {
            get { return (isNull ? angleRad : Math.Cos(angleRad)); }
        }

        public double tan
        {
            get { return (isNull ? angleRad : Math.Tan(angleRad)); }
        }

        public Angle abs
        {
            get { return new Angle(Math.Abs(rad), Rad); }
        }

        public static Angle operator +(Angle a1, Angle a2)
        {
            return ((a1.isNull || a2.isNull) ? new Angle(Defs.Null) : new Angle(a1.angleRad + a2.angleRad, Rad));
        }

        public static Angle operator -(Angle a)
        {
            // A null operand is returned as the same instance, not a copy.
            return (a.isNull ? a : new Angle(-a.angleRad, Rad));
        }

        public static Angle operator -(Angle a1, Angle a2)
        {
            return ((a1.isNull || a2.isNull) ? new Angle(Defs.Null) : new Angle(a1.angleRad - a2.angleRad, Rad));
        }

        public static Angle operator *(Angle a, double v)
        {
            // The factor is also checked with Defs.IsNull, so a null scalar yields a null angle.
            return ((a.isNull || Defs.IsNull(v)) ? new Angle(Defs.Null) : new Angle(a.angleRad * v, Rad));
        }

        public static Angle operator /(Angle a, double v)
        {
            return ((a.isNull || Defs.IsNull(v)) ? new Angle(Defs.Null) : new Angle(a.angleRad / v, Rad));
        }

        public static implicit operator double(Angle a)
        {
            // Gives raw radians, including the null marker, with no normalisation.
            return a.angleRad;
        }

        /// <summary>
        /// Tag values passed only to choose a constructor overload; their contents are never read.
        /// </summary>
        static public DegType Deg;
        static public RadType Rad;

        public bool isNull
        {
            get { return Defs.IsNull(angleRad); }
        }

        public bool isZero
        {
            get { return MathUti.IsZero(angleRad); }
        }

        public enum NormalizationType
        {
            ZeroFull = 0,
            AbsPGrec = 1
        }

        public void Normalize()
        {
            Normalize(NormalizationType.ZeroFull);
        }

        /// <summary>
        /// ZeroFull maps the value into [0, 2π) and snaps values within 0.0001 of 2π to 0. AbsPGrec
        /// then moves values of π and above down by 2π, giving [-π, π). Example: -π/2 becomes 3π/2,
        /// and AbsPGrec turns it back into -π/2.
        /// </summary>
        public void Normalize(NormalizationType NormType)
        {
            if (isNull) return;
            while (angleRad < 0)
                angleRad += 2 * Math.PI;
            while (angleRad >= 2 * Math.PI)
                angleRad -= 2 * Math.PI;
            if ((2 * Math.PI) - rad < 0.0001)
                angleRad = 0;
            if (NormType == NormalizationType.AbsPGrec && angleRad >= Math.PI)
                angleRad -= 2 * Math.PI;
        }

        public Angle Normalized()
        {
            return Normalized(NormalizationType.ZeroFull);
        }

        /// <summary>
        /// Normalises a copy, leaving this angle unchanged.
        /// </summary>
        public Angle Normalized(NormalizationType NormType)
        {
            Angle a = Copy();
            a.Normalize(NormType);
            return a;
        }

        public Angle Copy()
        {
            return new Angle(this);
        }

        public Angle Clone()
        {
            return new Angle(this);
        }

        /// <summary>
        /// Returns the smaller separation of the two angles, between 0 and π, or null if either is
        /// null. Example: 350° and 10° give 340° folded to 20° one way and 20° the other, so the
        /// result is 20°.
        /// </summary>
        public Angle Dist(Angle other)
        {
            if (isNull || other.isNull)
                return new Angle(Defs.Null);
            double dist1 = (this - other).Normalized().rad;
            if (dist1 > Math.PI)
                dist1 = 2 * Math.PI - dist1;
            double dist2 = (other - this).Normalized().rad;
            if (dist2 > Math.PI)
                dist2 = 2 * Math.PI - dist2;
            return new Angle(Math.Min(dist1, dist2), Rad);
        }

        public string SerializableValue
        {
            // Empty angles serialise as null; otherwise the degrees pass through ToStringUSA(2),
            // and the setter parses them back as degrees with CultureUti.ciUSA.
            get { return (IsNull() ? null : deg.ToStringUSA(2)); }
            set { deg = double.Parse(value, CultureUti.ciUSA); }
        }

        public static Angle Zero
        {
            get { return new Angle(0, Rad); }
        }
        public static Angle Full
        {
            // Full is 2π, which Normalize turns into 0.
            get { return new Angle(2 * Math.PI, Rad); }
        }
        public static Angle PI
        {
            get { return new Angle(Math.PI, Rad); }
        }
        public static Angle PI_2
        {
            get { return new Angle(Math.PI / 2, Rad); }
        }
        public static Angle PI_4
        {
            get { return new Angle(Math.PI / 4, Rad); }
        }

        public static Angle ATan(double tan)
        {
            return new Angle(Math.Atan(tan), Rad);
        }

        public static Angle ATan(double sin, double cos)
        {
            return new Angle(Math.Atan2(sin, cos), Rad);
        }

        public class DegType
        {
            public DegType()
            {
            }
        }

        public class RadType
        {
            public RadType()
            {
            }
        }
    }
}
