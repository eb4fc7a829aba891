/*
 * Chooses Xml or Json; Xml has value zero and is the default.
 */
namespace TeltaZo
{
    public enum FormatType
    {
        Xml,
        Json
    }
}
