/*
 * Loads a length-prefixed string table once and returns entries from it by byte offset. The static
 * constructor decodes a Base64 resource name, opens that embedded resource and passes the stream
 * to ActivatorResolver.RebuildVector, whose unpacked bytes are kept in nodeMap. RebuildVector(int)
 * reads one entry at a given offset, and the static constructor guarantees the table exists before
 * any lookup.
 */
using System;

namespace BelleLio {
    internal class AssemblySite
    {
        internal static readonly byte[] nodeMap;
        
        static AssemblySite()  
        {
            if (AssemblySite.nodeMap == null)
            {
                string s = "U2lyaW9Db21tb24k";
                byte[] bytes = System.Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);  

                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
                AssemblySite.nodeMap = ActivatorResolver.RebuildVector(97, stream);
            }
        }
        
		public AssemblySite()
            : base()
		{
		}
        
        /// <summary>
        /// The prefix holds a byte count: one byte when the top bit is clear, two bytes (14 bits)
        /// when the top bits are 10, four bytes (30 bits) when they are 11; e.g. 0x85 0x10 gives
        /// (0x05 &lt;&lt; 8) | 0x10 = 1296 bytes, read as UTF-16 into 648 characters.
        /// </summary>
        internal static string RebuildVector(int nodeMap)
        {
            int num;
            if ((AssemblySite.nodeMap[nodeMap] & 0x80) == 0)
            {
                num = AssemblySite.nodeMap[nodeMap];
                nodeMap += 1;
            }
            else if ((AssemblySite.nodeMap[nodeMap] & 0x40) == 0)
            {
                num = (AssemblySite.nodeMap[nodeMap] & (~0x80)) << 8;
                num |= AssemblySite.nodeMap[nodeMap + 1]; 
                nodeMap += 2;
            }
            else
            {
                num = (AssemblySite.nodeMap[nodeMap] & (~0xC0)) << 24;
                num |= AssemblySite.nodeMap[nodeMap + 1] << 16;
                num |= AssemblySite.nodeMap[nodeMap + 2] << 8;
                num |= AssemblySite.nodeMap[nodeMap + 3];
                nodeMap += 4;
            }
          
            if (num < 1)
                return string.Empty;

            // Results are interned, so repeated lookups of one offset share a single string
            // instance.
            string s = System.Text.Encoding.Unicode.GetString(AssemblySite.nodeMap, nodeMap, num);
            return string.Intern(s);  
        }
    }
}
