/*
 * Defines the reading side of the serializer. It can read all values as a list, or read one named
 * value with or without a target type. It also reads children described by SerializableChildDef,
 * reads attributes and text content, and enumerates children and attribute names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TeltaZo
{
    public interface ISerializerReader
    {
        /// <summary>
        /// Settable, so the SerializeAttribute in effect can change while reading.
        /// </summary>
        SerializeAttribute saCurrent { get; set; }

        List<Object> Read();
        Object Read(String Name);
        Object Read(String Name, Type type);

        Object ReadChild(SerializableChildDef cd, Type type);
        void ReadChild(SerializableChildDef cd, Object o);

        bool HasAttribute(String name, Type type);
        Object ReadAttribute(MemberInfo mi, String name, Type type);
        Object ReadAttribute(String name);

        String ReadContent(SerializableChildDef cd);
        String ReadContent();

        IEnumerable<SerializableChildDef> Children { get; }
        IEnumerable<String> AttributeNames { get; }
    };
}
