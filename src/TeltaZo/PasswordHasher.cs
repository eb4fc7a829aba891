/*
 * Hashes passwords with PBKDF2 through Rfc2898DeriveBytes and checks them later. HashPassword
 * draws a random salt, derives a key and packs both into one base64 string. VerifyHashedPassword
 * unpacks that string, derives a key again from the candidate password with the stored salt, and
 * compares the two keys.
 */
using System;
using System.Security.Cryptography;


namespace TeltaZo
{
    public static class PasswordHasher
    {
        private const int SaltSize = 24;
        private const int HashSize = 24;
        private const int HashIter = 10101;

        /// <summary>
        /// Creates a hash from a password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>The hash, as a base64 string.</returns>
        public static string HashPassword(string password)
        {
            if (password == null) throw new ArgumentNullException(BelleLio.AssemblySite.RebuildVector(14579));
            byte[] salt;
            byte[] hash;
            // This constructor generates a random salt of SaltSize bytes, and reading Salt
            // afterwards recovers it for storage.
            using (Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(password, SaltSize, HashIter))
            {
                salt = bytes.Salt;
                hash = bytes.GetBytes(HashSize);
            }
            // The layout is 1 + 24 + 24 = 49 bytes: byte 0 stays zero, salt at 1 to 24, hash at 25
            // to 48. Changing SaltSize or HashSize means changing these offsets and the checks in
            // VerifyHashedPassword.
            byte[] dst = new byte[49];
            Buffer.BlockCopy(salt, 0, dst, 1, SaltSize);
            Buffer.BlockCopy(hash, 0, dst, 25, HashSize);
            return Convert.ToBase64String(dst);
        }

        /// <summary>
        /// Verifies a password against a hash.
        /// </summary>
        /// <param name="hashedPassword">The hash.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        ///         <c>true</c> if the hash matches the password; otherwise, <c>false</c>.
        ///     </returns>
        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (hashedPassword == null) return false;
            if (password == null) throw new ArgumentNullException(BelleLio.AssemblySite.RebuildVector(14579));
            // Throws FormatException for text that is not base64, while a wrong length or a
            // non-zero first byte returns false instead.
            byte[] hashedPasswordBytes = Convert.FromBase64String(hashedPassword);
            if (hashedPasswordBytes.Length != 49 || hashedPasswordBytes[0] != 0x00) return false;
            byte[] rgbSalt = new byte[SaltSize];
            Buffer.BlockCopy(hashedPasswordBytes, 0x01, rgbSalt, 0x00, SaltSize);
            byte[] storedHash = new byte[HashSize];
            Buffer.BlockCopy(hashedPasswordBytes, 0x19, storedHash, 0x00, HashSize);
            byte[] computedHash;
            using (Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(password, rgbSalt, HashIter))
            {
                computedHash = bytes.GetBytes(HashSize);
            }
           return ByteArraysEqual(storedHash, computedHash);
        }

        private static bool ByteArraysEqual(byte[] a, byte[] b)
        {
            int length = a.Length;
            if (length != b.Length)
                return false;
            // Every byte is compared even after a mismatch, so the running time does not reveal
            // where the arrays first differ.
            bool f = true;
            for (int i = 0; i < length; i++)
            {
                f &= a[i] == b[i];
            }
            return f;
        }
    }
}
