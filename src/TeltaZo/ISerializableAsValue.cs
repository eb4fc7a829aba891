/*
 * Represents an object as one string value that can be read and written.
 */
using System;

namespace TeltaZo
{
    public interface ISerializableAsValue
    {
        String SerializableValue { get; set; }
    }
}
