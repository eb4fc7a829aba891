/*
 * Rebuilds object graphs from an XmlDocument by moving a single cursor node through the tree. Each
 * read method saves the cursor, moves it to a child node and reads there, then restores it. The
 * child is chosen by XPath name or passed in through a child definition. The object is filled or
 * created at that node, so nested reads by Serializer.ReadAttributes, ReadChildren and an object's
 * own Read(this) work on that object's node. Objects come from a parameterless constructor and get
 * OnBeforeRead and OnAfterRead around their reading. Anything that does not read itself goes
 * through ReadObject, which handles dictionaries, lists, scalar text and value-like types, while
 * ReadAttribute converts attribute text by type.
 */
namespace TeltaZo
{
	using System;
	using System.Xml;
	using System.Xml.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Reflection;
	using System.Security.Cryptography;
	using System.Runtime.Serialization;

	/// <summary>
	/// The constructor is private, so instances come only from the static ReadFrom helpers, and
	/// every read moves the one shared cursor.
	/// </summary>
	public class SerializeXmlReader : ISerializerReader, IDisposable
	{
		XmlDocument doc;

		/// <summary>
		/// Cursor node used by every relative lookup, attribute read and Children enumeration.
		/// </summary>
		internal XmlNode current;

		SerializeAttribute saCurrentAttr;
		/// <summary>
		/// Read by ReadDictionary and ReadList to choose row and key element names. Nothing in this
		/// class sets it, and when it is null or another attribute type the defaults Row and Key
		/// apply.
		/// </summary>
		public SerializeAttribute saCurrent { get { return saCurrentAttr; } set { saCurrentAttr = value; } }

		private SerializeXmlReader(XmlDocument doc)
		{
			this.doc = doc;
			// Starting at the document node means the first Read(Name, ...) selects the root
			// element by name.
			current = doc;
		}

		/// <summary>
		/// Drops the document and cursor. Reads that navigate then fail on the null cursor, while
		/// HasAttribute and ReadAttribute return false or null.
		/// </summary>
		public void Dispose()
		{
			doc = null;
			current = null;
		}

		/// <summary>
		/// Returns a default for six scalar types and otherwise runs a parameterless constructor,
		/// public or not. A null or abstract type, or one without such a constructor, gives null,
		/// which callers treat as nothing to read. The scalar defaults are markers that the read
		/// paths replace with the node's parsed text.
		/// </summary>
		private object CreateInstance(Type type)
		{
			if (type == null) return null;

			if (type == typeof(string)) return "";
			if (type == typeof(int)) return 0;
			if (type == typeof(long)) return 0L;
			if (type == typeof(double)) return 0.0D;
			if (type == typeof(decimal)) return 0.0m;
			if (type == typeof(bool)) return false;
			// ricerca anche di costruttori non pubblici
			var ci = type.GetConstructor(BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ci == null || type.IsAbstract) return null;
			return ci.Invoke(null);
		}

		private static string GetTypeName(XmlNode node)
		{
			// The assemblyQualifiedType attribute wins over type when both are present; with
			// neither the result is null.
			if (node == null) return null;
			if (node.Attributes["assemblyQualifiedType"] != null) return node.Attributes["assemblyQualifiedType"].Value;
			if (node.Attributes["type"] != null) return node.Attributes["type"].Value;
			return null;
		}

		// The type named in the node, where it fits the expected one.
		private static Type GetNodeType(XmlNode node, Type expected)
		{
			string type = GetTypeName(node);
			// No type name gives null, which callers turn back into the declared type through ??.
			if (StringUti.IsNull(type)) return null;
			return ReflectUti.FindType(type, expected);
		}

		/// <summary>
		/// Reads the child selected by Name as a new object of type, or of the subtype its node
		/// names. Returns null when the node is missing or no instance can be made.
		/// </summary>
		public object Read(string Name, Type type)
		{
			object o = null;
			XmlNode parent = current;
			// Name is an XPath relative to the cursor, and only the first match is used.
			current = parent.SelectSingleNode(Name);
			if (current != null)
			{
				type = GetNodeType(current, type) ?? type;
				if (type != null)
				{
					if ((o = CreateInstance(type)) != null)
					{
						ISerializeBeforeRead isbr = o as ISerializeBeforeRead;
						if (o is ISerializeBeforeRead) isbr.OnBeforeRead();

						ISerializable isr = o as ISerializable;
						if (isr != null)
						{
							// Attributes and children are loaded before the object's own Read, so
							// that method sees its members already filled.
							Serializer.ReadAttributes(this, o);
							Serializer.ReadChildren(this, o);

							isr.Read(this);
						}
						else if (type == typeof(string)) o = current.InnerText;
						else o = ReadObject(o);

						// ReadObject already raised after-load for plain objects, but it returns
						// early for dictionaries and lists, which is why the raise below names
						// them.
						ISerializeAfterRead isar = o as ISerializeAfterRead;
						if (o is ISerializeAfterRead) isar.OnAfterRead();
					}

					// a plain object has it from ReadObject already
					if (o is ISerializable || o is IList || o is IDictionary || o is ISerializableAsValue) Serializer.RaiseAfterLoad(this, o);
				}
			}
			// Restoring the parent lets the caller keep reading siblings after this call.
			current = parent;

			return o;
		}

		/// <summary>
		/// Reads a node taken from Children as a new value. Scalars are parsed from the node text
		/// and everything else is built and filled; comment nodes and types that cannot be
		/// instantiated give null.
		/// </summary>
		public object ReadChild(SerializableChildDef cd, Type type)
		{
			// The cast requires a definition produced by an XML reader's Children.
			XmlSerializableChildDef cdx = (XmlSerializableChildDef)cd;

			XmlNode parent = current;
			current = cdx.node;
			if (current is XmlComment)
			{
				current = parent;
				return null;
			}

			type = GetNodeType(current, type) ?? type;
			object o = null;

			// int and long parse with the current culture, while double and float use
			// CultureUti.ciUSA. Malformed text throws from Parse instead of giving a default.
			if (type == typeof(string)) o = current.InnerText;
			else if (type == typeof(int)) o = int.Parse(current.InnerText);
			else if (type == typeof(long)) o = long.Parse(current.InnerText);
			else if (type == typeof(double)) o = Double.Parse(current.InnerText, CultureUti.ciUSA);
			else if (type == typeof(float)) o = float.Parse(current.InnerText, CultureUti.ciUSA);
			else
			{
				o = CreateInstance(type);
				if (o == null)
				{
					current = parent;
					return null;
				}

				ISerializeBeforeRead isbr = o as ISerializeBeforeRead;
				if (o is ISerializeBeforeRead) isbr.OnBeforeRead();

				ISerializableAsValue isv = o as ISerializableAsValue;
				// A value-like type takes the node text as its value, or the assemblyQualifiedType
				// attribute when the text is empty. It is read member by member only when both are
				// absent.
				if (isv != null && !StringUti.IsNull(current.InnerText)) isv.SerializableValue = current.InnerText;
				else if (isv != null && current.Attributes["assemblyQualifiedType"] != null) isv.SerializableValue = current.Attributes["assemblyQualifiedType"].Value;
				else
				{
					ISerializable iss = o as ISerializable;
					if (iss != null)
					{
						Serializer.ReadAttributes(this, o);
						Serializer.ReadChildren(this, o);

						iss.Read(this);
					}
					else ReadObject(o);
				}

				ISerializeAfterRead isar = o as ISerializeAfterRead;
				if (o is ISerializeAfterRead) isar.OnAfterRead();
			}

			current = parent;

			return o;
		}

		/// <summary>
		/// Fills an existing object from a child node; a null object or a comment node is ignored.
		/// </summary>
		public void ReadChild(SerializableChildDef cd, object o)
		{
			if (o == null) return;

			XmlSerializableChildDef cdx = (XmlSerializableChildDef)cd;

			XmlNode parent = current;
			current = cdx.node;
			if (current is XmlComment)
			{
				current = parent;
				return;
			}

			Type type = o.GetType();

			// Scalars are rejected because a boxed argument cannot carry a new value back to the
			// caller.
			if (type == typeof(string)) throw new NotSupportedException();
			else if (type == typeof(int)) throw new NotSupportedException();
			else if (type == typeof(long)) throw new NotSupportedException();
			else if (type == typeof(double)) throw new NotSupportedException();
			else if (type == typeof(float)) throw new NotSupportedException();
			else
			{
				ISerializeBeforeRead isbr = o as ISerializeBeforeRead;
				if (o is ISerializeBeforeRead) isbr.OnBeforeRead();

				ISerializableAsValue isv = o as ISerializableAsValue;
				// Unlike the Type overload, only the node text is used as a value here; empty text
				// falls through to the member-by-member read.
				if (isv != null && !StringUti.IsNull(current.InnerText)) isv.SerializableValue = current.InnerText;
				else
				{
					ISerializable iss = o as ISerializable;
					if (iss != null)
					{
						Serializer.ReadAttributes(this, o);
						Serializer.ReadChildren(this, o);

						iss.Read(this);
					}
					else ReadObject(o);
				}

				ISerializeAfterRead isar = o as ISerializeAfterRead;
				if (o is ISerializeAfterRead) isar.OnAfterRead();
			}

			current = parent;
		}

		/// <summary>
		/// Returns the child node's text including all descendants, or null for a comment.
		/// </summary>
		public string ReadContent(SerializableChildDef cd)
		{
			XmlSerializableChildDef cdx = (XmlSerializableChildDef)cd;

			XmlNode parent = current;
			current = cdx.node;
			if (current is XmlComment)
			{
				current = parent;
				return null;
			}

			string s = current.InnerText;

			current = parent;
			return s;
		}

		/// <summary>
		/// Builds one object per child element whose name contains a dot and resolves to a type.
		/// For example, a child named A.B becomes an instance of the type ReflectUti finds for A.B,
		/// and other children are skipped.
		/// </summary>
		public List<object> Read()
		{
			List<object> result = new List<object>();
			XmlNode parent = current;
			foreach (XmlNode child in current.ChildNodes)
			{
				if (child.Name.IndexOf('.') < 0) continue;

				Type childType = ReflectUti.FindType(child.Name);
				if (childType == null) continue;

				object obj = CreateInstance(childType);

				ISerializeBeforeRead isbr = obj as ISerializeBeforeRead;
				if (obj is ISerializeBeforeRead) isbr.OnBeforeRead();

				// The cursor stays on each child while it is read and is restored only after the
				// loop.
				current = child;
				// obj is reassigned from ReadObject below because scalars come back as new boxed
				// values.
				ISerializable iss = obj as ISerializable;
				if (iss != null) {
					Serializer.ReadAttributes(this, obj);
					Serializer.ReadChildren(this, obj);

					iss.Read(this);
				} else obj = ReadObject(obj);

				ISerializeAfterRead isar = obj as ISerializeAfterRead;
				if (obj is ISerializeAfterRead) isar.OnAfterRead();

				result.Add(obj);
			}

			current = parent;
			return result;
		}

		/// <summary>
		/// Reads the child by Name using only the type its node declares. Returns null when the
		/// node, the type name or the type is missing.
		/// </summary>
		public object Read(string Name)
		{
			XmlNode parent = current;
			current = current.SelectSingleNode(Name);
			if (current == null)
			{
				current = parent;
				return null;
			}

			string typeName = GetTypeName(current);
			if (StringUti.IsNull(typeName))
			{
				current = parent;
				return null;
			}

			Type type = ReflectUti.FindType(typeName);
			if (type == null)
			{
				current = parent;
				return null;
			}

			// The cursor is restored before delegating because Read(Name, type) selects the same
			// node again from the parent.
			current = parent;
			return Read(Name, type);
		}

		/// <summary>
		/// Fills an existing object from the child selected by Name; a missing node leaves the
		/// object untouched.
		/// </summary>
		public void Read(string Name, object o)
		{
			XmlNode parent = current;
			current = current.SelectSingleNode(Name);
			if (current == null)
			{
				current = parent;
				return;
			}

			ISerializeBeforeRead isbr = o as ISerializeBeforeRead;
			if (o is ISerializeBeforeRead) isbr.OnBeforeRead();

			ISerializable iss = o as ISerializable;
			if (iss != null)
			{
				Serializer.ReadAttributes(this, o);
				Serializer.ReadChildren(this, o);

				iss.Read(this);
			}
			else ReadObject(o);

			ISerializeAfterRead isar = o as ISerializeAfterRead;
			if (o is ISerializeAfterRead) isar.OnAfterRead();

			current = parent;
		}

		/// <summary>
		/// Adds one entry per row element of the cursor node, taking the key from the key attribute
		/// or from idKey when that is absent. The value is first read from the row's
		/// assemblyQualifiedType attribute. For a string-to-string dictionary, &lt;Row Key="a"
		/// assemblyQualifiedType="b"/&gt; stores a→b.
		/// </summary>
		private void ReadDictionary(IDictionary dict)
		{
			if (dict == null) return;

			SerializeDictionaryAttribute dr = saCurrent as SerializeDictionaryAttribute;
			string rowName = dr != null ? dr.rowName : "Row";
			string keyName = dr != null ? dr.keyName : "Key";

			XmlNode parent = current;
			// The first implemented type is the key type and the second the value type.
			Type keyType = dict.GetImplementedTypes()[0];
			Type valueType = dict.GetImplementedTypes()[1];

			foreach (XmlNode row in current.ChildNodes) if (row.Name == rowName)
			{
				current = row;

				object key = HasAttribute(keyName, keyType) ? ReadAttribute(null, keyName, keyType) : ReadAttribute(null, "idKey", keyType);

				object value = ReadAttribute(null, "assemblyQualifiedType", valueType);
				string type = ReadAttribute(null, "assemblyQualifiedType", typeof(string)) as string;
				// An attribute that is present but empty and converts to no value marks a null
				// entry, so null is stored instead of building an instance.
				bool isEmpty = value == null && "" == type;

				// Otherwise the value is built from the row itself, using the row's type attribute
				// or the value type. Rows whose instance cannot be created are skipped with no
				// entry.
				if (value == null && !isEmpty)
				{
					string typeName = ReadAttribute(null, "type", typeof(string)) as string;

					Type instanceType = StringUti.IsNull(typeName) ? null : ReflectUti.FindType(typeName, valueType);
					if ((value = CreateInstance(instanceType ?? valueType)) == null)
						continue;

					ISerializeBeforeRead isbr = value as ISerializeBeforeRead;
					if (value is ISerializeBeforeRead) isbr.OnBeforeRead();

					ISerializable iss = value as ISerializable;
					if (iss != null)
					{
						Serializer.ReadAttributes(this, value);
						Serializer.ReadChildren(this, value);

						iss.Read(this);
					}
					else if (value is string) value = current.InnerText;
					else if (value is int) value = StringUti.ToInt(current.InnerText, 0);
					else if (value is long) value = StringUti.ToLong(current.InnerText, 0);
					else if (value is double) value = StringUti.ToDoubleUSA(current.InnerText, 0);
					else if (value is decimal) value = (decimal)StringUti.ToDoubleUSA(current.InnerText, 0);
					else if (value is bool) value = current.InnerText.Equals("true", StringComparison.InvariantCultureIgnoreCase);
					else ReadObject(value);

					ISerializeAfterRead isar = value as ISerializeAfterRead;
					if (value is ISerializeAfterRead) isar.OnAfterRead();
				}

				// Assigning through the indexer means a repeated key keeps the last row's value.
				dict[key] = value;
			}

			current = parent;
		}

		/// <summary>
		/// Replaces the list's contents with one item per row element; the row name comes from a
		/// SerializeListAttribute or defaults to Row.
		/// </summary>
		private void ReadList(IList list)
		{
			SerializeListAttribute kr = saCurrent as SerializeListAttribute;
			string rowName = kr != null ? kr.rowName : "Row";

			XmlNode parent = current;
			list.Clear();
			Type itemType = ReflectUti.GetImplementedType(list);

			// Items that Serializer treats as attributes are stored in each row's
			// assemblyQualifiedType attribute, so each row takes one ReadAttribute call.
			if (itemType != null && Serializer.IsAttribute(itemType))
			{
				foreach (XmlNode row in current.ChildNodes) if (row.Name == rowName)
				{
					current = row;
					list.Add(ReadAttribute(null, "assemblyQualifiedType", itemType));
				}
			}
			else
			{
				foreach (XmlNode row in current.ChildNodes) if (row.Name == rowName)
				{
					current = row;

					string type = GetTypeName(current);
					// A row is read only if it names a type or the list has an item type. Rows
					// with neither, or whose type cannot be resolved or instantiated, are dropped,
					// so the list can end up shorter than the row count.
					if (!StringUti.IsNull(type) || itemType != null)
					{
						Type rowType = StringUti.IsNull(type) ? itemType : ReflectUti.FindType(type, itemType);
						if (rowType != null)
						{
							if (Serializer.IsAttribute(rowType))
							{
								list.Add(ReadAttribute(null, "assemblyQualifiedType", rowType));
							}
							else
							{
								object obj = CreateInstance(rowType);
								if (obj != null)
								{
									ISerializeBeforeRead isbr = obj as ISerializeBeforeRead;
									if (obj is ISerializeBeforeRead) isbr.OnBeforeRead();

									ISerializable iss = obj as ISerializable;
									if (iss != null) {
										Serializer.ReadAttributes(this, obj);
										Serializer.ReadChildren(this, obj);

										iss.Read(this);
									} else ReadObject(obj);

									ISerializeAfterRead isar = obj as ISerializeAfterRead;
									if (obj is ISerializeAfterRead) isar.OnAfterRead();

									list.Add(obj);
								}
							}
						}
					}
				}
			}

			current = parent;
		}

		/// <summary>
		/// Fills value from the cursor node and returns it. Scalars come back as new boxed values,
		/// so callers passing one must use the result.
		/// </summary>
		private object ReadObject(object value)
		{
			IDictionary dict = value as IDictionary;
			// Dictionaries and lists return before attribute, child and after-load handling, so
			// their callers raise after-load themselves.
			if (dict != null)
			{
				ReadDictionary(dict);
				return value;
			}

			IList list = value as IList;
			if (list != null)
			{
				ReadList(list);
				return value;
			}

			// string, int and double take the node text; other scalars such as long keep their
			// default and fall through to the reading below.
			if (value is string) value = current.InnerText;
			else if (value is int) value = StringUti.ToInt(current.InnerText, 0);
			else if (value is double) value = StringUti.ToDoubleUSA(current.InnerText, 0.0);
			else
			{
				ISerializableAsValue val = value as ISerializableAsValue;
				if (val != null && !StringUti.IsNull(current.InnerText)) val.SerializableValue = current.InnerText;
				else if (val != null && current.Attributes["assemblyQualifiedType"] != null)
				{
					val.SerializableValue = current.Attributes["assemblyQualifiedType"].Value;
					return value;
				}
			}

			Serializer.ReadAttributes(this, value);
			Serializer.ReadChildren(this, value);
			Serializer.RaiseAfterLoad(this, value);
			return value;
		}

		/// <summary>
		/// True when the cursor has the attribute and ReflectUti.IsNull does not reject it; type
		/// plays no part in the check.
		/// </summary>
		public bool HasAttribute(string name, Type type)
		{
			if (current == null) return false;

			XmlAttribute attr = current.Attributes[name];
			if (attr == null || ReflectUti.IsNull(attr)) return false;

			return true;
		}

		public object ReadAttribute(string name)
		{
			if (current == null) return null;
			return current.Attributes[name]?.Value;
		}

		/// <summary>
		/// Converts the named attribute of the cursor node to type, taking the member's type when
		/// type is null. Any exception during conversion yields null.
		/// </summary>
		public object ReadAttribute(MemberInfo mi, string name, Type type)
		{
			if (current == null) return null;

			if (type == null)
				if (mi != null)
					type = ReflectUti.FieldType(mi);

			XmlAttribute sa;

			try
			{
				if ((sa = current.Attributes[name]) != null)
					if (sa.Name == name)
					{
						// Booleans go through XmlConvert after lowering, so True and TRUE read as
						// true; empty text reads as false.
						if (type == typeof(bool))
							return !StringUti.IsNull(sa.Value) && XmlConvert.ToBoolean(sa.Value.ToLower());

						// Unparsable int text gives 0, whereas a missing attribute gives Defs.Null
						// below.
						if (type == typeof(int)) return int.TryParse(sa.Value, out int va) ? va : 0;

						if (type == typeof(long))
							return StringUti.IsNull(sa.Value) ? 0L : XmlConvert.ToInt64(sa.Value);

						if (type == typeof(double))
							return StringUti.IsNull(sa.Value) ? 0.0 : double.Parse(sa.Value, CultureUti.ciUSA);

						if (type == typeof(decimal))
							return StringUti.IsNull(sa.Value) ? 0.0m : decimal.Parse(sa.Value, CultureUti.ciUSA);

						if (type == typeof(float))
							return StringUti.IsNull(sa.Value) ? 0.0f : float.Parse(sa.Value, CultureUti.ciUSA);

						if (type == typeof(string)) return sa.Value;

						// DateTime and TimeSpan use XmlConvert's XML Schema formats, e.g. PT1H30M
						// for ninety minutes.
						if (type == typeof(DateTime)) return XmlConvert.ToDateTime(sa.Value);
						if (type == typeof(TimeSpan)) return XmlConvert.ToTimeSpan(sa.Value);
						if (type == typeof(Color)) return ColorUti.FromHtml(sa.Value);

						// Value-like types get a fresh instance wrapped in the read hooks, with
						// the attribute text as its value.
						if (DaltaraUti.HasInterface(type, typeof(ISerializableAsValue)))
						{
							ISerializableAsValue vi = (ISerializableAsValue)CreateInstance(type);

							ISerializeBeforeRead isbr = vi as ISerializeBeforeRead;
							if (isbr != null) isbr.OnBeforeRead();

							vi.SerializableValue = sa.Value;

							ISerializeAfterRead isar = vi as ISerializeAfterRead;
							if (isar != null) isar.OnAfterRead();

							return vi;
						}

						// A member flagged nativeSerializer is restored by ReflectUti.Deserialize,
						// and the result is dropped when it does not fit type.
						if (mi != null)
							if (ReflectUti.HasAttribute<SerializeAttribute>(mi))
								if (ReflectUti.Attribute<SerializeAttribute>(mi).nativeSerializer)
								{
									object val = ReflectUti.Deserialize(sa.Value);
									return (val != null && type.IsAssignableFrom(val.GetType()))
										? val : null;
								}

						// Points are stored as x;y, e.g. 3;4. Any other token count or a bad
						// number gives null.
						if (type == typeof(Point))
						{
							string[] tokens = sa.Value.Split(';');
							if (tokens.Length != 2) return null;

							try
							{
								Point rt = new Point();

								rt.X = Int32.Parse(tokens[0]);
								rt.Y = Int32.Parse(tokens[1]);

								return rt;
							}
							catch { return null; }
						}

						// Rectangles are stored as left;top;right;bottom, so 10;20;110;70 gives X
						// 10, Y 20, Width 100, Height 50.
						if (type == typeof(Rectangle))
						{
							string[] tokens = sa.Value.Split(';');
							if (tokens.Length != 4) return null;

							try
							{
								Rectangle rt = new Rectangle();

								rt.X = Int32.Parse(tokens[0]);
								rt.Y = Int32.Parse(tokens[1]);
								rt.Width = Int32.Parse(tokens[2]) - rt.X;
								rt.Height = Int32.Parse(tokens[3]) - rt.Y;

								return rt;
							}
							catch { return null; }
						}

						// Enums are matched by name; any other type goes to
						// BelleLio.QueueSite.ConvertFromString.
						if (type.IsEnum) return ReflectUti.EnumFromName(type, sa.Value, false, false);
						return BelleLio.QueueSite.ConvertFromString(type, sa.Value);
					}
			}
			catch { return null; }

			// A missing attribute gives Defs.Null for int, long, double and float and null for
			// every other type, including bool and decimal, so callers that unbox must expect
			// null.
			if (type == typeof(int)) return (int)Defs.Null;
			if (type == typeof(long)) return (long)Defs.Null;
			if (type == typeof(double)) return (double)Defs.Null;
			if (type == typeof(float)) return (float)Defs.Null;

			return null;
		}

		/// <summary>
		/// Enumerated lazily, so it lists the attributes of the node the cursor is on when
		/// iteration runs, not when the property is read.
		/// </summary>
		public IEnumerable<string> AttributeNames { get {
			foreach (XmlAttribute sa in current.Attributes) yield return sa.Name; } }

		/// <summary>
		/// Text of the cursor node including all its descendants.
		/// </summary>
		public string ReadContent()
		{
			return current.InnerText;
		}

		/// <summary>
		/// Loads the file with comments dropped and its DTD parsed and validated. The null
		/// XmlResolver resolves nothing external, and with no validation handler validation errors
		/// are thrown. The element named Name then fills o.
		/// </summary>
		public static void ReadFromFile(string Filename, string Name, object o)
		{
			XmlDocument doc = new XmlDocument();

			XmlReaderSettings appXmlReaderSettings = new XmlReaderSettings();
			appXmlReaderSettings.IgnoreComments = true;
			appXmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
			appXmlReaderSettings.ValidationType = ValidationType.DTD;
			appXmlReaderSettings.XmlResolver = null;

			using (XmlReader appXmlReader = XmlReader.Create(Filename, appXmlReaderSettings))
			{
				doc.Load(appXmlReader);
			}

			using (SerializeXmlReader reader = new SerializeXmlReader(doc))
			{
				reader.Read(Name, o);
			}
		}

		/// <summary>
		/// Parses with default settings, so comments stay in the tree; ReadChild and ReadContent
		/// skip them.
		/// </summary>
		public static void ReadFromString(string sXml, string Name, object o)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sXml);

			using (SerializeXmlReader reader = new SerializeXmlReader(doc))
			{
				reader.Read(Name, o);
			}
		}

		/// <summary>
		/// A direct cast, so a result of another type throws, while a missing node gives null.
		/// </summary>
		public static T ReadFromFile<T>(string Filename, string Name) where T : class
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Filename);

			using (SerializeXmlReader reader = new SerializeXmlReader(doc))
			{
				return (T)reader.Read(Name, typeof(T));
			}
		}

		/// <summary>
		/// Empty input gives null, and the as cast turns a result of another type into null instead
		/// of throwing.
		/// </summary>
		public static T ReadFromString<T>(string sXml, string Name) where T : class
		{
			return StringUti.IsNull(sXml)
					  ? null
					  : ReadFromString(sXml, Name, typeof(T)) as T;
		}

		/// <summary>
		/// Empty input gives null without parsing.
		/// </summary>
		public static object ReadFromString(string sXml, string Name, Type type)
		{
			if (StringUti.IsNull(sXml)) return null;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sXml);

			using (SerializeXmlReader reader = new SerializeXmlReader(doc))
			{
				return reader.Read(Name, type);
			}
		}

		/// <summary>
		/// The object's type comes only from the named node's own type attribute.
		/// </summary>
		public static object ReadFromString(string sXml, string Name)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(sXml);

			SerializeXmlReader reader = new SerializeXmlReader(doc);
			try { return reader.Read(Name); }
			finally { reader?.Dispose(); }
		}

		/// <summary>
		/// Alias that forwards to Children.
		/// </summary>
		[Obsolete("Usa Children")]
		public IEnumerable<SerializableChildDef> Childs { get { return Children; } }
		/// <summary>
		/// Wraps every child node of the cursor, comments and text nodes included, in a definition
		/// for ReadChild or ReadContent. Enumeration is lazy, so the children are those of the
		/// cursor when iteration starts.
		/// </summary>
		public IEnumerable<SerializableChildDef> Children { get	{
				foreach (XmlNode nd in current.ChildNodes)
				{
					var child = new XmlSerializableChildDef();
					child.Reader = this;
					child.node = nd;
					child.Name = nd.Name;
					yield return child;
				}
			}}
	}
}
