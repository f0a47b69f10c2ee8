/*
 * Wraps CurveMath with fixed buffer sizes. Sign rejects a private key that is not 64 bytes and
 * returns a new 64-byte signature. ComputePublicKey derives a key pair from a seed and returns
 * only the 32-byte public half.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography;

namespace telbetia
{
	internal static class CurveKeys
	{
		public static readonly int PublicKeyLength = 32;
		public static readonly int SignatureLength = 64;
		public static readonly int PrivateKeyLength = 64;
		public static readonly int SeedLength = 32;
		public static readonly int HashLength = 32;

		public static byte[] Sign(byte[] message, byte[] privateKey)
		{
			var signature = new byte[SignatureLength];

			if (privateKey.Length != PrivateKeyLength) throw new ArgumentException("Private key is not of correct length");

			CurveMath.Sign(signature, 0, message, 0, message.Length, privateKey, 0);

			return signature;
		}

		public static byte[] ComputePublicKey(byte[] seed)
		{
			var publicKey = new byte[PublicKeyLength];

			var privateKey = new byte[PrivateKeyLength];

			// The private-key buffer is filled by this call but then discarded.
			CurveMath.GenerateKeyPair(publicKey, 0, privateKey, 0, seed, 0);

			return publicKey;
		}
	}
}
