/*
 * Extension methods that hand a stream or byte array to the static Encryptor and Decryptor calls,
 * with the algorithm fixed to Rijndael and the result written into the target stream.
 */
using System;
using System.IO;

namespace TeltaZo
{
    public static class EncryptUti
    {
        #region Stream

        public static void Encrypt(this Stream source, Stream target, string Key)
        {
            // A null key falls back to StringUti.DefaultEncryptKey; an empty key is passed on
            // unchanged.
            Encryptor.Encrypt(source, target, EncryptionAlgorithm.Rijndael, Key??StringUti.DefaultEncryptKey);
        }
        #endregion

        #region byte[]

        public static void Encrypt(this Byte[] source, Stream target, string Key)
        {
            Encryptor.Encrypt(source, target, EncryptionAlgorithm.Rijndael, Key??StringUti.DefaultEncryptKey);
        }
        #endregion

        #region decrypt

        public static void Decrypt(this Byte[] source, Stream target, string Key)
        {
            Decryptor.Decrypt(source, target, EncryptionAlgorithm.Rijndael, Key??StringUti.DefaultEncryptKey);
        }

        public static void Decrypt(this Stream source, Stream target, string Key)
        {
            Decryptor.Decrypt(source, target, EncryptionAlgorithm.Rijndael, Key??StringUti.DefaultEncryptKey);
        }
        #endregion
    }
}
