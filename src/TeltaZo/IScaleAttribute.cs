/*
 * Exposes a scale attribute's unit type as an untyped object.
 */
using System;

namespace TeltaZo
{
    public interface IScaleAttribute
    {
        Object unitType { get; } 
    }
}
