/*
 * Allocates a jagged Single array with the given number of rows, each row still null.
 */
using System;
using System.Dynamic;
using System.Xml.Serialization;
  

namespace BelleLio
{
    internal sealed class PageLayout
    {
        internal static Single[][] NewArray(int length)
        {
            return new Single[length][];
        }
    }
}
