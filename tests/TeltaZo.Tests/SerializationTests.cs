/*
 * Exercises the serialization library's binary, XML and JSON readers and writers, its cloning and
 * equality helpers, and its reflection helpers. The nested classes at the top are fixtures. Each
 * one carries a kind of field, attribute or hook interface, and the tests build instances, write
 * them, read them back and compare fields. Counters such as loaded, before and after are bumped by
 * hook methods, so a test can assert a hook ran exactly once per object read. Types with a
 * Serialize name are found by that name when XML, JSON or FindType refer to it. The last test
 * builds throwaway application domains in a temp folder to check type lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace TeltaZo.Tests
{
    public class SerializationTests
    {
        public enum Shade { Light, Dark }

        /// <summary>
        /// Registered under the name "SerTests.Part", which the XML and JSON tests use in type
        /// attributes and FindType resolves back to this class.
        /// </summary>
        [Serialize("SerTests.Part")]
        public class Part : ISerializable_AfterLoad
        {
            [Serialize("n")] public string name;
            [Serialize("v")] public int value;
            /// <summary>
            /// Not serialized: it only counts OnAfterLoad calls, so a fresh read object should hold
            /// 1.
            /// </summary>
            public int loaded;
            public void OnAfterLoad() { loaded++; }
        }

        /// <summary>
        /// A dictionary subclass with an after-load hook, used to check that the hook also fires
        /// for collection types read as the root object.
        /// </summary>
        public class Tally : Dictionary<string, int>, ISerializable_AfterLoad { public int loaded; public void OnAfterLoad() { loaded++; } }

        /// <summary>
        /// Travels as the single string in SerializableValue rather than as fields. OnAfterRead
        /// sets after, which lets J6 check that the hook ran on a nested value read through
        /// Note.Read.
        /// </summary>
        public class Mark : ISerializableAsValue, ISerializeAfterRead
        {
            public string SerializableValue { get; set; }
            public bool after;
            public void OnAfterRead() { after = true; }
        }

        /// <summary>
        /// Attributes with no matching field (such as "z" in J2) are collected into unknowns
        /// instead of being dropped.
        /// </summary>
        public class Keep : ISerializeKeepUnknown
        {
            [Serialize("a")] public int a;
            public object unknowns { get; set; }
        }

        /// <summary>
        /// One field for each value shape the readers must handle: enum, Color, Point, Rectangle,
        /// DateTime, array, Angle, nested object, lists, dictionaries, DictionaryList and a plain
        /// object. title carries Serialize without a name, so it travels under its field name.
        /// </summary>
        public class Graph
        {
            [Serialize] public string title;
            [Serialize("shade")] public Shade shade;
            [Serialize("color")] public Color color;
            [Serialize("at")] public Point at;
            [Serialize("box")] public Rectangle box;
            [Serialize("when")] public DateTime when;
            [Serialize("values")] public double[] values;
            [Serialize("angle")] public Angle angle;
            [Serialize("part")] public Part part;
            [Serialize("tags")] public List<string> tags;
            /// <summary>
            /// SerializeList and SerializeDictionary mark the collections whose items are full
            /// objects and not simple values.
            /// </summary>
            [SerializeList("parts")] public List<Part> parts;
            [Serialize("scores")] public Dictionary<string, int> scores;
            [SerializeDictionary("map")] public Dictionary<string, Part> map;
            [Serialize("table")] public DictionaryList<string, int> table;
            /// <summary>
            /// Declared as object, so the stored value must carry its own type, as the type="Int32"
            /// attribute does in J2.
            /// </summary>
            [Serialize("extra")] public object extra;
        }

        /// <summary>
        /// Mixes attribute-driven fields (id, inner) with its own Write and Read for text and mark,
        /// and implements all three hooks so each call can be counted.
        /// </summary>
        [Serialize("SerTests.Note")]
        public class Note : ISerializable, ISerializeBeforeRead, ISerializeAfterRead, ISerializable_AfterLoad
        {
            [Serialize("id")] public int id;
            [Serialize("inner")] public Note inner;
            public string text;
            public Mark mark = new Mark();
            public int before, after, loaded;
            public void Write(ISerializerWriter writer)
            {
                // text is written as an attribute by hand because it has no Serialize attribute.
                writer.WriteAttribute(null, "text", text, null);
                // The mark child is written only when it has a value, so Read must tolerate its
                // absence.
                if (mark.SerializableValue != null) writer.Write("mark", mark, false);
            }
            public void Read(ISerializerReader reader)
            {
                text = reader.ReadAttribute<string>("text");
                // Reads into the existing mark instance instead of replacing it, which is why mark
                // is created in the field initializer.
                foreach (var c in reader.Children) if (c.Name == "mark") c.Read(mark);
            }
            public void OnBeforeRead() { before++; }
            public void OnAfterRead() { after++; }
            public void OnAfterLoad() { loaded++; }
        }

        /// <summary>
        /// The decimals arguments round on write: J4 expects d = 1.23456 to come back as 1.23 and m
        /// = 2.54m as 2.5.
        /// </summary>
        public class Flat
        {
            [Serialize("s")] public string s;
            [Serialize("b")] public bool b;
            [Serialize("i")] public int i;
            [Serialize("d", decimals: 2)] public double d;
            [Serialize("m", decimals: 1)] public decimal m;
            [Serialize("e")] public Shade e;
            [Serialize("c")] public Color c;
        }

        /// <summary>
        /// Clone fixture: only part, plain and plains carry DeepCopy, while title, tags and turn
        /// have none, so J7 can compare the copy behaviour of both kinds.
        /// </summary>
        public class Doc
        {
            public string title;
            [DeepCopy] public Part part;
            public List<string> tags;
            public Angle turn;
            [DeepCopy] public Plain plain;
            [DeepCopy] public List<Plain> plains;
        }

        public class Plain { public string label; public int size; }

        /// <summary>
        /// Serialize without names, so JSON keys "Text" and "size" match the field names exactly.
        /// </summary>
        public class Label { [Serialize] public string Text; [Serialize] public int size; }

        [Fact]
        public void J1_BinaryRoundTripOfAnObjectGraph()
        {
            // One instance filled in every field except extra, which this test does not check.
            var g = new Graph
            {
                title = "graph", shade = Shade.Dark, color = Color.FromArgb(10, 20, 30, 40),
                at = new Point(3, 4), box = new Rectangle(1, 2, 30, 40),
                when = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), values = new[] { 1.5, -2.25 },
                angle = new Angle(45, Angle.Deg), part = new Part { name = "p", value = 7 },
                tags = new List<string> { "a", "b" }, parts = new List<Part> { new Part { name = "q", value = 8 } },
                scores = new Dictionary<string, int> { { "x", 1 }, { "y", 2 } },
                map = new Dictionary<string, Part> { { "k", new Part { name = "r", value = 9 } } },
                table = new DictionaryList<string, int>()
            };
            // table is filled after the initializer through its indexer, so its content comes from
            // that call.
            g.table["t"] = 5;
            string file = Path.GetTempFileName();
            // The same graph goes through a temp file here and through a string on the next lines,
            // and both results are checked by the same loop.
            SerializeBinaryWriter.WriteToFile(file, "graph", g);
            var fromFile = SerializeBinaryReader.ReadFromFile<Graph>(file, "graph");
            File.Delete(file);
            var fromText = SerializeBinaryReader.ReadFromString<Graph>(SerializeBinaryWriter.WriteToString("graph", g), "graph");
            foreach (var r in new[] { fromFile, fromText })
            {
                Assert.Equal("graph", r.title);
                Assert.Equal(Shade.Dark, r.shade);
                // Compared by ToArgb because Color equality also looks at name and known-color
                // state, not just the channel values.
                Assert.Equal(g.color.ToArgb(), r.color.ToArgb());
                Assert.Equal(g.at, r.at);
                Assert.Equal(g.box, r.box);
                Assert.Equal(g.when, r.when);
                Assert.Equal(g.values, r.values);
                // The angle comes back as the text it was written as (its format is CultureUti's).
                Assert.Equal(double.Parse(g.angle.SerializableValue, CultureUti.ciUSA), r.angle.deg, 6);
                Assert.Equal(7, r.part.value);
                Assert.Equal(g.tags, r.tags);
                Assert.Equal("q", r.parts[0].name);
                Assert.Equal(g.scores, r.scores);
                Assert.Equal(9, r.map["k"].value);
                Assert.Equal(5, r.table["t"]);
            }
            // The read ran OnAfterLoad on the nested part exactly once.
            Assert.Equal(1, fromText.part.loaded);
            // Lists and dictionaries without generic arguments of their own.
            var bag = SerializeBinaryReader.ReadFromString<ArrayList>(SerializeBinaryWriter.WriteToString("bag", new ArrayList { "a", 2 }), "bag");
            Assert.Equal(new object[] { "a", 2 }, bag.ToArray());
            var hash = SerializeBinaryReader.ReadFromString<Hashtable>(SerializeBinaryWriter.WriteToString("hash", new Hashtable { { "k", 3 } }), "hash");
            Assert.Equal(3, hash["k"]);
            var tally = SerializeBinaryReader.ReadFromString<Tally>(SerializeBinaryWriter.WriteToString("tally", new Tally { { "k", 4 } }), "tally");
            Assert.Equal(4, tally["k"]);
            // Parts derives from List<Part>, so the reader must find the item type through the
            // base class.
            var derived = SerializeBinaryReader.ReadFromString<Parts>(SerializeBinaryWriter.WriteToString("parts", new Parts { new Part { name = "s" } }), "parts");
            Assert.Equal("s", derived[0].name);
        }

        [Fact]
        public void J6_OwnFormatsAndReadHooksThroughStreams()
        {
            var note = new Note { id = 3, text = "outer", inner = new Note { id = 4, text = "inner" } };
            note.mark.SerializableValue = "m";
            // The same MemoryStream is written and then read, so Position is set back to 0 first;
            // otherwise the reader would start at the end.
            var stream = new MemoryStream();
            SerializeBinaryWriter.WriteToStream(stream, "note", note);
            stream.Position = 0;
            var r = SerializeBinaryReader.ReadFromStream<Note>(stream, "note");
            Assert.Equal(new object[] { 3, "outer", 4, "inner" }, new object[] { r.id, r.text, r.inner.id, r.inner.text });
            // Each hook ran once on the outer note and once on the inner one, so nested reads do
            // not repeat or skip hooks.
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { r.before, r.after, r.loaded, r.inner.before, r.inner.after });
            Assert.Equal("m", r.mark.SerializableValue);
            // Proves the OnAfterRead hook of Mark fired even though Mark was read through Note's
            // own Read.
            Assert.True(r.mark.after);
            stream = new MemoryStream();
            SerializeBinaryWriter.WriteToStream(stream, "tally", new Tally { { "k", 4 } });
            stream.Position = 0;
            Assert.Equal(1, SerializeBinaryReader.ReadFromStream<Tally>(stream, "tally").loaded);
            // A DictionaryList with int keys must also round-trip; the values are looked up by the
            // keys 0 and 1.
            var table = new DictionaryList<int, string>();
            table[0] = "zero";
            table[1] = "one";
            var back = SerializeBinaryReader.ReadFromString<DictionaryList<int, string>>(SerializeBinaryWriter.WriteToString("t", table), "t");
            Assert.Equal(new[] { "zero", "one" }, new[] { back[0], back[1] });
        }

        [Fact]
        public void J2_XmlReadOfHandWrittenXml()
        {
            // Hand-written input: color "#0A141E28" is read as A, R, G, B hex pairs, giving 10,
            // 20, 30 and 40, as the assertion below checks. Point uses "3;4" and arrays use "|"
            // between items. Simple list and dictionary items are Row elements whose value sits in
            // the assemblyQualifiedType attribute, with dictionary keys in Key.
            string xml = "<graph title=\"t\" shade=\"Dark\" color=\"#0A141E28\" at=\"3;4\" values=\"1.5|2\">"
                + "<part n=\"p\" v=\"7\"/><tags><Row assemblyQualifiedType=\"a\"/><Row assemblyQualifiedType=\"b\"/></tags>"
                + "<parts><Row n=\"q\" v=\"8\"/></parts><scores><Row Key=\"x\" assemblyQualifiedType=\"1\"/></scores>"
                + "<map><Row Key=\"k\" n=\"r\" v=\"9\"/></map><extra type=\"Int32\">12</extra></graph>";
            var g = SerializeXmlReader.ReadFromString<Graph>(xml, "graph");
            Assert.Equal("t", g.title);
            Assert.Equal(Shade.Dark, g.shade);
            Assert.Equal(Color.FromArgb(10, 20, 30, 40).ToArgb(), g.color.ToArgb());
            Assert.Equal(new Point(3, 4), g.at);
            Assert.Equal(new[] { 1.5, 2 }, g.values);
            Assert.Equal(7, g.part.value);
            Assert.Equal(new[] { "a", "b" }, g.tags);
            Assert.Equal("q", g.parts[0].name);
            Assert.Equal(1, g.scores["x"]);
            Assert.Equal(9, g.map["k"].value);
            Assert.Equal(12, g.extra);
            Assert.Equal(1, g.part.loaded);
            // Without a type argument the reader builds the object named by the type attribute,
            // here a boxed 12.
            Assert.Equal(12, SerializeXmlReader.ReadFromString("<n type=\"Int32\">12</n>", "n"));
            // The registered name "SerTests.Note" picks the class, and each of its three hooks
            // still runs once.
            var byName = (Note)SerializeXmlReader.ReadFromString("<note type=\"SerTests.Note\" id=\"5\" text=\"x\"/>", "note");
            Assert.Equal(new object[] { 5, "x", 1, 1, 1 }, new object[] { byName.id, byName.text, byName.before, byName.after, byName.loaded });
            // For int keys the rows carry the key in an idKey attribute instead of Key.
            var ids = SerializeXmlReader.ReadFromString<Dictionary<int, string>>("<ids><Row idKey=\"1\" assemblyQualifiedType=\"a\"/><Row idKey=\"2\" assemblyQualifiedType=\"b\"/></ids>", "ids");
            Assert.Equal(new[] { "a", "b" }, new[] { ids[1], ids[2] });
            var tally = SerializeXmlReader.ReadFromString<Tally>("<t><Row Key=\"x\" assemblyQualifiedType=\"4\"/></t>", "t");
            Assert.Equal(new[] { 4, 1 }, new[] { tally["x"], tally.loaded });
            // An untyped ArrayList row names its item class in type, so the row becomes a Part.
            var bag = SerializeXmlReader.ReadFromString<ArrayList>("<bag><Row type=\"SerTests.Part\" n=\"p\"/></bag>", "bag");
            Assert.Equal("p", ((Part)bag[0]).name);
            var keep = SerializeXmlReader.ReadFromString<Keep>("<keep a=\"1\" z=\"2\"/>", "keep");
            // Writing the object as JSON must leave the collected unknowns as they are.
            SerializeJSonWriter.WriteToString(keep);
            Assert.Single((IEnumerable)keep.unknowns);
            // Reading again into the same instance (third argument) still leaves one unknown
            // entry, not two.
            SerializeXmlReader.ReadFromString("<keep a=\"1\" z=\"2\"/>", "keep", keep);
            Assert.Single((IEnumerable)keep.unknowns);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            var f = new Graph();
            // This overload fills an existing instance read from a file instead of creating one.
            SerializeXmlReader.ReadFromFile(file, "graph", f);
            File.Delete(file);
            Assert.Equal(9, f.map["k"].value);
        }

        [Fact]
        public void J4_JSonWriteAndReadBack()
        {
            // s holds a double quote, to check escaping in both directions.
            var o = new Flat { s = "x\"y", b = true, i = 42, d = 1.23456, m = 2.54m, e = Shade.Dark, c = Color.FromArgb(1, 2, 3) };
            var r = SerializeJSonReader.ReadFromString<Flat>(SerializeJSonWriter.WriteToString(o));
            // Expected values follow the decimals arguments of Flat: 1.23456 rounds to 1.23 and
            // 2.54m to 2.5.
            Assert.Equal(new object[] { "x\"y", true, 42, 1.23, 2.5m, Shade.Dark, o.c.ToArgb() },
                new object[] { r.s, r.b, r.i, r.d, r.m, r.e, r.c.ToArgb() });
        }

        [Fact]
        public void J5_JSonReadOfListAndDictionary()
        {
            string json = "[{\"n\":\"a\",\"v\":1},{\"n\":\"b\",\"v\":2}]";
            var list = SerializeJSonReader.ReadListFromString<Part>(json);
            Assert.Equal(new[] { "a", "b" }, new[] { list[0].name, list[1].name });
            // The first argument names the field used as key: "v" gives keys 1 and 2, so dict[2]
            // is the part named "b".
            var dict = SerializeJSonReader.ReadDictionaryFromString<int, Part>("v", json);
            Assert.Equal("b", dict[2].name);
            var labels = SerializeJSonReader.ReadDictionaryFromString<string, Label>("Text", "[{\"Text\":\"x\",\"size\":3}]");
            Assert.Equal(3, labels["x"].size);
            // scores arrives as a JSON object and parts as a JSON array inside the same document.
            var g = SerializeJSonReader.ReadFromString<Graph>("{\"title\":\"t\",\"scores\":{\"x\":3},\"part\":{\"n\":\"p\",\"v\":7},\"parts\":" + json + "}");
            Assert.Equal(new object[] { "t", 3, 7, "b" }, new object[] { g.title, g.scores["x"], g.part.value, g.parts[1].name });
            // The JSON text is [{"n":"a\"}","v":1}]. The quote and the closing brace inside the
            // string must not end the value or the object.
            var braced = SerializeJSonReader.ReadListFromString<Part>("[{\"n\":\"a\\\"}\",\"v\":1}]");
            Assert.Equal(new object[] { "a\"}", 1 }, new object[] { braced[0].name, braced[0].value });
            // The "Version" key carries the registered type name, which selects Note for the
            // untyped read.
            var note = (Note)SerializeJSonReader.ReadFromString("{\"Version\":\"SerTests.Note\",\"text\":\"x\"}");
            Assert.Equal(new object[] { "x", 1, 1, 1 }, new object[] { note.text, note.before, note.after, note.loaded });
            var notes = SerializeJSonReader.ReadFromString<List<Note>>("[{\"text\":\"y\"}]");
            Assert.Equal(new object[] { "y", 1 }, new object[] { notes[0].text, notes[0].loaded });
            Assert.Equal("\u00e9/", SerializeJSonReader.UnescapeString("\\u00e9\\/"));
            Assert.Equal(3, SerializeJSonReader.ReadFromString<Tally>("{\"x\":3}")["x"]);
            Assert.Equal("a", SerializeJSonReader.ReadFromString<Parts>("[{\"n\":\"a\"}]")[0].name);
        }

        [Fact]
        public void J7_CloneCopiesDeepWhereAskedAndIsEqualsToSeesChanges()
        {
            var src = new Doc { title = "d", part = new Part { name = "p", value = 1 }, tags = new List<string> { "a" } };
            // A plain Clone still gives a separate part, because part is marked DeepCopy; the next
            // lines check this and that IsEqualsTo compares values.
            var copy = src.Clone();
            Assert.True(src.IsEqualsTo(copy));
            copy.part.value = 2;
            Assert.Equal(1, src.part.value);
            Assert.False(src.IsEqualsTo(copy));
            // tags has no DeepCopy, so only deepCopy: true gives the copy its own list; adding "b"
            // to it must leave src.tags as {"a"}.
            var deep = src.Clone(deepCopy: true);
            deep.tags.Add("b");
            Assert.Equal(new[] { "a" }, src.tags);
            src.turn = new Angle(10, Angle.Deg);
            // The Angle comes back as a new instance even without DeepCopy.
            Assert.NotSame(src.turn, src.Clone().turn);
            // Plain has no Serialize attributes, so cloning must still copy its public fields, and
            // the plains list must hold new Plain instances.
            var plain = new Doc { plain = new Plain { label = "p", size = 2 }, plains = new List<Plain> { new Plain { label = "q", size = 3 } } };
            var plainCopy = plain.Clone();
            Assert.Equal(new object[] { "p", 2, "q", 3 }, new object[] { plainCopy.plain.label, plainCopy.plain.size, plainCopy.plains[0].label, plainCopy.plains[0].size });
            Assert.NotSame(plain.plains[0], plainCopy.plains[0]);
            Assert.True(plain.IsEqualsTo(plainCopy));
            plainCopy.plains[0].size = 4;
            // Changing one nested item size from 3 to 4 makes the two no longer equal.
            Assert.False(plain.IsEqualsTo(plainCopy));
            var label = new Label { Text = "t", size = 5 }.Clone();
            Assert.Equal(new object[] { "t", 5 }, new object[] { label.Text, label.size });
            // Clone of lists with null items, of value-type items and of dictionaries must give
            // equal content.
            Assert.Equal(new List<string> { "a", null }, new List<string> { "a", null }.Clone());
            Assert.Equal(new List<DateTime> { new DateTime(2020, 1, 2) }, new List<DateTime> { new DateTime(2020, 1, 2) }.Clone());
            Assert.Equal(new List<Part> { null }, new List<Part> { null }.Clone());
            Assert.Equal(new Dictionary<string, int> { ["a"] = 3 }, new Dictionary<string, int> { ["a"] = 3 }.Clone());
            // Items of a List<object> are cloned by their runtime type, so the Part keeps its
            // name.
            Assert.Equal("p", ((Part)new List<object> { new Part { name = "p" } }.Clone()[0]).name);
        }

        /// <summary>
        /// Exposed under the Name "take", which Invoke uses in J8. The IComparable parameter makes
        /// the call match a string argument to an interface parameter.
        /// </summary>
        public class Taker { [Name("take")] public string Take(IComparable value) { return "took " + value; } }

        [Fact]
        public void J8_ReflectionToolkit()
        {
            Assert.Equal(typeof(Part), ReflectUti.FindType("SerTests.Part"));
            // A short framework type name resolves too: "Boolean" gives bool.
            Assert.Equal(typeof(bool), ReflectUti.FindType("Boolean"));
            Assert.Equal("Dark", ReflectUti.EnumToName(Shade.Dark));
            Assert.Equal(Shade.Dark, ReflectUti.EnumFromName(typeof(Shade), "Dark"));
            // Shade.Dark is 1 because Light is declared first, so converting the int 1 gives Dark
            // as well.
            Assert.Equal(new object[] { 12, 2.5, Shade.Dark, Shade.Dark },
                new[] { "12".ConvertTo(typeof(int)), "2.5".ConvertTo(typeof(double)), "Dark".ConvertTo(typeof(Shade)), 1.ConvertTo(typeof(Shade)) });
            // Nine flags, so the array length is not a multiple of eight.
            var bits = new[] { true, false, true, true, false, false, false, true, true };
            Assert.Equal(bits, ReflectUti.Serialize(bits).Deserialize<bool[]>());
            Assert.Equal(new List<int> { 1, 2 }, ReflectUti.Serialize(new List<int> { 1, 2 }).Deserialize<List<int>>());
            var label = new Label { Text = "t" };
            // Fields are set and read by name; GetValue<int> returns the value typed.
            label.SetObjectValue("size", 6);
            Assert.Equal(new object[] { "t", 6 }, new object[] { label.GetValue("Text"), label.GetValue<int>("size") });
            Assert.Equal(new[] { true, false }, new[] { typeof(Part).HasAttribute<SerializeAttribute>(), typeof(Part).HasAttribute<NameAttribute>() });
            Assert.Equal("took s", new Taker().Invoke<string>("take", "s"));
            // GetImplementedType returns the item type: int for int[], and Part for Parts through
            // its List<Part> base.
            Assert.Equal(new[] { typeof(int), typeof(Part) }, new[] { ReflectUti.GetImplementedType(new[] { 1 }), ReflectUti.GetImplementedType(new Parts()) });
            // A native library in the base folder of a fresh domain leaves the type map whole.
            string dir = Path.Combine(Path.GetTempPath(), "J8-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(ReflectUti).Assembly.Location), "*.dll"))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // Adds a file named native.dll whose bytes cannot be loaded as a managed assembly, so
            // the type scan in that folder has to skip it.
            File.WriteAllBytes(Path.Combine(dir, "native.dll"), new byte[] { 0x7F, (byte)'E', (byte)'L', (byte)'F', 2, 1, 1, 0 });
            AppDomain domain = AppDomain.CreateDomain("J8", null, new AppDomainSetup { ApplicationBase = dir });
            // The lookup runs inside the new domain, and only the type name, a string, is handed
            // back through domain data.
            domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("found", ReflectUti.FindType("Boolean")?.Name));
            Assert.Equal("Boolean", domain.GetData("found"));
            AppDomain.Unload(domain);
            // A name asked for before the plug-in that holds it is loaded is found once it is.
            Assert.Null(ReflectUti.FindType("SerTests.Plugin"));
            domain = AppDomain.CreateDomain("J8b", null, new AppDomainSetup { ApplicationBase = dir });
            // The plug-in assembly is built and saved from a separate domain, so the test domain
            // loads it only through LoadFrom below.
            domain.DoCallBack(() =>
            {
                var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("J8Plugin"), AssemblyBuilderAccess.Save, AppDomain.CurrentDomain.BaseDirectory);
                var type = builder.DefineDynamicModule("J8Plugin", "J8Plugin.dll").DefineType("Plugin", TypeAttributes.Public);
                // The first constructor argument is the registered name "SerTests.Plugin" that
                // FindType is asked for later.
                type.SetCustomAttribute(new CustomAttributeBuilder(typeof(SerializeAttribute).GetConstructors()[0], new object[] { "SerTests.Plugin", null, true, int.MaxValue, false, 0, false, false, false }));
                type.CreateType();
                builder.Save("J8Plugin.dll");
            });
            // Unloading the builder domain releases the saved file before the test domain loads
            // it.
            AppDomain.Unload(domain);
            Assembly.LoadFrom(Path.Combine(dir, "J8Plugin.dll"));
            Assert.Equal("Plugin", ReflectUti.FindType("SerTests.Plugin")?.Name);
            // Deletes the temp folder with its copied and generated files.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A named subclass of List&lt;Part&gt;, used to check lookups that go through a base
        /// collection type.
        /// </summary>
        public class Parts : List<Part> { }
    }
}
