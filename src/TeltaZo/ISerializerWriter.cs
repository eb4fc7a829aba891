/*
 * Defines the writing side of the serializer, mirroring the reader with objects, named values,
 * attributes and text content.
 */
using System;
using System.Reflection;

namespace TeltaZo
{
    public interface ISerializerWriter
    {
        bool fullSave { get; }

        SerializeAttribute saCurrent { get; set; }

        void Write(Object o);
        /// <summary>
        /// When saveType is omitted, it is true.
        /// </summary>
        void Write(String Name, Object o, Boolean saveType = true);
        Boolean WriteAttribute(MemberInfo mi, String name, Object value, SerializeAttribute attr);
        Boolean WriteAttribute(String name, Object data);

        void WriteContent(String content);
        void WriteContent(String name, String content);
    }
}
