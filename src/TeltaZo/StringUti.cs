using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace TeltaZo
{
    /// <summary>String helpers shared by the library.</summary>
    public static class StringUti
    {
        /// <summary>Marks that open and close a localized key inside a text.</summary>
        public const string LOCALIZE_BEGIN = "{§";
        public const string LOCALIZE_END = "§}";
        /// <summary>Longest text that IsLocalized takes for a single localized key.</summary>
        public const int LOCALIZE_MAX_LENGTH = 256;
        /// <summary>Default key of EncryptUti.</summary>
        public const string DefaultEncryptKey = "TeltaZo.EncryptUti";

        public static bool IsNull(this string s) { return string.IsNullOrEmpty(s); }

        public static string[] ToLines(string text, bool trim)
        {
            if (text == null) return new string[0];
            var lines = text.Replace("\r\n", "\n").Split('\n');
            return trim ? lines.Select(l => l.Trim()).ToArray() : lines;
        }

        public static string Truncate(string s, int maxLength)
        {
            return s == null || s.Length <= maxLength ? s : s.Substring(0, maxLength);
        }

        /// <summary>A random code after the prefix, up to length characters, with a '-' after each block.</summary>
        public static string GenCode(string prefix, int length, int blockSize, bool digitsOnly)
        {
            var code = new StringBuilder(prefix);
            for (int j = 0; code.Length < length; j++)
            {
                if (blockSize > 0 && (j + 1) % (blockSize + 1) == 0)
                {
                    // A code never ends with the separator: it stops one character short instead.
                    if (code.Length + 1 == length) break;
                    code.Append('-');
                }
                else code.Append(digitsOnly ? (char)('0' + DaltaraUti.rand.Next(10)) : DaltaraUti.GenerateRandomCode(1)[0]);
            }
            return code.ToString();
        }

        public static string Concat(string s1, string s2, string separator)
        {
            return DaltaraUti.Concatenate(s1, s2, separator);
        }

        /// <summary>The text with add appended after the separator (the separator only between two parts).</summary>
        public static string Append(string text, string add, string separator)
        {
            DaltaraUti.AppendString(ref text, separator, add);
            return text;
        }

        public static string EncodeHtml(string text, bool replaceCR)
        {
            if (text == null) return null;
            var html = WebUtility.HtmlEncode(text);
            return replaceCR ? html.Replace("\r\n", "<br />").Replace("\n", "<br />") : html;
        }

        public static string ToHtml(string text, bool replaceCR) { return EncodeHtml(text, replaceCR); }

        public static string RemoveHtmlTags(this string html)
        {
            return html == null ? null : Regex.Replace(html, "<[^>]*>", string.Empty);
        }

        /// <summary>Removes the parts from begin to end; the bools tell whether the marks themselves go too.</summary>
        public static string RemoveBetween(string content, string begin, string end, bool removeBegin, bool removeEnd)
        {
            int ix, from = 0;
            while ((ix = content.IndexOf(begin, from, StringComparison.Ordinal)) >= 0)
            {
                int endIndex = content.IndexOf(end, ix + begin.Length, StringComparison.Ordinal);
                if (endIndex < 0) break;
                int start = removeBegin ? ix : ix + begin.Length;
                int stop = removeEnd ? endIndex + end.Length : endIndex;
                content = content.Remove(start, stop - start);
                from = start + (removeEnd ? 0 : end.Length);
            }
            return content;
        }

        public static string[] SplitFirst(string text, char separator)
        {
            return text.Split(new[] { separator }, 2);
        }

        public static string ReplaceAt(string text, int index, int length, string replacement)
        {
            return text.Remove(index, length).Insert(index, replacement);
        }

        public static bool IsLocalized(string text, bool checkMaxLength)
        {
            if (text.IsNull()) return false;
            if (text.StartsWith("§")) return !checkMaxLength || text.Length <= LOCALIZE_MAX_LENGTH;
            return text.Contains(LOCALIZE_BEGIN);
        }

        /// <summary>A 32 bit hash of the text that does not change between runs.</summary>
        public static int GetHashCode32(string s)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in s) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public static string DecodeBase64(string data) { return WebUti.Base64Decode(data); }
        public static string EncodeBase64(this string data) { return WebUti.Base64Encode(data); }
        public static string EncodeBase64(byte[] data) { return Convert.ToBase64String(data); }
        public static byte[] DecodeBase64ToBytes(this string data) { return Convert.FromBase64String(data); }

        /// <summary>The first match of the pattern, or null.</summary>
        public static Match Match(this string text, string pattern)
        {
            var match = Regex.Match(text, pattern);
            return match.Success ? match : null;
        }

        /// <summary>A regular expression for a wildcard pattern with * and ?.</summary>
        public static string WildcardToRegex(this string pattern)
        {
            return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }

        public static int ToInt(this string s, int def = 0)
        {
            int v;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
        }

        public static long ToLong(this string s, long def = 0)
        {
            long v;
            return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : def;
        }

        public static double ToDoubleUSA(this string s, double def = 0)
        {
            double v;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : def;
        }
    }
}
