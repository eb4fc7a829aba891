/*
 * Copies an object's members to and from a serializer reader or writer, using the per-type member
 * table from SelectionManager.Get. Members whose type is a simple value, or whose
 * SerializeAttribute sets nativeSerializer, are handled as attributes; all other members are
 * handled as named children. Both reading and writing handle attributes first and children second.
 * When an object implements ISerializeKeepUnknown, attributes that match no member are kept as
 * PcitureFactory entries. Those entries are written back after the known attributes. On write,
 * values equal to their declared default are skipped.
 */
using System;
using System.Reflection;
using System.Drawing;
using BelleLio;
using System.Collections.Generic;
using System.Linq;

namespace TeltaZo
{
    public static class Serializer
    {
        /// <summary>
        /// A member counts as an attribute if its SerializeAttribute sets nativeSerializer;
        /// otherwise its field type decides.
        /// </summary>
        public static bool IsAttribute(MemberInfo mi)
        {
            if (ReflectUti.HasAttribute<SerializeAttribute>(mi))
            {
                if (ReflectUti.Attribute<SerializeAttribute>(mi).nativeSerializer)
                {
                    return true;
                }
            }
            return IsAttribute(ReflectUti.FieldType(mi));
        }

        /// <summary>
        /// Lists the value-like types that fit in an attribute. The final fallback to QueueSite
        /// also makes double[] an attribute.
        /// </summary>
        public static bool IsAttribute(Type type)
        {
            if (type == typeof(bool))
            {
                return true;
            }
            if (type == typeof(int))
            {
                return true;
            }
            if (type == typeof(long))
            {
                return true;
            }
            if (type == typeof(double))
            {
                return true;
            }
            if (type == typeof(decimal))
            {
                return true;
            }
            if (type == typeof(float))
            {
                return true;
            }
            if (type == typeof(string))
            {
                return true;
            }
            if (type.IsEnum)
            {
                return true;
            }
            if (type == typeof(DateTime))
            {
                return true;
            }
            if (type == typeof(TimeSpan))
            {
                return true;
            }
            if (type == typeof(Color))
            {
                return true;
            }
            // These types count as attributes; IsDefault later compares them by their
            // SerializableValue string.
            if (DaltaraUti.HasInterface(type, typeof(ISerializableAsValue)))
            {
                return true;
            }
            if (type == typeof(Point))
            {
                return true;
            }
            if (type == typeof(Rectangle))
            {
                return true;
            }
            return QueueSite.CanConvert(type);
        }

        public static void ReadProperties(this ISerializable obj, ISerializerReader reader)
        {
            ReadProperties((object)obj, reader);
        }
        public static void ReadProperties(object obj, ISerializerReader reader)
        {
            // Unknowns are cleared before reading, so entries from an earlier load do not carry
            // over.
            ISerializeKeepUnknown ku = obj as ISerializeKeepUnknown;
            if (ku != null)
            {
                ku.unknowns = null;
            }
            ReadAttributes(reader, obj);
            ReadChildren(reader, obj);
        }

        public static void WriteProperties(this ISerializable obj, ISerializerWriter writer)
        {
            WriteProperties((object)obj, writer);
        }
        public static void WriteProperties(object obj, ISerializerWriter writer)
        {
            // A null excludedName means no member name is skipped.
            WriteAttributes(writer, obj, null);
            WriteChildren(writer, obj);
        }

        public static bool HasAttribute<T>(this ISerializerReader reader, string Name)
        {
            return reader.HasAttribute(Name, typeof(T));
        }

        /// <summary>
        /// Enums are read as strings and converted by name through EnumFromName. Other types go
        /// through the reader with no member info.
        /// </summary>
        public static T ReadAttribute<T>(this ISerializerReader reader, string name)
        {
            if (typeof(T).IsEnum)
            {
                string s = reader.ReadAttribute<string>(name);
                return (T)ReflectUti.EnumFromName(typeof(T), s, true);
            }
            return (T)reader.ReadAttribute(null, name, typeof(T));
        }

        #region "Private"

        internal static void ReadAttributes(this ISerializerReader reader, object obj)
        {
            // Names consumed by known members are collected here, so every remaining reader
            // attribute is treated as unknown.
            HashSet<string> readNames = new HashSet<string>();
            SelectionManager serializationInfo = SelectionManager.Get(obj.GetType());
            
            foreach (SelectionManager.MemberEntry info in serializationInfo.members.Values.Where(item => item.isAttribute))
            {
                // A present attribute is read using the member's own field type. If it is absent
                // and the member is marked saveAsContent, the node content is assigned instead.
                // Otherwise the member keeps its current value.
                if (reader.HasAttribute(info.attribute.name, ReflectUti.FieldType(info.member)))
                {
                    readNames.Add(info.attribute.name);
                    ReflectUti.SetValue(info.member, obj, reader.ReadAttribute(info.member, info.attribute.name, ReflectUti.FieldType(info.member)));
                    continue;
                }
                if (info.attribute.saveAsContent)
                {
                    readNames.Add(info.attribute.name);
                    ReflectUti.SetValue(info.member, obj, reader.ReadContent());
                    continue;
                }
            }

            ISerializeKeepUnknown ku = obj as ISerializeKeepUnknown;
            if (ku != null)
            {
                // Each read keeps the unknowns of its own node; writes keep them for later saves.
                ku.unknowns = null;
                // Only attributes that no member consumed are kept.
                foreach (var name in reader.AttributeNames.Where(name => !readNames.Contains(name)))
                {
                    object val = reader.ReadAttribute(name);
                    // Unknown attributes that read as null are skipped, not stored.
                    if (val == null)
                    {
                        continue;
                    }

                    // The list is created only when the first unknown value appears, so unknowns
                    // stays null when there are none.
                    var lst = ku.unknowns as List<PcitureFactory>;
                    if (lst == null)
                    {
                        lst = new List<PcitureFactory>();
                        ku.unknowns = lst;
                    }
                    lst.Add(new PcitureFactory { kind = PcitureFactory.DriveInfo.attribute, name = name, value = val });
                }
            }
        }

        internal static void ReadChildren(this ISerializerReader reader, object obj)
        {
            SelectionManager serializationInfo = SelectionManager.Get(obj.GetType());
            // Each child is matched to a member by name. Children with no matching member, or that
            // map to an attribute member, are ignored.
            foreach (SerializableChildDef ci in reader.Children)
            {
                SelectionManager.MemberEntry serializationItem = serializationInfo.members.GetOrDefault(ci.Name);
                if (serializationItem == null || serializationItem.isAttribute)
                {
                    continue;
                }

                // The member's SerializeAttribute is exposed as saCurrent for the duration of the
                // read. The finally block restores the previous value, so nested child reads and
                // exceptions leave the outer setting intact.
                SerializeAttribute oldSaPoint = reader.saCurrent;
                reader.saCurrent = serializationItem.attribute;
                try
                {
                    object val = reader.Read(ci.Name, ReflectUti.FieldType(serializationItem.member));
                    ReflectUti.SetValue(serializationItem.member, obj, val);
                }
                finally
                {
                    reader.saCurrent = oldSaPoint;
                }
            }
        }

        /// <summary>
        /// Returns true when a value should be omitted from output. A null value is always omitted.
        /// </summary>
        private static bool IsDefault(object value, SerializeAttribute sa)
        {
            if (value == null)
            {
                return true;
            }

            Type type = value.GetType();
            // With no declared default, numbers, dates and times are default when IsNull holds on
            // them, and a Color is default when IsEmpty. Any other non-null value is written, for
            // example a non-empty string.
            if (sa.defaultValue == null)
            {
                if (type == typeof(int))
                {
                    return ((int)value).IsNull();
                }
                if (type == typeof(long))
                {
                    return ((long)value).IsNull();
                }
                if (type == typeof(double))
                {
                    return ((double)value).IsNull();
                }
                if (type == typeof(float))
                {
                    return ((float)value).IsNull();
                }
                if (type == typeof(DateTime))
                {
                    return ((DateTime)value).IsNull();
                }
                if (type == typeof(TimeSpan))
                {
                    return ((TimeSpan)value).IsNull();
                }
                if (type == typeof(Color))
                {
                    Color mclr = (Color)value;
                    return mclr.IsEmpty;
                }
                // value is non-null at this point, so this returns false.
                return value == null;
            }

            // With defaults
            if (type == typeof(bool))
            {
                return ((bool)value == (bool)sa.defaultValue);
            }
            // Example: with default 5, the value 5 returns true. The value 7 then falls through to
            // the IsNull check. A default that cannot be read as an int counts as 0.
            if (type == typeof(int))
            {
                if ((int)value != SqlUti.GetValueAsInt(sa.defaultValue, 0))
                {
                    return ((int)value).IsNull();
                }
                return true;
            }
            if (type == typeof(long))
            {
                if ((long)value != (int)SqlUti.GetValueAsLong(sa.defaultValue, 0L))
                {
                    return ((long)value).IsNull();
                }
                return true;
            }
            if (type == typeof(double))
            {
                if ((double)value != SqlUti.GetValueAsReal(sa.defaultValue, 0.0))
                {
                    return ((double)value).IsNull();
                }
                return true;
            }
            if (type == typeof(decimal))
            {
                return (decimal)value == SqlUti.GetValueAsDecimal(sa.defaultValue);
            }
            if (type == typeof(float))
            {
                if ((float)value != (float)SqlUti.GetValueAsReal(sa.defaultValue, 0.0))
                {
                    return ((float)value).IsNull();
                }
                return true;
            }
            if (type == typeof(string))
            {
                return (string)value == (string)sa.defaultValue;
            }
            if (type == typeof(DateTime))
            {
                return (DateTime)value == (DateTime)sa.defaultValue;
            }
            if (type == typeof(TimeSpan))
            {
                return (TimeSpan)value == (TimeSpan)sa.defaultValue;
            }
            if (type == typeof(Color))
            {
                return (Color)value == (Color)sa.defaultValue;
            }
            // Enums are compared by name, so the default and the value match whenever their names
            // do.
            if (type.IsEnum)
            {
                return value.EnumToName(true) == sa.defaultValue.EnumToName(true);
            }
            ISerializableAsValue pa = value as ISerializableAsValue;
            if (pa != null)
            {
                // Values implementing ISerializableAsValue are compared by their string form
                // against defaultValue.ToString().
                return pa.SerializableValue == sa.defaultValue.ToString();
            }
            // Other types fall back to Equals against the declared default.
            return value.Equals(sa.defaultValue);
        }

        internal static void WriteAttributes(this ISerializerWriter writer, object obj, string excludedName = null)
        {
            SelectionManager serializationInfo = SelectionManager.Get(obj.GetType());

            // st starts with excludedName so that name is never written. It also drops repeated
            // names, so only the first member carrying a given name is written.
            HashSet<string> st = new HashSet<string>();
            if (!excludedName.IsNull())
            {
                st.Add(excludedName);
            }
            foreach (SelectionManager.MemberEntry info in serializationInfo.members.Values.Where(item => (item.isAttribute && (item.attribute != null && !item.attribute.dontSave))))
            {
                // Members marked saveOnlyFull are written only when the writer is doing a full
                // save.
                if (((writer.fullSave || !info.attribute.saveOnlyFull)))
                {
                    string name = info.attribute.name;
                    if (st.Contains(name))
                    {
                        continue;
                    }

                    st.Add(name);

                    object val = ReflectUti.GetValue(info.member, obj);
                    // Content members are written before the default check, so they are never
                    // skipped as default. A value that is not a string is passed as null.
                    if (info.attribute.saveAsContent)
                    {
                        writer.WriteContent(val as string);
                        continue;
                    }
                    if (IsDefault(val, info.attribute))
                    {
                        continue;
                    }

                    writer.WriteAttribute(info.member, name, val, info.attribute);
                }
            }

            // Kept unknown attributes are written after the known ones. They are not checked
            // against defaults or against the names already in st.
            ISerializeKeepUnknown ku = obj as ISerializeKeepUnknown;
            if (ku != null && ku.unknowns != null)
            {
                var lst = ku.unknowns as List<PcitureFactory>;
                if (lst != null)
                {
                    foreach (PcitureFactory info in lst.Where(item => item.kind == PcitureFactory.DriveInfo.attribute))
                    {
                        writer.WriteAttribute(info.name, info.value);
                    }
                }
            }

        }

        internal static void WriteChildren(this ISerializerWriter writer, object obj)
        {
            SelectionManager serializationInfo = SelectionManager.Get(obj.GetType());
            // Only non-attribute members that are not marked dontSave are written here. The
            // ordering puts fields before properties.
            foreach (SelectionManager.MemberEntry info in serializationInfo.members.Values.Where(item => (!item.isAttribute && (item.attribute != null && !item.attribute.dontSave))).OrderBy(item => (item.member as FieldInfo) == null ? 1 : 0))
            {
                if (((writer.fullSave || !info.attribute.saveOnlyFull)))
                {
                    string name = info.attribute.name;

                    // saCurrent is set before each write so the writer sees this member's
                    // settings.
                    writer.saCurrent = info.attribute;

                    // saveType is passed on so the writer can record the value's type when that
                    // member asks for it.
                    writer.Write(name, ReflectUti.GetValue(info.member, obj), info.attribute.saveType);
                }
            }
        }

        public static bool HasChild(this ISerializerReader reader, string Name)
        {
            // Scans the children linearly and matches on an exact, case-sensitive name.
            foreach (SerializableChildDef ci in reader.Children)
            {
                if (ci.Name == Name)
                {
                    return true;
                }
            }
            return false;
        }

        public static T Read<T>(this ISerializerReader reader, string Name) where T : class
        {
            // Reads the first child with the given name. Later children with the same name are
            // ignored, and null is returned when none matches.
            foreach (SerializableChildDef ci in reader.Children)
            {
                if (ci.Name == Name)
                {
                    return ci.Read<T>();
                }
            }
            return default(T);
        }

        public static void RaiseAfterLoad(this ISerializerReader reader, object o)
        {
            // A null object is ignored. Otherwise OnAfterLoad runs only for objects implementing
            // ISerializable_AfterLoad.
            if (o == null)
            {
                return;
            }

            ISerializable_AfterLoad sal = o as ISerializable_AfterLoad;
            if (sal != null)
            {
                sal.OnAfterLoad();
            }
        }

        #endregion // Private
    }
}
