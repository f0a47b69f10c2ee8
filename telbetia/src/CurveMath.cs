using Org.BouncyCastle.Math.EC.Rfc8032;

namespace telbetia
{
	/// <summary>
	/// Ed25519, handed on to BouncyCastle. A 64-byte key is the 32-byte seed followed by the public key.
	/// </summary>
	internal static class CurveMath
	{
		// Writes the signature of the message under the key.
		public static void Sign(byte[] sig, int sigOff, byte[] msg, int msgOff, int msgLen, byte[] key, int keyOff)
		{
			Ed25519.Sign(key, keyOff, key, keyOff + Ed25519.SecretKeySize, msg, msgOff, msgLen, sig, sigOff);
		}

		// Makes the key pair of the seed: the public key, and the 64-byte key.
		public static void GenerateKeyPair(byte[] publicKey, int publicKeyOff, byte[] key, int keyOff, byte[] seed, int seedOff)
		{
			Ed25519.GeneratePublicKey(seed, seedOff, publicKey, publicKeyOff);
			System.Array.Copy(seed, seedOff, key, keyOff, Ed25519.SecretKeySize);
			System.Array.Copy(publicKey, publicKeyOff, key, keyOff + Ed25519.SecretKeySize, Ed25519.PublicKeySize);
		}
	}
}
