/*
 * Encrypts strings or streams with a cipher built by TreeNodeStream from an algorithm choice and a
 * password. The instance methods reuse one cipher, and the static helpers create an Encryptor,
 * encrypt once and dispose it. String output is Base64 text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BelleLio;

namespace TeltaZo {
	//To encrypt a string and reuturn the value as a string
	public class Encryptor : IDisposable {
		private TreeNodeStream cipher = null;

		public Encryptor(EncryptionAlgorithm algID, string key) {
			cipher = new TreeNodeStream(algID, key);
		}

		/// <summary>
		/// The text is written through a StreamWriter (UTF-8 by default) into a CryptoStream.
		/// Closing the writer and the crypto stream before ToArray flushes the final padded block;
		/// reading earlier would cut off the tail.
		/// </summary>
		public string Encrypt(string MainString) {
			using(MemoryStream msEncrypt = new MemoryStream())
			using(CryptoStream csEncrypt = new CryptoStream(msEncrypt, cipher.EncAlg.CreateEncryptor(), CryptoStreamMode.Write))
			using(StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
				swEncrypt.Write(MainString);
				swEncrypt.Close();
				csEncrypt.Close();
				var retVal = msEncrypt.ToArray();
				msEncrypt.Close();
				return Convert.ToBase64String(retVal);
			}
		}

		/// <summary>
		/// Disposing the CryptoStream writes the final block and, with this constructor, also
		/// disposes target.
		/// </summary>
		public void Encrypt(Stream source, Stream target) {
			using(CryptoStream csEncrypt = new CryptoStream(target, cipher.EncAlg.CreateEncryptor(), CryptoStreamMode.Write))
				source.CopyTo(csEncrypt);
		}

		public void Dispose() {
			cipher.Dispose();
			cipher = null;
		}

		// Static Utilities 
		// encrypt a string

		public static string Encrypt(string MainString, EncryptionAlgorithm algID, string EncryptionKey) {
			using(var enc = new Encryptor(algID, EncryptionKey))
				return enc.Encrypt(MainString);
		}

		public static void Encrypt(Stream source, Stream target, EncryptionAlgorithm algID, string EncryptionKey) {
			using(var enc = new Encryptor(algID, EncryptionKey))
				enc.Encrypt(source, target);
		}

		/// <summary>
		/// Wraps the byte array in a MemoryStream and sends it through the stream overload.
		/// </summary>
		public static void Encrypt(byte[] source, Stream target, EncryptionAlgorithm algID, string encryptionKey) {
			using(var ms = new MemoryStream(source))
				Encrypt(ms, target, algID, encryptionKey);
		}
	}
}
