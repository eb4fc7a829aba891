/*
 * Holds one static parameterless Action delegate, null until it is assigned.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class AssistantLayout
    {
        internal static Action action;
    }
}
