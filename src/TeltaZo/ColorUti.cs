using System;
using System.Drawing;
using System.Globalization;

namespace TeltaZo
{
    /// <summary>Colour helpers: the html text form and simple colour operations.</summary>
    public static class ColorUti
    {
        public static bool IsNull(this Color c) { return c.IsEmpty; }

        /// <summary>#RRGGBB, or #AARRGGBB when the colour is not opaque.</summary>
        public static string ToHtml(this Color c)
        {
            return c.A == 255 ? ToHtmlHex(c) : ToHtmlHex(c).Insert(1, c.A.ToString("X2"));
        }

        public static string ToHtmlHex(Color c) { return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }

        /// <summary>The inverse of ToHtml; other texts are read as colour names.</summary>
        public static Color FromHtml(string html)
        {
            if (html.IsNull()) return Color.Empty;
            if (html.StartsWith("#") && (html.Length == 7 || html.Length == 9))
            {
                uint argb = uint.Parse(html.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb(html.Length == 7 ? (int)(argb | 0xFF000000) : (int)argb);
            }
            return ColorTranslator.FromHtml(html);
        }

        public static Color Multiply(Color c, double value) { return c.Multiply((float)value); }

        /// <summary>Moves each channel away from (value &gt; 0) or towards the middle grey.</summary>
        public static Color Contrast(Color c, double value)
        {
            Func<int, int> f = v => (int)MathUti.Range((v - 127.5) * (1 + value) + 127.5, 0.0, 255.0);
            return Color.FromArgb(c.A, f(c.R), f(c.G), f(c.B));
        }

        public static Color ToGray(Color c)
        {
            int g = (int)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
            return Color.FromArgb(c.A, g, g, g);
        }
    }
}
