using System;

namespace telbetia
{
	/// <summary>
	/// The ChaCha20 state, block function and keystream of RFC 8439.
	/// </summary>
	internal static class ChaCha20Core
	{
		// Four column rounds, then four diagonal rounds: the indices of each quarter round.
		private static readonly int[] DoubleRound = { 0, 4, 8, 12, 1, 5, 9, 13, 2, 6, 10, 14, 3, 7, 11, 15, 0, 5, 10, 15, 1, 6, 11, 12, 2, 7, 8, 13, 3, 4, 9, 14 };

		// Words 0-3 constants, 4-11 key, 12 block counter (0), 13-15 nonce, all little-endian.
		public static uint[] CreateState(byte[] key, byte[] nonce, uint[] constants)
		{
			var state = new uint[16];
			Array.Copy(constants, state, 4);
			for (int i = 0; i < 8; i++)
				state[4 + i] = BitConverter.ToUInt32(key, 4 * i);
			for (int i = 0; i < 3; i++)
				state[13 + i] = BitConverter.ToUInt32(nonce, 4 * i);
			return state;
		}

		public static void QuarterRound(uint[] x, int a, int b, int c, int d)
		{
			x[a] += x[b]; x[d] = RotateLeft(x[d] ^ x[a], 16);
			x[c] += x[d]; x[b] = RotateLeft(x[b] ^ x[c], 12);
			x[a] += x[b]; x[d] = RotateLeft(x[d] ^ x[a], 8);
			x[c] += x[d]; x[b] = RotateLeft(x[b] ^ x[c], 7);
		}

		public static void WriteUInt32(byte[] output, uint value, int offset)
		{
			output[offset] = (byte)value;
			output[offset + 1] = (byte)(value >> 8);
			output[offset + 2] = (byte)(value >> 16);
			output[offset + 3] = (byte)(value >> 24);
		}

		// XORs the keystream, from that block counter on, over the first length bytes of data.
		public static byte[] Encrypt(uint[] state, uint counter, byte[] data, int length)
		{
			var result = new byte[length];
			var block = new byte[64];
			var x = new uint[16];
			for (int offset = 0; offset < length; offset += 64, counter++)
			{
				Array.Copy(state, x, 16);
				x[12] = counter;
				for (int round = 0; round < 10; round++)
					for (int q = 0; q < DoubleRound.Length; q += 4)
						QuarterRound(x, DoubleRound[q], DoubleRound[q + 1], DoubleRound[q + 2], DoubleRound[q + 3]);
				for (int i = 0; i < 16; i++)
					WriteUInt32(block, x[i] + (i == 12 ? counter : state[i]), 4 * i);
				for (int i = 0; i < 64 && offset + i < length; i++)
					result[offset + i] = (byte)(data[offset + i] ^ block[i]);
			}
			return result;
		}

		private static uint RotateLeft(uint value, int count)
		{
			return (value << count) | (value >> (32 - count));
		}
	}
}
