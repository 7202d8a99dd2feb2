/*
 * Lists five symmetric cipher choices, visible only inside the licensing assembly.
 */
#region

using System.Security.Cryptography;

#endregion

namespace LorsaRix.Licensing {
	internal enum EncryptionProvider {
		DES,
		RC2,
		Rijndael,
		TripleDES,
		RC4
	}
}
