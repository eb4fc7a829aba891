/*
 * Typed clone contract: Clone returns a T, so callers need no cast.
 */
using System;


namespace TeltaZo
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}
