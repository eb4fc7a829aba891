namespace TeltaZo
{
    /// <summary>
    /// The library's switches, each named by its index in BelleLio.AssemblySite's string table.
    /// That table is absent, so every switch keeps the default its caller gives.
    /// </summary>
    internal static class AppSettings
    {
        internal static bool GetSwitch(int name, bool defaultValue)
        {
            return defaultValue;
        }
    }
}
