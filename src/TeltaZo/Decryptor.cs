using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using BelleLio;

namespace TeltaZo
{
    /// <summary>
    /// Decrypts string or stream using BelleLio encryption algorithm.
    /// </summary>
    public class Decryptor : IDisposable
    {
        private TreeNodeStream cipher;

        /// <summary>
        /// Initializes a new instance of the <see cref="Decryptor"/> class.
        /// </summary>
        /// <param name="algID">and ID allocated for encryptor instance.</param>
        /// <param name="key">The key for encryption or decryption.</param>
        public Decryptor(EncryptionAlgorithm algID, string key)
        {
            cipher = new TreeNodeStream(algID, key);
        }

        /// <summary>
        /// Decrypt a string.
        /// </summary>
        /// <param name="MainString">The source.</param>
        /// <returns>The decrypted string.</returns>
        public String Decrypt(string MainString)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(MainString.Trim())))
            using (CryptoStream css = new CryptoStream(ms, cipher.EncAlg.CreateDecryptor(), CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(css))
            {
                var src = sr.ReadToEnd();
                if (src.EndsWith("\r\n"))
                    src = src.Substring(0, src.Length - 2);
                else if (src.EndsWith("\n"))
                    src = src.Substring(0, src.Length - 1);
                sr.Close();
                css.Close();
                ms.Close();
                return src;
            }
        }

        /// <summary>
        /// Decrypt a stream. I.e. read stream, decrypt content, write to output.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        public void Decrypt(Stream source, Stream target)
        {
            using (CryptoStream css = new CryptoStream(source, cipher.EncAlg.CreateDecryptor(), CryptoStreamMode.Read)) {
                css.CopyTo(target);
                }
        }

        public void Dispose()
        {
        }
        /// <summary>
        /// Decrypts the specified MainString.
        /// </summary>
        /// <param name="MainString">The main string.</param>
        /// <param name="algID">An allocated value for encryption algorithm.</param>
        /// <param name="EncryptionKey">The encryption key.</param>
        /// <returns>The result string.</returns>
        public static string Decrypt(string MainString, EncryptionAlgorithm algID, string EncryptionKey)
        {
            using (var decryptor = new Decryptor(algID, EncryptionKey))
                return decryptor.Decrypt(MainString);
        }

        /// <summary>
        /// Decrypts the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="algID">An allocated value for encryption algorithm.</param>
        /// <param name="EncryptionKey">The encryption key.</param>
        public static void Decrypt(Stream source, Stream target, EncryptionAlgorithm algID, string EncryptionKey)
        {
            using (var decryptor = new Decryptor(algID, EncryptionKey))
                decryptor.Decrypt(source, target);
        }
        /// <summary>
        /// Decrypts the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="algID">An allocated value for encryption algorithm.</param>
        /// <param name="encryptionKey">The encryption key.</param>
        public static void Decrypt(Byte[] source, Stream target, EncryptionAlgorithm algID, string encryptionKey)
        {
            using (var m = new MemoryStream(source))
                Decrypt(m, target, algID, encryptionKey);
        }
    }
}
