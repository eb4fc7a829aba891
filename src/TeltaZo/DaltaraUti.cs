/*
 * Static helpers used across the program: file reading, Italian tax-code checks, string building,
 * phone validation, resource loading, enum attribute lookup, native DLL search setup, and small
 * extension methods on lists, stacks, points, nullables and exceptions. The methods are
 * independent of one another and share only the lazily created Random and the constants passed to
 * the native imports. Null tests and culture formatting are delegated to StringUti and CultureUti.
 * InitDynamicDllLoad sets the search flags that make folders registered through AddDllSearchFolder
 * part of later native library searches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using System.IO;
using System.Drawing;
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Data.SqlTypes;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
namespace TeltaZo {
	public static class DaltaraUti {
		/// <summary>
		/// Passed to SetDefaultDllDirectories, this flag limits later native library searches to
		/// the application directory, the system directory and folders added with AddDllDirectory.
		/// </summary>
		const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS=0x1000;
		const int OS_ANYSERVER=29;

		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto, EntryPoint="SetDefaultDllDirectories")]
		static extern bool SetDefaultDllDirectories(uint DirectoryFlags);

		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode, EntryPoint="AddDllDirectory")]
		static extern int AddDllDirectory(string NewDirectory);

		/// <summary>
		/// Imported by ordinal rather than by name; isWindowsServer is its only caller here.
		/// </summary>
		[DllImport("shlwapi.dll", SetLastError=true, EntryPoint="#437")]
		static extern bool IsOS([System.Runtime.InteropServices.In]int os);
		static Random _rand;
		/// <summary>Random number generator</summary>
		public static Random rand {
			get {
				// Created on first access and then shared by every caller; because it is seeded
				// from the tick count, two instances made in the same tick produce the same
				// sequence.
				if(_rand==null) _rand=new Random(Environment.TickCount);
				return _rand;
			}
		}
		/// <summary>Reads the file as a long string with line endings</summary>
		public static string ReadFile(string Filename) {
			if(!File.Exists(Filename)) {
				return null;
			}
			StreamReader myStreamReader=File.OpenText(Filename);
			string Buffer="", Riga=null;
			using(myStreamReader)
				while((Riga=myStreamReader.ReadLine())!=null) {
					// ReadLine strips whatever ending each line had, so every line, including a
					// last one without a terminator, gets Environment.NewLine: "a\nb" comes back
					// as "a", NewLine, "b", NewLine. An empty file gives an empty string and a
					// missing file gives null.
					Buffer+=Riga+Environment.NewLine;
				}
			return Buffer;
		}
		/// <summary>Reads the file and checks for '=' in each row, add the content of the left side as "key" and the remaining part as "value"</summary>
		public static System.Collections.Specialized.NameValueCollection ReadKeyValue(string Filename) {
			System.Collections.Specialized.NameValueCollection Ris=null;
			if(!File.Exists(Filename)) {
				return Ris;
			}
			Ris=new System.Collections.Specialized.NameValueCollection();
			StreamReader myStreamReader=File.OpenText(Filename);
			string Riga=null;
			using(myStreamReader)
				while((Riga=myStreamReader.ReadLine())!=null) {
					// Only the first '=' splits the line: "url=a=b" gives key "url" and value
					// "a=b". Lines without '=' are skipped, and neither side is trimmed.
					int pos=Riga.IndexOf('=');
					if(pos>=0) {
						string key=Riga.Substring(0,pos);
						string vl=Riga.Substring(pos+1);
						// Add keeps repeated keys; reading such a key through the collection's
						// indexer returns the values joined by commas.
						Ris.Add(key,vl);
					}
				}
			return Ris;
		}
		/// <summary>Checks the code of a italy company</summary>
		public static bool PIVA_IsValid(string sz_Codice) {
			// Metodo di validazione della partita IVA italiana (ritorna TRUE se valida)
			int i;
			int iSomma=0;
			int iNumero=0;
			int iCifra=0;

			// Null input throws here, and only 11-character strings continue.
			if(sz_Codice.Length!=11) {
				return false;
			}

			// NumberStyles.None accepts digits only, so signs, spaces and separators fail the
			// parse.
			if(!double.TryParse(sz_Codice,System.Globalization.NumberStyles.None,System.Globalization.NumberFormatInfo.InvariantInfo,out double dummy)) {
				return false;
			}
			else if(dummy<0.0) {
				return false;
			}

			// Each pass handles a pair of digits and covers the first ten. The first digit of the
			// pair is added as is. The second is doubled and its digit sum added, computed as
			// floor(d/5) + (2d)%10; for example, 7 gives 1 + 4 = 5, the digit sum of 14.
			for(i=0; i<9; i+=2) { //i=0,2,4,6,8 -> 1,3,5,7,9
				iNumero=Int32.Parse(sz_Codice[i].ToString());
				iSomma=iSomma+iNumero;
				iNumero=Int32.Parse(sz_Codice[i+1].ToString());
				iSomma=iSomma+(int)(Math.Floor((double)iNumero/5.0)+(iNumero<<1)%10);
			}

			// The check digit brings the total up to a multiple of 10: a sum of 43 expects 7,
			// while a sum of 40 gives 10, which becomes 0.
			iCifra=10-(iSomma%10);
			if(iCifra==10) { iCifra=0; }
			iNumero=Int32.Parse(sz_Codice[10].ToString());

			if(iCifra==iNumero) {
				return true;
			}
			return false;

		}  // PIVA_IsValid


		/// <summary>Fiscal code check for italy people</summary>
		public static bool CFisc_IsValid(string sCFiscale) {
			// Metodo di validazione del codice fiscale
			bool Completo=true;					// Applica solo alcuni checks
			// Upper-casing lets lowercase input pass the pattern and the table lookups below.
			string myCF=sCFiscale.ToUpper();
			const string sOmocodici="LMNPQRSTUV";	// Caratteri Omocodici	
			const string sPariDispari="ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";	// A digit counts as the letter at its place
			const string sDispari="BAKPLCQDREVOSFTGUHMINJWZYX";
			const string sPari="ABCDEFGHIJKLMNOPQRSTUVWXYZ";
			// The pattern allows only 16 characters, so the indexes used below, up to 15, always
			// exist once it matches.
			const string sRegex="^[A-Z]{6}[0-9LMNPQRSTUV]{2}[ABCDEHLMPRST][0-9LMNPQRSTUV]{2}[A-Z][0-9LMNPQRSTUV]{3}[A-Z]$";

			if(!Regex.Match(myCF,sRegex).Success) return false;

			if(!Completo)return true;

			int iSomma=0;
			// Characters at odd indexes 1 to 13 score their position in sPariDispari modulo 26, so
			// letters score A=0 through Z=25 and digits score their own value: 'C' scores 2 and
			// '5' scores 31%26=5.
			for(int i=1; i<=13; i+=2) {
				iSomma=iSomma+sPariDispari.IndexOf(myCF[i])%26;
			}
			// Characters at even indexes 0 to 14 are first reduced the same way to a letter of
			// sPari, then score the index of that letter in sDispari.
			for(int i=0; i<=14; i+=2) {
				iSomma=iSomma+sDispari.IndexOf(sPari[sPariDispari.IndexOf(myCF[i])%26]);
			}
			// The total modulo 26 must equal the last letter's offset from 'A': a total of 53
			// leaves 1 and expects 'B'.
			if(iSomma%26!=myCF[15]-65) {
				return false;
			}
			return true;
		} //CFisc_valido




		/// <summary>Normalize an input string in a certain character set</summary>
		public static string NormalizeFieldText(string s) {
			// Only single quotes are replaced, by backticks; null input throws.
			return s.Replace("'","`");
		}

		/// <summary>Concatenate two strings adding separator</summary>
		public static string Concatenate(string s1,string s2,string Separator) {
			string res="";
			if(s1!=null) {
				if(s1.Length>0) res+=s1;
			}
			if(s2!=null) {
				if(s2.Length>0) {
					// The separator is added only when both parts are non-empty: ("a","b","-")
					// gives "a-b", while (null,"b","-") and ("","b","-") both give "b".
					if(res.Length>0) res+=Separator;
					res+=s2;
				}
			}
			return res;
		}
		/// <summary>Append to string with a prefix</summary>
		public static void AppendString(ref string Text,string Prefix,string Add) {
			// Passing null as PrefixFirst means the first append adds no prefix: starting from
			// null, adding "x" and then "y" with ", " gives "x, y".
			AppendString(ref Text,null,Prefix,Add);
		}
		/// <summary>Append to string with two prexif, first or next</summary>
		public static void AppendString(ref string Text,string PrefixFirst,string PrefixNext,string Add) {
			// A null or empty addition leaves Text untouched, even when Text is null.
			if(Add==null || Add.Length==0) return;
			if(Text==null) Text=string.Empty;
			Text=Text+(Text.Length>0 ? PrefixNext:PrefixFirst);
			Text=Text+Add;
		}
		/// <summary>Append to string with a formatted time</summary>
		public static void AppendString(ref string Text,string Prefix,DateTime Add,string Format) {
			// A zero-tick value, the default DateTime, counts as no date and appends nothing.
			if(Add.Ticks==0) return;
			AppendString(ref Text,Prefix,Add.ToString(Format));
		}
		/// <summary>Set the culture information to North America to get correct conversion between string and numbers</summary>
		public static void ForceNumericFormat() {
			CultureInfo culture;
			// Working on a clone changes only the separators and the currency symbol, so date
			// formats and names stay as they were; only the calling thread is affected.
			culture=(CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			culture.NumberFormat.NumberDecimalSeparator=".";
			culture.NumberFormat.NumberGroupSeparator=",";
			culture.NumberFormat.CurrencyDecimalSeparator=".";
			culture.NumberFormat.CurrencyGroupSeparator=",";
			culture.NumberFormat.CurrencySymbol="";
			Thread.CurrentThread.CurrentCulture=culture;
		}

		[Obsolete("Usa CultureUti")]
		static public CultureInfo ciItalian=>CultureUti.ciItalian;
		[Obsolete("Usa CultureUti")]
		static public CultureInfo ciUSA=>CultureUti.ciUSA;
		[Obsolete("Usa CultureUti")]
		static public CultureInfo ciGB=>CultureUti.ciGB;

		/// <summary>Converte la data in testo "Oggi, Ieri, Fra 5 giorni" eccetera.</summary>
		public static string DateDiffToString(DateTime dt) {
			string ris=string.Empty;
			// Day counts use calendar dates and ignore the time of day, so a date two days ahead
			// gives "Fra 2 giorni". Because the future test uses the date two minutes from now,
			// tomorrow's dates fall to "Oggi" in the last two minutes before midnight.
			if(dt.Date>DateTime.Now.AddMinutes(2).Date) {
				ris+=@"Fra "+((int)(dt.Date-DateTime.Today).TotalDays).ToString()+@" giorni";
			}
			else if(dt.Date<DateTime.Today) {
				ris+=((int)(DateTime.Today-dt.Date).TotalDays).ToString()+@" giorni fa";
			}
			else ris+=@"Oggi";
			return ris;
		}

		/// <summary>Checks if a type has a interface</summary>
		public static bool HasInterface(this System.Type type,System.Type interfacetype) {
			// Matching uses exact type equality, so an open generic interface such as IList<>
			// never matches the closed one a type implements.
			foreach(System.Type t in type.GetInterfaces()) {
				if(t==interfacetype) return true;
			}
			return false;
		}

		/// <summary>Generate password with alphanumeric characters</summary>
		public static string GenerateRandomCode(int Length=10) {
			string ris=string.Empty;
			using(var rng=RandomNumberGenerator.Create()) {
				var buffer=new byte[4];
				for(int i=0; i<Length; i++) {
					rng.GetBytes(buffer);
					// Each character takes four fresh cryptographic random bytes, reduced modulo
					// 36 to pick from A–Z and 0–9. A Length of zero or less returns an empty
					// string.
					ris+=@"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[(int)(BitConverter.ToUInt32(buffer,0)%(uint)@"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Length)];
				}
			}
			return ris;
		}
		/// <summary>Returns the first string unless it's a null, otherwise it returns the second string </summary>
		public static string Or(this string s1,string s2) {
			// The choice rests entirely on StringUti.IsNull: whatever it treats as null falls back
			// to s2.
			if(StringUti.IsNull(s1)) return s2;
			return s1;
		}
		/// <summary>Convert a size num of bytes in a string using GB,MB,KB,Bytes as scale factors</summary>
		public static string SizeToString(int Size) {
			// The thresholds are binary multiples, and the largest still fits in int. For example,
			// 1536 passes 1.5 to the KB branch, and negative sizes are reported in Bytes.
			if(Size<1024) return Size.ToString()+" Bytes";
			if(Size<1024*1024) return CultureUti.ToStringUSA((Size/(decimal)1024),1,false)+" KB";
			if(Size<1024*1024*1024) return CultureUti.ToStringUSA((Size/(decimal)1024)/1024,1,false)+" MB";
			return CultureUti.ToStringUSA((Size/(decimal)1024)/1024/1024,1,false)+" GB";
		}
		/// <summary>controllo validitÃ  numero telefono in formato internazionale, min 6-max 19 cifre</summary>
		public static bool ValidateFixedPhone(string Phone) {
			// The number may start with up to four groups, each a plus sign or a run of zeros,
			// followed by 6 to 19 digits: "+39061234567" passes and "12345" fails. Null input
			// throws at Trim.
			string TelephoneRegex="^(\\+|(?>0+)){0,4}\\d{6,19}$";

			if(!Regex.Match(Phone.Trim(),TelephoneRegex,RegexOptions.IgnoreCase).Success) {
				return false;
			}
			return true;
		}
		/// <summary>controllo validitÃ  numero telefono mobile in formato internazionale</summary>
		public static bool ValidateMobilePhone(string Phone) {
			// Here a leading plus or run of zeros is required, followed by 7 to 20 digits:
			// "+393331234567" passes and "3331234567" does not.
			string TelephoneRegex="^(\\+|0+)[0-9]\\d{6,19}$";

			if(!Regex.Match(Phone.Trim(),TelephoneRegex,RegexOptions.IgnoreCase).Success) {
				return false;
			}
			return true;
		}
		public static bool ValidatePhone(string Phone) {

			// At most one leading plus or zero is allowed, followed by 6 to 19 digits.
			string TelephoneRegex="^((\\+|0)\\d{6,19}|\\d{6,19})$";

			if(!Regex.Match(Phone.Trim(),TelephoneRegex,RegexOptions.IgnoreCase).Success){
				return false;
			}
			return true;
		}

		public static bool Is(this object o,Type t) {
			// Interfaces go through HasInterface, so only exact interface types match; other types
			// use IsInstanceOfType, which also accepts subclasses.
			if(t.IsInterface) return HasInterface(o.GetType(),t);
			return t.IsInstanceOfType(o);
		}

		public static void Resize<T>(this List<T> list,int sz) {
			int c=list.Count;
			// Shrinking drops items from the end. Growing raises Capacity once and then pads with
			// default(T), which is null for reference types.
			if(sz<c) list.RemoveRange(sz,c-sz);
			else if(sz>c) {
				if(sz>list.Capacity)
					list.Capacity=sz;
				list.AddRange(Enumerable.Repeat(default(T),sz-c));
			}
		}

		public static T GetRight<T>(this List<T> list, int index) {
			// Counting starts from the end: index 0 is the last item, index 1 the one before it.
			return list[list.Count-1-index];
		}

		public static T PeekSecure<T>(this Stack<T> list) where T:class {
			// An empty stack yields null instead of the exception Peek would throw.
			if(list.Count==0) return null;
			return list.Peek();
		}
		public static object Param(this System.Enum enumeration,string key) {
			// The member is looked up by the value's name, so a combined flags value or an
			// undefined number finds no member and the method returns null.
			var membs=enumeration.GetType().GetMember(enumeration.ToString());
			if(membs!=null) {
				if(membs.Length>0) {
					// ParamsAttribute entries are searched before single ParamAttribute key/value
					// pairs, and the first match wins.
					var atts=membs[0].GetCustomAttributes(typeof(ParamsAttribute),false);
					if(atts!=null && atts.Length>0) {
						foreach(ParamsAttribute at in atts) if(at!=null) {
							if(at.HasParam(key)) return at[key];
						}
					}
					atts=membs[0].GetCustomAttributes(typeof(ParamAttribute),false);
					if(atts!=null && atts.Length>0) {
						foreach(ParamAttribute at in atts) if(at!=null) {
							if(at.key==key) return at.value;
						}
					}
				}
			}
			return null;
		}
		public static T Param<T>(this System.Enum enumeration,string key,T _default=default) {
			var membs=enumeration.GetType().GetMember(enumeration.ToString());
			if(membs!=null) {
				if(membs.Length>0) {
					var atts=membs[0].GetCustomAttributes(typeof(ParamsAttribute),false);
					if(atts!=null && atts.Length>0) {
						foreach(ParamsAttribute at in atts) if(at!=null) {
							if(at.HasParam(key)) {
								var obj=at[key];
								// A value of the wrong type is skipped rather than converted, and
								// the search continues, ending in _default if nothing fits.
								if(obj is T) return(T)obj;
							}
						}
					}
					atts=membs[0].GetCustomAttributes(typeof(ParamAttribute),false);
					if(atts!=null && atts.Length>0) {
						foreach(ParamAttribute at in atts) if(at!=null) {
							if(at.key==key) {
								var obj=at.value;
								if(obj is T) return(T)obj;
							}
						}
					}
				}
			}
			return _default;
		}

		public static T Param<T>(this System.Reflection.MemberInfo mi,string key,T _default=default) {
			var atts=mi.GetCustomAttributes(typeof(ParamsAttribute),false);
			if(atts!=null && atts.Length>0) {
				foreach(ParamsAttribute at in atts) if(at!=null) {
						if(at.HasParam(key)) {
							var obj=at[key];
							if(obj is T) return(T)obj;
						}
					}
			}
			atts=mi.GetCustomAttributes(typeof(ParamAttribute),false);
			if(atts!=null && atts.Length>0) {
				foreach(ParamAttribute at in atts) if(at!=null) {
						if(at.key==key) {
							var obj=at.value;
							if(obj is T) return(T)obj;
						}
					}
			}
			return _default;
		}

		public static Point Clone(this Point p) {
			return new Point(p.X, p.Y);
		}
		public static Point Inverted(this Point p) {
			return new Point(-p.X, -p.Y);
		}
		public static Point Sum(this Point p1, Point p2) {
			return new Point(p1.X+p2.X, p1.Y+p2.Y);
		}


		public static bool isDebug {
			// This is true only when the AppDomain's friendly name ends in ".vshost.exe"; no build
			// setting is consulted.
			get{ return System.AppDomain.CurrentDomain.FriendlyName.EndsWith(".vshost.exe"); }
		}

		public static string ReadStringResource(this Assembly asm,string name) {
			// Backslashes become dots so that a folder-style path matches manifest resource names.
			name=name.Replace('\\','.');
			string ris=null;
			using(var stream=asm.GetManifestResourceStream(name)) {
				if(stream!=null)
					using(var reader = new StreamReader(stream))
						ris=reader.ReadToEnd();
				else {
					// When no manifest resource matches, the name is split at its last dot into a
					// resource base name and a key: "App.Strings.Title" reads key "Title" from
					// "App.Strings". A name with no dot returns null.
					var i=name.LastIndexOf('.');
					if(i>=0) {
						var resfile=name.Substring(0,i);
						var key=name.Substring(i+1);
						var mgr=new System.Resources.ResourceManager(resfile,asm);
						if(mgr!=null) {
							ris=mgr.GetString(key);
						}
					}
				}
			}
			return ris;
		}

		public static byte[] ReadBytesResource(this Assembly asm,string name) {
			name=name.Replace('\\','.');
			byte[] ris = null;
			using(var stream=asm.GetManifestResourceStream(name)) {
				if(stream!=null)
					using(var ms= new MemoryStream()) {
						// This resolves to Stream's own CopyTo, because an instance method takes
						// precedence over the StreamUti extension.
						stream.CopyTo(ms);
						ris=ms.ToArray();
					}
				else {
					var i=name.LastIndexOf('.');
					if(i>=0) {
						var resfile=name.Substring(0,i);
						var key=name.Substring(i+1);
						var mgr=new System.Resources.ResourceManager(resfile,asm);
						if(mgr!=null) {
							using(var ms= new MemoryStream()) {
								var resourceStream=mgr.GetStream(key);
								resourceStream.CopyTo(ms);
								ris=ms.ToArray();
							}
						}
					}
				}
			}
			return ris;
		}

		public static double Next(this Random random ,double min ,double max) {
			// NextDouble's [0,1) range is scaled into [min,max): with 2 and 5, a draw of 0.5 gives
			// 3.5.
			return( random.NextDouble()*(max-min))+min;
		}
		public static float Next(this Random random, float min, float max) {
			return (float)Next(random,(double)min,(double)max);
		}

		public static bool Value(this bool? value,bool defaultValue=false) {
			if(value==null) return defaultValue;
			return value.Value;
		}
		/// <summary>
		/// A null maps by default to int.MaxValue here, and to NaN in the double overload, rather
		/// than to zero.
		/// </summary>
		public static int Value(this int? value,int defaultValue=int.MaxValue) {
			if(value==null) return defaultValue;
			return value.Value;
		}
		public static double Value(this double? value,double defaultValue=double.NaN) {
			if(value==null) return defaultValue;
			return value.Value;
		}

		public static void InitDynamicDllLoad() {
			// This call must come first, because it turns on searching the directories that
			// AddDllDirectory registers. The return values of both native calls are ignored.
			SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
			var appBase= AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

			string loaderFolder;
			// The loader subfolder matches the process bitness, so a 32-bit process searches only
			// the x86 folder.
			if(!Environment.Is64BitProcess) {
				loaderFolder = @"dll_loader\x86";
			}
			else {
				loaderFolder = @"dll_loader\x64";
			}
			AddDllDirectory(Path.Combine(appBase,loaderFolder));
		}
		public static void AddDllSearchFolder(string path) {
			AddDllDirectory(path);
		}
		public static Exception InnerestException(this Exception exception) {
			// The chain of InnerException is followed recursively to its deepest entry; an
			// exception with no inner exception returns itself.
			return exception.InnerException?.InnerestException()?? exception;
		}

		public static bool isWindowsServer {
			get {
				return IsOS(OS_ANYSERVER);
			}
		}
	}
}
