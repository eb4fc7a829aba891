/*
 * Holds one preserved unknown entry: its kind, name and value.
 */
namespace BelleLio
{
    internal class PcitureFactory
    {
        internal DriveInfo kind;
        internal string name;
        internal object value;

        internal enum DriveInfo { attribute, versionCount, syncObjectToken }
    }
}
