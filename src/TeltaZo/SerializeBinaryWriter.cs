/*
 * Serializes an object graph into a compact binary stream of tagged records. Records for nodes,
 * attributes and content go through one BinaryWriter into an in-memory buffer, while each node and
 * attribute name is stored once in a name table and referenced by its index. The output is only
 * framed when the writer is disposed or ToString is called: an uncompressed signature, then a GZip
 * body holding the name table followed by the buffered records. Write picks a path by the object's
 * kind, and lists, dictionaries and plain objects recurse through WriteObject, WriteList and
 * WriteDictionary, with the Serializer helpers receiving this writer for members and children.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using BelleLio;

namespace TeltaZo
{
    /// <summary>
    /// Binary formatter object, writes object data to file
    /// </summary>
    public class SerializeBinaryWriter : ISerializerWriter, IDisposable
    {
        /// <summary>
        /// Sets up the buffer, its writer and an empty name table; being private, it is reached
        /// only through the stream constructor below.
        /// </summary>
        private SerializeBinaryWriter()
        {
            // Records are buffered instead of going straight to the target because the name table
            // they refer to has to be written ahead of them.
            buffer = new MemoryStream();
            // Strings get BinaryWriter's length prefix in the shared Unicode encoding, the same
            // one WriteTo uses for the name table.
            output = new BinaryWriter(buffer, BinaryFormat.TextEncoding);
            names = new List<string>();
        }

        /// <summary>
        /// The target receives nothing until Dispose runs.
        /// </summary>
        private SerializeBinaryWriter(Stream target)
            : this()
        {
            this.target = target;
        }
        /// <summary>
        /// Current node information
        /// </summary>
        public SerializeAttribute saCurrent
        {
            // Read by Write, WriteList and WriteDictionary to choose row and key names, the
            // empty-is-default rule and saveType; nothing in this class assigns it, so it keeps
            // whatever value the caller set.
            get { return current; }
            set { current = value; }
        }
        /// <summary>
        /// Emits the finished output: the signature as a raw Int32, then a GZip body with the name
        /// count, each name, and the buffered records. Both the BinaryWriter and the GZipStream
        /// leave the stream open, so the caller can keep using or rewinding it.
        /// </summary>
        private void WriteTo(Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream, BinaryFormat.TextEncoding, true))
            {
                writer.Write(BinaryFormat.Signature);

            }
            // The name table must be complete at this point: every index already written into the
            // buffer points into it.
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Compress, true))
            {
                using (var nameWriter = new BinaryWriter(gzip, BinaryFormat.TextEncoding, true))
                {
                    // Names go out in list order, so position i here matches index i handed out by
                    // NameIndex.
                    nameWriter.Write(this.names.Count);
                    foreach (string name in this.names)
                        nameWriter.Write(name);
                }
                // The name writer is disposed first so its bytes reach the GZip stream before the
                // records. Rewinding is needed because the buffer sits at its end after writing;
                // CopyTo leaves it at the end again, so records written after a ToString call
                // still append.
                this.buffer.Position = 0;
                this.buffer.CopyTo(gzip);
            }
        }
        /// <summary>
        /// Object string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Builds the same signature-plus-GZip bytes a save would produce and returns them
            // decoded by StreamReader's default UTF-8 detection, so the characters mirror the
            // compressed bytes.
            using (MemoryStream stream = new MemoryStream())
            {
                WriteTo(stream);
                // Rewind so the reader starts at the signature.
                stream.Position = 0;
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Dispose object
        /// </summary>
        public void Dispose()
        {
            // Only a writer created with a target stream produces output; the target is not closed
            // here, which is left to its owner.
            if (target != null)
            {
                WriteTo(target);
            }

            if (output != null)
            {
                output.Dispose();
            }
            // Fields are cleared after disposal, so any later Write or ToString on this instance
            // fails.
            output = null;
            buffer.Dispose();
            buffer = null;
            names = null;
        }
        /// <summary>
        /// Set only by the static WriteToFile and WriteToStream helpers from their fullSave
        /// argument.
        /// </summary>
        public bool fullSave
        {
            get { return fullSaveFlag; }
            private set { fullSaveFlag = value; }
        }
        /// <summary>
        /// Write node value
        /// </summary>
        /// <param name="o">Node value</param>
        /// <param name="name">Node name if != null override</param>
        public void Write(object o, string name)
        {
            // Only swaps the argument order; saveType stays false.
            Write(name, o);
        }
        public void Write(object o)
        {
            // The node is named after the type's full name; o must not be null, since GetType runs
            // before the null check in Write.
            Write(o.GetType().FullName, o);
        }
        /// <summary>
        /// Write attribute value
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <param name="value">Attribute value</param>
        /// <returns></returns>
        public bool WriteAttribute(MemberInfo mi, string name, object value,
            SerializeAttribute attr = null)
        {
            // A null value throws rather than being skipped, so callers must filter nulls first,
            // as WriteDictionary does for null entry values.
            if (value == null)
            {
                throw new Exception("BelleLio.AssemblySite.RebuildVector(1731)" + name + "BelleLio.AssemblySite.RebuildVector(1792)");
            }

            // The record is the Attribute tag, the name index as Int32, then the kind byte and
            // value from WriteValue; tag and index are already buffered before WriteValue decides
            // whether it can handle the type.
            output.Write((byte)BinaryFormat.RecordKind.Attribute);
            output.Write(NameIndex(name));
            if (WriteValue(value))
            {
                return true;
            }
            // Fallback for types WriteValue does not match, such as short or byte: a member marked
            // with nativeSerializer is stored as a String-kind value produced by
            // ReflectUti.Serialize.
            if (mi != null)
            {
                if (ReflectUti.HasAttribute<SerializeAttribute>(mi))
                {
                    {
                        if (ReflectUti.Attribute<SerializeAttribute>(mi).nativeSerializer)
                        {
                            output.Write((byte)BinaryFormat.ValueKind.String);
                            output.Write(ReflectUti.Serialize(value));
                            return true;
                        }
                    }
                }
            }
            // Reached when the type is unmatched and no native serializer applies, which includes
            // every call with a null member, as Write and the collection writers make.
            throw new Exception("BelleLio.AssemblySite.RebuildVector(1731)" + name);
        }
        /// <summary>
        /// Write attribute value
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <param name="data">Attribute value</param>
        /// <returns></returns>
        public bool WriteAttribute(string name, object data)
        {
            return true;
        }
        /// <summary>
        /// Write node content
        /// </summary>
        /// <param name="content">Node content</param>
        public void WriteContent(string content)
        {
            // Content strings are written inline with their length prefix, not through the name
            // table.
            output.Write((byte)BinaryFormat.RecordKind.Content);
            output.Write(content);
        }
        /// <summary>
        /// Write node content
        /// </summary>
        /// <param name="name">Node name</param>
        /// <param name="content">Node content</param>
        public void WriteContent(string name, string content)
        {
            // Unlike node and attribute names, this name is written as an inline string, not a
            // name index.
            output.Write((byte)BinaryFormat.RecordKind.NamedContent);
            output.Write(name);
            output.Write(content);
        }
        /// <summary>
        /// Write node value
        /// </summary>
        /// <param name="name">Node name</param>
        /// <param name="o">Node value</param>
        /// <param name="saveType">Save type name (manages inheritance)</param>
        public void Write(string name, object o, bool saveType = false)
        {
            // A null object produces no node at all, so the member is simply absent from the
            // output.
            if (o == null)
            {
                return;
            }
            if (o is ISerializableAsValue)
            {
                // texts can be serialized as unique values without handler overhead
                ISerializableAsValue value = (ISerializableAsValue)o;
                // Save node anyway (for simetrical reading)
                BeginNode(
                    name == null ? ReflectUti.TypeName(o.GetType()) : name, o);

                // The type attribute is added only when saveType is set and the friendly name is
                // not empty, so the node records its concrete type.
                if (saveType)
                {
                    if (!StringUti.IsNull(ReflectUti.FriendlyName(o.GetType(), true)))
                    {
                        WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(1574)",
                            ReflectUti.FriendlyName(o.GetType(), true),
                            null);
                    }
                }
                // The value goes through WriteAttribute and WriteValue, so a null
                // SerializableValue throws; a string value is stored with the String kind.
                WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(10991)", value.SerializableValue,
                    null);
                EndNode();

            }
            else if (o is ISerializable)
            {
                ISerializable serializable = (ISerializable)o;
                BeginNode(
                    name == null ? ReflectUti.TypeName(o.GetType()) : name, o);

                if (saveType)
                {
                    if (!StringUti.IsNull(ReflectUti.FriendlyName(o.GetType(), true)))
                    {
                        WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(1574)",
                            ReflectUti.FriendlyName(o.GetType(), true),
                            null);
                    }
                }
                // Order inside the node: the optional type attribute, members from
                // Serializer.WriteAttributes, children from Serializer.WriteChildren, then
                // whatever the object's own Write adds, all before EndNode.
                Serializer
                    .WriteAttributes(this, o, null);
                Serializer
                    .WriteChildren(this, o);

                serializable.Write(this);

                EndNode();

            }
            else
            {
                // The empty-is-default check runs before BeginNode, so an empty list or dictionary
                // here leaves no node at all; when the same check fires inside WriteList or
                // WriteDictionary, an enclosing node has already been started.
                if (saCurrent is SerializeListAttribute)
                {
                    SerializeListAttribute sl = saCurrent as SerializeListAttribute;
                    if (sl.emptyIsDefault)
                    {
                        // Only IList values are checked; an empty array also matches, since arrays
                        // implement IList.
                        if (o is IList)
                        {
                            IList a = (IList)(o);
                            if (a.Count == 0)
                            {
                                return;
                            }
                        }
                    }
                }
                if (saCurrent is SerializeDictionaryAttribute)
                {
                    SerializeDictionaryAttribute sd = saCurrent as SerializeDictionaryAttribute;
                    if (sd.emptyIsDefault)
                    {
                        IDictionary d = o as IDictionary;
                        if (d != null)
                        {
                            if (d.Count == 0)
                            {
                                return;
                            }
                        }
                    }
                }
                // Save node anyway (for unserialization)
                BeginNode(
                    name == null ? ReflectUti.TypeName(o.GetType()) : name, o);

                Type type = o.GetType();
                if (saveType)
                {
                    if (!StringUti.IsNull(ReflectUti.FriendlyName(o.GetType(), true)))
                    {
                        WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(1574)",
                            ReflectUti.FriendlyName(o.GetType(), true),
                            null);
                    }
                }
                // Types that Serializer.IsAttribute accepts become a single value attribute;
                // everything else goes through WriteObject's collection or member handling.
                if (Serializer.IsAttribute(type))
                {
                    string attributeName = "BelleLio.AssemblySite.RebuildVector(10980)";
                    ISerializableAsValue sav = o as ISerializableAsValue;
                    WriteAttribute(null, attributeName, sav != null ? sav.SerializableValue : o,
                        null);
                }
                else
                {
                    WriteObject(o);
                }

                EndNode();

            }
        }

        /// <summary>
        /// Interns a name: returns its existing position or appends it. For example, names A, B, A
        /// give 0, 1, 0. The lookup is a linear IndexOf, so cost grows with the number of distinct
        /// names.
        /// </summary>
        private int NameIndex(string name)
        {
            int index = names.IndexOf(name);
            if (index < 0)
            {
                index = names.Count;
                names.Add(name);
            }
            return index;
        }
        /// <summary>
        /// A node is NodeStart, then NodeName plus an index only when the name is not empty;
        /// everything up to the matching NodeEnd belongs to it.
        /// </summary>
        private long BeginNode(string name, object value)
        {
            output.Write((byte)BinaryFormat.RecordKind.NodeStart);
            if (!StringUti.IsNull(name))
            {
                output.Write((byte)BinaryFormat.RecordKind.NodeName);
                output.Write(NameIndex(name));
            }
            return this.buffer.Position;
        }
        /// <summary>
        /// Nodes nest by pairing, so each BeginNode in this class is matched by an EndNode on the
        /// same path.
        /// </summary>
        private void EndNode()
        {
            output.Write((byte)BinaryFormat.RecordKind.NodeEnd);
        }
        /// <summary>
        /// Writes a kind tag and the value for exactly matched types, first match winning; returns
        /// false having written nothing for null, unmatched types and enums without a name.
        /// </summary>
        private bool WriteValue(object value)
        {
            if (value == null)
                return false;
            Type type = value.GetType();
            if (type == typeof(bool))
            {
                output.Write((byte)BinaryFormat.ValueKind.Bool);
                output.Write((bool)value);
                return true;
            }
            else if (type == typeof(int))
            {
                output.Write((byte)BinaryFormat.ValueKind.Int);
                output.Write((int)value);
                return true;
            }
            else if (type == typeof(long))
            {
                output.Write((byte)BinaryFormat.ValueKind.Long);
                output.Write((long)value);
                return true;
            }
            else if (type == typeof(float))
            {
                output.Write((byte)BinaryFormat.ValueKind.Float);
                output.Write((float)value);
                return true;
            }
            else if (type == typeof(double))
            {
                output.Write((byte)BinaryFormat.ValueKind.Double);
                output.Write((double)value);
                return true;
            }
            else if (type == typeof(decimal))
            {
                output.Write((byte)BinaryFormat.ValueKind.Decimal);
                output.Write((decimal)value);
                return true;
            }
            else if (type == typeof(string))
            {
                output.Write((byte)BinaryFormat.ValueKind.String);
                output.Write((string)value);
                return true;
            }
            else if (type == typeof(DateTime))
            {
                // DateTime is converted to UTC and stored as ticks under the Long kind, so its tag
                // matches that of a plain long; ToUniversalTime treats a value of Unspecified kind
                // as local.
                output.Write((byte)BinaryFormat.ValueKind.Long);
                output.Write(((DateTime)value).ToUniversalTime().Ticks);
                return true;
            }
            else if (type == typeof(TimeSpan))
            {
                // TimeSpan ticks also use the Long kind.
                output.Write((byte)BinaryFormat.ValueKind.Long);
                output.Write(((TimeSpan)value).Ticks);
                return true;
            }
            else if (type.IsEnum)
            {
                // Enums store the index of their name in the name table under the Int kind, not
                // their numeric value.
                string text = ReflectUti.EnumToName(value, true, false);
                if (!StringUti.IsNull(text))
                {
                    output.Write((byte)BinaryFormat.ValueKind.Int);
                    output.Write(NameIndex(text));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (type == typeof(Color))
            {
                // Color is packed with ToArgb; Color.Red, for example, is 0xFFFF0000, written as
                // the Int32 -65536.
                output.Write((byte)BinaryFormat.ValueKind.Int);
                output.Write(((Color)value).ToArgb());
                return true;
            }
            else if (DaltaraUti.HasInterface(type, typeof(ISerializableAsValue)))
            {
                output.Write((byte)BinaryFormat.ValueKind.String);
                output.Write(((ISerializableAsValue)value).SerializableValue);
                return true;
            }
            else if (type == typeof(Point))
            {
                // X then Y, each as Int32.
                output.Write((byte)BinaryFormat.ValueKind.Point);
                output.Write(((Point)value).X);
                output.Write(((Point)value).Y);
                return true;
            }
            else if (type == typeof(Rectangle))
            {
                // Four Int32 values in X, Y, Width, Height order.
                output.Write((byte)BinaryFormat.ValueKind.Rectangle);
                output.Write(((Rectangle)value).X);
                output.Write(((Rectangle)value).Y);
                output.Write(((Rectangle)value).Width);
                output.Write(((Rectangle)value).Height);
                return true;
            }
            else if (type == typeof(double[]))
            {
                // Length first, then each element; an empty array writes the tag and 0.
                output.Write((byte)BinaryFormat.ValueKind.DoubleArray);
                double[] array = (double[])value;
                output.Write(array.Length);
                foreach (double number in array)
                    output.Write(number);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Settings come from saCurrent when it is a SerializeDictionaryAttribute, whose saveType
        /// then overrides the parameter; otherwise fixed row and key names are used and empty
        /// dictionaries are still written.
        /// </summary>
        private void WriteDictionary(System.Collections.IDictionary dictionary, bool saveType)
        {
            SerializeDictionaryAttribute sd = saCurrent as SerializeDictionaryAttribute;
            string rowName = sd != null ? sd.rowName : "BelleLio.AssemblySite.RebuildVector(11023)";
            string keyName = sd != null ? sd.keyName : "BelleLio.AssemblySite.RebuildVector(11030)";
            bool emptyIsDefault = sd != null ? sd.emptyIsDefault : false;
            if (sd != null)
            {
                saveType = sd.saveType;
            }
            // A null dictionary, or an empty one under emptyIsDefault, writes nothing, though the
            // caller may already have opened a node.
            if (dictionary == null || (emptyIsDefault && dictionary.Count == 0))
            {
                // Empty is default
                return;
            }
            // Entry 1 of GetImplementedTypes is taken as the value type and selects the compact or
            // the full row layout for every entry.
            Type valueType = dictionary.GetImplementedTypes()[1];
            if (Serializer.IsAttribute(valueType))
            {
                // Compact layout: one row node per key holding the key attribute and, when not
                // null, the value attribute.
                foreach (object item in dictionary.Keys)
                {
                    object itemValue = dictionary[item];
                    BeginNode(rowName, itemValue);
                    WriteAttribute(null, keyName, item,
                        null);
                    if (itemValue != null)
                    {
                        WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(10980)",
                            itemValue, null);
                    }
                    EndNode();
                }
            }
            else
            {
                // Full layout: a row node with the key attribute, then the value written according
                // to its kind.
                foreach (object item in dictionary.Keys)
                {
                    object itemNode = dictionary[item];
                    BeginNode(rowName, itemNode);
                    WriteAttribute(null, keyName, item,
                        null);
                    if (itemNode != null)
                    {
                        // An ISerializable value gets the type attribute only when saveType is
                        // set; keyName is passed to WriteAttributes along with the object.
                        if (itemNode is ISerializable)
                        {
                            if (saveType)
                            {
                                if (!StringUti.IsNull(ReflectUti.FriendlyName(itemNode.GetType(), true)))
                                {
                                    WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(11103)",
                                        ReflectUti.FriendlyName(itemNode.GetType(), true),
                                        null);
                                }
                            }
                            Serializer
                                .WriteAttributes(this, itemNode, keyName);
                            Serializer
                                .WriteChildren(this, itemNode);
                            ((ISerializable)itemNode).Write(this);
                        }
                        else if (itemNode is IList)
                        {
                            // Nested collections take saveType from their own type's
                            // SerializeAttribute, true when it has none, but WriteList and
                            // WriteDictionary read the same saCurrent again, so a matching
                            // attribute there still overrides it and supplies the row name.
                            SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(itemNode.GetType());
                            WriteList((IList)itemNode, sa == null || sa.saveType);
                        }
                        else if (itemNode is IDictionary)
                        {
                            SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(itemNode.GetType());
                            WriteDictionary((IDictionary)itemNode, sa == null || sa.saveType);
                        }
                        else if (Serializer.IsAttribute(itemNode.GetType()))
                        {
                            WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(10980)",
                                itemNode, null);
                        }
                        else
                        {
                            // For plain objects the type attribute depends on the value type's own
                            // SerializeAttribute, not on saveType.
                            SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(itemNode.GetType());
                            if (sa == null || sa.saveType)
                            {
                                if (!StringUti.IsNull(ReflectUti.FriendlyName(itemNode.GetType(), true)))
                                {
                                    WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(11103)",
                                        ReflectUti.FriendlyName(itemNode.GetType(), true),
                                        null);
                                }
                            }
                            WriteObject(itemNode);
                        }
                    }
                    else
                    {
                        // A null value is recorded as a value attribute holding a fixed string, so
                        // the entry and its key are kept.
                        WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(10980)", "BelleLio.AssemblySite.RebuildVector(10886)",
                            null);
                    }
                    EndNode();
                }
            }
        }
        /// <summary>
        /// Mirrors WriteDictionary for lists: settings come from saCurrent when it is a
        /// SerializeListAttribute, otherwise a fixed row name is used.
        /// </summary>
        private void WriteList(System.Collections.IList list, bool saveType)
        {
            SerializeListAttribute sl = saCurrent as SerializeListAttribute;
            string rowName = sl != null ? sl.rowName : "BelleLio.AssemblySite.RebuildVector(11023)";
            bool emptyIsDefault = sl != null ? sl.emptyIsDefault : false;
            if (sl != null)
            {
                saveType = sl.saveType;
            }
            if (list == null || (emptyIsDefault && list.Count == 0))
            {
                // Empty is default
                return;
            }
            // Arrays report their element type; other lists use GetImplementedType, falling back
            // to object when it returns null.
            Type listType = list.GetType();
            // Also a list derived from a generic one; a non-generic one holds objects.
            Type itemType = (listType.IsArray ? listType.GetElementType() : list.GetImplementedType() ?? typeof(object));
            if (Serializer.IsAttribute(itemType))
            {
                foreach (object item in list)
                {
                    // Null items are skipped without a row, so the number of rows written can be
                    // lower than list.Count.
                    if (item != null)
                    {
                        BeginNode(rowName, item);
                        WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(10980)",
                            item, null);
                        EndNode();
                    }
                }
            }
            else
            {
                foreach (object item in list)
                {
                    if (item != null)
                    {
                        BeginNode(rowName, item);
                        // Here the type attribute follows saveType for every item kind, unlike the
                        // dictionary path.
                        if (saveType)
                        {
                            if (!StringUti.IsNull(ReflectUti.FriendlyName(item.GetType(), true)))
                            {
                                WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(11103)",
                                    ReflectUti.FriendlyName(item.GetType(), true),
                                    null);
                            }
                        }
                        if (item is ISerializable)
                        {
                            Serializer
                                .WriteAttributes(this, item, null);
                            Serializer
                                .WriteChildren(this, item);
                            ((ISerializable)(item)).Write(this);
                        }
                        else if (item is IList)
                        {
                            SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(item.GetType());
                            WriteList((IList)item, sa == null || sa.saveType);
                        }
                        else if (item is IDictionary)
                        {
                            SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(item.GetType());
                            WriteDictionary((IDictionary)item, sa == null || sa.saveType);
                        }
                        else if (Serializer.IsAttribute(item.GetType()))
                        {
                            WriteAttribute(null, "BelleLio.AssemblySite.RebuildVector(10980)",
                                item, null);
                        }
                        else
                        {
                            WriteObject(item);
                        }

                        EndNode();
                    }
                }
            }
        }
        /// <summary>
        /// Dictionaries are checked before lists, so a type implementing both is written as a
        /// dictionary; saveType defaults to true when the type has no SerializeAttribute. Any other
        /// object is written as members and children with no node of its own, inside whatever node
        /// the caller opened.
        /// </summary>
        private void WriteObject(object o)
        {
            if (o is IDictionary)
            {
                SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(
                                            o.GetType());
                WriteDictionary((IDictionary)o,
                    sa == null || sa.saveType);
            }
            else if (o is IList)
            {
                SerializeAttribute sa = ReflectUti.Attribute<SerializeAttribute>(
                                            o.GetType());
                WriteList((IList)o,
                    sa == null || sa.saveType);

            }
            else
            {
                Serializer
                    .WriteAttributes(this, o, null);
                Serializer
                    .WriteChildren(this, o);
            }
        }
        /// <summary>
        /// Write object to file
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="o">Object</param>
        /// <param name="name">Object node name, null for inherit from type</param>
        /// <param name="saveType">Save type</param>
        public static void WriteToFile(string filename, string Name, object o, bool saveType = true, bool fullSave = false)
        {
            // File.Create overwrites an existing file, and the writer is disposed before the
            // FileStream, so the serialized data reaches the file before it closes.
            using (FileStream stream = File.Create(filename))
            using (SerializeBinaryWriter serdes = new SerializeBinaryWriter(stream))
            {
                serdes.fullSave = fullSave;
                serdes.Write(Name, o, saveType);
            }
        }

        public static string WriteToString(string name, object o, bool saveType = true, bool fullSave = false)
        {
            // Null yields null rather than an encoded empty payload.
            if (o == null)
                return null;

            using (var stream = new MemoryStream())
            {
                // WriteToStream has already disposed its writer, so the stream holds the complete
                // output; ToArray returns all of it regardless of Position.
                SerializeBinaryWriter.WriteToStream(stream, name, o, saveType, fullSave);
                stream.Position = 0;
                return StringUti.EncodeBase64(stream.ToArray());
            }
        }
        /// <summary>
        /// Write object to stream
        /// </summary>
        /// <param name="stream">File name</param>
        /// <param name="o">Object</param>
        /// <param name="name">Object node name, null for inherit from type</param>
        /// <param name="saveType">Save type</param>
        public static void WriteToStream(Stream stream, string Name, object o, bool saveType = true, bool fullSave = false)
        {
            // The output is written when the using block disposes the writer; the stream is left
            // open and positioned after the data.
            using (SerializeBinaryWriter serdes = new SerializeBinaryWriter(stream))
            {
                serdes.fullSave = fullSave;
                serdes.Write(Name, o, saveType);
            }
        }

        private bool fullSaveFlag;
        /// <summary>
        /// Holds every record until WriteTo copies it out; set to null on Dispose.
        /// </summary>
        private MemoryStream buffer;
        private BinaryWriter output;
        /// <summary>
        /// Name table; a name's position here is the index written into the records.
        /// </summary>
        private List<string> names;
        /// <summary>
        /// Destination written on Dispose.
        /// </summary>
        private Stream target;
        /// <summary>
        /// Backing field for saCurrent.
        /// </summary>
        private SerializeAttribute current;
    }
}
