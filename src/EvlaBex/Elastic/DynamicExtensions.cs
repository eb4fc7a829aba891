namespace EvlaBex.Elastic
{
    /// <summary>
    /// Extension methods for elastic objects. BelleLio.ProcessSet names this type; nothing in the
    /// library calls a member of it.
    /// </summary>
    public static class DynamicExtensions
    {
    }
}
