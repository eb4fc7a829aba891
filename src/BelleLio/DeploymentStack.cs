/*
 * Holds a static enumerator of strings, null until some code assigns it.
 */
using System.Collections.Generic;
using System.Collections;

namespace BelleLio
{
    internal sealed class DeploymentStack
    {
        internal static IEnumerator<string> stringEnumerator;
    }
}
