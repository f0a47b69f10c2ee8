using System;
using System.Collections.Generic;
using System.IO;

namespace telbetia
{
	/// <summary>
	/// TLV8, the pair-verify payload: tag byte, length byte, value; a value over 255 bytes goes in runs
	/// of the same tag.
	/// </summary>
	internal static class Tlv8
	{
		public const byte Identifier = 1;
		public const byte PublicKey = 3;
		public const byte EncryptedData = 5;
		public const byte SeqNo = 6;
		public const byte Error = 7;
		public const byte Signature = 10;

		public static byte[] Encode(params (byte Tag, byte[] Value)[] items)
		{
			var stream = new MemoryStream();
			foreach (var item in items)
			{
				int offset = 0;
				do
				{
					int length = Math.Min(255, item.Value.Length - offset);
					stream.WriteByte(item.Tag);
					stream.WriteByte((byte)length);
					stream.Write(item.Value, offset, length);
					offset += length;
				} while (offset < item.Value.Length);
			}
			return stream.ToArray();
		}

		public static Dictionary<byte, byte[]> Decode(byte[] data)
		{
			var items = new Dictionary<byte, byte[]>();
			for (int offset = 0; offset + 2 <= data.Length; offset += 2 + data[offset + 1])
			{
				byte[] value = ByteArrayHelper.Slice(data, offset + 2, data[offset + 1]);
				byte[] previous;
				items[data[offset]] = items.TryGetValue(data[offset], out previous) ? ByteArrayHelper.Concat(previous, value) : value;
			}
			return items;
		}
	}
}
