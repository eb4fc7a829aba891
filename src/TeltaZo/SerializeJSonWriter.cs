/*
 * Builds a JSON document from an object graph by filling nested ExpandoObject nodes, then encodes
 * the root with System.Web.Helpers.Json in ToString. Write sorts values by kind: ISerializable
 * objects write themselves back through this writer, named lists become arrays of per-element
 * nodes, attribute types become strings, and other objects go through WriteObject, which walks
 * dictionary entries and then hands off to Serializer.WriteAttributes and WriteChildren. The
 * shared state is currentNode. Each named child swaps in a fresh node, attaches it to the parent
 * and restores the previous node afterward, so WriteAttribute always fills the innermost open
 * object. WriteToString is the static entry point, and it joins top-level lists itself.
 */
using TeltaZo;
using BelleLio;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web;
using System.IO.Compression;
using System.Dynamic;
using System.Drawing;
using System.Web.Helpers;

namespace TeltaZo
{
    /// <summary>
    /// Serializza in json
    /// </summary>
    public class SerializeJSonWriter : ISerializerWriter, IDisposable
    {
        /// <summary>
        /// Nodo json corrente
        /// </summary>
        ExpandoObject currentNode = new ExpandoObject();
        /// <summary>
        /// Serializzazione completa
        /// </summary>
        internal bool isFullSave;

        /// <summary>
        /// The constructor is private, so outside code gets JSON through the static WriteToString,
        /// which creates and disposes each instance.
        /// </summary>
        private SerializeJSonWriter()
        {

        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // This drops the node tree, so ToString must be read before disposal, as WriteToString
            // does inside its using block.
            this.currentNode = null;
        }

        SerializeAttribute currentAttribute;
        /// <summary>
        /// Attributo di serializzazione corrente
        /// </summary>
        public SerializeAttribute saCurrent
        {
            get => this.currentAttribute;
            set => this.currentAttribute = value;
        }

        /// <summary>
        /// Serializzazione completa
        /// </summary>
        public bool fullSave { get => this.isFullSave; }

        /// <summary>
        /// Restituisce il json
        /// </summary>
        public override string ToString()
        {
            // Whatever node is current gets encoded; after a balanced top-level Write that node is
            // the root.
            return Json.Encode(new DynamicJsonObject(currentNode));
        }

        /// <inheritdoc>/>
        public void Write(Object o, string Name)
        {
            // Same as Write(Name, o) with the arguments swapped and saveType left false.
            Write(Name, o);
        }

        /// <inheritdoc>/>
        public void Write(string Name, Object o, bool saveType = false)
        {
            // A null object adds no key at all, rather than a JSON null.
            if (o == null) return;

            // The parent is captured before any swap, so a new child attaches to the node that was
            // open when Write was called.
            IDictionary<string, object> parentNode = currentNode;

            var si = o as ISerializable;

            if (si != null)
            {
                var savedNode = currentNode;

                // With no name, as when WriteToString calls Write(null, o), no child node is
                // created and the object's members land directly in the current node.
                if (!StringUti.IsNull(Name))
                {
                    currentNode = new ExpandoObject();
                    parentNode[Name] = currentNode;
                }


                if (saveType)
                {

                    string fn = ReflectUti.FriendlyName(o.GetType(), true);
                    if (fn != null)
                    {
                        // The type name goes into the new node before the object's own members. mi
                        // and attr are null here, so only the string branch of WriteAttribute
                        // applies.
                        WriteAttribute((System.Reflection.MemberInfo)null, BelleLio.AssemblySite.RebuildVector(1574), fn, null);
                    }
                }

                // This is a callback: the object writes its own members through this writer, and
                // they land in currentNode.
                si.Write(this);

                if (!StringUti.IsNull(Name))
                {
                    // Restoring the node makes siblings written later land in the parent again.
                    currentNode = savedNode;
                }
            }
            else if (o is IList && !StringUti.IsNull(Name))
            {
                // Only named lists reach this branch; an unnamed list falls through to the
                // plain-object path below.
                IList list = o as IList;
                // An empty list adds no key to the parent.
                if (list.Count == 0) return;

                var savedNode = currentNode;

                // Null elements are skipped, so the array can be shorter than the list: [a, null,
                // b] gives 2 entries.
                List<DynamicJsonObject> nodeBase = new List<DynamicJsonObject>();

                string currTypeName = null;

                IEnumerator enumerator = list.GetEnumerator();

                try
                {
                    while (enumerator.MoveNext())
                    {
                        object current;

                        current = enumerator.Current;
                        if (current != null)
                        {
                            currentNode = new ExpandoObject();

                            string typeName = ReflectUti.FriendlyName(current.GetType(), true);
                            if (!StringUti.IsNull(typeName))
                            {
                                // The type is written only when it differs from the last written
                                // element's type. For elements A, A, B it goes on the first and
                                // third nodes only.
                                if (currTypeName != typeName)
                                {
                                    WriteAttribute((System.Reflection.MemberInfo)null, BelleLio.AssemblySite.RebuildVector(1574), typeName, null);
                                    currTypeName = typeName;
                                }
                            }

                            // The element fills the fresh currentNode through WriteObject, not
                            // through the ISerializable callback.
                            WriteObject(current);

                            nodeBase.Add(new DynamicJsonObject(this.currentNode));
                        }
                    }
                }
                finally
                {
                    // Disposing the enumerator by hand matches foreach, so it is released even
                    // when writing an element throws.
                    IDisposable disp;
                    disp = enumerator as IDisposable;

                    if (disp != null) disp.Dispose();
                }

                currentNode = savedNode;

                // The array is attached only after the loop, so an exception thrown by an element
                // leaves no partial array on the parent.
                parentNode[Name] = nodeBase;
            }
            else
            {
                // Types that Serializer.IsAttribute accepts are stored as their ToString text
                // under Name.
                if (Serializer.IsAttribute(o.GetType()))
                {
                    if (o != null)
                    {
                        parentNode[Name] = o.ToString();
                    }
                }
                else
                {
                    // This mirrors the ISerializable path, but the node is filled by WriteObject
                    // instead of the object itself.
                    var savedNode = currentNode;

                    if (!StringUti.IsNull(Name))
                    {
                        currentNode = new ExpandoObject();
                        parentNode[Name] = currentNode;
                    }

                    if (saveType)
                    {
                        string fn = ReflectUti.FriendlyName(o.GetType(), true);
                        if (fn != null)
                        {
                            WriteAttribute((System.Reflection.MemberInfo)null, BelleLio.AssemblySite.RebuildVector(1574), fn, null);
                        }
                    }

                    WriteObject(o);

                    if (!StringUti.IsNull(Name))
                    {
                        currentNode = savedNode;

                    }

                }
            }
        }

        void WriteObject(IList obj)
        {

        }

        /// <summary>
        /// Dictionary entries become named members before the dictionary's own attributes and
        /// children are written. Lists return early and skip Serializer.WriteAttributes and
        /// WriteChildren.
        /// </summary>
        void WriteObject(object obj)
        {
            // marco se e una lista o No

            if (obj is IDictionary)
            {
                var edic = obj as IDictionary;
                foreach (DictionaryEntry de in edic)
                {
                    string key = de.Key as string;
                    if (key != null)
                    {
                        Write(de.Value, key);
                    }
                    else
                    {
                        object entryKey = de.Key;
                        if (entryKey is int)
                        {
                            int value;
                            value = (int)entryKey;

                            // An int key is turned into a member name with the format string from
                            // RebuildVector(1722); continue skips the enum check.
                            Write(de.Value, String.Format(BelleLio.AssemblySite.RebuildVector(1722), value));
                            continue;
                        }

                        System.Enum current = de.Key as System.Enum;

                        if (current != null)
                        {
                            // Keys that are not string, int or enum are dropped without any
                            // output.
                            Write(de.Value, ReflectUti.ToName(current, true));
                        }
                    }
                }
            }
            else
            {
                var nodeListT = obj as IList;
                if (nodeListT != null)
                {
                    WriteObject(nodeListT);
                    return;
                }
            }

            // Only dictionaries and plain objects reach this point, because lists returned
            // earlier.
            Serializer.WriteAttributes(this, obj, null);
            Serializer.WriteChildren(this, obj);
        }


        /// <summary>
        /// Scrive un attributo in accordo col serializzatore corrente
        /// </summary>
        /// <param name="mi">Metodo o proprieta a cui è legato l'attributo. Se non ne esiste uno (stringa e tipi primitivi), null</param>
        /// <param name="name">Nome dell'attributo</param>
        /// <param name="value">Valore dell'attributo</param>
        /// <param name="attr">Attributi per la serializzazione</param>
        public bool WriteAttribute(System.Reflection.MemberInfo mi, string name, object value, SerializeAttribute attr)
        {
            // Null names or values are rejected with an exception naming the attribute, so callers
            // must filter nulls before calling.
            if (name == null || value == null)
            {
                throw new Exception(BelleLio.AssemblySite.RebuildVector(1731) + name + BelleLio.AssemblySite.RebuildVector(1792));
            }
            // Values go into the currently open node, which Write has set to the object being
            // serialized.
            IDictionary<string, object> nodeParent = currentNode;

            Type vt = value.GetType();

            if (vt == typeof(bool))
            {
                nodeParent[name] = value;
            }
            else if (vt == typeof(int))
            {
                // An int equal to Defs.Null is treated as unset and omitted, but the method still
                // returns true.
                if ((int)value != (int)Defs.Null)
                {
                    nodeParent[name] = value;
                }
            }
            else if (vt == typeof(double))
            {
                double val = (double)value;

                if (attr != null)
                {
                    if (attr.decimals.HasValue)
                    {
                        // Rounding comes before the Defs.Null check, so the check compares the
                        // rounded value.
                        val = MathUti.Round(val, attr.decimals.Value);
                    }
                }

                if (val != (double)Defs.Null)
                {

                    nodeParent[name] = val;
                }
            }
            else if (vt == typeof(decimal))
            {
                decimal val = (decimal)value;

                if (attr != null)
                {
                    if (attr.decimals.HasValue)
                    {
                        // Decimals follow the same rule as doubles: round first when attr.decimals
                        // is set, then omit the value if it equals Defs.Null.
                        val = MathUti.Round(val, attr.decimals.Value);
                    }
                }

                if (val != (decimal)Defs.Null)
                {
                    nodeParent[name] = val;

                }
            }
            else if (vt == typeof(bool))
            {
                nodeParent[name] = value;
            }
            else if (vt == typeof(String))
            {
                nodeParent[name] = value;
            }
            else if (vt == typeof(DateTime))
            {
                // The value is converted to UTC before formatting with the RebuildVector(1801)
                // pattern, so local and UTC values of the same instant give the same text.
                // Unspecified kinds are treated as local.
                nodeParent[name] = ((DateTime)value).ToUniversalTime().ToString(BelleLio.AssemblySite.RebuildVector(1801));
            }
            else if (vt == typeof(Color))
            {
                // Colors are stored as the text that ColorUti.ToHtml returns.
                nodeParent[name] = ColorUti.ToHtml((Color)value);

            }
            else if (vt.IsEnum)
            {
                // An enum that resolves to an empty name returns false and writes nothing.
                var estr = ReflectUti.EnumToName(value, true, false);
                if (StringUti.IsNull(estr))
                {
                    return false;
                }
                nodeParent[name] = estr;
            }
            else
            {
                // patch di deserializzazione

                var iser = value as TeltaZo.ISerializableAsValue;
                // A type that implements ISerializableAsValue stores its SerializableValue as it
                // is.
                if (iser != null)
                {
                    nodeParent[name] = iser.SerializableValue;
                    return true;
                }
                else
                {
                    // scorciatoia, posso serializzare elementi di tipo valore quando c'e l'attributo

                    if (mi != null)
                    {
                        // The native serializer works only when a member is given and its
                        // SerializeAttribute enables it. Type-name writes pass a null mi, so they
                        // can never use it.
                        if (ReflectUti.HasAttribute<SerializeAttribute>(mi))
                        {
                            if (
                                ReflectUti.Attribute<SerializeAttribute>(mi).nativeSerializer)
                            {
                                nodeParent[name] = ReflectUti.Serialize(value);

                                return true;
                            }
                        }

                    }

                    // Any other type throws, naming the attribute.
                    throw new Exception(BelleLio.AssemblySite.RebuildVector(1731) + name + BelleLio.AssemblySite.RebuildVector(1854));
                }
            }
            // True covers both a written value and a deliberately omitted one, such as a Defs.Null
            // sentinel.
            return true;
        }

        /// <summary>
        /// Scrive un attributo in accordo col serializzatore corrente
        /// </summary>
        /// <param name="name">Nome dell'attributo</param>
        /// <param name="data">Dati esterni</param>
        public bool WriteAttribute(string name, object data)
        {
            return true;
        }

        /// <summary>
        /// Serializza un oggetto in una stringa json
        /// </summary>
        public static string WriteToString(object o, bool saveType = false, bool onlyFull = false)
        {
            // A null input returns null, not a JSON literal.
            if (o == null) return null;

            // Each element of a top-level list gets its own writer and string, joined as prefix +
            // s1 + separator + s2 + suffix. A null element adds nothing between its separators.
            if (o is IList)
            {
                System.Text.StringBuilder p = new System.Text.StringBuilder();

                p.Append(BelleLio.AssemblySite.RebuildVector(1863));
                bool first = true;

                IList ie = o as IList;
                foreach (var oo in ie)
                {
                    if (!first)
                        p.Append(BelleLio.AssemblySite.RebuildVector(1866));
                    p.Append(WriteToString(oo, saveType, onlyFull));
                    first = false;
                }

                p.Append(BelleLio.AssemblySite.RebuildVector(1869));
                return p.ToString();
            }
            using (SerializeJSonWriter xwi = new SerializeJSonWriter())
            {
                // onlyFull is exposed through fullSave to the serialization code that reads this
                // writer.
                xwi.isFullSave = onlyFull;
                // A null name writes the root object's members straight into the root node.
                xwi.Write(null, o, saveType);
                return xwi.ToString();

            }
        }

        /// <inheritdoc/>
        public void Write(object o)
        {
            // Unnamed writes are rejected; callers must use a named overload or WriteToString.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Codifica una stringa in uno stile denotativo.
        /// </summary>
        /// <param name="s">La stringa da codificare</param>
        /// <returns>Il testo sottoposto a codifica</returns>
        public static string EscapeString(string s)
        {
            // Any string that StringUti.IsNull accepts gives an empty result.
            if (StringUti.IsNull(s)) return string.Empty;
            

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (char c in s)
            {
                string ret = null;
                // Eight control and quote characters are each replaced by their RebuildVector
                // replacement text; every other character is copied unchanged.
                switch (c)
                {
                    case '\t':
                        ret = BelleLio.AssemblySite.RebuildVector(1682);
                        break;
                    case '\n':
                        ret = BelleLio.AssemblySite.RebuildVector(1687);
                        break;
                    case '\r':
                        ret = BelleLio.AssemblySite.RebuildVector(1692);
                        break;
                    case '\f':
                        ret = BelleLio.AssemblySite.RebuildVector(1697);
                        break;
                    case '\b':
                        ret = BelleLio.AssemblySite.RebuildVector(1702);
                        break;
                    case '"':
                        ret = BelleLio.AssemblySite.RebuildVector(1707);
                        break;
                    case '\'':
                        ret = BelleLio.AssemblySite.RebuildVector(1712);
                        break;
                    case '\\':
                        ret = BelleLio.AssemblySite.RebuildVector(1717);
                        break;
                }
                if (ret == null) sb.Append(c);
                else sb.Append(ret);
            }
            return sb.ToString();
        }

        /// <inheritdoc/>
        public void WriteContent(string content)
        {
            throw new NotSupportedException();


        }

        /// <inheritdoc/>
        public void WriteContent(string name, string content)
        {
            throw new NotSupportedException();
        }
    }
}
