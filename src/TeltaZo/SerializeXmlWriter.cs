/*
 * Serializes an object graph to XML through an XmlWriter, as the writer side of ISerializerWriter.
 * The static WriteToFile and WriteToString build the XmlWriter, wrap it in this class, call Write
 * for the root and dispose the wrapper, which ends the document. Write picks one of three forms by
 * the object's type: a value-like element, an element filled by Serializer plus the object's own
 * Write, or a generic path that inlines attribute-like values or hands off to WriteObject.
 * WriteObject sends dictionaries and lists to WriteDictionary and WriteList and everything else
 * back to Serializer. WriteAttribute turns scalars into attribute text, and saCurrent shapes rows,
 * keys, type attributes and empty collections.
 */
namespace TeltaZo
{
    #region Using

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using BelleLio;

    #endregion

    /// <summary>
    /// SerializeXmlWriter
    /// </summary>
    public partial class SerializeXmlWriter : ISerializerWriter, IDisposable
    {
        /// Fields
        private XmlWriter xmlWriter;
        /// <summary>
        /// Set by WriteToFile and WriteToString before the root Write runs, and exposed read-only
        /// through fullSave.
        /// </summary>
        internal bool _fullSave;
        /// <summary>
        /// Write, WriteList and WriteDictionary only act on this when it is a
        /// SerializeListAttribute or SerializeDictionaryAttribute; any other attribute type is
        /// treated as if none were set.
        /// </summary>
        private SerializeAttribute _saCurrent;

        /// Constructors
        private SerializeXmlWriter(XmlWriter xmlWriter)
        {
            // The wrapper takes over the end of the caller's document: Dispose writes the end and
            // closes this writer.
            this.xmlWriter = xmlWriter;
        }

        private SerializeXmlWriter(string fileName)
        {
            // Builds its own file writer with the same settings the static methods use and writes
            // the XML declaration at once, so Dispose's WriteEndDocument completes a whole
            // document.
            XmlWriterSettings settings
                = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = AssemblySite.RebuildVector(14468);
            settings.Encoding = Encoding.Unicode;
            settings.NewLineOnAttributes = true;
            this.xmlWriter = XmlWriter.Create(fileName, settings);
            this.xmlWriter.WriteStartDocument();
        }

        /// Methods
        public void Dispose()
        {
            // Closes any open elements and the document, then closes the underlying writer; with
            // xmlWriter set to null, any later call on this instance throws
            // NullReferenceException.
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();
            xmlWriter = null;
        }


        /// Properties
        public SerializeAttribute saCurrent
        {
            get
            {
                return _saCurrent;
            }
            set
            {
                _saCurrent = value;
            }
        }

        /// Methods
        public void Write(object o)
        {
            // Uses the runtime type's full name as the element name; unlike the three-argument
            // overload, a null o fails here at GetType instead of writing nothing.
            Write(o.GetType().FullName, o);
        }


        /// Properties
        public bool fullSave
        {
            get
            {
                return _fullSave;
            }
        }

        /// Methods
        public void Write(
           string Name,
           object o,
           bool saveType = true)
        {
            // A null object produces no element at all, not even an empty one.
            if (o == null)
            {
                return;
            }

            // Captured before the start element is written, since afterwards the state would be
            // Element; it is Start only when nothing has been written yet, as for the root call
            // from WriteToString, whereas WriteToFile has already written the declaration and is
            // in Prolog.
            WriteState State = xmlWriter.WriteState;

            // A value-like object becomes one element whose data lives only in attributes; if
            // SerializableValue is null the element is written empty, without even the type
            // attribute.
            if (o is ISerializableAsValue)
            {
                xmlWriter.WriteStartElement(Name ?? ReflectUti.TypeName(o.GetType()));

                string V = ((ISerializableAsValue)o).SerializableValue;

                if (V != null)
                {
                    if (saveType)
                    {
                        if (!StringUti.IsNull(ReflectUti.FriendlyName(o.GetType())))
                        {
                            // The type attribute is added only when FriendlyName gives a non-empty
                            // name, and it has to come before any child content because XmlWriter
                            // accepts attributes only while the start tag is open.
                            WriteAttribute(null, AssemblySite.RebuildVector(11103), ReflectUti.FriendlyName(o.GetType()), null);
                        }
                    }
                    // The string goes into the attribute named by RebuildVector(10980), the same
                    // name WriteList and WriteDictionary use for inline values.
                    WriteAttribute(null, AssemblySite.RebuildVector(10980), V, null);
                }

                xmlWriter.WriteEndElement();
            }
            else if (o is ISerializable)
            {
                xmlWriter.WriteStartElement(Name ?? ReflectUti.TypeName(o.GetType()));

                if (saveType)
                {
                    if (!StringUti.IsNull(ReflectUti.FriendlyName(o.GetType())))
                    {
                        WriteAttribute(null, AssemblySite.RebuildVector(11103), ReflectUti.FriendlyName(o.GetType()), null);
                    }
                }

                // Serializer's attributes come first, then children, then whatever the object's
                // own Write appends; swapping the first two would put attributes after content,
                // which XmlWriter rejects with an exception.
                Serializer.WriteAttributes(this, o, null);
                Serializer.WriteChildren(this, o);

                ISerializable serializable = (ISerializable)o;
                serializable.Write(this);

                xmlWriter.WriteEndElement();
            }
            else
            {
                // With a list attribute whose emptyIsDefault is set, an empty IList returns before
                // its element is opened, so no empty wrapper element appears; WriteList repeats
                // the test, but by then the element already exists.
                SerializeListAttribute listAttr = saCurrent as SerializeListAttribute;

                if (listAttr != null)
                {
                    if (listAttr.emptyIsDefault)
                    {
                        IList list = o as IList;
                        if (list != null)
                        {
                            if (list.Count == 0)
                            {
                                return;
                            }
                        }
                    }
                }

                // The dictionary counterpart: an empty IDictionary under a dictionary attribute
                // with emptyIsDefault writes nothing.
                SerializeDictionaryAttribute dictionaryAttr = saCurrent as SerializeDictionaryAttribute;
                if (dictionaryAttr != null)
                {
                    if (dictionaryAttr.emptyIsDefault)
                    {
                        IDictionary dictionary = o as IDictionary;
                        if (dictionary != null)
                        {
                            if (dictionary.Count == 0)
                            {
                                return;
                            }
                        }
                    }
                }

                // A null Name falls back to ReflectUti.TypeName of the object's type, as in the
                // two branches above.
                xmlWriter.WriteStartElement(Name ?? ReflectUti.TypeName(o.GetType()));

                Type t = o.GetType();

                if (saveType)
                {
                    if (!StringUti.IsNull(ReflectUti.FriendlyName(o.GetType())))
                    {
                        WriteAttribute(null, AssemblySite.RebuildVector(11103), ReflectUti.FriendlyName(o.GetType()), null);
                    }
                }

                // An attribute-like type is written as the element's text instead of attributes or
                // children, except when the document was still at Start, where the object goes
                // through WriteObject instead.
                if (Serializer.IsAttribute(t)
                        && State != WriteState.Start)
                {
                    xmlWriter.WriteValue(
                        o is ISerializableAsValue
                           ? ((ISerializableAsValue)o).SerializableValue
                           : o);
                }
                else
                {
                    // The element opened above is the container WriteObject fills; it is closed
                    // right after, whatever WriteObject wrote.
                    WriteObject(o);
                }

                xmlWriter.WriteEndElement();
            }
        }

        #region Private Methods
        /// <summary>
        /// Writes one row element per non-null item inside the element the caller has already
        /// opened; null items get no row, so a list [a, null, b] yields two rows and positions no
        /// longer match indexes.
        /// </summary>
        private void WriteList(IList list, bool saveType)
        {
            SerializeListAttribute listAttr = saCurrent as SerializeListAttribute;

            // The row name comes from the list attribute, otherwise from the default from
            // RebuildVector(11023), which WriteDictionary also uses.
            string rowName = listAttr != null
                                ? listAttr.rowName
                                : AssemblySite.RebuildVector(11023);

            bool emptyIsDefault = listAttr != null
                                      ? listAttr.emptyIsDefault
                                      : false;

            if (listAttr != null)
            {
                // The list attribute's saveType replaces the argument, so a saveType derived by
                // the caller from the element's own attribute only counts when saCurrent is not a
                // list attribute.
                saveType = listAttr.saveType;
            }

            // Without a list attribute emptyIsDefault stays false, so an empty list then simply
            // writes no rows.
            if (list == null
                || (emptyIsDefault && list.Count == 0))
            {
                return;
            }

            Type vectorType = list.GetType();

            // Also a list derived from a generic one; a non-generic one holds objects.
            if (Serializer.IsAttribute(vectorType.IsArray
                                           ? vectorType.GetElementType()
                                           : list.GetImplementedType() ?? typeof(object)))
            {
                // Reached when the element type is attribute-like (the array's element type, or
                // GetImplementedType for other lists): each item becomes a compact row holding
                // only the value attribute, never a type attribute, even with saveType true.
                foreach (object inlineData in list)
                {
                    if (inlineData != null)
                    {
                        this.xmlWriter.WriteStartElement(rowName);
                        WriteAttribute(null, AssemblySite.RebuildVector(10980), inlineData, null);
                        this.xmlWriter.WriteEndElement();
                    }
                }

                return;
            }

            foreach (object value in list)
            {
                if (value != null)
                {
                    this.xmlWriter.WriteStartElement(rowName);

                    // Full rows carry a type attribute from each item's own runtime type, so items
                    // of different types in one list each record theirs.
                    if (saveType)
                    {
                        if (!StringUti.IsNull(ReflectUti.FriendlyName(value.GetType())))
                        {
                            WriteAttribute(null, AssemblySite.RebuildVector(11103), ReflectUti.FriendlyName(value.GetType()), null);
                        }
                    }

                    // ISerializable items follow the same order as in Write: Serializer
                    // attributes, children, then the item's own Write.
                    if (value is ISerializable)
                    {
                        Serializer.WriteAttributes(
                            this, value, null);
                        Serializer.WriteChildren(
                            this, value);
                        ((ISerializable)value).Write(this);
                    }
                    else
                    {
                        if (value is IList)
                        {
                            // A nested list or dictionary takes saveType from the
                            // SerializeAttribute on the item's runtime type, true when there is
                            // none, though the nested call replaces it if saCurrent holds a
                            // matching list or dictionary attribute.
                            SerializeAttribute listSerializeAttr = ReflectUti.Attribute<SerializeAttribute>(value.GetType());
                            WriteList(((IList)value),
                                                  listSerializeAttr == null
                                                  || listSerializeAttr.saveType);
                        }
                        else
                        {
                            if (value is IDictionary)
                            {
                                SerializeAttribute dictionarySerializeAttr = ReflectUti.Attribute<SerializeAttribute>(value.GetType());
                                WriteDictionary(((IDictionary)value),
                                                       dictionarySerializeAttr == null
                                                       || dictionarySerializeAttr.saveType);
                            }
                            else
                            {
                                // Remaining attribute-like items become a value attribute on the
                                // row, after the type attribute if one was written; all other
                                // objects are written through WriteObject.
                                if (Serializer.IsAttribute(value.GetType()))
                                {
                                    WriteAttribute(null, AssemblySite.RebuildVector(10980), value, null);
                                }
                                else
                                {
                                    WriteObject(value);
                                }
                            }
                        }
                    }

                    this.xmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes one row per key, with the key as an attribute named keyName and the value either
        /// as a value attribute or as nested content; a null value still yields a row holding only
        /// its key.
        /// </summary>
        private void WriteDictionary(IDictionary dictionary, bool saveType)
        {
            SerializeDictionaryAttribute dictionaryAttr = saCurrent as SerializeDictionaryAttribute;
            string rowName = dictionaryAttr != null ? dictionaryAttr.rowName : AssemblySite.RebuildVector(11023);
            // The key attribute name defaults to the string from RebuildVector(11030) when no
            // dictionary attribute is set.
            string keyName = dictionaryAttr != null ? dictionaryAttr.keyName : AssemblySite.RebuildVector(11030);
            if (dictionaryAttr != null)
            {
                saveType = dictionaryAttr.saveType;
            }
            // As in WriteList, emptyIsDefault only counts when a dictionary attribute is present;
            // a null dictionary writes nothing.
            if (dictionary == null || (dictionaryAttr != null && dictionaryAttr.emptyIsDefault && dictionary.Count == 0))
            {
                return;
            }
            foreach (object key in dictionary.Keys)
            {
                object value = dictionary[key];
                this.xmlWriter.WriteStartElement(rowName);
                // The key passes through WriteAttribute, so a key with no string form, such as an
                // int equal to Defs.Null, throws; the key is written first because all attributes
                // must precede the content WriteObject adds.
                WriteAttribute(null, keyName, key, null);
                if (value != null)
                {
                    // Attribute-like values never get a type attribute here, whatever saveType
                    // says; other values get one only when saveType holds and FriendlyName is
                    // non-empty.
                    if (Serializer.IsAttribute(value.GetType()))
                    {
                        WriteAttribute(null, AssemblySite.RebuildVector(10980), value, null);
                    }
                    else
                    {
                        if (saveType && !StringUti.IsNull(ReflectUti.FriendlyName(value.GetType())))
                        {
                            WriteAttribute(null, AssemblySite.RebuildVector(11103), ReflectUti.FriendlyName(value.GetType()), null);
                        }
                        WriteObject(value);
                    }
                }
                this.xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// IDictionary is tested before IList, so a type implementing both is written as a
        /// dictionary; a collection's saveType comes from the SerializeAttribute on its runtime
        /// type, true when absent.
        /// </summary>
        private void WriteObject(object obj, string name = null)
        {
            if (obj is IDictionary)
            {
                SerializeAttribute dictionaryAttr = ReflectUti.Attribute<SerializeAttribute>(obj.GetType());
                WriteDictionary(((IDictionary)obj), dictionaryAttr == null || dictionaryAttr.saveType);
                return;
            }

            if (obj is IList)
            {
                SerializeAttribute listAttr = ReflectUti.Attribute<SerializeAttribute>(obj.GetType());
                WriteList(((IList)obj), listAttr == null || listAttr.saveType);
                return;
            }

            // Plain objects go to Serializer, which writes attributes before children; name is
            // forwarded only to WriteAttributes.
            Serializer.WriteAttributes(this, obj, name);
            Serializer.WriteChildren(this, obj);
        }
        #endregion

        #region ISerializerWriter Members
        /// <summary>
        /// Converts value by its exact runtime type and writes it as attribute name on the open
        /// start tag. It returns false only for an enum whose ToName is empty, writing nothing; a
        /// null name or value, or a value that maps to no string, throws instead.
        /// </summary>
        public bool WriteAttribute(
            MemberInfo mi,
            string name,
            object value,
            SerializeAttribute attr)
        {
            if (name == null || value == null)
            {
                throw new Exception(AssemblySite.RebuildVector(1731) + name + AssemblySite.RebuildVector(1792));
            }

            string sValue = null;
            Type   vectorType = value.GetType();

            // Types are compared with ==, so for example short or byte match none of these
            // branches and reach the general conversion at the end.
            if (vectorType == typeof(bool))
            {
                sValue = value.ToString();
            }
            else
            {
                if (vectorType == typeof(int))
                {
                    // An int equal to Defs.Null leaves sValue null, which makes the method throw
                    // below instead of skipping the attribute; long behaves the same.
                    if ((int)value != (int)Defs.Null)
                    {
                        sValue = value.ToString();
                    }
                }
                else
                {
                    if (vectorType == typeof(long))
                    {
                        if ((long)value
                                != (long)Defs.Null)
                        {
                            sValue = value.ToString();
                        }
                    }
                    else
                    {
                        if (vectorType == typeof(double))
                        {
                            var dValue = (double)value;

                            // Rounding to attr.decimals applies only to values that Defs.IsNull
                            // rejects as null, and the null test below is made on the rounded
                            // value before CultureUti.ToStringUSA formats it.
                            if (attr != null
                                    && attr.decimals.HasValue)
                            {
                                if (!Defs.IsNull(dValue))
                                {
                                    dValue = MathUti.Round(dValue, attr.decimals.Value);
                                }
                            }

                            if (dValue != Defs.Null)
                            {
                                sValue = CultureUti.ToStringUSA(dValue);
                            }
                        }
                        else
                        {
                            if (vectorType == typeof(decimal))
                            {
                                // Same rounding and null test as for double, with the decimal
                                // overloads; the float branch below repeats it once more.
                                var dValue = (decimal)value;
                                if (attr != null
                                        && attr.decimals.HasValue)
                                {
                                    if (!Defs.IsNull(dValue))
                                    {
                                        dValue = MathUti.Round(dValue, attr.decimals.Value);
                                    }
                                }
                                if (dValue
                                        != Defs.Null)
                                {
                                    sValue = CultureUti.ToStringUSA(dValue);
                                }
                            }
                            else
                            {
                                if (vectorType == typeof(float))
                                {
                                    var dValue = (float)value;
                                    if (attr != null
                                            && attr.decimals.HasValue)
                                    {
                                        if (!Defs.IsNull(dValue))
                                        {
                                            dValue = MathUti.Round(dValue, attr.decimals.Value);
                                        }
                                    }
                                    if (dValue
                                            != Defs.Null)
                                    {
                                        sValue = CultureUti.ToStringUSA(dValue);
                                    }
                                }
                                else
                                {
                                    if (vectorType == typeof(string))
                                    {
                                        sValue = value.ToString();
                                    }
                                    else
                                    {
                                        if (vectorType == typeof(DateTime))
                                        {
                                            DateTime dateTime
                                                = (DateTime)value;
                                            if (!dateTime.IsNull())
                                            {
                                                // Utc values use Utc mode, while Local and
                                                // Unspecified both use Local mode, so an Unspecified
                                                // time is written as if it were local; a DateTime
                                                // for which IsNull holds leads to the throw below.
                                                sValue = XmlConvert
                                                    .ToString(
                                                        dateTime,
                                                        dateTime
                                                            .Kind
                                                            == DateTimeKind.Utc
                                                            ? XmlDateTimeSerializationMode.Utc
                                                            : XmlDateTimeSerializationMode.Local);
                                            }
                                        }
                                        else
                                        {
                                            if (vectorType == typeof(TimeSpan))
                                            {
                                                TimeSpan timeSpan
                                                    = (TimeSpan)value;
                                                if (!timeSpan.IsNull())
                                                {
                                                    // XmlConvert writes a duration, so 90 minutes
                                                    // becomes PT1H30M.
                                                    sValue = XmlConvert
                                                        .ToString(timeSpan);
                                                }
                                            }
                                            else
                                            {
                                                if (vectorType == typeof(Color))
                                                {
                                                    // Colors go through ColorUti.ToHtml; a color that
                                                    // ColorUti.IsNull accepts leads to the throw below.
                                                    if (!ColorUti.IsNull((Color)value))
                                                    {
                                                        sValue = ColorUti
                                                            .ToHtml(
                                                                (Color)value);
                                                    }
                                                }
                                                else
                                                {
                                                    if (vectorType == typeof(Point))
                                                    {
                                                        Point pValue = (Point)value;

                                                        // X and Y are joined by the separator string from
                                                        // RebuildVector(8090).
                                                        sValue = pValue.X + AssemblySite.RebuildVector(8090) + pValue.Y;
                                                    }
                                                    else
                                                    {
                                                        if (vectorType == typeof(Rectangle))
                                                        {
                                                            Rectangle rValue = (Rectangle)value;

                                                            // Written as edges, not size: X, Y, right, bottom,
                                                            // so X=10, Y=20, Width=30, Height=40 gives 10, 20,
                                                            // 40, 60. The parentheses matter; without them 10
                                                            // and 30 would be appended as text, giving 1030
                                                            // instead of 40.
                                                            sValue = rValue.X + AssemblySite.RebuildVector(8090) + rValue.Y
                                                                + AssemblySite.RebuildVector(8090) + (rValue.X + rValue.Width) +
                                                                AssemblySite.RebuildVector(8090) + (rValue.Y + rValue.Height);
                                                        }
                                                        else
                                                        {
                                                            if (vectorType.IsEnum)
                                                            {
                                                                string enumName = ReflectUti.ToName(
                                                                    (Enum)value, false);
                                                                if (StringUti.IsNull(enumName))
                                                                {
                                                                    // The only false return: nothing is written and no
                                                                    // exception is thrown.
                                                                    return false;
                                                                }

                                                                sValue = enumName;
                                                            }
                                                            else
                                                            {
                                                                // Value-like objects use SerializableValue; a null
                                                                // one leads to the throw below.
                                                                if (value is ISerializableAsValue)
                                                                {
                                                                    string serializableValue = ((ISerializableAsValue)value).SerializableValue;
                                                                    if (serializableValue != null)
                                                                    {
                                                                        sValue = serializableValue;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // QueueSite.ConvertToString is used unless mi
                                                                    // carries a SerializeAttribute with nativeSerializer
                                                                    // set, in which case ReflectUti.Serialize is used;
                                                                    // every call in this class passes a null mi and so
                                                                    // takes the first path.
                                                                    if (mi == null
                                                                        || !ReflectUti.HasAttribute<SerializeAttribute>(
                                                                            mi)
                                                                        || !ReflectUti.Attribute<SerializeAttribute>(
                                                                               mi).nativeSerializer)
                                                                    {
                                                                        sValue = QueueSite.ConvertToString(vectorType, value);
                                                                    }
                                                                    else
                                                                    {
                                                                        sValue = ReflectUti.Serialize(value);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Null here means the value matched its type's null marker or converted to null; the
            // message includes the attribute name.
            if (sValue == null)
            {
                throw new Exception(AssemblySite.RebuildVector(1731) + name + AssemblySite.RebuildVector(1854));
            }

            // Only valid while an element's start tag is still open, before any child or text is
            // written; otherwise XmlWriter throws.
            xmlWriter.WriteStartAttribute(name);
            xmlWriter.WriteValue(sValue);
            xmlWriter.WriteEndAttribute();

            return true;
        }

        /// <summary>
        /// Writes data only when it is a string, returning false and writing nothing for null or
        /// any other type; unlike the four-argument overload there is no conversion and no
        /// null-marker test.
        /// </summary>
        public bool WriteAttribute(string name, object data)
        {
            string s = data as string;
            if (s == null)
            {
                return false;
            }

            xmlWriter.WriteStartAttribute(name);
            xmlWriter.WriteValue(s);
            xmlWriter.WriteEndAttribute();

            return true;
        }

        public void WriteContent(string content)
        {
            // The text goes out as a CDATA section inside the current element, so characters such
            // as < and & appear unescaped.
            xmlWriter.WriteCData(content);
        }

        public void WriteContent(string name, string content)
        {
            // Wraps the CDATA section in its own element named name, so it can be placed among an
            // object's children.
            xmlWriter.WriteStartElement(name);
            WriteContent(content);
            xmlWriter.WriteEndElement();
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Writes o as the root element of a new file using the same settings as the fileName
        /// constructor. The declaration is written here; the wrapper's Dispose then ends the
        /// document and closes the writer before the outer using disposes it again.
        /// </summary>
        public static void WriteToFile(
            string filename,
            string name,
            object o,
            bool saveType = true,
            bool fullSave = false)
        {
            XmlWriterSettings settings
                = new XmlWriterSettings();

            settings.Indent = true;
            settings.IndentChars = AssemblySite.RebuildVector(14468);
            settings.Encoding = Encoding.Unicode;
            settings.NewLineOnAttributes = true;

            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartDocument();

                using (var sXW = new SerializeXmlWriter(writer))
                {
                    // fullSave has to reach the wrapper before Write so that every nested write
                    // sees it.
                    sXW._fullSave = fullSave;
                    sXW.Write(name, o, saveType);
                }
            }
        }

        public static string WriteToString(
            string Name,
            object o,
            bool saveType = true,
            bool fullSave = false)
        {
            // A null object returns null rather than an empty document.
            if (o == null)
            {
                return null;
            }

            using (StringWriter textWriter = new StringWriter())
            {
                XmlWriterSettings settings
                    = new XmlWriterSettings();

                settings.Indent = true;
                settings.IndentChars = AssemblySite.RebuildVector(14468);
                settings.Encoding = Encoding.Unicode;
                settings.NewLineOnAttributes = true;

                // When the target is a TextWriter, the Encoding in the settings does not set the
                // output encoding; the result is whatever text the StringWriter collects.
                using (XmlWriter writer = XmlWriter.Create(textWriter, settings))
                {
                    // No WriteStartDocument is called here, unlike WriteToFile, so the root Write
                    // sees state Start and an attribute-like root goes through WriteObject instead
                    // of becoming element text.
                    using (var sXW = new SerializeXmlWriter(writer))
                    {
                        sXW._fullSave = fullSave;
                        sXW.Write(Name, o, saveType);
                    }
                }

                // Read only after the inner usings have ended, because the XmlWriter can hold
                // output in a buffer until it is flushed or closed.
                return textWriter.ToString();
            }
        }
        #endregion
    }
}
