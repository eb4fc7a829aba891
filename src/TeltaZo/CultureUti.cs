/*
 * Handles culture and localization for the current thread. It caches specific cultures by
 * two-letter code, switches the thread culture, and adds number and currency formatting extensions
 * tied to Italian, US, British or a given culture. Marked keys in text are resolved in turn
 * through string properties of registered objects (found by reflection), the registered
 * LocalizedStrings lists, the DynStrings callback, and finally a static property named by type
 * path. Text can also hold a JSON dictionary of language to value, which JSonToCulture reads and
 * CultureToJSon updates. All lookup sources are shared static state, so objects and lists must be
 * registered before Delocalize can resolve their keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TeltaZo
{
    public static class CultureUti
    {
        /// <summary>
        /// Keeps the target object and the property rather than a copied string, so a lookup reads
        /// the property's value at that moment and later changes to the object show up in
        /// translations.
        /// </summary>
        class PropertyBinding {
            public object  target;
            public PropertyInfo property;
            public PropertyBinding(object target, PropertyInfo property)
            {
                this.target = target;
                this.property = property;
            }
        }


        /// <summary>
        /// Keys are dotted member paths: a string property Title on an object held in field Menu of
        /// the registered object is stored as "Menu.Title". A later registration with the same path
        /// replaces the earlier binding.
        /// </summary>
        static Dictionary<string,PropertyBinding> propertyMap = new Dictionary<string, PropertyBinding>();
        public static void AddStrings(object o)
        {
            // Starts with no prefix, so the top-level string properties of the object are keyed by
            // their bare names.
            RegisterProperties(o);
        }


        /// <summary>
        /// Keyed by the first two characters of the requested code, so "it", "it-IT" and "it-CH"
        /// all share one entry.
        /// </summary>
        static Dictionary<string, CultureInfo> cultures = new Dictionary<string, CultureInfo>();

        public static CultureInfo GetFromTwoIso(string ciCode)
        {
            // Codes shorter than two characters throw; longer codes are cut to two, so "en-GB"
            // yields the specific culture CreateSpecificCulture picks for "en", not en-GB itself.
            if (ciCode.Length < 2) throw new Exception("Invalid culture: " + ciCode);
            ciCode = ciCode.Substring(0, 2);
            if (!cultures.ContainsKey(ciCode))
            {
                // The second check inside the lock keeps two threads from both creating the same
                // entry after both missed the unlocked check.
                lock (cultures) {
                    if (!cultures.ContainsKey(ciCode))
                        cultures[ciCode] = CultureInfo.CreateSpecificCulture(ciCode);
                }
            }

            return cultures[ciCode];
        }

        public static void AddStrings(LocalizedStrings s)
        {
            localizedStrings.Add(s);
        }

        /// <summary>
        /// Searched in registration order, and the first list that returns a non-null translation
        /// wins.
        /// </summary>
        static List<LocalizedStrings> localizedStrings = new List<LocalizedStrings>();
        /// <summary>
        /// Invoked on every lookup that misses the property map and the registered lists, so its
        /// result can change between calls.
        /// </summary>
        public static Func<IEnumerable<LocalizedStrings>> DynStrings;


        const string DefaultFormat = "{0:0.##########}";
        const string ThousandFormat = "{0:#,0.##########}";

        /// <summary>
        /// Recursion goes through class-typed public fields and properties. Only string-typed
        /// properties are bound, and a null value ends that branch.
        /// </summary>
        static void RegisterProperties(object obj, string prefix = null)
        {
            if (obj == null) return;

            foreach (FieldInfo p in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                if (p.FieldType.IsClass)
                    RegisterProperties(p.GetValue(obj), prefix + p.Name + ".");
            }
            foreach (PropertyInfo p in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                if (p.PropertyType == typeof(string))
                    propertyMap[prefix + p.Name] = new PropertyBinding(obj, p);
                else if (p.PropertyType.IsClass)
                    RegisterProperties(p.GetValue(obj,null), prefix + p.Name + ".");
            }
        }


        /// <summary>
        /// Only the calling thread changes. With an it-IT culture, 1234.5 then formats as "1234.5"
        /// instead of "1.234,5", and currency values use the same dot separator with no grouping.
        /// </summary>
        public static void ForceNumericFormat(bool forceCurrencySymbol = false)
        {
            // Cultures taken from the thread can be read-only, and the clone gives a writable copy
            // whose NumberFormat can be changed.
            CultureInfo ci = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo;
            ci.NumberFormat.NumberDecimalSeparator = ".";
            ci.NumberFormat.NumberGroupSeparator = "";
            ci.NumberFormat.CurrencyDecimalSeparator = ".";
            ci.NumberFormat.CurrencyGroupSeparator = "";
            if (forceCurrencySymbol)
                ci.NumberFormat.CurrencySymbol = "€";
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }


        /// <summary>
        /// Passing false for useUserOverride keeps user settings on the machine from changing how
        /// these cultures format numbers.
        /// </summary>
        static readonly CultureInfo       ciItalianCulture = new CultureInfo("it-IT", false);
        public static  CultureInfo ciItalian { get { return ciItalianCulture; } }
        
        static readonly CultureInfo       ciUSACulture = new CultureInfo("en-US", false);
        public static  CultureInfo ciUSA { get { return ciUSACulture; } }
        
        static readonly CultureInfo       ciGBCulture = new CultureInfo("en-GB", false);
        public static  CultureInfo ciGB { get { return ciGBCulture; } }
        
        public static  CultureInfo ciInvariant { get { return CultureInfo.InvariantCulture; } }


        /// <summary>
        /// The pattern is "0." followed by the number of zeros in decimals. With decimals 2,
        /// 3.14159 gives "3.14". With useThousand it becomes "#,0.00", so 1234.5 gives "1,234.50"
        /// under en-US. The thread's current culture supplies the separators.
        /// </summary>
        public static string ToString(this decimal v, int decimals, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', decimals)); }
        public static string ToString(this double  v, int decimals, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', decimals)); }
        public static string ToString(this float   v, int decimals, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', decimals)); }

        /// <summary>
        /// Always shows at least one decimal, then up to a long run of optional digits plus
        /// decimals more. Under en-US, 1234 gives "1,234.0" and 0.125 gives "0.125".
        /// </summary>
        public static string ToStringMax(this double v, int decimals) { return v.ToString("#,0.0#####################################################" + new string('#', decimals)); }


        public static string ToStringMaxUSA(this double v, int decimals) { return v.ToString("#,0.0#####################################################" + new string('#', decimals), ciUSA); }
        /// <summary>
        /// Currency with two decimals in en-US, so 5m gives "$5.00".
        /// </summary>
        public static string ToCurrencyUSA(this decimal v) { return v.ToString("C2", ciUSA); }

        public static string ToStringUSA(this double v, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', @decimal), ciUSA); }
        /// <summary>
        /// Without a decimals count, the default ToString under en-US is used, which has a dot
        /// decimal separator and no grouping.
        /// </summary>
        public static string ToStringUSA(this double v, bool useThousand = false) { return v.ToString(ciUSA); }
        public static string ToStringUSA(this  float v, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', @decimal), ciUSA); }
        public static string ToStringUSA(this  float v, bool useThousand = false) { return v.ToString(ciUSA); }
        public static string ToStringUSA(this decimal v, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', @decimal), ciUSA); }
        public static string ToStringUSA(this decimal v, bool useThousand = false) { return v.ToString(ciUSA); }
         

        public static string ToCurrencyIT(this decimal v) { return v.ToString("C2", ciItalian); }

        public static string ToStringIT(this double v, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', @decimal), ciItalian); }
        /// <summary>
        /// Shows up to ten decimals and drops trailing zeros. Under Italian 2.50 gives "2,5", and
        /// with useThousand 1234.5 gives "1.234,5".
        /// </summary>
        public static string ToStringIT(this double v, bool useThousand = false) { return string.Format(ciItalian, useThousand ? "{0:#,##0.##########}" : "{0:0.##########}", v); }
        public static string ToStringIT(this  float v, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', @decimal), ciItalian); }
        public static string ToStringIT(this  float v, bool useThousand = false) { return string.Format(ciItalian, useThousand ? "{0:#,##0.##########}" : "{0:0.##########}", v); }
        public static string ToStringIT(this decimal v, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', @decimal), ciItalian); }
        public static string ToStringIT(this decimal v, bool useThousand = false) { return string.Format(ciItalian, useThousand ? "{0:#,##0.##########}" : "{0:0.##########}", v); }

        /// <summary>
        /// Same as the fixed-culture currency helpers, but the caller picks the culture.
        /// </summary>
        public static string ToCurrency(this decimal v, CultureInfo ci) { return v.ToString("C2", ci); }

        public static string ToString(this double v, CultureInfo ci, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0." ) + new string('0', @decimal), ci); }
        public static string ToString(this double v, CultureInfo ci, bool useThousand = false) { return string.Format(ci, useThousand ? "{0:#,##0.##########}" : "{0:0.##########}", v); }
        public static string ToString(this  float v, CultureInfo ci, int @decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0." ) + new string('0', @decimal), ci); }
        public static string ToString(this  float v, CultureInfo ci, bool useThousand = false) { return string.Format(ci, useThousand ? "{0:#,##0.##########}" : "{0:0.##########}", v); }
        public static string ToString(this decimal v, CultureInfo ci, int Decimal, bool useThousand = false) { return v.ToString((useThousand ? "#,0." : "0.") + new string('0', Decimal), ci); }
        public static string ToString(this decimal v, CultureInfo ci, bool useThousand = false) { return string.Format(ci, useThousand ? "{0:#,##0.##########}" : "{0:0.##########}", v); }

        /// <summary>
        /// Default en-US formatting, so 0.5 gives "0.5" whatever the thread culture is, which
        /// matches JavaScript number literals.
        /// </summary>
        public static string ToJS(this float value)   { return value.ToStringUSA(false); }
        public static string ToJS(this double value)  { return value.ToStringUSA(false); }
        public static string ToJS(this decimal value) { return value.ToStringUSA(false); }


        /// <summary>
        /// Read live from the current thread, so each thread sees its own culture and any
        /// SetCulture call is reflected at once.
        /// </summary>
        static CultureInfo threadCulture { get { return Thread.CurrentThread.CurrentCulture; } }
        
        public static CultureInfo  current   { get { return threadCulture; } }
        public static string       name      { get { return current.TwoLetterISOLanguageName.ToLower(); } }
        public static string       fullName  { get { return current.Name; } }
        public static string TwoLetterISOLanguageName
        {
            get { return current.TwoLetterISOLanguageName.ToLower(); }
            set
            { 
                // The comparison is against the lowercased current code while value is used as
                // given, so "IT" under an Italian culture still goes through SetCulture, which
                // resolves the same cached culture.
                if (TwoLetterISOLanguageName == value) return; 
                SetCulture(value); 
            }
        }



        /// <summary>
        /// A code that StringUti.IsNull reports as null leaves the culture unchanged. Otherwise the
        /// culture comes from the cache keyed by the code's first two letters.
        /// </summary>
        public static void SetCulture(string culture) { if (StringUti.IsNull(culture) ) return; SetCulture(GetFromTwoIso(culture)); }
        public static void SetCulture(CultureInfo ci) 
        {
            if (ci == null) return;
            // Setting both the formatting culture and the UI culture keeps number formats and
            // resource lookups in the same language.
            Thread.CurrentThread.CurrentCulture   = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }



        /// <summary>
        /// Text starting with "{" is read as a string dictionary, each value is HTML-encoded with
        /// the caller's replaceCR, and the dictionary is written back. If reading fails, the whole
        /// string is encoded with replaceCR set to true regardless of the argument.
        /// </summary>
        public static string JSonEncodeHtml(string field, bool replaceCR = false)
        {
            if (!StringUti.IsNull(field))
            {
                // Controllo se il dato è un dizionario in formato JSON
                if (field.StartsWith("{"))
                {
                    try
                    {
                        Dictionary<string, string> lst = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> kvp in SerializeJSonReader.ReadFromString<Dictionary<string, string>>(field))
                            lst[kvp.Key] = StringUti.EncodeHtml(kvp.Value, replaceCR);
                        return SerializeJSonWriter.WriteToString(lst, false, false);
                    }
                    catch
                    {
                    }
                }
                return StringUti.EncodeHtml(field, true);
            }
            return field;
        }



        public static string JSonToCulture(this string field) { return JSonToCulture(current, field); }
        /// <summary>
        /// For {"it":"Ciao","en":"Hi"}, an en-US culture gets "Hi". A de-DE culture gets the value
        /// of the first key the dictionary enumerates, here "Ciao". An empty dictionary gives an
        /// empty string. Any exception while reading or picking leaves field unchanged.
        /// </summary>
        public static string JSonToCulture(CultureInfo ci, string field)
        {
            if (!StringUti.IsNull(field))
            {
                // Controllo se il dato è un dizionario in formato JSON
                if (field.StartsWith("{"))
                {
                    try
                    {
                        Dictionary<string, string> lst = SerializeJSonReader.ReadFromString<Dictionary<string, string>>(field);
                        if (lst != null)
                        {
                            if(lst.Count == 0)
                                return string.Empty;
                        }
                        // Controllo se il campo ha, come chiave, la lingua richiesta
                        // Se la lingua richiesta non è presente, prendiamo la prima disponibile
                        // Segue il formato "LINGUA":"VALORE"
                        if (lst.ContainsKey(ci.TwoLetterISOLanguageName))
                            field = lst[ci.TwoLetterISOLanguageName];
                        else
                            field = lst[lst.Keys.First()];
                    }
                    catch
                    {
                    }
                }
            }
            return field;
        }
        public static string CultureToJSon(string field, string text) { return CultureToJSon(current, field, text); }
        /// <summary>
        /// The result starts from the dictionary read from field, or from an empty one if field is
        /// empty, not JSON or fails to parse, so plain text in field is dropped. Text is stored
        /// under the culture's two-letter key and replaces any value already there. For example, a
        /// plain field with text "Ciao" under Italian gives a dictionary holding only it → Ciao.
        /// Empty text returns the dictionary without changes.
        /// </summary>
        public static string CultureToJSon(CultureInfo ci, string field, string text)
        {
            Dictionary<string, string> lst = null;
            if (!StringUti.IsNull(field))
            {
                // Controllo se il dato è un dizionario in formato JSON
                if (field.StartsWith("{"))
                {
                    try
                    {
                        lst = SerializeJSonReader.ReadFromString<Dictionary<string, string>>(field);
                    }
                    catch
                    {
                    }
                }
            }
            if(lst == null)
                lst = new Dictionary<string, string>();
            if(!StringUti.IsNull(text))
                lst[ci.TwoLetterISOLanguageName] = text;
            return SerializeJSonWriter.WriteToString(lst, false, false);
        }


        /// <summary>
        /// The first character is dropped and the begin and end markers are removed to build the
        /// key. The key is tried against bound properties, then the registered lists, then
        /// DynStrings. If all miss, the text is read as a type path plus a static property name.
        /// Any miss on that last path returns the original text unchanged.
        /// </summary>
        public static string DelocalizeSingle(string text)
        {
            string key = text.Substring(1).Replace(StringUti.LOCALIZE_BEGIN, "").Replace(StringUti.LOCALIZE_END, "");

            PropertyBinding binding;
            if (propertyMap.ContainsKey(key))
            {
                binding = propertyMap[key];
                // The property is read now, so the result reflects the bound object's current
                // state.
                return binding.property.GetValue(binding.target, null) as string;
            }

            foreach (LocalizedStrings v in localizedStrings)
            {
                string ls = v.Translate(key);
                if (ls != null) return ls;
            }

            if (DynStrings != null)
                foreach (LocalizedStrings v in DynStrings())
                {
                    string ls = v.Translate(key);
                    if (ls != null) return ls;
                }

            
            int ib = text.LastIndexOf('.');
            if (ib < 0) return text;

            int c  = text.IndexOf('|');
            if (ib < 0) return text;


            // For "§Ns.Type.Prop", the part between the first character and the last dot,
            // "Ns.Type", names the type, and "Prop" names a public static property.
            Type   t     = ReflectUti.FindType(text.Substring(1, ib - 1));
            if (t == null) return text;

            string n     = text.Substring(ib + 1);
            PropertyInfo m = t.GetProperty(n, BindingFlags.Public | BindingFlags.Static);
            if (m == null) return text; 

            // Called with an empty index array because the property is read as a non-indexed
            // static property.
            object value = m.GetValue(null, new object[] { });
            if (value == null) return text;

            return value.ToString();
        }

        [Obsolete("Usa Delocalize")]
        public static string DeLocalize(this string text, bool checkMaxLength = true) { return Delocalize(text, checkMaxLength, false); }

        /// <summary>
        /// The steps run in order: an empty check, replacing a leading "#" with prefixDefault,
        /// optional JSON handling, a localization check, whole-text "§" keys, and finally a scan
        /// that resolves each embedded marked segment while copying the text between them.
        /// </summary>
        public static string Delocalize(this string text, bool checkMaxLength = true, bool useJson = true, string prefixDefault = null)
        {
            if (StringUti.IsNull(text)) return text;


            if (prefixDefault != null)
            {
                if (text.StartsWith("#"))
                    text = prefixDefault + text.Substring(1);
            }

            if (useJson)
            {
                // Only flat JSON is tried: no further "{" after the first character and a colon
                // somewhere after it. {"it":"Ciao"} qualifies, while a nested object is left to
                // the later steps as plain text.
                if (text.StartsWith("{") && text.EndsWith("}") )
                {
                    if ( text.IndexOf('{', 1) < 0 && text.IndexOf(':', 1) > 0 )
                    {
                        try
                        {
                            return JSonToCulture(text);
                        }
                        catch
                        {
                        }
                    }
                }
                // A leading "=" forces the rest to be read as JSON without the flatness test. Read
                // errors are absorbed inside JSonToCulture, which then returns the text without
                // the "=".
                if (text.StartsWith("=") && text.EndsWith("}"))
                {
                    return JSonToCulture(text.Substring(1));
                }
            }

            if (!StringUti.IsLocalized(text, checkMaxLength)) return text;
            if (text.StartsWith("§"))  return DelocalizeSingle(text);

            StringBuilder bt = new StringBuilder();
            int i = 0, ix;
            // The search offsets ix + 2 and endIndex + 2 each step over two characters per marker.
            // Text between segments is copied verbatim, and the segment from one character after
            // the begin position up to the end marker goes to DelocalizeSingle, which drops its
            // first character in turn.
            while ((ix = text.IndexOf(StringUti.LOCALIZE_BEGIN, i)) >= 0)
            {
                int endIndex = text.IndexOf(StringUti.LOCALIZE_END, ix + 2);
                // A begin marker without an end marker, when it is not at position 0, stops the
                // scan: the remaining text from i + 1 is appended, and i = -1 keeps the tail from
                // being appended a second time.
                if (ix != 0 && endIndex < 0) { bt.Append(text.Substring(i + 1)); i = -1; break; }

                if (ix > i) bt.Append(text.Substring(i, ix - i));
                bt.Append(DelocalizeSingle(text.Substring(ix + 1, endIndex - ix - 1)));
                i = endIndex + 2;
            }

            if (i >= 0) bt.Append(text.Substring(i));
            return bt.ToString();
        }
        

        /// <summary>
        /// Skips the maximum-length check and JSON reading, so longer text is still scanned for
        /// markers.
        /// </summary>
        public static string DelocalizeLong(this string text)   { return Delocalize(text, false, false); }


       

        /// <summary>
        /// Inserts the current two-letter language code before the extension and uses that file
        /// only if it exists. "docs/help.html" under Italian becomes "docs/helpit.html" when that
        /// file is present and otherwise stays as given.
        /// </summary>
        public static string FilenameLocalize(string filename)
        {
            if (StringUti.IsNull(filename)) return filename;

            string path  = Path.GetDirectoryName(filename);
            string fname = Path.GetFileNameWithoutExtension(filename);
            string ext   = Path.GetExtension(filename);

            string LocalizedFileName = Path.Combine(path, fname) + current.TwoLetterISOLanguageName + ext;
            if (File.Exists(LocalizedFileName))
                filename = LocalizedFileName;
            return filename;
        }


    }

    /// <summary>
    /// A marker attribute with no data; applying it to a member is all the information it carries.
    /// </summary>
    public class IgnoreLocalizationAttribute : Attribute
    {
        public IgnoreLocalizationAttribute() { }
    }
}
