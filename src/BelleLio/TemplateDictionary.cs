/*
 * Resets the caller's DateTime to DateTime.MinValue, the value that new DateTime() produces.
 */
using System;
using System.Dynamic;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class TemplateDictionary
    {
        internal static void Reset(ref DateTime value)
        {
            value = new DateTime();
        }
    }
}
