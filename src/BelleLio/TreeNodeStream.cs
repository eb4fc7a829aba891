/*
 * Wraps a SymmetricAlgorithm picked from an EncryptionAlgorithm value and keys it from a password
 * string through PBKDF2 with a fixed salt and 1000 iterations. The same password and algorithm
 * therefore always give the same Key and IV, and Encryptor reads EncAlg to build its transforms.
 */
using System;
using System.Security.Cryptography;
using TeltaZo;

namespace BelleLio {
	class TreeNodeStream : IDisposable {
		private EncryptionAlgorithm encAlg;
		private string key;

		public SymmetricAlgorithm EncAlg;

		/// <summary>
		/// Creates the cipher named by encAlg, with its key and IV derived from key.
		/// </summary>
		public TreeNodeStream(EncryptionAlgorithm encAlg, string key) {
			this.encAlg = encAlg;
			this.key = key;
			switch (encAlg) {
				case EncryptionAlgorithm.DES: EncAlg = DES.Create(); break;
				case EncryptionAlgorithm.Rc2: EncAlg = RC2.Create(); break;
				case EncryptionAlgorithm.Rijndael: EncAlg = Rijndael.Create(); break;
				// Any value other than DES, Rc2 or Rijndael falls through to TripleDES.
				default: EncAlg = TripleDES.Create(); break;
			}
			// Key bytes are drawn before IV bytes from the same stream, so swapping these lines
			// changes both. Sizes are in bits: TripleDES defaults to a 192-bit key and 64-bit
			// block, giving 24 key bytes then 8 IV bytes.
			using (var derive = new Rfc2898DeriveBytes(key, Salt, 1000)) {
				EncAlg.Key = derive.GetBytes(EncAlg.KeySize / 8);
				EncAlg.IV = derive.GetBytes(EncAlg.BlockSize / 8);
			}
		}

		static readonly byte[] Salt = { 0x54, 0x65, 0x6c, 0x74, 0x61, 0x5a, 0x6f, 0x21 };

		public void Dispose() {
			key = null;
			EncAlg = null;
		}
	}
}
