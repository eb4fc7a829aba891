 

/*
 * Holds one static string, null until some code assigns a value.
 */
namespace BelleLio
{
    internal sealed class RegistryAttribute
    {
        internal static string text;
    }
}
