/*
 * Static helpers for text, colour, mail, FTP, HTTP and script work. Most methods stand alone,
 * building a fresh FtpWebRequest, HttpWebRequest, SmtpClient or registry lookup per call; the
 * overloads that take a host and port only compose a URL and delegate to the URL-based version.
 * The one piece of shared state is the HEAD-result cache (lengthCache guarded by lengthCacheLock),
 * which FileLength fills and which FileExists and DownloadFile read through it. HTTP reads and
 * writes mostly turn any failure into a null or false result unless the caller passes the flag
 * that rethrows. The nested RangeWebClient lets ReadHtml ask for a byte range through a plain
 * WebClient download.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using Microsoft.Win32;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Net.Mime;
using System.Data.Common;
using System.Collections.Specialized;
using System.Threading;
using System.Reflection;
using System.Net.Sockets;

namespace TeltaZo
{
  public static partial class WebUti
  {
    /// <summary>
    /// Delegates to the three-argument TrimHtml, with "..." as the text appended after a cut.
    /// </summary>
    public static string TrimHtml(this string Text, int Length) {return TrimHtml(Text, Length, "...");}
    /// <summary>
    /// The text of the html, cut so that with Suffix appended it is at most Length long.
    /// </summary>
    public static string TrimHtml(this string Text, int Length, string Suffix) {
      string text = HTMLToText(Text);
      if (Length <= 0 || text.Length <= Length) return text;
      return text.Remove(Math.Max(0, Length - Suffix.Length)).TrimEnd(TrimChars) + Suffix;
    }
    /// <summary>
    /// Separators and spaces, including the ideographic space, stripped from the end of a cut
    /// before "..." is added, so a result never ends like "word, ...".
    /// </summary>
    static readonly char[] TrimChars = "$.,:;-_/\\!? 　".ToCharArray();
    /// <summary>
    /// A length of zero or less, or text already short enough, returns the input unchanged. A hard
    /// cut at length happens when the character at the cut is not a letter or digit or when length
    /// is below 64. Otherwise the text is cut at length-3, trailing separators are trimmed and
    /// "..." is appended, so the result never exceeds length. Example: length 100 with 'x' at index
    /// 100 gives Remove(97), trims a trailing ", " if present, then adds "...". A null text throws
    /// at text.Length.
    /// </summary>
    public static string TrimText(string text, int length) {
      if (length <= 0) return text;
      if (text.Length <= length) return text;
      if ((!char.IsLetterOrDigit(text[length])) | (length < 64)) return text.Remove(length);
      return text.Remove(length - 3).TrimEnd(TrimChars) + "...";
    }
    /// <summary>
    /// Returns true when the trimmed address matches the pattern and the raw string holds exactly
    /// one '@'. The local part is either dot-separated atoms free of brackets, quotes, commas and
    /// spaces, or a quoted string. The domain is either a bracketed four-part dotted number or
    /// dot-separated labels ending in a label of two or more letters. A null Email throws on Trim.
    /// </summary>
    public static bool ValidateEmail(string Email) {
      string pattern = @"^(([^<>()[\]\\.,;:\s@\""]+"
              + @"(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@"
              + @"((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}"
              + @"\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+"
              + @"[a-zA-Z]{2,}))$";
      // The match runs on the trimmed text, so leading and trailing blanks are tolerated here but
      // still count in the split below.
      if (!Regex.Match(Email.Trim(), pattern, RegexOptions.IgnoreCase).Success) return false;
      // The pattern accepts a quoted local part that itself contains '@', such as "a@b"@x.com, and
      // this split into three pieces rejects it.
      if (Email.Split('@').Length != 2) return false;
      return true;
    }

    /// <summary>
    /// Returns the UTF-8 bytes of data as base64 text. Any failure, such as a null input, is
    /// rethrown as a plain Exception whose message is the prefix followed directly by the original
    /// message.
    /// </summary>
    public static string Base64Encode(string data) {
      try {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
      } catch (Exception ex) {
        throw new Exception("Error in base64Encode" + ex.Message);
      }
    }
    /// <summary>
    /// Base64 text is turned into bytes and then decoded as UTF-8, with the char buffer sized first
    /// by GetCharCount. Malformed base64 raises a FormatException, which is rewrapped in the same
    /// way as in Base64Encode.
    /// </summary>
    public static string Base64Decode(string data) {
      try {
        UTF8Encoding encoder = new UTF8Encoding();
        Decoder utf8Decode = encoder.GetDecoder();
        byte[] todecode_byte = Convert.FromBase64String(data);
        char[] decoded_char = new char[utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length)];
        utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
        return new String(decoded_char);
      } catch (Exception ex) {
        throw new Exception("Error in base64Decode" + ex.Message);
      }
    }

    /// <summary>
    /// Produces CSS colour text. Transparent gives an empty string, Color.Empty gives "#000000",
    /// and any other colour gives "rgb(r,g,b)" with alpha dropped; for example an ARGB of
    /// 255,10,20,30 gives "rgb(10,20,30)". Color equality also compares the known-colour identity,
    /// so only the named Transparent colour takes the first branch, not every colour with zero
    /// alpha. RgbToColor maps these two special strings back.
    /// </summary>
    public static string ColorToRgb(Color color) {
      if (color == Color.Transparent) return String.Empty;
      if (color == Color.Empty) return "#000000";
      return "rgb(" + color.R.ToString() + "," + color.G.ToString() + "," + color.B.ToString() + ")";
    }
    /// <summary>
    /// "#000000" is tested before the general hex branch so that it round-trips to Color.Empty.
    /// Null, empty or any text that starts with neither "rgb(" nor "#" gives Transparent. A hex
    /// string (#RRGGBB) is parsed as one hexadecimal integer and made opaque (alpha 255).
    /// </summary>
    public static Color RgbToColor(string color) {
      if (color == "#000000") return Color.Empty;
      if (string.IsNullOrEmpty(color) || ((!color.StartsWith("rgb(")) && (!color.StartsWith("#"))))
        return Color.Transparent;
      if (color.StartsWith("#"))
        return Color.FromArgb(255, Color.FromArgb(int.Parse(color.Substring(1), System.Globalization.NumberStyles.HexNumber)));
      //rgb format
      string[] RGB = color.Substring(4, color.Length - 5).Split(','); //4=rgb(  -5=)
      return Color.FromArgb(int.Parse(RGB[0]), int.Parse(RGB[1]), int.Parse(RGB[2]));
    }
    public static string GetAssemblyFilename {
      get
      {
        return new Uri(System.Reflection.Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath;
      } 
    }

    /// <summary>
    /// Compacts script text in one pass. Line feeds, carriage returns and tabs are dropped
    /// everywhere, inside string literals too. A space outside a literal is dropped when the
    /// previous input character was a space, CR or LF. InString holds the quote character that
    /// opened the current literal, so the other kind of quote inside it is copied without effect.
    /// Line breaks leave nothing behind, so statements split across lines must already end in
    /// semicolons.
    /// </summary>
    public static string ScriptCompact(string Script) {
      Char InString = Char.MinValue;
      string Result = string.Empty;
      Char Before = ' ';
      foreach (Char this_char in Script) {
        switch (this_char) {
          case '\n': break;
          case '\r': break;
          case '\t': break;
          case ' ': {
            // Before tracks the previous input character, dropped ones included. Trace of "a \n
            // b": 'a' kept, space kept (Before 'a'), '\n' dropped, then the second space is
            // dropped because Before is '\n', giving "a b".
            if (InString == Char.MinValue && (Before == ' ' || Before == '\r' || Before == '\n')) break;
            Result += this_char;
            break;
          }
          case '\'':
          case '"': {
            // A quote of the same kind closes the literal and a different kind is ignored; outside
            // a literal, either kind opens one.
            if (InString != Char.MinValue) {
              if (InString == this_char) InString = Char.MinValue;
            } else InString = this_char;
            Result += this_char;
          } break;
          default: {
            Result += this_char;
          }
          break;
        }
        Before = this_char;
      }
      return Result;
    }
    /// <summary>
    /// Looks up a MIME type from the file extension, compared in lower case. JPEG extensions are
    /// answered directly. Otherwise the "Content Type" value under HKEY_CLASSES_ROOT\&lt;ext&gt; is
    /// used, and failing that the MIME database is scanned in reverse. Returns null when nothing
    /// matches. Filename is only used for its extension, but an invalid path still makes the
    /// FileInfo constructor throw.
    /// </summary>
    public static string GetMIMEType(string Filename) {
      FileInfo FileInfo = new FileInfo(Filename);

      switch (FileInfo.Extension.ToLower()) {
        case ".jpg":
        case ".jpeg": return "image/jpeg";
        case ".jpe": return "image/jpeg";
        default: break;
      }
      var per = new RegistryPermission(RegistryPermissionAccess.Read, @"HKEY_CLASSES_ROOT");
      RegistryKey TypeFile;
      // Example: ".png" opens HKCR\.png and reads its "Content Type" value, returned in lower
      // case.
      TypeFile = Registry.ClassesRoot.OpenSubKey(FileInfo.Extension.ToLower());
      if (TypeFile != null) {
        var Value = TypeFile.GetValue("Content Type");
        if (Value != null) return Value.ToString().ToLower();
      }

      var KeyMime = Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type");
      // Each subkey name under the MIME database is a content type whose "Extension" value names
      // one extension. The first subkey whose extension equals the file's extension is returned as
      // it is spelled in the registry.
      foreach (var MimeType in KeyMime.GetSubKeyNames()) {
        var FieldKey = KeyMime.OpenSubKey(MimeType);
        if (FieldKey != null) {
          var Value = FieldKey.GetValue("Extension");
          if (Value != null) {
            if (Value.ToString().ToLower() == FileInfo.Extension.ToLower()) {
              return MimeType;
            }
          }
        }
      }
      return null;
    }

    public static void FtpUpload(string filename, string target, string username, string password, IWebProxy proxy = null) {
      // The local file is opened for reading and closed by the using block once the upload has
      // written all its bytes. No remote folders are created first.
      using (var fileStream = File.OpenRead(filename)) {
        FtpUpload(fileStream, target, username, password, proxy, false);
      }
    }

    public static void FtpEnsurePath(string folderPath, string username, string password, IWebProxy proxy = null) {
      if (!folderPath.StartsWith("ftp://")) folderPath = "ftp://" + folderPath;
      FtpWebRequest ftpWebRequest;
      ftpWebRequest = WebRequest.Create(folderPath) as FtpWebRequest;
      ftpWebRequest.Credentials = new NetworkCredential(username, password);
      ftpWebRequest.UsePassive = true;
      ftpWebRequest.Proxy = proxy;
      ftpWebRequest.KeepAlive = true;
      ftpWebRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
      try {
        ftpWebRequest.GetResponse();
      } catch { }
    }

    /// <summary>
    /// Copies the stream from its current position to its end into the FTP upload, in 1 KB chunks.
    /// The caller keeps ownership of the stream, which is neither rewound nor closed. With
    /// ensurePath set, the parent folder is requested first.
    /// </summary>
    public static void FtpUpload(Stream stream, string filepath, string username, string password, IWebProxy proxy = null, bool ensurePath = false) {
      if (!filepath.StartsWith("ftp://")) filepath = "ftp://" + filepath;
      if (ensurePath) FtpEnsurePath(Path.GetDirectoryName(filepath).Replace('\\', '/').Replace("ftp:/", "ftp://"), username, password, proxy);
      FtpWebRequest ftpWebRequest;
      ftpWebRequest = WebRequest.Create(filepath) as FtpWebRequest;
      ftpWebRequest.Credentials = new NetworkCredential(username, password);
      ftpWebRequest.UsePassive = true;
      ftpWebRequest.Proxy = proxy;
      ftpWebRequest.KeepAlive = true;
      ftpWebRequest.Method = WebRequestMethods.Ftp.UploadFile;

      // The upload is completed when the request stream is disposed at the end of this block.
      using (Stream fileStream = ftpWebRequest.GetRequestStream()) {
        byte[] buffer = new byte[1024];
        int bytesRead;
        while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0) {
          fileStream.Write(buffer, 0, bytesRead);
        }
      }
    }

    /// <summary>
    /// Issues DeleteFile. Unlike the date and size lookups, server errors surface here as
    /// WebException to the caller.
    /// </summary>
    public static void FtpDelete(string filepath, string username, string password, IWebProxy proxy = null) {
      if (!filepath.StartsWith("ftp://")) filepath = "ftp://" + filepath;
      FtpWebRequest ftpWebRequest;
      ftpWebRequest = WebRequest.Create(filepath) as FtpWebRequest;
      ftpWebRequest.Credentials = new NetworkCredential(username, password);
      ftpWebRequest.UsePassive = true;
      ftpWebRequest.Proxy = proxy;
      ftpWebRequest.KeepAlive = true;
      ftpWebRequest.Method = WebRequestMethods.Ftp.DeleteFile;
      ftpWebRequest.GetResponse();
    }

    /// <summary>
    /// Reads the modification time with GetDateTimestamp. Any failure, whether a missing file, bad
    /// credentials or no network, returns Defs.Null cast to DateTime, and FtpFileExists tests
    /// exactly that with IsNull.
    /// </summary>
    public static DateTime FtpFileDate(string filepath, string username, string password, IWebProxy proxy = null) {
      if (!filepath.StartsWith("ftp://")) filepath = "ftp://" + filepath;
      FtpWebRequest ftpWebRequest;
      ftpWebRequest = WebRequest.Create(filepath) as FtpWebRequest;
      ftpWebRequest.KeepAlive = true;
      ftpWebRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
      ftpWebRequest.Credentials = new NetworkCredential(username, password);
      ftpWebRequest.UsePassive = true;
      ftpWebRequest.UseBinary = true;
      try {
        using (FtpWebResponse r = (FtpWebResponse)ftpWebRequest.GetResponse()) {
          return r.LastModified;
        }
      } catch { return (DateTime)Defs.Null; }
    }

    public static DateTime FtpFileDate(string host, int port, string userName, string passWord, string file) {
      return WebUti.FtpFileDate(string.Format("ftp://{0}:{1}/{2}", host, port, file), userName, passWord, null);
    }
    /// <summary>
    /// Existence means only that the date lookup succeeded, so any error reads as the file being
    /// missing.
    /// </summary>
    public static bool FtpFileExists(string filePath, string userName, string passWord) { return !WebUti.FtpFileDate(filePath, userName, passWord, null).IsNull(); }
    public static bool FtpFileExists(string host, int port, string userName, string passWord, string file) { return !WebUti.FtpFileDate(host, port, userName, passWord, file).IsNull(); }

    public static long FtpFileSize(string host, int port, string userName, string passWord, string file) {
      FtpWebRequest ftpWebRequest;
      ftpWebRequest = WebRequest.Create("ftp://" + host + ":" + port + "/" + file) as FtpWebRequest;
      ftpWebRequest.KeepAlive = true;
      ftpWebRequest.Method = WebRequestMethods.Ftp.GetFileSize;
      ftpWebRequest.Credentials = new NetworkCredential(userName, passWord);
      ftpWebRequest.UsePassive = true;
      ftpWebRequest.UseBinary = true;
      try {
        using (FtpWebResponse r = (FtpWebResponse)ftpWebRequest.GetResponse()) {
          return r.ContentLength;
        }
      } catch { return (long)Defs.Null; }
    }

    public static void FtpDownload(string host, int port, string userName, string passWord, string fileSource, string fileTarget) {
      // Same as the progress overload, with no progress callback, so the whole file is always
      // copied.
      WebUti.FtpDownload(host, port, userName, passWord, fileSource, fileTarget, null);
    }

    public static void FtpDownload(string host, int port, string userName, string passWord, string fileSource, string fileTarget, Func<long, bool> Progress) {
      WebUti.FtpDownload(string.Format("ftp://{0}:{1}/{2}", host, port, fileSource), userName, passWord, fileTarget, Progress);
    }

    /// <summary>
    /// Downloads in binary mode into fileTarget, creating it or overwriting it. Progress is called
    /// with the bytes written so far, after each chunk is read and before it is written: 0 on the
    /// first call, then 20480 after one full chunk, and so on. When it returns false the loop
    /// stops, the chunk just read is discarded and a partial file stays on disk.
    /// </summary>
    public static void FtpDownload(string filepath, string userName, string passWord, string fileTarget, Func<long, bool> Progress = null) {
      if (!filepath.StartsWith("ftp://")) filepath = "ftp://" + filepath;

      FtpWebRequest ftpWebRequest;
      ftpWebRequest = WebRequest.Create(filepath) as FtpWebRequest;
      ftpWebRequest.KeepAlive = true;
      ftpWebRequest.Method = WebRequestMethods.Ftp.DownloadFile;
      ftpWebRequest.Credentials = new NetworkCredential(userName, passWord);
      ftpWebRequest.UsePassive = true;
      ftpWebRequest.UseBinary = true;

      using (FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse()) {
        using (Stream stream_response = response.GetResponseStream()) {
          long TotaleRead = 0;
          using (FileStream stream_file = new FileStream(fileTarget, FileMode.Create)) {
            int BufferSize = 20 * 1024;
            byte[] data = new byte[BufferSize];
            int bytesRead;
            while ((bytesRead = stream_response.Read(data, 0, BufferSize)) > 0 && (Progress == null || Progress(TotaleRead))) {
              stream_file.Write(data, 0, bytesRead);
              TotaleRead += bytesRead;
            }
          }
        }
      }
    }

    /// <summary>
    /// True only when every character is a Unicode letter or digit, so accented letters pass and
    /// spaces or punctuation fail. An empty string gives true.
    /// </summary>
    public static bool CheckOnlyValidChars(string Text) {
      foreach (Char c in Text) {
        if (!Char.IsLetterOrDigit(c)) return false;
      }
      return true;
    }

    /// <summary>
    /// Marked obsolete as an error, so any call fails to compile. It would forward to the overload
    /// that takes host, credentials and message, with the sender check on.
    /// </summary>
    [Obsolete("Usa la versione SendMail(host,username,password,message) con tutti i dati obbligatori e username che corrisponde al sender", true)]
    public static void SendMail(string host, MailMessage message, string userName, string password) {
      WebUti.SendMail(host, userName, password, message, false);
    }
    /// <summary>
    /// Sends msg through SMTP and changes it in place. Unless dontCheckSender is set, a From
    /// address that differs from username, ignoring case, is moved to Reply-To, and From becomes
    /// username with the old display name. An HTML body is replaced by plain text, from plainText
    /// or derived from the HTML, and the original HTML travels as the only alternate view. A null
    /// From throws when the check runs.
    /// </summary>
    public static void Send(this MailMessage msg, string host, string username, string password, bool dontCheckSender = false, string plainText = null) {
      //mittente deve corrispondere con lo username
      if (!dontCheckSender) {
        if (!msg.From.Address.Equals(username, StringComparison.CurrentCultureIgnoreCase)) {
          msg.ReplyToList.Add(new MailAddress(msg.From.Address, msg.From.DisplayName));
          msg.From = new MailAddress(username, msg.From.DisplayName);
        }
      }

      // Example: "smtp.example.org:587" gives port 587. A host with no colon, or with more than
      // one, uses port 25.
      var hostParameters = host.Split(':');

      SmtpClient smtpClient = new SmtpClient(hostParameters[0], hostParameters.Length == 2 ? int.Parse(hostParameters[1]) : 25);
      if ((username != null) && (password != null)) {
        // Credentials are set only when both username and password are non-null and the client has
        // none yet.
        if (smtpClient.Credentials == null) smtpClient.Credentials = new NetworkCredential(username, password);
      }
      msg.BodyEncoding = Encoding.UTF8;
      msg.SubjectEncoding = Encoding.UTF8;
      if (msg.IsBodyHtml) {
        string html = msg.Body;
        msg.IsBodyHtml = false;
        // Line breaks are removed before "<br />" becomes "\n", so in the derived text only break
        // tags produce new lines. Tabs become spaces and the remaining tags are stripped by
        // RemoveHtmlTags.
        msg.Body = plainText ?? msg.Body.Replace("\n", "").Replace("\r", "").Replace("\t", " ").Replace(@"<br\>", "\n").Replace(@"<br />", "\n").RemoveHtmlTags();
        // Clearing the alternate views first means only this HTML view goes out next to the
        // plain-text body. The view is disposed only after Send returns, because Send still reads
        // it.
        using (AlternateView view = AlternateView.CreateAlternateViewFromString(html, msg.BodyEncoding, MediaTypeNames.Text.Html)) {
          view.TransferEncoding = TransferEncoding.QuotedPrintable;
          msg.AlternateViews.Clear();
          msg.AlternateViews.Add(view);
          smtpClient.Send(msg);
        }
      } else {
        smtpClient.Send(msg);
      }
    }
    public static void SendMail(string host, string userName, string password, MailMessage msg, bool dontCheckSender = false) {
      msg.Send(host, userName, password, dontCheckSender, null);
    }
    public static string GenValidationCode(string tableName, DbConnection connection) {
      // Uses "ValidationCode" as the column name and 8 letters.
      return WebUti.GenValidationCode(tableName, "ValidationCode", connection);
    }

    /// <summary>
    /// Builds a code of length uppercase letters from a cryptographic generator and repeats until
    /// the count query finds no row in tableName whose fieldName equals the code. Bytes of 234 or
    /// more are redrawn because 234 is 9×26, so each letter is equally likely. Example: byte 27
    /// gives 27 % 26 = 1, which is 'B'.
    /// </summary>
    public static string GenValidationCode(string tableName, string fieldName, DbConnection connection, int length = 8) {
      string Result = string.Empty;
      int count;
      using (var Rand = RandomNumberGenerator.Create()) {
        var randomByte = new byte[1];
        do {
          Result = string.Empty;
          for (int i = 0; i < length; i++) {
            do Rand.GetBytes(randomByte); while (randomByte[0] >= 234);
            Result += ((char)('A' + randomByte[0] % 26)).ToString();
          }
          count = SqlUti.GetScalarAsInt("Select count(*) from " + tableName + " where " + fieldName + "='" + Result + "'", connection);
        } while (count != 0);
      }
      return Result;
    }
    /// <summary>
    /// A null value (IsNull) becomes the literal null. Any other value is emitted as
    /// ATOB('&lt;base64&gt;'), so quotes, backslashes and line breaks in s never appear inside the
    /// JavaScript literal.
    /// </summary>
    public static string ToJS(this string s) {
      if (s.IsNull()) return "null";
      return "ATOB('" + s.EncodeBase64() + "')";
    }

    /// <summary>
    /// Uses a 10-minute cache lifetime.
    /// </summary>
    public static bool FileExists(string url, NameValueCollection headers = null, TimeSpan? timeout = null) => FileExists(url, TimeSpan.FromMinutes(10), headers, timeout);

    public static bool FileExists(string url, TimeSpan cacheTime, NameValueCollection headers = null, TimeSpan? timeout = null)
      => FileLength(url, cacheTime, headers, timeout) > 0;

    public static long FileLength(string url, NameValueCollection headers = null, TimeSpan? timeout = null) => FileLength(url, TimeSpan.FromMinutes(10), headers, timeout);

    /// <summary>
    /// Sends a HEAD request and returns Content-Length, or -1 when the status is not OK, the header
    /// is missing or the request fails. Results, failures included, are cached per URL for
    /// cacheTime, so a failing URL is not asked again until its entry goes stale.
    /// </summary>
    public static long FileLength(string url, TimeSpan cacheTime, NameValueCollection headers = null, TimeSpan? timeout = null) {
      lock (lengthCacheLock) {
        if (lengthCache.ContainsKey(url)) {
          if (DateTime.UtcNow - lengthCache[url].Item1 < cacheTime) return lengthCache[url].Item2;
        }
      }
      var Request = WebRequest.Create(url) as HttpWebRequest;
      Request.Method = "HEAD";
      Request.KeepAlive = false;
      // Example: a timeout of two minutes gives 120000 ms. With no timeout the default is 15
      // seconds.
      Request.Timeout = (int)(timeout ?? TimeSpan.FromSeconds(15)).TotalMilliseconds;

      // These headers are added outside the try block, so a header that HttpWebRequest refuses
      // through Headers.Add throws to the caller instead of giving -1.
      if (headers != null) foreach (var key in headers.Keys) { Request.Headers.Add((string)key, headers[(string)key]); }

      var Result = -1L;
      try {
        using (var Response = Request.GetResponse() as HttpWebResponse) {
          Result = Response.StatusCode == HttpStatusCode.OK ? Response.ContentLength : -1;
        }
      } catch { }
      // The cache is checked again under the lock, so a fresh entry stored by another thread
      // during the request wins over this result.
      lock (lengthCacheLock) {
        if (lengthCache.ContainsKey(url)) {
          if (DateTime.UtcNow - lengthCache[url].Item1 < cacheTime) return lengthCache[url].Item2;
        }
        lengthCache[url] = (DateTime.UtcNow, Result);
      }
      return Result;
    }

    /// <summary>
    /// Key is the URL; the value is the UTC time the result was stored and the length. Entries are
    /// overwritten when stale but never removed.
    /// </summary>
    static System.Collections.Generic.Dictionary<string, (DateTime /*TimeStamp*/, long /*Length*/)> lengthCache = new System.Collections.Generic.Dictionary<string, (DateTime /*TimeStamp*/, long)>();

    static object lengthCacheLock = new object();

    /// <summary>
    /// Redirects are not followed, so a redirect response's own body is returned. timeoutMillis
    /// covers both getting the response and reading it. With maskExceptions the error is logged and
    /// null returned; otherwise it is rethrown. A null encoding means Encoding.Default, whatever
    /// charset the response declares.
    /// </summary>
    public static string ReadHtmlAsString(string url, Encoding encoding = null, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "GET", bool maskExceptions = true) {//"GET", "HEAD" o "POST",.
      try {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        request.KeepAlive = true;
        request.Timeout = timeoutMillis;
        request.ReadWriteTimeout = timeoutMillis;
        request.AllowAutoRedirect = false;
        if (headers != null) foreach (var key in headers.Keys) { request.Headers.Add((string)key, headers[(string)key]); }

        // ReadAsString catches its own read errors, so a failure while reading the body returns
        // null even when maskExceptions is false.
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) return response.ReadAsString(encoding);
      } catch (Exception ex) {
        if (maskExceptions) {
          Debug.Error("[ReadHtmlAsString] url " + url + " exception " + Debug.Format(ex));
          return null;
        } else throw;
      }
    }

    /// <summary>
    /// Reads the whole body with the given encoding or Encoding.Default. Read errors are logged and
    /// give null. The response itself is left for the caller to dispose.
    /// </summary>
    public static string ReadAsString(this HttpWebResponse response, Encoding encoding = null) {
      try {
        using (Stream stream = response.GetResponseStream()) {
          using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.Default)) {
            return reader.ReadToEnd();
          }
        }
      } catch (Exception ex) {
        Debug.Error("[ReadAsString] uri " + response.ResponseUri.AbsoluteUri + " exception " + Debug.Format(ex));
        return null;
      }
    }

    /// <summary>
    /// Legge dati da una url e li mette su un stream
    /// </summary>
    /// <param name="url">url da cui leggere i dati</param>
    /// <param name="targetStream">stream su cui scaricare i dati</param>
    /// <param name="timeoutMillis">timeout</param>
    /// <param name="headers">intestazioni della request</param>
    /// <param name="method">metodo della request</param>
    /// <returns></returns>
    public static bool ReadHtmlToStream(string url, Stream targetStream, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "GET") {
      // Returns true after the whole body is copied and false on any failure. A failure raised
      // partway through leaves the bytes already copied in targetStream. Range is turned into
      // AddRange calls because HttpWebRequest does not accept it through Headers.Add.
      try {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        request.KeepAlive = true;
        request.AllowAutoRedirect = false;
        if (headers != null) foreach (var key in headers.Keys) {
            string skey = (string)key;
            string val = headers[skey];
            if (skey == "Range") {
              //verifico se c'è il range
              if (val.StartsWith("bytes=")) {
                // "bytes=100-" requests an open range from 100; "bytes=100-199" requests 100 to
                // 199. Range values not starting with "bytes=" are dropped, and one without '-'
                // throws at spl[1], so the method returns false.
                var rng = val.Substring("bytes=".Length);
                var spl = rng.Split('-');
                var fst = spl[0].Trim();
                var sec = spl[1].Trim();
                if (sec.IsNull()) {
                  request.AddRange(fst.ToLong(0));
                } else {
                  request.AddRange(fst.ToLong(0), sec.ToLong(0));
                }
              }
            } else request.Headers.Add(skey, headers[skey]);
          }
        using (var response = (HttpWebResponse)request.GetResponse()) {
          using (var sourceStream = response.GetResponseStream()) {
            // The copy starts at targetStream's current position, and the stream is neither
            // rewound nor closed.
            sourceStream.CopyTo(targetStream);
          }
        }
        return true;
      } catch {
        return false;
      }
    }

    /// <summary>
    /// carica un dato partendo da una url
    /// </summary>
    /// <param name="url">url dell'oggetto</param>
    /// <param name="timeoutMillis">timeout per il caricamento in millisecondi</param>
    /// <param name="headers">intestazioni delle request</param>
    /// <param name="throwExceptions">true: lancia le eccezioni</param>
    /// <returns></returns>
    public static byte[] ReadHtml(string url, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, bool throwExceptions = false, long offset = long.MaxValue, long size = long.MaxValue) {
      // A range is set only when Defs.IsNull treats both offset and size as set and size is
      // positive. The range then covers offset through offset+size-1; for example, offset 1000 and
      // size 500 request bytes 1000-1499. With throwExceptions false, any failure returns null.
      try {
        using (var webClient = new RangeWebClient(timeoutMillis)) {
          if (!Defs.IsNull(offset) && !Defs.IsNull(size) && size > 0) {
            webClient.rangeFrom = offset;
            webClient.rangeTo = offset + size - 1;
          }
          if (headers != null) foreach (var key in headers.Keys) { webClient.Headers.Add((string)key, headers[(string)key]); }
          // RangeWebClient.GetWebRequest runs inside this call, which is why the range fields must
          // be set before it.
          return webClient.DownloadData(url);
        }
      } catch (Exception) {
        if (throwExceptions) throw;
        return null;
      }
    }
    /// <summary>
    /// Scrive dati e ritorna il documento
    /// </summary>
    /// <param name="url"></param>
    /// <param name="data"></param>
    /// <param name="encoding"></param>
    /// <param name="timeoutMillis"></param>
    /// <param name="headers"></param>
    /// <param name="method"></param>
    /// <param name="repeatErrors"></param>
    /// <param name="contentType"></param>
    /// <returns></returns>
    public static string WriteData(string url, byte[] data, Encoding encoding = null, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "POST", bool repeatErrors = false, string contentType = null) {//"GET", "HEAD" o "POST",.
      // Writes data as the request body, then returns the response body decoded with encoding or
      // Encoding.Default. Redirects are not followed. Any failure returns null unless repeatErrors
      // is set.
      try {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        request.KeepAlive = true;
        request.AllowAutoRedirect = false;
        request.Timeout = timeoutMillis;
        request.ReadWriteTimeout = timeoutMillis;
        if (contentType != null) request.ContentType = contentType;
        if (headers != null) foreach (var key in headers.Keys) { request.Headers.Add((string)key, headers[(string)key]); }

        // The body must be written and its stream closed before GetResponse is called.
        using (Stream stream = request.GetRequestStream()) { stream.Write(data); stream.Flush(); }

        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
          using (Stream stream = response.GetResponseStream()) { using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.Default)) return reader.ReadToEnd(); }
        }
      } catch {
        if (repeatErrors) throw;
        return null;
      }
    }
    /// <summary>
    /// Scrive dati e ritorna il documento
    /// </summary>
    /// <param name="url"></param>
    /// <param name="inputStream"></param>
    /// <param name="encoding"></param>
    /// <param name="timeoutMillis"></param>
    /// <param name="headers"></param>
    /// <param name="method"></param>
    /// <param name="repeatErrors"></param>
    /// <param name="contentType"></param>
    /// <returns></returns>
    public static string WriteData(string url, Stream inputStream, Encoding encoding = null, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "POST", bool repeatErrors = false, string contentType = null) {//"GET", "HEAD" o "POST",.
      // Copies inputStream from its current position into the request body. The caller keeps
      // ownership of inputStream, and the returned text is decoded as in the byte overload.
      try {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        request.KeepAlive = true;
        request.AllowAutoRedirect = false;
        request.Timeout = timeoutMillis;
        request.ReadWriteTimeout = timeoutMillis;
        if (contentType != null) request.ContentType = contentType;
        if (headers != null) foreach (var key in headers.Keys) { request.Headers.Add((string)key, headers[(string)key]); }

        using (Stream stream = request.GetRequestStream()) { inputStream.CopyTo(stream); stream.Flush(); }

        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
          using (Stream stream = response.GetResponseStream()) { using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.Default)) return reader.ReadToEnd(); }
        }
      } catch {
        if (repeatErrors) throw;
        return null;
      }
    }

    /// <summary>
    /// Scrive dati e ritorna il documento
    /// </summary>
    /// <param name="url"></param>
    /// <param name="data"></param>
    /// <param name="encoding"></param>
    /// <param name="timeoutMillis"></param>
    /// <param name="headers"></param>
    /// <param name="method"></param>
    /// <param name="repeatErrors"></param>
    /// <param name="contentType"></param>
    /// <returns></returns>
    public static string WriteData(string url, string data, Encoding encoding = null, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "POST", bool repeatErrors = false, string contentType = null) {//"GET", "HEAD" o "POST",.
      // The StreamWriter encodes data with its default UTF-8, so encoding only affects how the
      // response is decoded.
      try {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = method;
        request.KeepAlive = true;
        request.AllowAutoRedirect = false;
        request.Timeout = timeoutMillis;
        request.ReadWriteTimeout = timeoutMillis;
        if (contentType != null) request.ContentType = contentType;
        if (headers != null) foreach (var key in headers.Keys) { request.Headers.Add((string)key, headers[(string)key]); }

        using (Stream stream = request.GetRequestStream()) { using (StreamWriter w = new StreamWriter(stream)) { w.Write(data); } stream.Flush(); }

        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
          using (Stream stream = response.GetResponseStream()) { using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.Default)) return reader.ReadToEnd(); }
        }
      } catch (Exception) {
        if (repeatErrors) throw;
        return null;
      }
    }
    /// <summary>
    /// Scrive uno stream e ritorna il documento
    /// </summary>
    /// <param name="url"></param>
    /// <param name="stream"></param>
    /// <param name="length"></param>
    /// <param name="encoding"></param>
    /// <param name="timeoutMillis"></param>
    /// <param name="headers"></param>
    /// <param name="method"></param>
    /// <param name="repeatErrors"></param>
    /// <returns></returns>
    public static string WriteStream(string url, Stream stream, long length, Encoding encoding = null, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "POST", bool repeatErrors = false) {//"GET", "HEAD" o "POST",.
      // Streams the request body chunked and unbuffered, since HttpWebRequest needs either a
      // content length or chunked sending when buffering is off. The timeouts are fixed here. A
      // response whose status is not OK but is returned without an exception, such as 201, has its
      // body prefixed with "Error:".
      try {
        var request = WebRequest.Create(url) as HttpWebRequest;
        request.Method = method;
        request.KeepAlive = true;
        request.AllowWriteStreamBuffering = false;
        request.SendChunked = true;
        request.Timeout = 10 * 60 * 1000; //10 minuti
        request.ReadWriteTimeout = 5 * 60 * 1000; //5 minuti
        if (headers != null) foreach (var key in headers.Keys) { request.Headers.Add((string)key, headers[(string)key]); }

        using (Stream reqStream = request.GetRequestStream()) {
          stream.CopyTo(reqStream);
          reqStream.Flush();
        }
        using (var response = request.GetResponse() as HttpWebResponse) {
          var HeaderResponse = response.StatusCode == System.Net.HttpStatusCode.OK ? "" : "Error:";
          return HeaderResponse + response.GetResponseStream().ReadAll(encoding ?? Encoding.Default);
        }
      } catch {
        if (repeatErrors) throw;
        return null;
      }
    }

    /// <summary>
    /// Scrive un file e ritorna il documento
    /// </summary>
    /// <param name="url"></param>
    /// <param name="filename"></param>
    /// <param name="encoding"></param>
    /// <param name="timeoutMillis"></param>
    /// <param name="headers"></param>
    /// <param name="method"></param>
    /// <param name="repeatErrors"></param>
    /// <returns></returns>
    public static string WriteFile(string url, string filename, Encoding encoding = null, int timeoutMillis = 30 * 1000, NameValueCollection headers = null, string method = "POST", bool repeatErrors = false) {//"GET", "HEAD" o "POST",.
      // Opens the file and passes its length on to WriteStream. The file is closed when the using
      // block ends, both on return and on a rethrow.
      using (var fs = File.OpenRead(filename)) {
        try {
          return WriteStream(url, fs, fs.Length, encoding, timeoutMillis, headers, method, repeatErrors);
        } catch {
          if (repeatErrors) throw;
        }
        return null;
      }
    }

    /// <summary>
    /// Null values (IsNull) are returned as they are. EscapeDataString percent-encodes everything
    /// outside the unreserved set; for example "a b&amp;c" becomes "a%20b%26c".
    /// </summary>
    public static string UrlEncode(this string s) => s.IsNull() ? s : Uri.EscapeDataString(s);
    public static string UrlDecode(this string s) => s.IsNull() ? s : Uri.UnescapeDataString(s);
    /// <summary>
    /// Escape and Unescape give the same results as UrlEncode and UrlDecode.
    /// </summary>
    public static string Escape(this string s) => s.IsNull() ? s : Uri.EscapeDataString(s);
    public static string Unescape(this string s) => s.IsNull() ? s : Uri.UnescapeDataString(s);

    public static long FromIPToInteger(string sIP) {
      if (sIP.IsNull()) return 0;
      System.Net.IPAddress IP;
      if (!IPAddress.TryParse(sIP, out IP)) return 0;
      long mul = 1;
      long Result = 0;
      var ipBytes = IP.GetAddressBytes();
      for (int i = 0; i < 4; i++) {
        // The index 4-i-1 walks from the last byte, weight 1, to the first byte, weight 256³.
        Result = Result + ipBytes[4 - i - 1] * mul;
        mul = mul * 256;
      }
      return Result;
    }

    public static void WriteBeginScript(this TextWriter writer) { writer.Write(@"<script type=""text/javascript"">"); }
    public static void WriteEndScript(this TextWriter writer) { writer.Write(@"</script>"); }
    /// <summary>
    /// The script is written between the tags without escaping, so it must not contain a closing
    /// script tag.
    /// </summary>
    public static void WriteScript(this TextWriter writer, string Script) {
      writer.WriteBeginScript();
      writer.Write(Script);
      writer.WriteEndScript();
    }
    public static void WriteBeginCss(this TextWriter writer) { writer.Write(@"<style type=""text/css"">"); }
    public static void WriteEndCss(this TextWriter writer) { writer.Write(@"</style>"); }
    public static void WriteCss(this TextWriter writer, string Css) {
      writer.WriteBeginCss();
      writer.Write(Css);
      writer.WriteEndCss();
    }
    /// <summary>
    /// Appends ';' unless the text already ends with ';', CR or LF. Example: "a()" becomes "a();".
    /// Null is returned unchanged.
    /// </summary>
    public static string ScriptClose(string Script) {
      string Result = Script;
      if (Result != null &&
          !Result.EndsWith(";") && !Result.EndsWith("\r") && !Result.EndsWith("\n"))
        Result = Result + ";";
      return Result;
    }

    public static string ReloadScript() { return "window.location.reload();"; }
    /// <summary>
    /// With no target, the URL goes through ToJS, so any characters are safe inside the literal.
    /// With a target, url and target are inserted raw between single quotes, so neither may contain
    /// a single quote.
    /// </summary>
    public static string RedirectScript(string url, string target = null) {
      if (target.IsNull()) return "window.location.href=" + url.ToJS() + ";";
      return /*'URL encoding isn't support for window.open java script function'*/ "window.open('" + url + "','" + target + "');";
    }
    public static string GoHomeScript() { return RedirectScript("", null); }

    /// <summary>
    /// Pings Defs.pingForInternetConnectionAvailabilityDefault with a 2-second timeout, but only
    /// when some network interface is up. Exceptions thrown by Ping.Send reach the caller.
    /// </summary>
    public static bool isInternetConnectionAvailable {
      get {
        if (NetworkInterface.GetIsNetworkAvailable()) {
          var pingSender = new System.Net.NetworkInformation.Ping();
          return (pingSender.Send(Defs.pingForInternetConnectionAvailabilityDefault, 2000).Status == IPStatus.Success);
        }
        return false;
      }
    }
    public static string ToJS(this bool value) { return value ? "true" : "false"; }

    /// <summary>
    /// Writes a DWORD named appName under the current user's FEATURE_BROWSER_EMULATION key. It
    /// returns early when the stored value already equals ieval and reads the value back after
    /// writing to confirm it. A missing key or any other failure is rethrown as one Exception
    /// carrying the original message.
    /// </summary>
    public static void SetIEVersionKeyforWebBrowserControl(string appName, int ieval = 11001) {
      try {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", true)) {
          if (key == null) throw new Exception("Unable to get HKCU\\Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION key.");
          if (Convert.ToString(key.GetValue(appName)) == ieval.ToString()) return;
          key.SetValue(appName, ieval, RegistryValueKind.DWord);
          if (Convert.ToString(key.GetValue(appName)) != ieval.ToString()) throw new Exception("Unable to set the value for your .NET application to the FEATURE_BROWSER_EMULATION key: " + ieval.ToString());
        }
      } catch (Exception e) {
        throw new Exception("An exception occurred in WebBrowserHelper.SetIEVersionKeyforWebBrowserControl(): " + e.Message);
      }
    }

    /// <summary>
    /// The innermost Replace runs first. It removes CR and LF, then replaces every tag with a
    /// space; braces and repeated whitespace are then collapsed. Later steps strip escaped script
    /// and style blocks, decode a few entities with ReplaceHtmlSymbolToText, and remove attribute
    /// and namespace leftovers. Null returns null, and a regex failure falls back to
    /// RemoveHtmlTags.
    /// </summary>
    public static string HTMLToText(string html) {
      try {
        if (html == null) return null;
        return Regex.Replace(
          Regex.Replace(
            Regex.Replace(
              Regex.Replace(
                Regex.Replace(
                  Regex.Replace(
                    Regex.Replace(
                      ReplaceHtmlSymbolToText(
                        Regex.Replace(
                          Regex.Replace(
                            Regex.Replace(
                              Regex.Replace(
                                Regex.Replace(
                                  Regex.Replace(
                                    Regex.Replace(
                                      Regex.Replace(
                                        Regex.Replace(
                                          Regex.Replace(
                                            Regex.Replace(
                                              Regex.Replace(
                                                Regex.Replace(
                                                  Regex.Replace(
                                                    html.Replace("\r", string.Empty).Replace("\n", string.Empty), "[\\p{L}\\p{N}!?():,;’“•\\-_]{256,}|(<(.*?)>)", " ", RegexOptions.IgnoreCase),
                                                  @"[ \{\}]+", @" ", RegexOptions.IgnoreCase),
                                                @"\s\s+", @" ", RegexOptions.IgnoreCase),
                                              @"/ style=""oblique-break-after:avoid""", string.Empty, RegexOptions.IgnoreCase),
                                            @"ThJ=""[^""]*""", @"ThJ=""NOBREAK""", RegexOptions.IgnoreCase),
                                          @"[\r\n]+><", @">\n<", RegexOptions.IgnoreCase),
                                        @"(<hr(\t|\n|\r|\f)[^>]*/>|<hr ?[^>]+/>)", string.Empty, RegexOptions.IgnoreCase),
                                      @"[\r\n]+<(/?span)", @"<$1", RegexOptions.IgnoreCase),
                                    @"(\<a.*?href=('|""))(.*?)((\2>)|(.*?>))(.*?)(\</a\>)", @"$7", RegexOptions.IgnoreCase),
                                  @"(<(a|blockquote) [^>]+>|</a>|</?blockquote>)", string.Empty, RegexOptions.IgnoreCase),
                                @"(\<script((.|\n)*?)</script\>|\&lt\;script((.|\n)*?)\&lt\;/script\&gt\;)", @"", RegexOptions.IgnoreCase),
                              @"(\<style((.|\n)*?)</style\>|\&lt\;style((.|\n)*?)\&lt\;/style\&gt\;)", @"", RegexOptions.IgnoreCase),
                            @"<o:p></o:p>", string.Empty, RegexOptions.IgnoreCase),
                          @"(\t|\n|\r|\f)", string.Empty, RegexOptions.IgnoreCase)),
                      @"\s[lo]ang=""[-\w]*""", string.Empty, RegexOptions.IgnoreCase).Replace("\n", "\r\n"),
                    @"(o|v|w|p):(\w+)", string.Empty, RegexOptions.IgnoreCase),
                  @"/ [\w:=]+=""[^>]*""", string.Empty, RegexOptions.IgnoreCase),
                @"<_?/?font[^>]*>", string.Empty, RegexOptions.IgnoreCase),
              @"(?<start>\<[a-z|A-Z]*?)(?=[^>]*/>)(?<properties>[^>]*)(?=/>)", @"$1$2", RegexOptions.IgnoreCase),
            @"(?<start>\<[a-z|0-9|A-Z]*?)(?=[^>]*?[^/]>)(?<properties>[^>]*)(?=>)", @"$1$2", RegexOptions.IgnoreCase),
          @"[ \\f\\r\\t\\n ]+\\<", "<");
      } catch {
        return html.RemoveHtmlTags();
      }
    }
    /// <summary>
    /// StringBuilder.Replace changes the builder in place and returns it, so every replacement
    /// works on the same text. Only these nine entities are decoded; for example
    /// "a&amp;nbsp;&amp;lt;b&amp;gt;" becomes "a &lt;b&gt;", while others such as &amp;amp; stay. A
    /// null s gives an empty string.
    /// </summary>
    public static string ReplaceHtmlSymbolToText(string s) {
      var sb = new System.Text.StringBuilder(s);
      sb.Replace(@"&lt;", "<");
      sb.Replace(@"&gt;", ">");
      sb.Replace(@"&quot;", @"""");
      sb.Replace(@"&minus;", @"-");
      sb.Replace(@"&apos;", @"'");
      sb.Replace(@"&frasl;", @"/");
      sb.Replace(@"&nbsp;", @" ");
      sb.Replace(@"&raquo;", @"»");
      sb.Replace(@"&laquo;", @"«");
      return sb.ToString();
    }
    /// <summary>
    /// Calls FileLength first, using its cached HEAD result, and skips the download when that
    /// length is 0. Progress reports bytes written, the expected length and their ratio; with
    /// length 1000 after 250 bytes it reports (250, 1000, 0.25). A download that writes no bytes,
    /// or fails while reading, deletes the target file; a read failure is then rethrown.
    /// </summary>
    public static void DownloadFile(string url, string filename, Action<long, long, double> onProgress = null) {
      var Request = WebRequest.Create(url) as HttpWebRequest;
      Request.Method = "GET";
      Request.KeepAlive = true;
      Request.AllowWriteStreamBuffering = false;
      Request.AllowReadStreamBuffering = false;
      Request.Timeout = 30 * 1000;
      Request.ReadWriteTimeout = 30 * 1000;
      var fileLength = FileLength(url);
      if (fileLength == 0) return;
      using (var Response = Request.GetResponse() as HttpWebResponse) {
        using (Stream requestStream = Response.GetResponseStream()) {
          try {
            long totalBytesRead = 0;
            using (var fileStream = File.Create(filename)) {
              int numBytesRead = 0;
              byte[] buffer = new byte[100 * 1024];
              while ((numBytesRead = requestStream.Read(buffer, 0, buffer.Length)) > 0) {
                fileStream.Write(buffer, 0, numBytesRead);
                totalBytesRead += numBytesRead;
                if (onProgress != null) onProgress(totalBytesRead, fileLength, (double)totalBytesRead / fileLength);
              }
            }
            if (totalBytesRead == 0) {
              try { File.Delete(filename); } catch { }
            }
          } catch {
            try { File.Delete(filename); } catch { }
            throw;
          }
        }
      }
    }

    public static string FontawesomeIcon(string filename) {
      // Path.GetExtension returns only the last extension with its dot, so "a.tar.gz" is looked up
      // as ".gz" and falls to the default. A null filename throws on ToLower.
      switch (Path.GetExtension(filename).ToLower()) {
        case ".aac":
        case ".aif":
        case ".flac":
        case ".mid":
        case ".wav":
        case ".ogg":
        case ".wma":
        case ".mpga":
        case ".mp3": return "music";
        case ".psd": return "paint-brush";
        case ".as": return "code";
        case ".bat":
        case ".cgi":
        case ".cmd":
        case ".htm":
        case ".html":
        case ".search":
        case ".webarchive":
        case ".php":
        case ".jsp":
        case ".pl":
        case ".cs":
        case ".vb":
        case ".py":
        case ".asp":
        case ".aspx":
        case ".asax":
        case ".ascx":
        case ".asmx":
        case ".master":
        case ".sitemap":
        case ".mhtml":
        case ".mht":
        case ".mtx":
        case ".swf": return "code";
        case ".jpeg":
        case ".png":
        case ".jpg":
        case ".exif":
        case ".gif":
        case ".ai":
        case ".svg":
        case ".ico":
        case ".bmp":
        case ".tiff":
        case ".tga":
        case ".eps":
        case ".raw":
        case ".cr2":
        case ".pct":
        case ".pict":
        case ".png-large":
        case ".pntg":
        case ".pnot":
        case ".qtif":
        case ".tif": return "picture-o";
        case ".zip": return "archive";
        case ".pdf": return "pdf";
        case ".txt":
        case ".text":
        case ".txp":
        case ".cnf":
        case ".css":
        case ".cfg":
        case ".cfm":
        case ".ini":
        case ".log":
        case ".tab":
        case ".xml": return "file-text-o";
        case ".otf":
        case ".ttc":
        case ".ttf":
        case ".woff":
        case ".eot":
        case ".fon": return "file-font-o";
        case ".doc":
        case ".docx":
        case ".rtf":
        case ".htt":
        case ".rtx":
        case ".mtm":
        case ".mht~":
        case ".mory":
        case ".mad":
        case ".rich":
        case ".richtext":
        case ".ris":
        case ".lr":
        case ".rot":
        case ".uof":
        case ".uot":
        case ".bml": return "file-word-o";
        case ".pps":
        case ".ppt":
        case ".pptx":
        case ".pot":
        case ".potx":
        case ".pps, ppsx":
        case ".thmx":
        case ".ppam":
        case ".ppsm":
        case ".ppa":
        case ".uop":
        case ".ppj":
        case ".p16": return "file-image-o";
        case ".xla":
        case ".xls":
        case ".xlsx":
        case ".xlsm":
        case ".xlsb":
        case ".xltx":
        case ".xml,":
        case ".xmlp":
        case ".xsl":
        case ".xlt":
        case ".xlm":
        case ".xlb":
        case ".xlam":
        case ".xlw":
        case ".xld":
        case ".xlf":
        case ".xla, xlw":
        case ".xlc": return "file-excel-o";
        case ".mp4":
        case ".mpg":
        case ".mov":
        case ".mpeg":
        case ".dat":
        case ".mpv":
        case ".avi":
        case ".wmv":
        case ".3gp":
        case ".asf":
        case ".m4v":
        case ".asx":
        case ".qt":
        case ".mp2":
        case ".mpa":
        case ".mpe":
        case ".mpeg4": return "file-video-o";
        default: return "file-o";
      }
    }

    public static string YoutubeIdFromUrl(string url) {
      // The alternatives take the text after "v=" or "i=", after "v/" or "i/", after "embed/", or
      // after "youtu.be/", stopping at '&', '?' or a line end.
      const string pattern = @"(?<=(?:v|i)=)[a-zA-Z0-9-]+(?=&)|(?<=(?:v|i)\/)[^&?\n]+|(?<=embed\/)[^&?\n]+|(?<=(?:v|i)=)[^&?\n]+|(?<=youtu.be/)[^&?\n]+";
      var match = url.Match(pattern);
      // Null is returned when there is no match or when the match is shorter than 11 characters.
      if (match == null || match.Length < 11) {
        return null;
      }
      return match.Value;
    }

    public static bool IsLocalIPAddress(this IPAddress ipAddress) {
      foreach (System.Net.NetworkInformation.NetworkInterface item in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()) {
        if (item.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up) {
          foreach (var unicastIPAddressInformation in item.GetIPProperties().UnicastAddresses) {
            if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
              IPAddress p = unicastIPAddressInformation.Address;
              IPAddress netmask = unicastIPAddressInformation.IPv4Mask;

              // ToUInt32 and GetBytes use the same machine byte order, so the AND works byte by
              // byte and the bytes return in their original order.
              IPAddress network = new IPAddress(BitConverter.GetBytes(BitConverter.ToUInt32(p.GetAddressBytes(), 0) & BitConverter.ToUInt32(netmask.GetAddressBytes(), 0)));
              if (ipAddress.Equals(network) || IsInSameSubnet(ipAddress, network, netmask)) {
                return true;
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Compares masked bytes position by position over the length of the network address.
    /// </summary>
    static bool IsInSameSubnet(IPAddress ipAddress, IPAddress network, IPAddress netmask) {
      byte[] ipAdressBytes = ipAddress.GetAddressBytes();
      byte[] subnetBytes = network.GetAddressBytes();
      byte[] maskBytes = netmask.GetAddressBytes();
      for (int i = 0; i < subnetBytes.Length; i++) {
        if ((ipAdressBytes[i] & maskBytes[i]) != (subnetBytes[i] & maskBytes[i])) { return false; }
      }
      return true;
    }

    ///<summary>Raccoglie le eccezioni per errori di rete ```catch (System.Net.WebException ex) catch(Exception ex) { ToJL(ex.Content()); ```</summary>
    /// <param name="ex"></param>
    /// <returns></returns>
    public static string Content(this System.Net.WebException ex) {
      // Returns the body of the error response. The exception must carry a response, since a null
      // ex.Response throws on GetResponseStream. The response is disposed after reading.
      using (System.Net.WebResponse response = ex.Response) {
        using (var data = new System.IO.StreamReader(response.GetResponseStream())) {
          return data.ReadToEnd();
        }
      }
    }

    /// <summary>
    /// A WebClient whose requests get the given timeout and, for HTTP, the byte range in rangeFrom
    /// and rangeTo when Defs.IsNull treats both as set.
    /// </summary>
    class RangeWebClient : WebClient {
      int timeout;
      /// <summary>
      /// Both bounds start as Defs.Null, so no range is sent unless ReadHtml fills them before
      /// downloading.
      /// </summary>
      internal long rangeFrom = (long)Defs.Null;
      internal long rangeTo = (long)Defs.Null;
      public RangeWebClient(int timeout = 30 * 1000) {
        this.timeout = timeout;
      }
      protected override WebRequest GetWebRequest(Uri uri) {
        var w = base.GetWebRequest(uri);
        w.Timeout = timeout;
        var httpWebRequest = w as HttpWebRequest;
        if (httpWebRequest != null) {
          // AddRange with both bounds asks for an inclusive range; requests that are not HTTP only
          // get the timeout.
          if (!Defs.IsNull(rangeFrom) && !Defs.IsNull(rangeTo)) httpWebRequest.AddRange(rangeFrom, rangeTo);
        }

        return w;
      }
    }

    /// <summary>
    /// Signature of a predicate over a Type.
    /// </summary>
    public delegate bool delTypeCheck(Type type);
  }
}
