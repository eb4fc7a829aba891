using System;
using System.Security.Cryptography;
using TeltaZo;

namespace BelleLio {
	class TreeNodeStream : IDisposable {
		private EncryptionAlgorithm encAlg;
		private string key;

		public SymmetricAlgorithm EncAlg;

		public void Dispose() {
			key = null;
			EncAlg = null;
		}
	}
}
