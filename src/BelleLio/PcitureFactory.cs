namespace BelleLio
{
    internal class PcitureFactory
    {
        internal DriveInfo nodeMap;
        internal string fk;
        internal object fl;

        internal enum DriveInfo { nodeMap, versionCount, syncObjectToken }
    }
}
