/*
 * Reads objects back from a binary format: a raw int32 signature, then a GZip-compressed body
 * holding a string table and one tree of records. The constructor decodes the whole tree into Node
 * objects before anything is read, so later reads only walk memory and never touch the stream. A
 * stack of nodes marks the position, and Current is its top. Children pushes each child while the
 * caller handles it and pops it afterwards. Object reads create an instance, run the before/after
 * hooks and dispatch to ISerializable, list, dictionary or attribute-and-child reading through
 * Serializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace TeltaZo
{
	public class SerializeBinaryReader: ISerializerReader, IDisposable
	{
		/// <summary>
		/// One decoded record: its name, optional text content, attributes by name, and nested
		/// records in stream order.
		/// </summary>
		internal class Node {
			internal string name;
			internal string content;
			internal Dictionary<string, AttributeValue> attributes = new Dictionary<string,AttributeValue>();
			internal List<Node> children = new List<Node>();
		}

		/// <summary>
		/// A decoded attribute; value holds whatever readPrimitive returned for its type tag, never
		/// null.
		/// </summary>
		internal class AttributeValue {
			internal string name;
			internal object value;
		}
		
		readonly private Stream stream;
		/// <summary>
		/// Set by the caller through saCurrent; readList and readDictionary take their row and key
		/// names from it when it is a list or dictionary attribute.
		/// </summary>
		private SerializeAttribute currentAttribute;
		private List<string> names = new List<string>();
		/// <summary>
		/// The top is the node being read; the root stays at the bottom for the reader's lifetime.
		/// </summary>
		private Stack<Node> nodes = new Stack<Node>();

		private SerializeBinaryReader(Stream stream) {
			this.stream = stream;
			// The signature is read uncompressed, with leaveOpen true so the same stream can then
			// be wrapped in GZip.
			using (BinaryReader br = new BinaryReader(stream, Defs.Encoding, true)) {
				if (br.ReadInt32() != BelleLio.BinaryFormat.Signature) throw new Exception(Txt.INVALID_ENCODE);
			}
			using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress, true)) {
				using (BinaryReader br = new BinaryReader(gzip, Defs.Encoding, true)) {
					// Count followed by strings; node names, attribute names and stored enum
					// values are indexes into this table.
					int n = br.ReadInt32();
					for (int i = 0; i < n; i++) {
						names.Add(br.ReadString());
					}
					// The body must open with a record start; readRecord then consumes everything
					// up to the matching end, recursing into nested records.
					if (ReadByte(br) != ByteType.NODE_START) throw new Exception(Txt.INVALID_REC);
					Node dr = readRecord(br);
					nodes.Push(dr);
				}
			}
		}
		
		#region ISerializerReader est. members
		public SerializeAttribute saCurrent {
			get {
				return currentAttribute;
			}
			set {
				currentAttribute = value;
			}
		}

		/// <summary>
		/// Each child is on top of the stack only while the caller holds its yielded definition, so
		/// the child must be read before the loop moves on; the finally also pops if the loop is
		/// abandoned early.
		/// </summary>
		public IEnumerable<SerializableChildDef> Children {
			get {
				foreach (Node child in Current.children) {
					nodes.Push(child);
					SerializableChildDef view = null;
					try {
						view = new SerializableChildDef() { Name =  child.name, Reader = this };
						yield return view;
					}
					finally {
						Node rem = nodes.Pop();
					}
				}
			}
		}
		
		public IEnumerable<string> AttributeNames {
			get {
				return Current.attributes.Keys;
			}
		}

		public void Dispose() {}
		
		/// <summary>
		/// Only presence by name decides the result; the stored value's type is not checked here.
		/// </summary>
		public bool HasAttribute(string name, Type type) {
			if (!Current.attributes.ContainsKey(name)) return false;
			return true;
		}
		
		public List<object> Read() {
			throw new NotSupportedException();
		}

		public object Read(string Name) {
            throw new NotSupportedException();
		}
		
		/// <summary>
		/// A type named in the node's data replaces the requested type when ReflectUti.FindType
		/// resolves it against that type.
		/// </summary>
		public object Read(string name, Type type) {
			object ro = null;
			Type ct = serializableType(Current, type);
			if (ct != null) type = ct;
			if (type != null) {
				object o = createInstance(type);
				if (o != null) {
					if (o is ISerializeBeforeRead)
						(o as ISerializeBeforeRead).OnBeforeRead();
					if (o is ISerializable) {
						Serializer.ReadAttributes(this, o);
						Serializer.ReadChildren(this, o);
						(o as ISerializable).Read(this);
					}
					else if (type == typeof(string)) {
						throw new NotSupportedException();
					}
					else
						readObjectAttributesAndProperties(o);
					if (o is ISerializeAfterRead)
						(o as ISerializeAfterRead).OnAfterRead();
				}
				ro = o;
				// a plain object has it from readObjectAttributesAndProperties already
				if (o is ISerializable || o is IList || o is IDictionary || o is ISerializableAsValue) Serializer.RaiseAfterLoad(this, o);
			}
			return ro;
		}
		
		public object ReadAttribute(string name) {
			return null; //Not supported
		}
		
		/// <summary>
		/// Returns null for a missing attribute, for any exception, and for a type no branch
		/// handles. A stored value of the wrong kind gives a default instead: asking for int when a
		/// long 5 is stored yields 0.
		/// </summary>
		public object ReadAttribute(MemberInfo mi, String name, Type type) {
			if (!Current.attributes.ContainsKey(name)) return null;
			try {
				object o = Current.attributes[name].value;
				if (type == typeof(object)) return o;
				if (o != null) {
					if (type == typeof(bool)) return o is bool ? (bool)o : false;
					if (type == typeof(int)) return o is int ? (int)o : 0;
					if (type == typeof(long)) return o is long ? (long)o : 0;
					if (type == typeof(float)) return o is float ? (float)o : 0;
					if (type == typeof(double)) return o is double ? (double)o : 0;
					if (type == typeof(decimal)) return o is decimal ? (decimal)o : 0;
					if (type == typeof(string)) return o as string;
					// DateTime is stored as int64 ticks and rebuilt as UTC; TimeSpan likewise from
					// ticks.
					if (type == typeof(DateTime)) return o is long ? new DateTime((long)o, DateTimeKind.Utc) : (DateTime)Defs.Null;
					if (type == typeof(TimeSpan)) return o is long ? TimeSpan.FromTicks((long)o) : (TimeSpan)Defs.Null;
					// Color is stored as a packed ARGB int.
					if (type == typeof(Color)) return o is int ? Color.FromArgb((int)o) : Color.Black;
					// Value-like types are rebuilt from the stored string on a new instance, with
					// their read hooks around it.
					if (DaltaraUti.HasInterface(type, typeof(ISerializableAsValue))) {
						ISerializableAsValue r = (ISerializableAsValue)createInstance(type);
						if (r is ISerializeBeforeRead) (r as ISerializeBeforeRead).OnBeforeRead();
						r.SerializableValue = o as string;
						if (r is ISerializeAfterRead) (r as ISerializeAfterRead).OnAfterRead();
						return r;
					}
					// With nativeSerializer set on the member, the stored string goes to
					// ReflectUti.Deserialize, and the result is kept only if it fits the requested
					// type.
					if (mi != null && ReflectUti.HasAttribute<SerializeAttribute>(mi))
						if (ReflectUti.Attribute<SerializeAttribute>(mi).nativeSerializer) {
							object uo = ReflectUti.Deserialize(o as string);
                            object rx = uo != null && type.IsAssignableFrom(uo.GetType()) ? uo : null;
							return rx;
						}
					if (type == typeof(Point)) return !(o is Point) ? default(Point) : (Point)o;
					if (type == typeof(Rectangle)) return !(o is Rectangle) ? default(Rectangle) : (Rectangle)o;
					// An enum is stored as an int index into the string table and resolved by
					// name; a non-int value makes the cast throw, which the catch turns into null.
					if (type.IsEnum) return ReflectUti.EnumFromName(type, names[(int)o], false, false);
					if (type == typeof(double[])) return o as double[];
				}
			} catch {
				return null;
			}
			// Typed null
			if (type == typeof(int)) return (int)Defs.Null;
			if (type == typeof(long)) return (long)Defs.Null;
			if (type == typeof(double)) return (double)Defs.Null;
			return null;
		}

        /// <summary>
        /// Дочерний элемент не ассоциирован с каким-либо свойством объекта
        /// </summary>
        /// <param name="cd"></param>
        /// <returns></returns>
        public object ReadChild(SerializableChildDef cd, Type type) {
            // Attribute-like types are taken straight from the node's default attribute; if it is
            // absent, the code goes on to build an instance.
            Type std = serializableType(Current, type);
            if (std != null) type = std;
            if (Serializer.IsAttribute(type)) {
                if (Current.attributes.ContainsKey(Defs.DEFAULT_ATTRIBUTE)) {
                    return Current.attributes[Defs.DEFAULT_ATTRIBUTE].value;
                }
            }
			object de = createInstance(type);
            if (de == null) return null;
            if (de is ISerializeBeforeRead) (de as ISerializeBeforeRead).OnBeforeRead();
            // A value-like object with a value attribute takes that string; otherwise it is read
            // as ISerializable or through the generic path.
            if (de is ISerializableAsValue && Current.attributes.ContainsKey(Defs.VALUE_ATTRIBUTE)) {
                (de as ISerializableAsValue).SerializableValue = Current.attributes[Defs.VALUE_ATTRIBUTE].value as string;
            }
			else
            if (de is ISerializable) {
                Serializer.ReadAttributes(this, de);
                Serializer.ReadChildren(this, de);
                (de as ISerializable).Read(this);
            } else readObjectAttributesAndProperties(de);
            if (de is ISerializeAfterRead) (de as ISerializeAfterRead).OnAfterRead();
			return de;
        }

        /// <summary>
        /// Fills an existing object in place, so strings and these numeric types are rejected: they
        /// cannot be filled this way.
        /// </summary>
        public void ReadChild(SerializableChildDef cd, object o) {
            if (o == null) return;
            Type nt = o.GetType();
			if (nt == typeof(string)) throw new NotSupportedException();
			if (nt == typeof(int)) throw new NotSupportedException();
			if (nt == typeof(long)) throw new NotSupportedException();
			if (nt == typeof(double)) throw new NotSupportedException();
			if (nt == typeof(float)) throw new NotSupportedException();
            if (o is ISerializeBeforeRead) (o as ISerializeBeforeRead).OnBeforeRead();
            ISerializableAsValue sv = o as ISerializableAsValue;
            if (sv != null && Current.attributes.ContainsKey(Defs.VALUE_ATTRIBUTE)) {
				sv.SerializableValue = Current.attributes[Defs.VALUE_ATTRIBUTE].value as string;
			}
			else 
            if (o is ISerializable) {
                Serializer.ReadAttributes(this, o);
                Serializer.ReadChildren(this, o);
                (o as ISerializable).Read(this);
            } else readObjectAttributesAndProperties(o);
            if (o is ISerializeAfterRead) (o as ISerializeAfterRead).OnAfterRead();
        }
		
		public string ReadContent(SerializableChildDef cd) {
            return Current.content;
		}

		public string ReadContent() {
            return Current.content;
		}
		#endregion

		#region read

		private Node Current {
			get { return nodes.Peek(); }
		}
		
		#region Read Implementation
		/// <summary>
		/// The root's stored name must equal name, otherwise the read throws before touching o.
		/// </summary>
		public void Read(string name, object o) { //This is root node, from file
			if (Current.name != name) throw new Exception(Txt.INVALID_NAME);
            if (o is ISerializeBeforeRead) (o as ISerializeBeforeRead).OnBeforeRead();
			if (o is ISerializable) {
				Serializer.ReadAttributes(this, o);
				Serializer.ReadChildren(this, o);
				(o as ISerializable).Read(this);
			}
			else
				readObjectAttributesAndProperties(o);
            if (o is ISerializeAfterRead) (o as ISerializeAfterRead).OnAfterRead();
		}		
		#endregion
		#region private read
		/// <summary>
		/// Each child named rowName is one entry; other children are skipped, and a repeated key
		/// overwrites the earlier entry.
		/// </summary>
		private void readDictionary(IDictionary d) {
			if (d == null) return;
			SerializeDictionaryAttribute sda = saCurrent as SerializeDictionaryAttribute;
			String rowName = sda != null ? sda.rowName : Defs.ROW_NAME;
			String keyName = sda != null ? sda.keyName : Defs.SERIALIZABLE_ATTRIBUTE_KEY;
			// The two implemented types are taken as key and value types.
			Type dtkey = d.GetImplementedTypes()[0];
			Type dtvalue = d.GetImplementedTypes()[1];
			foreach (Node bf in Current.children) {
				if (bf.name == rowName) {
					nodes.Push(bf);
					try {
						// The key comes from keyName, falling back to the value attribute when
						// that gives null.
						object key = ReadAttribute(null, keyName, dtkey) ?? ReadAttribute(null, Defs.SERIALIZABLE_ATTRIBUTE_VALUE, dtkey);
						object value = ReadAttribute(null, Defs.DEFAULT_ATTRIBUTE, dtvalue);
						// A missing value with the SI_NULL marker string stays a null entry; any
						// other missing value is built as an object from the row node.
						bool ncPrimitive = value == null && Defs.SI_NULL == ReadAttribute(null, Defs.DEFAULT_ATTRIBUTE, typeof(string)) as string;
						if (value == null && !ncPrimitive) {
							string tn = GetTypeName(Current);
							Type ct = ReflectUti.FindType(tn, dtvalue);
							if (ct == null) ct = dtvalue;
							value = createInstance(ct);
							// The continue still runs the finally, so the row is popped and the
							// entry skipped.
							if (value == null) continue;
							if (value is ISerializeBeforeRead) (value as ISerializeBeforeRead).OnBeforeRead();
							if (value is ISerializable) {
								Serializer.ReadAttributes(this, value);
								Serializer.ReadChildren(this, value);
								(value as ISerializable).Read(this);
							} else readObjectAttributesAndProperties(value);
							if (value is ISerializeAfterRead) (value as ISerializeAfterRead).OnAfterRead();
						}
						d[key] = value;
					} finally {
						Node rem = nodes.Pop();
					}
				}
			}
		}

		/// <summary>
		/// The list is cleared first, so reading into a populated list replaces its contents.
		/// </summary>
		private void readList(IList l) {
			String rowName;
			SerializeListAttribute sda = saCurrent as SerializeListAttribute;
			rowName = sda != null ? sda.rowName : Defs.ROW_NAME;
			Node bm = Current;
			l.Clear();
		    Type a = ReflectUti.GetImplementedType(l);
			// When the element type is attribute-like, each row contributes its default attribute,
			// even if that is null.
			if (a != null && Serializer.IsAttribute(a)) {
				foreach (Node r in Current.children) {
					if (r.name == rowName) {
						nodes.Push(r);
						try {
							l.Add(ReadAttribute(null, Defs.DEFAULT_ATTRIBUTE, a));
						} finally {
							Node rem = nodes.Pop();
						}
					}
				}
			}
			else 
			foreach (Node r in Current.children) {
				if (r.name == rowName) {
					nodes.Push(r);
					try {
						String tn = GetTypeName(Current);
						// A row with no stored type name is used only if the element type is
						// known; rows whose type cannot be resolved or created are skipped.
						if (!tn.IsNull() || a != null) {
							Type ct = tn.IsNull() ? a : ReflectUti.FindType(tn, a);
							if (ct != null) {
								if (Serializer.IsAttribute(ct)) {
									l.Add(ReadAttribute(null, Defs.DEFAULT_ATTRIBUTE, ct));
									// The continue skips the object path; the finally still pops
									// the row.
									continue;
								}
								object o = createInstance(ct);
								if (o != null) {
									if (o is ISerializeBeforeRead) (o as ISerializeBeforeRead).OnBeforeRead();
									if (o is ISerializable) {
										Serializer.ReadAttributes(this, o);
										Serializer.ReadChildren(this, o);
										(o as ISerializable).Read(this);
									} else readObjectAttributesAndProperties(o);
									if (o is ISerializeAfterRead) (o as ISerializeAfterRead).OnAfterRead();
									l.Add(o);
								}
							}
						}
					} finally {
						Node rem = nodes.Pop();
					}
				}
			}
		}
		
		/// <summary>
		/// Dictionary is tested before list, so a type implementing both is read as a dictionary.
		/// </summary>
		private void readObjectAttributesAndProperties(object o) {
			if (o is IDictionary) {
				readDictionary((IDictionary)o);
				return;
			}
			if (o is IList) {
				readList((IList)o);
				return;
			}
			// A value-like object with a value attribute is set from it and returns without
			// RaiseAfterLoad, unlike the generic path below.
			if (o is ISerializableAsValue && Current.attributes.ContainsKey(Defs.VALUE_ATTRIBUTE)) {
				(o as ISerializableAsValue).SerializableValue = Current.attributes[Defs.VALUE_ATTRIBUTE].value as string;
				return;
			}
			Serializer.ReadAttributes(this, o);
			Serializer.ReadChildren(this, o);
			Serializer.RaiseAfterLoad(this, o);
		}
		#endregion

		public static T ReadFromFile<T>(String filename, String name) where T: class {
			// T is created through ReflectUti.Create and then filled by the root-level Read.
			object data = ReflectUti.Create(typeof(T));
			ReadFromFile(filename, name, data);
			return (T)data;
		}
		
		public static void ReadFromFile(String filename, String name, object o) {
			using(FileStream fs = File.OpenRead(filename)) {
				using(SerializeBinaryReader tr = new SerializeBinaryReader(fs)) tr.Read(name, o);
			}
		}
		
		public static void ReadFromStream(Stream stream, String name, object o) {
			using(SerializeBinaryReader tr = new SerializeBinaryReader(stream)) tr.Read(name, o);
		}

        public static object ReadFromStream(Stream stream, String name, Type type) {
            using (SerializeBinaryReader tr = new SerializeBinaryReader(stream)) return tr.Read(name, type);
        }
		
		public static T ReadFromStream<T>(Stream stream, String name) where T: class {
            using (SerializeBinaryReader tr = new SerializeBinaryReader(stream)) return tr.Read(name, typeof(T)) as T;
		}
		
		/// <summary>
		/// Строка - строка в кодировке Base64
		/// </summary>
		/// <param name="binaryString"></param>
		/// <param name="name"></param>
		/// <param name="o"></param>
		public static void ReadFromString(String binaryString, String name, object o) {
			// The Base64 text is decoded into memory and rewound so the constructor reads the
			// signature from the start.
			using (MemoryStream ms = new MemoryStream()) {
				ms.Write(binaryString.DecodeBase64ToBytes());
				ms.Position = 0;
				using(SerializeBinaryReader tr = new SerializeBinaryReader(ms)) tr.Read(name, o);
			}
		}

		public static object ReadFromString(String binaryString, String name, Type type) {
			using (MemoryStream ms = new MemoryStream()) {
				ms.Write(binaryString.DecodeBase64ToBytes());
				ms.Position = 0;
				using (SerializeBinaryReader tr = new SerializeBinaryReader(ms)) return tr.Read(name, type);
			}
		}

		public static T ReadFromString<T>(String binaryString, String name) where T : class {
			using (MemoryStream ms = new MemoryStream()) {
				byte[] bytes = binaryString.DecodeBase64ToBytes();
				ms.Write(bytes);
				ms.Position = 0;
				using (SerializeBinaryReader tr = new SerializeBinaryReader(ms)) {
					// Unlike Read(name, o), a root name mismatch returns null here instead of
					// throwing.
					if (tr.nodes.Count == 0 || tr.Current.name != name) return default(T);
					Node node = tr.Current;
					// The root is read through SerializableChildDef.Read with this reader, while
					// the root is still on top of the stack.
					T obj = new SerializableChildDef() { Name = node.name, Reader = tr }.Read<T>();
					return obj;
				}
			}
		}
		#endregion

		/// <summary>
		/// One type tag byte, then its payload; double32 yields a float, not a double.
		/// </summary>
		private object readPrimitive(BinaryReader br) {
			Byte dtype = br.ReadByte();
			switch ((ByteType)dtype) {
				case ByteType.bool8: return br.ReadBoolean();
				case ByteType.int32: return br.ReadInt32();
				case ByteType.int64: return br.ReadInt64();
				case ByteType.double32: return br.ReadSingle();
				case ByteType.double64: return br.ReadDouble();
				case ByteType.decimal128: return br.ReadDecimal();
				case ByteType.unicode: return br.ReadString();
				case ByteType.point: {
					return new Point(br.ReadInt32(), br.ReadInt32());
				}
				case ByteType.rect: return new Rectangle(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
				case ByteType.doubleArray: {
					int l = br.ReadInt32();
					double[] ra = new double[l];
					for (int i = 0; i < l; i++) ra[i] = br.ReadDouble();
					return ra;
				}
			}
			// An unknown tag gives null, which readValue turns into an exception.
			return null;
		}

		/// <summary>
		/// Reads tags until the end marker; a nested start recurses, so each record's children end
		/// up in stream order.
		/// </summary>
		private Node readRecord(BinaryReader br) {
			Node node = new Node();
			ByteType rc;
			while ((rc = ReadByte(br)) != ByteType.NODE_END) {
				switch(rc) {
					case ByteType.NODE_NAME: {
						// Node names are table indexes; a bad index throws out of the constructor.
						node.name = names[br.ReadInt32()];
						break;
					}
					case ByteType.ATTRIBUTE: {
						AttributeValue av = readValue(br);
						// An attribute seen twice keeps the later value.
						node.attributes[av.name] = av;
						break;
					}
					case ByteType.CONTENT: {
						node.content = br.ReadString();
						break;
					}
					case ByteType.NAMED_CONTENT: {
						// Named content makes a leaf child whose name is an inline string, not a
						// table index.
						node.children.Add(new Node {
							name = br.ReadString(),
							content = br.ReadString(),
						});
						break;
					}
					case ByteType.NODE_START: {
						node.children.Add(readRecord(br));
						break;
					}
					default: {
						throw new Exception(Txt.INVALID_REC_DEF);
					}
				}
			}
			return node;
		}

		private static ByteType ReadByte(BinaryReader br) {
			ByteType rc;
			rc = (ByteType)br.ReadByte();
			return rc;
		}

		/// <summary>
		/// The type attribute wins over the inherited attribute; a value that is not a string gives
		/// null.
		/// </summary>
		private static string GetTypeName(Node bookmark) {
			if (bookmark == null) return null;
			if (bookmark.attributes.ContainsKey(Defs.TYPE_ATTRIBUTE))
				return bookmark.attributes[Defs.TYPE_ATTRIBUTE].value as string;
			if (bookmark.attributes.ContainsKey(Defs.INHERITED_ATTRIBUTE))
				return bookmark.attributes[Defs.INHERITED_ATTRIBUTE].value as string;
			return null;
		}

		// The type named in the data, where it fits the expected one.
		private static Type serializableType(Node bookmark, Type expected) {
            string tn = GetTypeName(bookmark);
            // Null when the data names no type, or when FindType finds none fitting expected.
            return !tn.IsNull() ? ReflectUti.FindType(tn, expected) : null;
		}
		/// <summary>
		/// String, int and long are special-cased because they are not built through a
		/// parameterless constructor here.
		/// </summary>
		private static object createInstance(Type type) {
			if (type == null)					return null;
			if (type == typeof(string))			return "";
			if (type == typeof(int))			return 0;
			if (type == typeof(long))			return 0L;
			// Non-public parameterless constructors count too; an abstract type or one without
			// such a constructor yields null.
			ConstructorInfo cr = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, Type.EmptyTypes, null);
			if (cr == null || type.IsAbstract) return null;
			return cr.Invoke(ReflectUti.emptyArgs);
		}

		/// <summary>
		/// An attribute is a name index followed by a typed value; a value whose tag readPrimitive
		/// does not handle is rejected.
		/// </summary>
		private AttributeValue readValue(BinaryReader br) {
			AttributeValue av = new AttributeValue();
			av.name = names[br.ReadInt32()];
			av.value = readPrimitive(br);
			if (av.value == null) throw new Exception(Txt.INVALID_NODE);
			return av;
		}
	}
}
