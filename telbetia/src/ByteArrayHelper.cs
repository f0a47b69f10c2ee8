using System;

namespace telbetia
{
	internal static class ByteArrayHelper
	{
		public static byte[] Concat(byte[] first, byte[] second)
		{
			var result = new byte[first.Length + second.Length];
			Array.Copy(first, result, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		// A copy of that range.
		public static byte[] Slice(byte[] data, int start, int length)
		{
			var result = new byte[length];
			Array.Copy(data, start, result, 0, length);
			return result;
		}

		// A reversed copy, turning little-endian bytes into big-endian ones and back.
		public static byte[] Reverse(byte[] data)
		{
			var result = (byte[])data.Clone();
			Array.Reverse(result);
			return result;
		}
	}
}
