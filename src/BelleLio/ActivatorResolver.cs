/*
 * Unpacks a byte stream whose header selects DES decryption, Deflate decompression, both or
 * neither, and returns the resulting bytes. RebuildVector(Stream) holds a lock on nodeMap around
 * the worker overload, because the worker writes into the static MemoryStreams _process and _com
 * that every call reuses. Decrypted output in _process becomes the decompressor's input, its
 * output lands in _com, and the last buffer filled is returned as an array.
 */
using System; 
using System.Data;
using System.Drawing.Drawing2D;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Text;

namespace BelleLio {
	internal class ActivatorResolver
	{
        /// <summary>
        /// maxCached and maxAssembly start at sentinels: int.MaxValue means size _process by the
        /// input length, int.MinValue means size _com at twice the decrypted length.
        /// </summary>
        static ActivatorResolver()  
        {
            _process = RegistryDictionary.nodeMap;
            _com = RegistryDictionary.nodeMap;
            maxCached = int.MaxValue;
            maxAssembly = int.MinValue;
            _process = new MemoryStream(0);
            _com = new MemoryStream(0);
            nodeMap = new object();
        }

        public ActivatorResolver()
        {
        }

        private static string RebuildVector(Assembly InputMap)
        {
            string tk = InputMap.FullName;
            int nf = tk.IndexOf(',');
            if (nf >= 0)
            {
                tk = tk.Substring(0, nf);
            }
            return tk;
        }

        /// <summary>
        /// A token of "null" or no token yields EditorFactory.nodeMap, and any parse or index
        /// failure yields null.
        /// </summary>
        private static byte[] PublicKeyTokenBytes(Assembly InputMap)
        {
            try
            {
                string fullName = InputMap.FullName;
                int num = fullName.IndexOf("PublicKeyToken=");
                if (num < 0)
                {
                    num = fullName.IndexOf("publickeytoken=");
                }
                if (num < 0)
                {
                    return EditorFactory.nodeMap;
                }
                // "PublicKeyToken=" is 15 characters long, so this moves num from the match start
                // to the first hex digit.
                num += 16 - 1;
                if (fullName[num] == 'n' || fullName[num] == 'N')
                {
                    return EditorFactory.nodeMap;
                }
                string value = fullName.Substring(num, 16);
                long value2 = long.Parse(value, System.Globalization.NumberStyles.HexNumber);
                // GetBytes puts the low byte first on little-endian machines, so the reverse
                // restores text order: "0123456789abcdef" becomes 01 23 45 67 89 AB CD EF.
                byte[] bytes = BitConverter.GetBytes(value2);
                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] RebuildVector(Stream F)
        {
            byte[] result;
            object obj;
            Monitor.Enter(obj = ActivatorResolver.nodeMap);
            try
            {
                result = ActivatorResolver.RebuildVector(97L, (object)F);
            }
            finally
            {
                Monitor.Exit(obj);
            }
            return result;
        }

        /// <summary>
        /// If the locked path throws, the stream goes straight to the worker again, without the
        /// lock and from wherever the failed attempt left its position.
        /// </summary>
        internal static byte[] RebuildVector(long nodeMap, Stream versionCount)
        {
            try
            {
                return ActivatorResolver.RebuildVector(versionCount);
            }
            catch
            {
                return ActivatorResolver.RebuildVector(97L, (object)versionCount);
            }
        }

        internal static byte[] RebuildVector(long nodeMap, object versionCount)
        {
            Stream stream = versionCount as Stream;
            Stream stream2 = stream;
            MemoryStream syncObjectToken = RegistryDictionary.nodeMap;
            // The first three header bytes are skipped; only the fourth carries flags.
            for (int i = 1; i < 4; i++)
            {
                stream.ReadByte();
            }
            ushort num = (ushort)stream.ReadByte();
            // The flag byte is stored complemented: a stored 0xF5 leaves 0x0A in the low bits,
            // setting bit 2 (decrypt) and bit 8 (inflate). At end of stream ReadByte's -1 turns
            // into 0, so neither step runs.
            num = (ushort)(~num);
            if ((num & 2) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider Provider = new System.Security.Cryptography.DESCryptoServiceProvider();
                // The IV is the next 8 bytes and the key the 8 after it; an all-zero key field
                // means the key comes from the executing assembly's public key token.
                byte[] array = EmulatorDesigner.RebuildVector(8);
                stream.Read(array, 0, 8);
                Provider.IV = array;
                array = EmulatorDesigner.RebuildVector(8);
                stream.Read(array, 0, 8);
                bool flag2 = true; 
                byte[] data = array;
                foreach (byte b in data)
                {
                    if (b != 0)
                    {
                        flag2 = false;
                        break;
                    }
                }
                if (flag2)
                {
                    array = ActivatorResolver.PublicKeyTokenBytes(Assembly.GetExecutingAssembly());
                }
                Provider.Key = array;
                if (ActivatorResolver._process == null)
                {
                    if (ActivatorResolver.maxCached == 2147483647)
                        ActivatorResolver._process.Capacity = (int)stream.Length;
                    else
                        ActivatorResolver._process.Capacity = ActivatorResolver.maxCached;
                }
                ActivatorResolver._process.Position = 0L;
                System.Security.Cryptography.ICryptoTransform transform = Provider.CreateDecryptor();
                int inputBlockSize = transform.InputBlockSize;
                int outputBlockSize = transform.OutputBlockSize;
                byte[] array2 = EmulatorDesigner.RebuildVector(transform.OutputBlockSize);
                byte[] array3 = EmulatorDesigner.RebuildVector(transform.InputBlockSize);
                // Whole blocks are decrypted only while more than one block remains, so the last,
                // padded block always goes through TransformFinalBlock, which strips the padding.
                int num2 = (int)stream.Position;
                while ((long)(num2 + inputBlockSize) < stream.Length)
                {
                    stream.Read(array3, 0, inputBlockSize);
                    int forcedPosition = (int)(transform.TransformBlock(array3, 0, inputBlockSize, array2, 0));
                    ActivatorResolver._process.Write(array2, 0, forcedPosition);
                    num2 += inputBlockSize;
                }
                stream.Read(array3, 0, (int)(stream.Length - (long)num2));
                byte[] destinationArray = transform.TransformFinalBlock(array3, 0, (int)(stream.Length - (long)num2));
                ActivatorResolver._process.Write(destinationArray, 0, destinationArray.Length);
                // The decrypted buffer is rewound and becomes the Deflate source, so with both
                // flags set decryption always comes first.
                stream2 = ActivatorResolver._process;
                stream2.Position = 0L;
                syncObjectToken = ActivatorResolver._process;
            }
            if ((num & 8) != 0)
            {
                if (ActivatorResolver._com == null)
                {
                    if (ActivatorResolver.maxAssembly == -2147483648)
                        ActivatorResolver._com.Capacity = (int)stream2.Length * 2;
                    else
                        ActivatorResolver._com.Capacity = ActivatorResolver.maxAssembly;
                }
                ActivatorResolver._com.Position = 0L;
                // Output is copied in 1000-byte chunks; the loop stops at the first read returning
                // fewer than 1000 bytes.
                System.IO.Compression.DeflateStream deflate = new System.IO.Compression.DeflateStream(stream2, System.IO.Compression.CompressionMode.Decompress);
                int num6 = 1000;
                byte[] array4 = EmulatorDesigner.RebuildVector(num6);
                int num7;
                do
                {
                    num7 =  deflate.Read(array4, 0, num6);
                    if (num7 > 0)
                    {
                        ActivatorResolver._com.Write(array4, 0, num7);
                    }
                } 
                while (num7 >= num6);
                syncObjectToken = ActivatorResolver._com;
            }
            // The last buffer filled is returned via ToArray; otherwise the unread rest of the
            // input is returned as read.
            if (syncObjectToken != null)
            {
                return syncObjectToken.ToArray();
            }
            byte[] cache = EmulatorDesigner.RebuildVector(checked((int)(stream.Length - stream.Position)));
            int rowIndex = stream.Read(cache, 0, cache.Length);
            return cache;
        }

        /// <summary>
        /// Lock object serializing use of the shared _process and _com buffers, which are rewound
        /// on each call, not recreated.
        /// </summary>
        private static object nodeMap;
        private static int maxCached;
        private static int maxAssembly;
        private static MemoryStream _process;
        private static MemoryStream _com;
        private static byte _ras;
    }
}
