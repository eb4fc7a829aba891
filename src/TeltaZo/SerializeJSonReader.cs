/*
 * Turns JSON text into typed objects. Json.Decode builds a tree of dictionaries, dynamic objects
 * and arrays, and the reader walks that tree with a movable cursor, current; each Read method
 * points current at a named member and puts it back afterwards. Read and ReadObject pick the
 * target type, letting a member named Version in the node name a concrete class. They then create
 * the object and fill it either through its own ISerializable.Read callback, which calls back into
 * this reader, or through ReadInto, which handles dictionaries, lists and plain objects. Scalar
 * members are rendered as text by GetMemberString and parsed back by ReadAttribute, while the
 * static helpers wrap construct, read and dispose into one call.
 */
namespace TeltaZo
{
    using System;
 using BelleLio;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Web.Helpers;
    using System.Xml;

    /// <summary>
    /// Serves as the ISerializerReader that objects and the Serializer helpers pull values from
    /// during a load. Every public member works on the node in current, so nested reads must leave
    /// current as they found it.
    /// </summary>
    public class SerializeJSonReader : ISerializerReader ,IDisposable
    {
        /// <summary>
        /// Top of the decoded tree; current starts here.
        /// </summary>
        private object root;
        /// <summary>
        /// Cursor node that the attribute and child methods read from. A method that moves it into
        /// a member saves the previous node and restores it before returning, except on the paths
        /// noted below.
        /// </summary>
        private object current;
        /// <summary>
        /// Backing store for saCurrent; nothing else in this reader reads or writes it.
        /// </summary>
        private SerializeAttribute currentAttribute;

        /// <summary>
        /// Private: callers go through the static ReadFromString helpers, which decode once and
        /// dispose the reader after a single read.
        /// </summary>
        private SerializeJSonReader(string json)
        {
            this.root = Json.Decode(json);
            this.current = this.root;
        }

        /// <summary>
        /// Drops the tree references; the using blocks in the static helpers call this right after
        /// their read.
        /// </summary>
        public void Dispose()
        {
            this.root = null;
            this.current = null;
        }

        public SerializeAttribute saCurrent
        {
            get { return currentAttribute; }
            set { currentAttribute = value; }
        }


        /// <summary>
        /// A null type gives null. string gets an empty string because it has no parameterless
        /// constructor, and every other type is left to ReflectUti.Create. Only the
        /// ISerializableAsValue branch of ReadAttribute calls this.
        /// </summary>
        private object CreateDefault(Type type)
        {
            if (type == null)
            {
                return null;
            }
            if (type == typeof (string))
            {
                return "";
            }
            return ReflectUti.Create(type);
        }

        /// <summary>
        /// Looks up a member of a decoded node in three ways, in order: a plain string-keyed
        /// dictionary, then a field found by ReflectUti.FindField, and finally a non-public field
        /// named _values read as a name-to-value dictionary. A null name returns the node itself,
        /// which is how Read(null, ...) reads the node already in current. A name that none of the
        /// three finds gives null rather than an error.
        /// </summary>
        private static object GetMember(object node, string name)
        {
            if (name == null)
            {
                return node;
            }
            if (node is Dictionary<string, object>)
            {
                Dictionary<string, object> dictionary;
                dictionary = (Dictionary<string, object>) node;
                if (dictionary.ContainsKey(name))
                {
                    return dictionary[name];
                }
                return null;
            }
            MemberInfo member =ReflectUti.FindField(node.GetType(), name,BindingFlags.FlattenHierarchy |BindingFlags.Public |BindingFlags.Instance |BindingFlags.NonPublic );
            if (member == null)
            {
                member = node.GetType().GetField("_values",BindingFlags.FlattenHierarchy |BindingFlags.Instance |BindingFlags.NonPublic );
                if (member != null)
                {
                    IDictionary<string, object> attributes = (IDictionary<string, object>) ReflectUti.GetValue(member, node);
                    if (attributes.ContainsKey(name))
                    {
                        return attributes[name];
                    }
                }
                return null;
            }
            object value = ReflectUti.GetValue(member, node);
            if (value == null)
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Renders a member as text in the forms ReadAttribute parses back: doubles and decimals
        /// through ToStringUSA, colors as HTML text, DateTime as an XML UTC timestamp, TimeSpan as
        /// an XML duration, and anything else through ToString. A JSON true, decoded as a bool,
        /// comes out as "True", which is why the bool branch of ReadAttribute lowercases it before
        /// XmlConvert.ToBoolean. A missing member gives null, so callers can tell absent from
        /// present.
        /// </summary>
        private static string GetMemberString(object node, string name)
        {
            object o = GetMember(node, name);
            if (o == null)
            {
                return null;
            }
            if (o is double)
            {
                double d = (double) o;
                return d.ToStringUSA(false);
            }
            if (o is decimal)
            {
                decimal dec = (decimal) o;
                return dec.ToStringUSA(false);
            }
            if (o is Color)
            {
                Color c = (Color) o;
                return c.ToHtml();
            }
            if (o is DateTime)
            {
                DateTime time = (DateTime)o;
                return XmlConvert.ToString(time, XmlDateTimeSerializationMode.Utc);
            }
            if (o is TimeSpan)
            {
                TimeSpan span = (TimeSpan) o;
                return XmlConvert.ToString(span);
            }
            return o.ToString();
        }

        /// <summary>
        /// Reads one typed object from the member Name, or from current itself when Name is null. A
        /// Version member in that node is passed to ReflectUti.FindType together with the requested
        /// type, so the stored text can choose the class. A missing node or a null type gives null
        /// without creating anything. current is restored only when Name moved it, since a null
        /// Name never changes it.
        /// </summary>
        public object Read(string Name, System.Type type)
        {
            object result = null;
            object saved = current;
            if (Name != null)
            {
                current = GetMember(current, Name);
            }
            if (current != null)
            {
                if (GetMemberString(current, "Version") != null)
                {
                    type = ReflectUti.FindType(GetMemberString(current, "Version"), type);
                }
                if (type != null)
                {
                    result = ReadObject(type);
                }
            }
            if (Name != null)
            {
                current = saved;
            }
            return result;
        }

        /// <summary>
        /// Creates an instance and fills it from current in a fixed order: OnBeforeRead, then the
        /// object's own ISerializable.Read or the generic ReadInto, then Serializer.RaiseAfterLoad,
        /// and last OnAfterRead. The after-read hooks therefore see every member already set.
        /// current is not moved here.
        /// </summary>
        private object ReadObject(System.Type type)
        {
            object obj = ReflectUti.Create(type);
            ISerializeBeforeRead serializeBeforeRead = obj as ISerializeBeforeRead;
            if (serializeBeforeRead != null)
            {
                serializeBeforeRead.OnBeforeRead();
            }
            ISerializable serializable = obj as ISerializable;
            if (serializable != null)
            {
                serializable.Read(this);
            }
            else
            {
                this.ReadInto(obj);
            }
            Serializer.RaiseAfterLoad(this, obj);
            ISerializeAfterRead serializeAfterRead = obj as ISerializeAfterRead;
            if (serializeAfterRead != null)
            {
                serializeAfterRead.OnAfterRead();
            }
            return obj;
        }

        /// <summary>
        /// Both ReadChild overloads only forward the child's Name, so a child is found by member
        /// name in current.
        /// </summary>
        public object ReadChild(SerializableChildDef cd, System.Type type)
        {
            return this.Read(cd.Name, type);
        }

        public void ReadChild(SerializableChildDef cd, object o)
        {
            this.Read(cd.Name, o);
        }

        /// <summary>
        /// Walks the fields of the current node and yields one child definition per nested member.
        /// These are each non-attribute entry of a _values dictionary, plus each field typed
        /// DynamicJsonObject or SerializableChildDef. While a child is yielded, current points at
        /// the dictionary or field value it came from, so a caller's ReadChild(cd, ...) resolves
        /// cd.Name there through GetMember.
        /// </summary>
        public IEnumerable<SerializableChildDef> Children
        {
            get
            {
                // One EditorManager instance is reused and its Name overwritten for every child,
                // so a caller must finish with each yielded value before moving to the next.
                EditorManager childDef = new EditorManager();
                childDef.Reader = this;
                object saved = current;
                FieldInfo[] fields = current.GetType().GetFields(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
                foreach (FieldInfo f in fields)
                {
                    if (f.Name=="_values")
                    {
                        Dictionary<string,object> dictionary = f.GetValue(current) as Dictionary<string,object>;
                        if (dictionary!=null)
                        {
                            // The dictionary itself becomes current, and GetMember's dictionary
                            // branch then finds each yielded key in it.
                            current = f.GetValue(saved);
                            foreach (KeyValuePair<string,object> pair in dictionary)
                            {
                                // Null values and values whose type Serializer.IsAttribute accepts
                                // are left out; only nested nodes become children.
                                if (pair.Value!=null && !Serializer.IsAttribute(pair.Value.GetType()))
                                {
                                    childDef.Name=pair.Key;
                                    yield return childDef;
                                }
                            }
                        }
                    }
                    else if (f.FieldType==typeof (DynamicJsonObject) || f.FieldType==typeof (SerializableChildDef))
                    {
                        childDef.Name=f.Name;
                        current=f.GetValue(saved);
                        yield return childDef;
                    }
                }
                // current is put back only when the enumeration runs to its end; a caller that
                // stops early leaves current on the last yielded value.
                current=saved;
            }
        }

        /// <summary>
        /// Reads a member whose class is known only from its Version text, with no fallback type.
        /// Each failing step (missing member, no Version text, unknown type) restores current and
        /// returns null. On success current is restored first, because Read(Name, type) resolves
        /// Name again from the original node.
        /// </summary>
        public object Read(string Name)
        {
            object saved = current;
            current = GetMember(current, Name);
            if (current == null)
            {
                current = saved;
                return null;
            }
            string str=GetMemberString(current, "Version");
            if (str.IsNull())
            {
                current = saved;
                return null;
            }
            Type type = ReflectUti.FindType(str);
            if (type== null)
            {
                current = saved;
                return null;
            }
            current = saved;
            return this.Read(Name, type);
        }

        /// <summary>
        /// Fills an existing object instead of creating one. A null object or a missing member
        /// returns with o unchanged and no hooks called. The hook order matches ReadObject, except
        /// that Serializer.RaiseAfterLoad is not raised here.
        /// </summary>
        public void Read(string Name, object o)
        {
            if (o == null)
            {
                return;
            }
            object saved = current;
            current = GetMember(current, Name);
            if (current == null)
            {
                current = saved;
                return;
            }
            ISerializeBeforeRead serializeBeforeRead = o as ISerializeBeforeRead;
            if (serializeBeforeRead != null)
            {
                serializeBeforeRead.OnBeforeRead();
            }
            ISerializable serializable = o as ISerializable;
            if (serializable != null)
            {
                serializable.Read(this);
            }
            else
            {
                this.ReadInto(o);
            }
            ISerializeAfterRead serializeAfterRead = o as ISerializeAfterRead;
            if (serializeAfterRead != null)
            {
                serializeAfterRead.OnAfterRead();
            }
            current = saved;
        }

        /// <summary>
        /// Appends one object per element of the JSON array in current; anything else in current
        /// leaves the list as it is. The element type comes from the list's first generic argument
        /// or, for a non-generic list class, from ReflectUti.GetImplementedType. Each element
        /// becomes current in turn so ReadObject reads it, and an element's Version text may pick
        /// another type through ReflectUti.FindType.
        /// </summary>
        private void ReadList(IList list)
        {
            DynamicJsonArray array=current as DynamicJsonArray;
            if (array == null)
            {
                return;
            }
            object saved=current;
            System.Type type;
            if (list.GetType().GenericTypeArguments==null || list.GetType().GenericTypeArguments.Length==0)
            {
                type=ReflectUti.GetImplementedType(list); // a list derived from a generic one
            }
            else
            {
                type=list.GetType().GenericTypeArguments[0];
            }
            System.Type itemType = type;
            foreach (object item in array)
            {
                current = item;
                if (GetMemberString(current, "Version") != null)
                {
                    type = ReflectUti.FindType(GetMemberString(current, "Version"), itemType);
                }
                // An unresolved type stops the whole list: elements already added stay, later ones
                // are skipped, and current is restored.
                if (type == null)
                {
                    current = saved;
                    return;
                }
                object obj = this.ReadObject(type);
                list.Add(obj);
            }
            current = saved;
        }

        /// <summary>
        /// Dispatches on the target's shape. Dictionaries are cleared and refilled from the node's
        /// members, lists go to ReadList, and any other object is filled by
        /// Serializer.ReadAttributes followed by Serializer.ReadChildren, which call back into this
        /// reader.
        /// </summary>
        private void ReadInto(object target)
        {
            if (target is IDictionary)
            {
                IDictionary dictionary = (IDictionary) target;
                dictionary.Clear();
                // keyValue holds the key type at index 0 and the value type at index 1. A
                // dictionary whose key is not string, int or enum is left cleared and empty.
                System.Type[] keyValue = dictionary.GetImplementedTypes();
                bool keyIsString = keyValue[0] == typeof (string);
                bool keyIsInt = keyValue[0] == typeof (int);
                bool keyIsEnum = keyValue[0].IsEnum;
                if (keyIsString | keyIsInt | keyIsEnum)
                {
                    // Entries are taken from the _values field of the decoded node, so a node
                    // without that field also leaves the dictionary empty.
                    FieldInfo member = current.GetType().GetField("_values",BindingFlags.Instance |BindingFlags.Public |BindingFlags.NonPublic );
                    if (member != null)
                    {
                        Dictionary<string, object> attributes = member.GetValue(current) as Dictionary<string, object>;
                        if (attributes != null)
                        {
                            object saved = current;
                            foreach (KeyValuePair<string, object> pair in attributes)
                            {
                                if (pair.Value != null)
                                {
                                    object key = null;
                                    if (keyIsString)
                                    {
                                        key = pair.Key;
                                    }
                                    else if (keyIsInt)
                                    {
                                        // Int keys drop their first character before parsing; for
                                        // example, a member named k12 gives key 12.
                                        key = StringUti.ToInt(pair.Key.Substring(1));
                                    }
                                    else if (keyIsEnum)
                                    {
                                        key = ReflectUti.EnumFromName(keyValue[0], pair.Key,false);
                                    }
                                    // A key that converts to null is skipped along with its value.
                                    if (key != null)
                                    {
                                        // Simple values are converted straight to the value type;
                                        // a value that fails to convert is silently dropped and
                                        // the loop moves on.
                                        if (Serializer.IsAttribute(pair.Value.GetType()))
                                        {
                                            try
                                            {
                                                dictionary.Add(key, ReflectUti.ConvertTo(pair.Value, keyValue[1]));
                                            }
                                            catch
                                            {
                                            }
                                            continue;
                                        }
                                        // A nested value becomes current so Read(null, valueType)
                                        // reads that node itself; current is restored once, after
                                        // the loop.
                                        current = pair.Value;
                                        dictionary.Add(key, this.Read(null, keyValue[1]));
                                    }
                                }
                            }
                            current = saved;
                        }
                    }
                }
            }
            else if (target is IList)
            {
                this.ReadList((IList) target);
            }
            else
            {
                Serializer.ReadAttributes(this, target);
                Serializer.ReadChildren(this, target);
            }
        }

        /// <summary>
        /// Returns false when the member is missing from current, because GetMemberString then
        /// gives null; the type argument is not used.
        /// </summary>
        public bool HasAttribute(string Name,System.Type type)
        {
            return !GetMemberString(current, Name).IsNull();
        }

        public object ReadAttribute(string name)
        {
            return null;
        }

        /// <summary>
        /// Converts the member Name of current to type, taking the type from mi when none is given.
        /// Numbers, booleans, dates and time spans are parsed with XmlConvert from the text
        /// GetMemberString produced, and colors through ColorUti.FromHtml. An ISerializableAsValue
        /// type gets a new instance whose SerializableValue is set to the text between its
        /// before-read and after-read hooks. A member marked nativeSerializer goes through
        /// ReflectUti.Deserialize, and enums are looked up by name.
        /// </summary>
        public object ReadAttribute(MemberInfo mi,string Name,System.Type type)
        {
            string str;
            if (current == null)
            {
                return null;
            }
            if (type==null)
            {
                if (mi!=null)
                {
                    type=ReflectUti.FieldType(mi);
                }
            }
            // Any parse or conversion exception in this block returns null instead of propagating.
            try
            {
                str = GetMemberString(current, Name);
                if (str != null)
                {
                    if (type == typeof (bool))
                        return !str.IsNull() && XmlConvert.ToBoolean(str.ToLower());
                    if (type == typeof (int))
                        return !str.IsNull() ? XmlConvert.ToInt32(str) : 0;
                    if (type == typeof (long))
                        return !str.IsNull() ? XmlConvert.ToInt64(str) : 0L;
                    // float and double both come back boxed as double.
                    if (type == typeof (float) || type == typeof (double))
                        return !str.IsNull() ? XmlConvert.ToDouble(str) : 0.0;
                    if (type == typeof (decimal))
                        return !str.IsNull() ? XmlConvert.ToDecimal(str) : 0M;
                    if (type == typeof (string))
                        return str;
                    if (type == typeof (DateTime))
                        return XmlConvert.ToDateTime(str, XmlDateTimeSerializationMode.Utc);
                    if (type == typeof (TimeSpan))
                        return XmlConvert.ToTimeSpan(str);
                    if (type == typeof(Color))
                        return ColorUti.FromHtml(str);
                    if (type.HasInterface(typeof (ISerializableAsValue)))
                    {
                        ISerializableAsValue value =  (ISerializableAsValue)CreateDefault(type);
                        ISerializeBeforeRead serializeBeforeRead = value as ISerializeBeforeRead;
                        if (serializeBeforeRead!=null)
                        {
                            serializeBeforeRead.OnBeforeRead();
                        }
                        value.SerializableValue=str;
                        ISerializeAfterRead serializeAfterRead = value as ISerializeAfterRead;
                        if (serializeAfterRead!=null)
                        {
                            serializeAfterRead.OnAfterRead();
                        }
                        return value;
                    }
                    if (mi!=null)
                    {
                        if(mi.HasAttribute<SerializeAttribute>())
                        {
                            if (mi.Attribute<SerializeAttribute>().nativeSerializer)
                            {
                                object r;
                                r = ReflectUti.Deserialize(str);
                                // The deserialized value is returned only if it is assignable to
                                // type; otherwise the result is null.
                                if (r!=null && type.IsAssignableFrom(r.GetType()))
                                {
                                    return r;
                                }
                                return null;
                            }
                        }
                    }
                    if (type.IsEnum)
                    {
                        return ReflectUti.EnumFromName(type, str,false);
                    }
                }
            }
            catch
            {
                return null;
            }
            // Reached when the member is missing or no branch above matched. int and float get
            // Defs.Null, the float case boxed as double, and all other types get null.
            if (type == typeof (int))
            {
                return (int)Defs.Null;
            }
            if (type==typeof(float))
            {
                return (double)Defs.Null;
            }
            return null;
        }

        /// <summary>
        /// Lists the field names of the current node, except fields typed DynamicJsonObject or
        /// SerializableChildDef, which Children yields as child nodes.
        /// </summary>
        public IEnumerable<string> AttributeNames
        {
            get
            {
                FieldInfo[] fields = current.GetType().GetFields(BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic);
                foreach (FieldInfo field in fields)
                {
                    if (field.FieldType!=typeof(DynamicJsonObject)&& field.FieldType!=typeof(SerializableChildDef))
                    {
                        yield return field.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw decoded tree with no type mapping.
        /// </summary>
        public static object ReadObjectFromString(string jSon)
        {
            return Json.Decode(jSon);
        }

        /// <summary>
        /// Fills an existing object from the JSON root; a null object is left as it is.
        /// </summary>
        public static void ReadFromString(string JSon, object o)
        {
            using (SerializeJSonReader reader=new SerializeJSonReader(JSon))
            {
                reader.Read(null, o);
            }
        }

        /// <summary>
        /// Splits a JSON array of objects by hand and reads each top-level object separately as T.
        /// num counts brace depth, flag is set while inside a top-level object, and ch holds the
        /// opening quote character while inside a string, so braces and commas in strings are
        /// copied rather than counted. Null input gives null and blank input an empty list; input
        /// not wrapped in [ and ] throws.
        /// </summary>
        public static List<T> ReadListFromString<T>(string json) where T:class
        {
            List<T> objectList;
            StringBuilder builder;
            int num;
            bool flag;
            char ch;
            bool escaped = false;
            if (json == null)
            {
                return null;
            }
            json = json.Trim();
            objectList = new List<T>();
            if (json.Length == 0)
            {
                return objectList;
            }
            if ((json[0] != '[') || (json[json.Length-1] != ']'))
            {
                throw new Exception("Not a Json");
            }
            builder = new StringBuilder();
            json = json.Substring(1, json.Length-2);
            num = 0;
            flag = false;
            ch = '\0';
            // Worked example: [{"a":"}"}, {"b":1}] yields the texts {"a":"}"} and {"b":1}. The
            // brace inside the quotes is copied while ch is set, and the comma and space between
            // the objects are dropped because flag is false there.
            foreach (char c1 in json)
            {
                if (ch != '\0')
                {
                    // Inside a string: keep its text, escapes included, up to the closing quote.
                    builder.Append(c1);
                    if (escaped)
                    {
                        escaped = false;
                    }
                    else if (c1 == '\\')
                    {
                        escaped = true;
                    }
                    else if (c1 == ch)
                    {
                        ch = '\0';
                    }
                    continue;
                }
                switch (c1)
                {
                    // Quotes start a string only inside an object; outside one they fall through
                    // to the checks below and throw.
                    case '"':
                    case '\'':
                        if (flag)
                        {
                            ch = c1;
                            builder.Append(c1);
                            continue;
                        }
                        break;
                    case '{':
                        if (num == 0)
                        {
                            flag = true;
                            builder.Append(c1);
                        }
                        else
                        {
                            builder.Append(c1);
                        }
                        num++;
                        continue;
                    case '}':
                        if (num == 1)
                        {
                            flag = false;
                            builder.Append(c1);
                            // Each completed top-level object is read on its own through
                            // ReadFromString<T>, so it may carry its own Version type.
                            objectList.Add(ReadFromString<T>(builder.ToString()));
                            builder.Clear();
                        }
                        else
                        {
                            builder.Append(c1);
                        }
                        num--;
                        continue;
                    // Commas between objects are separators and are dropped; commas inside an
                    // object are kept.
                    case ',':
                        if (flag)
                        {
                            builder.Append(c1);
                        }
                        continue;
                }
                // Outside an object only whitespace is allowed, so bare values or nested arrays at
                // the top level throw. A ] there ends the scan early and returns what was read.
                if (!flag && (c1 == ']'))
                {
                    return objectList;
                }
                if (!flag && ((c1 != ' ') && ((c1 != '\n') && ((c1 != '\r') && (c1 != '\t')))))
                {
                    throw new Exception("Not a Json");
                }
                if (flag)
                {
                    builder.Append(c1);
                }
            }
            return objectList;
        }

        /// <summary>
        /// Reads the array with ReadListFromString and indexes each item by its field fieldId, read
        /// through ReflectUti.GetField with default(TKey) as the fallback. Items that share a key
        /// overwrite earlier ones, so the last one wins; null JSON gives null.
        /// </summary>
        public static Dictionary<TKey, TClass> ReadDictionaryFromString<TKey,TClass>(string fieldId, string json) where TClass:class
        {
            List<TClass> list;
            Dictionary<TKey, TClass> dictionary;
            list=ReadListFromString<TClass>(json);
            if (list == null)
            {
                return null;
            }
            dictionary = new Dictionary<TKey,TClass>();
            foreach (TClass item in list)
            {
                dictionary[ReflectUti.GetField(typeof(TClass), item, fieldId, default(TKey))]=item;
            }
            return dictionary;
        }

        /// <summary>
        /// Casts the result, so a Version naming a type not assignable to T throws
        /// InvalidCastException; a null result stays null.
        /// </summary>
        public static T ReadFromString<T>(string JSon) where T:class
        {
            return (T) ReadFromString(JSon, typeof(T));
        }

        /// <summary>
        /// Text that IsNull treats as null gives null without decoding.
        /// </summary>
        public static object ReadFromString(string JSon, System.Type type)
        {
            if (JSon.IsNull())
            {
                return null;
            }
            using (SerializeJSonReader reader=new SerializeJSonReader(JSon))
            {
                return reader.Read(null, type);
            }
        }

        /// <summary>
        /// Reads the root with no expected type, so the JSON must carry a Version member that
        /// ReflectUti.FindType resolves; otherwise the result is null.
        /// </summary>
        public static object ReadFromString(string JSon)
        {
            using (SerializeJSonReader reader=new SerializeJSonReader(JSon))
            {
                return reader.Read(null);
            }
        }

        public System.Collections.Generic.List<object> Read()
        {
            throw new NotImplementedException();
        }

        public static string UnescapeString(string s)
        {
            if (s.IsNull())
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '\\')
                {
                    if (i >=(s.Length - 1))
                    {
                        builder.Append(ch);
                    }
                    else
                    {
                        string str=s.Substring(i, 2);
                        if (str!=null)
                        {
                            int length;
                            length = str.Length;
                            if (length==2)
                            switch (str[1])
                            {
                                case 't':
                                    if (str=="\\t")
                                    {
                                        builder.Append('\t');
                                    }
                                    break;

                                case 'n':
                                    if (str=="\\n")
                                    {
                                        builder.Append('\n');
                                    }
                                    break;

                                case 'r':
                                    if (str=="\\r")
                                    {
                                        builder.Append('\r');
                                    }
                                    break;

                                case 'f':
                                    if (str=="\\f")
                                    {
                                        builder.Append('\f');
                                    }
                                    break;

                                case 'b':
                                    if (str=="\\b")
                                    {
                                        builder.Append('\b');
                                    }
                                    break;

                                case '"':
                                    if (str=="\\\"")
                                    {
                                        builder.Append('"');
                                    }
                                    break;

                                case '\'':
                                    if (str=="\\'")
                                    {
                                        builder.Append('\'');
                                    }
                                    break;

                                case '\\':
                                    if (str=="\\\\")
                                    {
                                        builder.Append('\\');
                                    }
                                    break;

                                case '/':
                                    builder.Append('/');
                                    break;

                                case 'u':
                                    int code;
                                    if (i + 5 < s.Length && int.TryParse(s.Substring(i + 2, 4), System.Globalization.NumberStyles.HexNumber, null, out code))
                                    {
                                        builder.Append((char)code);
                                        // Skips the four hex digits; the i++ below and the loop's
                                        // own step then move past the backslash and the u.
                                        i += 4;
                                    }
                                    else
                                    {
                                        builder.Append(str);
                                    }
                                    break;
                            }
                        }
                        // Steps past the escape letter so it is not copied again on the next pass.
                        i++;
                    }
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        public string ReadContent()
        {
            throw new NotImplementedException();
        }

        public string ReadContent(SerializableChildDef cd)
        {
            throw new NotImplementedException();
        }
    }
}
