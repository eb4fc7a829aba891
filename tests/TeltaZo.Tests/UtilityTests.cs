/*
 * Tests the general utility library: encryption and password hashing, timed values, locks, culture
 * formatting and localized text, web and text helpers, file helpers, code and phone checks,
 * collections, XML, streams and threading helpers, placeholder text and the dynamic ElasticObject.
 * The tests share no state. Those that switch the current culture save it first and restore it in
 * a finally block, and those that write files work in a temp file or folder deleted at the end.
 * Timing tests use sleeps and bounded polling loops, with checkpoints placed well before or well
 * after each expiry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BelleLio;
using EvlaBex.Elastic;
using Xunit;

namespace TeltaZo.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void EncryptorRoundTripsEachAlgorithm()
        {
            // Every value of the algorithm enum is tried, so an added algorithm gets tested too.
            foreach (EncryptionAlgorithm alg in Enum.GetValues(typeof(EncryptionAlgorithm)))
            {
                string secret = Encryptor.Encrypt("Hello, world", alg, "key");
                Assert.NotEqual("Hello, world", secret);
                Assert.Equal("Hello, world", Decryptor.Decrypt(secret, alg, "key"));
            }
        }

        [Fact]
        public void EncryptUtiRoundTripsStreamAndBytes()
        {
            byte[] data = Encoding.UTF8.GetBytes("some data to hide");
            // The same round trips run with a key and with a null key.
            foreach (string key in new[] { "k", null })
            {
                var enc = new MemoryStream();
                // Encrypting from a stream and decrypting from bytes, then the reverse below,
                // checks that both overload pairs produce compatible data.
                new MemoryStream(data).Encrypt(enc, key);
                var dec = new MemoryStream();
                enc.ToArray().Decrypt(dec, key);
                Assert.Equal(data, dec.ToArray());
                enc = new MemoryStream();
                data.Encrypt(enc, key);
                dec = new MemoryStream();
                new MemoryStream(enc.ToArray()).Decrypt(dec, key);
                Assert.Equal(data, dec.ToArray());
            }
        }

        [Fact]
        public void PasswordHashVerifiesOnlyItsPassword()
        {
            string hash = PasswordHasher.HashPassword("secret");
            Assert.True(PasswordHasher.VerifyHashedPassword(hash, "secret"));
            Assert.False(PasswordHasher.VerifyHashedPassword(hash, "Secret"));
            byte[] bytes = Convert.FromBase64String(hash);
            // Flipping the lowest bit of one byte in the decoded hash must make verification fail
            // even with the right password.
            bytes[30] ^= 1;
            Assert.False(PasswordHasher.VerifyHashedPassword(Convert.ToBase64String(bytes), "secret"));
        }

        [Fact]
        public void ExpiringValuesExpireAndKeepAlive()
        {
            // Expires 1000 ms after the last renewal and returns "none" after that.
            var v = new ExpiringValue<string>("v", "none", TimeSpan.FromMilliseconds(1000), false);
            Assert.Equal("v", v.value);
            Thread.Sleep(500);
            // Renewed at 500 ms, so the value stays live until about 1500 ms: the check at 1200 ms
            // sees "v" and the one at 2000 ms sees "none".
            v.KeepLive();
            Thread.Sleep(700);
            Assert.Equal("v", v.value);
            Thread.Sleep(800);
            Assert.Equal("none", v.value);

            int ended = 0;
            var o = new AutoExpiringObject(TimeSpan.FromMilliseconds(1200), () => Interlocked.Increment(ref ended));
            Thread.Sleep(600);
            // Renewed at 600 ms with a 1200 ms window, so at 1400 ms the callback must not have
            // run yet.
            o.KeepAlive();
            Thread.Sleep(800);
            Assert.Equal(0, ended);
            // Polls up to 500 times 10 ms, about 5 seconds, for the expiry callback, then waits a
            // little more to catch a second, unwanted call.
            for (int i = 0; i < 500 && ended == 0; i++) Thread.Sleep(10);
            Thread.Sleep(200);
            Assert.Equal(1, ended);
            Assert.True(o.expired);

            var g = new AutoExpiringObject<string>("a", TimeSpan.FromMilliseconds(300));
            for (int i = 0; i < 500 && !g.expired; i++) Thread.Sleep(10);
            Assert.True(g.expired);
            // Setting a new value on an expired object makes it live again.
            g.o = "b";
            Thread.Sleep(100);
            Assert.False(g.expired);
            Assert.Equal("b", g.o);

            var cancel = new CancellationTokenSource();
            // A 10-minute object whose token is cancelled; the next lines check that a later
            // object still expires and calls back normally.
            new AutoExpiringObject(TimeSpan.FromMinutes(10), cancel.Token);
            cancel.Cancel();
            Thread.Sleep(100);
            ended = 0;
            new AutoExpiringObject(TimeSpan.FromMilliseconds(200), () => Interlocked.Increment(ref ended));
            for (int i = 0; i < 500 && ended == 0; i++) Thread.Sleep(10);
            Assert.Equal(1, ended);
        }

        [Fact]
        public void LockMakesOthersWait()
        {
            var target = new object();
            bool taken = false;
            Thread other;
            using (new Lock(target))
            {
                // The second thread must block on the same target until the using block ends, so
                // taken stays false during the 300 ms sleep.
                other = new Thread(() => { using (new Lock(target)) taken = true; });
                other.Start();
                Thread.Sleep(300);
                Assert.False(taken);
            }
            Assert.True(other.Join(5000));
            Assert.True(taken);

            string name = "TeltaZo.Tests." + Guid.NewGuid();
            bool free = true;
            // A string name makes Lock use a system mutex of that name, which the test probes with
            // its own Mutex.
            using (new Lock(name))
            {
                // Probed from another thread because a mutex is owned per thread: the owning
                // thread could acquire it again and would see it as free.
                var t = new Thread(() => { using (var m = new Mutex(false, name)) free = m.WaitOne(0); });
                t.Start(); t.Join();
                Assert.False(free);
            }
            // The probe releases the mutex when it gets it, so it does not stay held by a finished
            // thread.
            var t2 = new Thread(() => { using (var m = new Mutex(false, name)) { free = m.WaitOne(0); if (free) m.ReleaseMutex(); } });
            t2.Start(); t2.Join();
            Assert.True(free);

            // This thread takes the mutex and ends without releasing it, which leaves the mutex
            // abandoned; Lock is expected to acquire it anyway.
            var holder = new Thread(() => new Mutex(false, name).WaitOne());
            holder.Start(); holder.Join();
            using (new Lock(name, TimeSpan.FromSeconds(5)))
            {
                var t3 = new Thread(() => { using (var m = new Mutex(false, name)) free = m.WaitOne(0); });
                t3.Start(); t3.Join();
                Assert.False(free);
                Exception timedOut = null;
                // A 100 ms wait on a mutex held by the outer Lock must throw TimeoutException.
                var t4 = new Thread(() => { try { new Lock(name, TimeSpan.FromMilliseconds(100)); } catch (Exception e) { timedOut = e; } });
                t4.Start(); t4.Join();
                Assert.IsType<TimeoutException>(timedOut);
            }
            t2 = new Thread(() => { using (var m = new Mutex(false, name)) { free = m.WaitOne(0); if (free) m.ReleaseMutex(); } });
            t2.Start(); t2.Join();
            Assert.True(free);
        }

        [Fact]
        public void CultureFormatsNumbersAndCurrency()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                CultureUti.SetCulture("it");
                Assert.Equal("it", CultureUti.name);
                // Italian culture, 2 decimals, no grouping: 1234.5678 gives "1234,57"; with
                // grouping and 1 decimal it gives "1.234,6".
                Assert.Equal("1234,57", 1234.5678.ToString(2));
                Assert.Equal("1.234,6", 1234.5678m.ToString(1, true));
                Assert.Equal("1234.57", 1234.5678.ToStringUSA(2));
                Assert.Equal("1234,50", 1234.5m.ToStringIT(2));
                Assert.Equal("1,234.568", 1234.5678.ToString(CultureUti.ciUSA, 3, true));
                Assert.Equal("$1,234.50", 1234.5m.ToCurrencyUSA());
                Assert.Contains("1.234,50", 1234.5m.ToCurrencyIT());
                Assert.Equal("en-GB", DaltaraUti.ciGB.Name);
            }
            finally { CultureUti.SetCulture(saved); }
        }

        [Fact]
        public void CultureJsonPicksTheLanguage()
        {
            var saved = CultureInfo.CurrentCulture;
            try
            {
                // Each call adds the text for one culture to the JSON passed in, which starts as
                // null.
                string json = CultureUti.CultureToJSon(CultureUti.ciUSA, null, "Hello");
                json = CultureUti.CultureToJSon(CultureUti.ciItalian, json, "Ciao");
                Assert.Equal("Ciao", CultureUti.JSonToCulture(CultureUti.ciItalian, json));
                CultureUti.SetCulture("en");
                // Delocalize picks the entry for the current culture, so switching culture changes
                // the result.
                Assert.Equal("Hello", json.Delocalize());
                CultureUti.SetCulture("it");
                Assert.Equal("Ciao", json.Delocalize());
                CultureUti.AddStrings(new { UtilityTestsGreeting = "Hi" });
                // A {§name§} placeholder is replaced by the string registered under that property
                // name through AddStrings.
                Assert.Equal("Say Hi!", "Say {§UtilityTestsGreeting§}!".Delocalize());
            }
            finally { CultureUti.SetCulture(saved); }
        }

        [Fact]
        public void WebUtiTextHelpers()
        {
            Assert.Equal("Hello big world", WebUti.HTMLToText("<p>Hello <b>big</b> world</p>").Trim());
            // With a limit of 10, "Hello big..." would be 12 characters, so only "Hello..." (8)
            // fits.
            Assert.Equal("Hello...", "<p>Hello <b>big</b> world</p>".TrimHtml(10).Trim());
            string paragraph = string.Join(" ", Enumerable.Repeat("parola", 46));
            Assert.Equal(paragraph, WebUti.HTMLToText("<p>" + paragraph + "</p>").Trim());
            // 46 words of "parola" make a 321-character paragraph. With a limit of 17 it keeps two
            // whole words plus "...", 16 characters, since a third word would give 23.
            Assert.Equal("parola parola...", ("<p>" + paragraph + "</p>").TrimHtml(17).Trim());
            // Text between each marker pair is removed while the markers stay, for both pairs.
            Assert.Equal("a<!---->b<!---->c", StringUti.RemoveBetween("a<!--x-->b<!--y-->c", "<!--", "-->", false, false));
            string text = new string('a', 70) + " bcdefgh";
            // The 78-character input is cut to 72: 69 'a' plus "...", even though that splits the
            // first word.
            Assert.Equal(new string('a', 69) + "...", WebUti.TrimText(text, 72));
            Assert.Equal("short", WebUti.TrimText("short", 72));
            Assert.Equal("a%20b%26c", "a b&c".UrlEncode());
            Assert.Equal("a b&c", "a%20b%26c".UrlDecode());
            Assert.Equal("àé ok", WebUti.Base64Decode(WebUti.Base64Encode("àé ok")));
            Assert.True(WebUti.ValidateEmail("john.doe@example.com"));
            Assert.False(WebUti.ValidateEmail("john@doe@example.com"));
            Assert.False(WebUti.ValidateEmail("john.example.com"));
            Assert.Equal("rgb(10,20,30)", WebUti.ColorToRgb(System.Drawing.Color.FromArgb(10, 20, 30)));
            Assert.Equal(System.Drawing.Color.FromArgb(10, 20, 30).ToArgb(), WebUti.RgbToColor("rgb(10,20,30)").ToArgb());
            Assert.Equal(System.Drawing.Color.FromArgb(16, 32, 48).ToArgb(), WebUti.RgbToColor("#102030").ToArgb());
            // A color read from "#000000" is written back in hex and not in the rgb() form used on
            // the line above.
            Assert.Equal("#000000", WebUti.ColorToRgb(WebUti.RgbToColor("#000000")));
            Assert.Equal("dQw4w9WgXcQ", WebUti.YoutubeIdFromUrl("https://www.youtube.com/watch?v=dQw4w9WgXcQ&t=10"));
            Assert.Equal("dQw4w9WgXcQ", WebUti.YoutubeIdFromUrl("https://youtu.be/dQw4w9WgXcQ"));
            Assert.Equal("Xy3_kP9-qLm", WebUti.YoutubeIdFromUrl("https://youtu.be/Xy3_kP9-qLm?t=42"));
            Assert.Equal("Xy3_kP9-qLm", WebUti.YoutubeIdFromUrl("https://www.youtube.com/embed/Xy3_kP9-qLm?autoplay=1"));
            Assert.Null(WebUti.YoutubeIdFromUrl("https://example.com/"));
            // Strings become a JavaScript atob call over their Base64 form, and a null string
            // becomes the literal null.
            Assert.Equal("ATOB('YWI=')", "ab".ToJS());
            Assert.Equal("null", ((string)null).ToJS());
            Assert.Equal("1.5", 1.5.ToJS());
        }

        [Fact]
        public void FileUtiWalksHashesAndCopiesATree()
        {
            string root = Path.Combine(Path.GetTempPath(), "teltazo-" + Guid.NewGuid());
            try
            {
                FileUti.EnsureDirectory(Path.Combine(root, "src", "sub"));
                File.WriteAllText(Path.Combine(root, "src", "a.txt"), "abc");
                File.WriteAllText(Path.Combine(root, "src", "sub", "b.txt"), "abcd");
                File.WriteAllText(Path.Combine(root, "src", "sub", "c.log"), "x");
                string a = Path.Combine(root, "src", "a.txt");
                // The search goes into subfolders: a.txt and sub/b.txt match while c.log does not,
                // giving 2.
                Assert.Equal(2, FileUti.FileEnum(Path.Combine(root, "src"), "*.txt").Count());
                // Expects the MD5 digest of the three bytes "abc" as uppercase hex with no
                // separators.
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", FileUti.MD5(a));
                Assert.NotEqual(FileUti.Hash(a), FileUti.Hash(Path.Combine(root, "src", "sub", "b.txt")));
                Assert.Equal(3, FileUti.Size(a));
                // A missing file reports size -1 instead of throwing.
                Assert.Equal(-1, FileUti.Size(a + ".missing"));
                // Three files copied from src into dst, including the subfolder.
                Assert.Equal(3, FileUti.CopyFolder(Path.Combine(root, "src"), Path.Combine(root, "dst")));
                // Copying a folder onto itself, even with a trailing separator, copies nothing,
                // and so does copying into its own subfolder; the next lines check that no backup
                // folder appears and a.txt is unchanged.
                Assert.Equal(0, FileUti.CopyFolder(Path.Combine(root, "src"), Path.Combine(root, "src") + Path.DirectorySeparatorChar));
                Assert.Equal(0, FileUti.CopyFolder(Path.Combine(root, "src"), Path.Combine(root, "src", "sub", "backup")));
                Assert.False(Directory.Exists(Path.Combine(root, "src", "sub", "backup")));
                Assert.Equal("abc", File.ReadAllText(a));
                Assert.Equal("abcd", FileUti.ReadFilename(Path.Combine(root, "dst", "sub", "b.txt"), null));
                Assert.Equal("none", FileUti.ReadFilename(a + ".missing", "none"));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void DaltaraUtiChecksAndFormats()
        {
            Assert.True(DaltaraUti.PIVA_IsValid("12345678903"));
            // Same digits as the valid code except the last one, so the check digit must be
            // tested.
            Assert.False(DaltaraUti.PIVA_IsValid("12345678901"));
            // A sign or a space where a digit belongs must be rejected.
            Assert.False(DaltaraUti.PIVA_IsValid("+2345678903"));
            Assert.False(DaltaraUti.PIVA_IsValid(" 2345678903"));
            Assert.True(DaltaraUti.CFisc_IsValid("RSSMRA80A01H501U"));
            Assert.False(DaltaraUti.CFisc_IsValid("RSSMRA80A01H501A"));
            Assert.False(DaltaraUti.CFisc_IsValid("RSSMRA80A01H50"));
            Assert.True(DaltaraUti.ValidateFixedPhone("0612345678"));
            Assert.True(DaltaraUti.ValidateMobilePhone("+393331234567"));
            Assert.True(DaltaraUti.ValidatePhone("+39061234567"));
            Assert.False(DaltaraUti.ValidatePhone("06-1234"));
            string longDigits = new string('1', 40) + "x";
            // Long runs of digits with a bad final character must be rejected, and within 5
            // seconds, so run on a task with a bounded wait.
            var phoneCheck = Task.Run(() => DaltaraUti.ValidateFixedPhone(longDigits) || DaltaraUti.ValidateFixedPhone(new string('0', 200) + "x") || DaltaraUti.ValidateMobilePhone("+" + longDigits)
                || DaltaraUti.ValidatePhone(longDigits));
            Assert.True(phoneCheck.Wait(5000));
            Assert.False(phoneCheck.Result);
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "a=1\nb=2=3\n");
                // Lines are joined back with Environment.NewLine, whatever ending the file used.
                Assert.Equal("a=1" + Environment.NewLine + "b=2=3" + Environment.NewLine, DaltaraUti.ReadFile(file));
                // The split happens at the first '=' only, so the value of b is "2=3".
                Assert.Equal("2=3", DaltaraUti.ReadKeyValue(file)["b"]);
                // Opening with FileShare.None throws if either helper above still holds the file
                // open.
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
            finally { File.Delete(file); }
            // Expected phrases for today, three days ahead and two days ago.
            Assert.Equal("Oggi", DaltaraUti.DateDiffToString(DateTime.Now));
            Assert.Equal("Fra 3 giorni", DaltaraUti.DateDiffToString(DateTime.Today.AddDays(3)));
            Assert.Equal("2 giorni fa", DaltaraUti.DateDiffToString(DateTime.Today.AddDays(-2)));
            Assert.Equal("512 Bytes", DaltaraUti.SizeToString(512));
            // Sizes are divided by 1024 per unit: 1536 gives 1.5 KB and 3 * 1024 * 1024 gives 3.0
            // MB.
            Assert.Equal("1.5 KB", DaltaraUti.SizeToString(1536));
            Assert.Equal("3.0 MB", DaltaraUti.SizeToString(3 * 1024 * 1024));
            Assert.Matches("^[A-Z0-9]{12}$", DaltaraUti.GenerateRandomCode(12));
        }

        [Fact]
        public void CollectionsKeepOrderAndCallDelegates()
        {
            var list = new DictionaryList<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
            // Inserting at 0 puts "z" first, and removing "a" keeps the others in order, giving z,
            // b, c.
            list.Insert(0, "z", 0);
            Assert.True(list.Remove("a"));
            Assert.Equal(new[] { "z", "b", "c" }, list.Keys.ToArray());
            Assert.Equal(3, list["c"]);
            // key and value expose the entries by position: position 1 is "b" and position 2 holds
            // 3.
            Assert.Equal("b", list.key[1]);
            Assert.Equal(3, list.value[2]);
            list["d"] = 4;
            // Assigning a new key appends it, so "d" lands at position 3.
            Assert.Equal(3, list.IndexOfKey("d"));
            var copy = list.Clone();
            list["b"] = 20;
            // The clone keeps b at 2 after the original changes it to 20.
            Assert.Equal(new[] { 0, 2, 3, 4 }, copy.Select(p => p.Value).ToArray());

            var store = new System.Collections.Generic.Dictionary<string, int>();
            // Every dictionary operation is routed to the delegates, here all backed by store.
            var helper = new DictionaryHelper<string, int>(() => store.Count, store.ContainsKey, k => store[k],
                (k, v) => store[k] = v, k => store.Remove(k), () => store.Keys, () => store.Values, store.Clear);
            helper["x"] = 1;
            helper.Add("y", 2);
            Assert.True(helper.Remove("x"));
            Assert.False(helper.Remove("x"));
            Assert.Equal(2, Assert.Single(helper).Value);
            // Built without setter delegates: writing through it does nothing and throws nothing,
            // so store never gets "q".
            var readOnly = new DictionaryHelper<string, int>(() => store.Count, store.ContainsKey, k => store[k], () => store.Keys, () => store.Values);
            readOnly["q"] = 5;
            Assert.True(readOnly.IsReadOnly);
            Assert.False(store.ContainsKey("q"));

            var indexer = new Indexer<string, string>();
            // A plain Indexer keeps nothing, so reading back gives null, and an int one gives 0.
            indexer["k"] = "lost";
            Assert.Null(indexer["k"]);
            string last = null;
            // The getter, setter and value-list delegates are called for reads, writes and values.
            var indexerList = new IndexerList<string, string>(k => k + "!", (k, v) => last = k + v, () => new[] { "p" });
            indexerList["k"] = "v";
            Assert.Equal("kv", last);
            Assert.Equal("k!", indexerList.GetOrDefault("k"));
            Assert.Equal(new[] { "p" }, indexerList.values);
            Assert.Equal(0, new Indexer<int>()[3]);
        }

        [Fact]
        public void XmlUtiFindsChildrenAndShowsHtml()
        {
            const string xml = "<root><a><b x='1'>t</b></a><c/></root>";
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // "A/b" still finds <a>, so names are matched without case; "*" matches any child
            // name.
            Assert.Equal("1", doc.DocumentElement.FindChild("A/b").Attributes["x"].Value);
            Assert.Equal("b", doc.DocumentElement.FindChild("*/b").Name);
            Assert.Null(doc.DocumentElement.FindChild("a/z"));
            doc.LoadXml("<root><a/><a><b/></a></root>");
            // The first <a> has no <b>, so the search must go on to the second <a> instead of
            // stopping.
            Assert.Equal("b", doc.DocumentElement.FindChild("a/b").Name);
            Assert.Equal("b", doc.DocumentElement.FindChild("*/b").Name);
            string html = XmlUti.ConvertXmlToHtml(xml);
            // The test expects these escapes written exactly as shown, with no semicolons.
            Assert.Contains("&ltb&gt", html);
            Assert.Contains("&lt/b&gt", html);
            Assert.Contains("&lt/root&gt", html);
        }

        [Fact]
        public void StreamsTasksAndUsers()
        {
            var copy = new MemoryStream();
            StreamUti.Copy(new MemoryStream(Encoding.UTF8.GetBytes("hello")), copy);
            // Reads the copied bytes back as Base64 and as plain text.
            Assert.Equal("aGVsbG8=", new MemoryStream(copy.ToArray()).ReadAll64());
            Assert.Equal("hello", new MemoryStream(copy.ToArray()).ReadAll());

            var ss = new StringStream();
            using (var s = ss.Open()) s.Write(Encoding.UTF8.GetBytes("hi"));
            // What is written through Open is stored in data as Base64, and Open(data) reads it
            // back.
            Assert.Equal("aGk=", ss.data);
            using (var s = ss.Open(ss.data)) Assert.Equal("hi", s.ReadAll());

            var done = new ManualResetEventSlim();
            TaskUti.ExecuteAfter(done.Set, TimeSpan.FromMilliseconds(100));
            Assert.True(done.Wait(5000));

            double sum = 0;
            int count = 0;
            Parallel.For(0, 200, i => { ParallelUti.Add(ref sum, 0.5); ParallelUti.Add(ref count, 1); });
            // 200 additions of 0.5 give exactly 100; concurrent updates from Parallel.For must not
            // be lost.
            Assert.Equal(100, sum);
            Assert.Equal(200, count);

            var m1 = new MemoryStream();
            var m2 = new MemoryStream();
            // Both streams are disposed and the null entry is skipped.
            using (new MultiUsing(m1, null, m2)) { }
            Assert.False(m1.CanRead || m2.CanRead);

            UserUti.SetUser(() => new UserUti.User { id = 7, name = "ann" });
            Assert.Equal(7, UserUti.idUser);
            Assert.Equal("ann", UserUti.userName);
            UserUti.SetUser(null);
            // With no user source set, idUser falls back to int.MaxValue.
            Assert.Equal(int.MaxValue, UserUti.idUser);
        }

        [Fact]
        public void IpsumGivesTheAskedWordsAndSentences()
        {
            char[] gaps = { ' ', ',', '.', '\r', '\n' };
            // Words are counted after splitting on spaces, punctuation and line breaks.
            Assert.Equal(12, Ipsum.GetWords(12).Split(gaps, StringSplitOptions.RemoveEmptyEntries).Length);
            // Sentences are split on a period followed by a line break, and blank pieces are
            // dropped.
            var sentences = Ipsum.GetSentences(3, 8).Split(new[] { "." + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => s.Trim().Length > 0).ToArray();
            Assert.Equal(3, sentences.Length);
            Assert.All(sentences, s => Assert.Equal(8, s.Split(gaps, StringSplitOptions.RemoveEmptyEntries).Length));
        }

        [Fact]
        public void ElasticObjectHoldsAttributesAndElements()
        {
            var root = new ElasticObject("root", null);
            root.Add("id", 1);
            dynamic d = root;
            d.name = "first";
            // Setting id through the dynamic view overwrites the attribute added above.
            d.id = 2;
            Assert.Equal(2, (int)d.id);
            Assert.Equal("first", root.Hierarchy.GetAttributeValue("name"));
            root.Hierarchy.SetAttributeValue("name", "second");
            Assert.Equal("second", (string)d.name);
            root.Hierarchy.RemoveAttribute("id");
            // After id is removed only name is left among the member names.
            Assert.Equal(new[] { "name" }, root.GetDynamicMemberNames().ToArray());

            var x1 = new ElasticObject("x", 1);
            var y = new ElasticObject("y", 2);
            var x2 = new ElasticObject("x", 3);
            root.AddElement(x1);
            root.AddElement(y);
            // Elements with the same name are kept together: x2 goes after x1 and before y, giving
            // values 1, 3, 2, and Element("x") returns the first x.
            root.AddElement(x2);
            Assert.Same(root, y.InternalParent);
            Assert.Same(x1, root.Hierarchy.Element("x"));
            Assert.Same(y, d.y);
            Assert.Equal(new[] { 1, 3, 2 }, root.Hierarchy.Elements.Select(e => (int)e.InternalValue).ToArray());
            root.Hierarchy.RemoveElement(x1);
            Assert.Equal(new[] { 3, 2 }, root.Hierarchy.Elements.Select(e => (int)e.InternalValue).ToArray());
        }
    }
}
