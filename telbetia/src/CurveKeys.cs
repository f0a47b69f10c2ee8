using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Cryptography;

namespace telbetia
{
	internal static class CurveKeys
	{
		public static readonly int PublicKeyLength = 32;
		public static readonly int SharedSecretLength = 64;
		public static readonly int PrivateKeyLength = 64;
		public static readonly int SeedLength = 32;
		public static readonly int HashLength = 32;

		public static byte[] ComputeSharedSecret(byte[] data, byte[] privateKey)
		{
			var secret = new byte[SharedSecretLength];

			if (privateKey.Length != PrivateKeyLength) throw new ArgumentException("Private key is not of correct length");

			CurveMath.f(secret, 0, data, 0, data.Length, privateKey, 0);

			return secret;
		}

		public static byte[] ComputePublicKey(byte[] seed)
		{
			var publicKey = new byte[PublicKeyLength];

			var privateKey = new byte[PrivateKeyLength];

			CurveMath.f(publicKey, 0, privateKey, 0, seed, 0);

			return publicKey;
		}
	}
}
