/*
 * Reads and writes the binary property list format, and also holds a small key-material container.
 * ReadPlist checks the eight-byte header and parses the 32-byte trailer at the end of the data. It
 * then calls ReadObject on the top object index; ReadObject finds each object through the offset
 * table and, for arrays and dictionaries, recurses into the object indices they hold. WritePlist
 * goes the other way: CollectObjects flattens the tree into a list of ObjectRef, with equal nodes
 * merged, and WriteObjects writes each object and records its position. The offset table and
 * trailer come last. Reference width is sized from the object count, and offset width from where
 * the offset table starts.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace telbetia
{
	internal static class BinaryPlist
	{
		/// <summary>
		/// The high nibble of each object's marker byte; the low nibble carries a size, a size
		/// exponent or a simple value, depending on the marker.
		/// </summary>
		private enum MarkerType
		{
			NullBoolFill = 0x0,
			Int = 0x1,
			Real = 0x2,
			Date = 0x3,
			Data = 0x4,
			StringA = 0x5,
			StringU = 0x6,
			Uid = 0x8,
			Array = 0xA,
			Set = 0xC,
			Dict = 0xD
		}

		/// <summary>
		/// Low-nibble values under marker 0 that the reader turns into nodes; any other low nibble
		/// leaves the node null.
		/// </summary>
		private enum SimpleValue
		{
			Null = 0x0,
			False = 0x8,
			True = 0x9
		}

		/// <summary>
		/// Pairs a node with the stream position where WriteObjects wrote it; the entry's position
		/// in the refs list is the object index that other objects and the offset table use.
		/// </summary>
		private sealed class ObjectRef
		{
			public PlistNode Node;
			public long Offset;
			public ObjectRef(PlistNode node)
			{
				this.Node = node;
			}
		}


		private sealed class Trailer
		{
			public int OffsetSize;
			public int ObjectRefSize;
			public long ObjectCount;
			public long TopObject;
			public long OffsetTableOffset;
			/// <summary>
			/// Parses the final 32 bytes: the first six are skipped, byte 6 is the offset width,
			/// byte 7 the reference width, then three 8-byte big-endian values.
			/// </summary>
			public Trailer(byte[] data, long start)
			{
				this.OffsetSize = (int)BinaryPlist.ReadBigEndian(data, start + 6, 1);
				this.ObjectRefSize = (int)BinaryPlist.ReadBigEndian(data, start + 7, 1);
				this.ObjectCount = BinaryPlist.ReadBigEndian(data, start + 8, 8);
				this.TopObject = BinaryPlist.ReadBigEndian(data, start + 16, 8);
				this.OffsetTableOffset = BinaryPlist.ReadBigEndian(data, start + 24, 8);
			}
		}

		/// <summary>
		/// Date values are stored as seconds from this UTC instant, so 0.0 reads as 2001-01-01
		/// 00:00 UTC and 86400.0 as the next day.
		/// </summary>
		private static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static readonly byte[] Header = new byte[] { 0x62, 0x70, 0x6c, 0x69, 0x73, 0x74, 0x30, 0x30 };

		public static PropertyList ReadPlist(byte[] data)
		{
			// Only guarantees room for the header plus the trailer; every later read is bounded by
			// CheckRange instead.
			if (data.Length < Header.Length + 32)
			{
				throw new Exception("PList data is too short");
			}
			for (int index = 0; index < Header.Length; index++)
			{
				if (data[index] != Header[index])
				{
					throw new Exception("Bad PList header");
				}
			}
			Trailer trailer = new Trailer(data, data.Length - 32);
			// The top object must be a dictionary; any other type, or a null node from an
			// unrecognised simple value, is rejected.
			PlistDictionary root = ReadObject(data, trailer, trailer.TopObject) as PlistDictionary;
			if (root == null)
			{
				throw new Exception("The plist data doesn't start with a root dictionary");
			}
			return new PropertyList(root);
		}

		private static void CheckRange(byte[] data, long offset, long length)
		{
			// Compares length against the room left after offset rather than adding the two, so
			// huge offsets or lengths cannot overflow the check.
			if (offset < 0 || length < 0 || offset > data.Length || length > data.Length - offset)
				throw new ArgumentOutOfRangeException("offset", "PList data is truncated or malformed");
		}

		/// <summary>
		/// Most significant byte first; for example, bytes 01 02 with length 2 give 0x0102 = 258.
		/// An eight-byte value with its top bit set comes back negative.
		/// </summary>
		private static long ReadBigEndian(byte[] data, long offset, int length)
		{
			CheckRange(data, offset, length);
			long value = 0;
			for (int i = 0; i < length; i++)
			{
				value <<= 8;
				value += data[offset + i];
			}
			return value;
		}

		/// <summary>
		/// Reads the int object that follows a marker whose low nibble is 15 and moves offset past
		/// it. For example, bytes 11 01 2C give width 2, value 300, and offset advances by 3.
		/// </summary>
		private static int ReadCount(byte[] data, ref long offset)
		{
			CheckRange(data, offset, 1);
			if (data[offset] >> 4 != 1) throw new Exception("Trying to read a value as Int, but it aint");

			int length = 1 << (data[offset] & 0xF); // 2^(value & 0xF)
			offset = offset + 1;
			int value = (int)ReadBigEndian(data, offset, length);
			// The cast to int keeps only the low 32 bits, so a value whose kept bits form a
			// negative int is rejected here.
			if (value < 0) throw new ArgumentOutOfRangeException("offset", "PList count is out of range");
			offset = offset + length;
			return value;
		}

		private static PlistNode ReadObject(byte[] data, Trailer trailer, long index)
		{
			if (index < 0 || index >= trailer.ObjectCount) throw new ArgumentOutOfRangeException("Object index is out of bounds");

			int size;
			PlistNode node;
			// Each offset-table entry is OffsetSize bytes wide. For example, with width 2, index 3
			// and the table at 200, the object's offset is read from bytes 206 and 207.
			long offset = ReadBigEndian(data, trailer.OffsetTableOffset + index * trailer.OffsetSize, trailer.OffsetSize);
			CheckRange(data, offset, 1);
			node = null;
			MarkerType marker = (MarkerType)(data[offset] >> 4);
			size = data[offset] & 0xF;

			switch (marker)
			{
				case MarkerType.NullBoolFill:
					var simple = (SimpleValue)size;
					switch (simple) {
					case SimpleValue.Null:
						node = new PlistNull();
						break;
					case SimpleValue.False:
					case SimpleValue.True:
						node = new PlistValue<bool>(simple == SimpleValue.True);
						break;
					}
					break;
				// Dictionary bodies list all key references first, then all value references, each
				// ObjectRefSize wide. With 2 entries and width 1, the keys sit at dictStart+0 and
				// +1 and the values at +2 and +3.
				case MarkerType.Dict:
					node = new PlistDictionary();
					var dictStart = offset + 1;
					if (size == 15)
					{
						size = ReadCount(data, ref dictStart);
					}
					for (int i = 0; i < size; i++)
					{
						var keyIndex = ReadBigEndian(data, dictStart + i * trailer.ObjectRefSize, trailer.ObjectRefSize);
						var key = ReadObject(data, trailer, keyIndex) as PlistValue<string>;
						var valueIndex = ReadBigEndian(data, dictStart + (i + size) * trailer.ObjectRefSize, trailer.ObjectRefSize);
						var value = ReadObject(data, trailer, valueIndex);
						((PlistDictionary)node)[key.GetValue()] = value;
					}
					break;
				// For ASCII strings, size is a byte count.
				case MarkerType.StringA:
					long asciiStart = offset + 1;
					if (size == 15)
					{
						size = ReadCount(data, ref asciiStart);
					}
					CheckRange(data, asciiStart, size);
					node = new PlistValue<string>(System.Text.Encoding.ASCII.GetString(data, (int)asciiStart, size));
					break;
				// For UTF-16 strings, size counts 16-bit code units, so the byte length is twice
				// size.
				case MarkerType.StringU:
					long unicodeStart = offset + 1;
					if (size == 15)
					{
						size = ReadCount(data, ref unicodeStart);
					}
					CheckRange(data, unicodeStart, (long)size * 2);
					node = new PlistValue<string>(System.Text.Encoding.BigEndianUnicode.GetString(data, (int)unicodeStart, size * 2));
					break;
				// The low nibble is the UID length minus one, so nibble 0 means 1 byte and nibble
				// 3 means 4 bytes.
				case MarkerType.Uid:
					CheckRange(data, offset + 1, size + 1);
					node = new PlistUid(data, offset + 1, size + 1);
					break;
				case MarkerType.Int:
					// The low nibble is a power-of-two width: 0 is 1 byte, 1 is 2, 2 is 4 and 3 is
					// 8. The cast to int keeps only the low 32 bits.
					node = new PlistValue<int>((int)ReadBigEndian(data, offset + 1, 1 << size));
					break;
				case MarkerType.Real:
					// Only 8-byte doubles are accepted.
					if (size != 3)
						throw new NotImplementedException("BPlist real size not supported");
					CheckRange(data, offset + 1, 8);
					byte[] realBytes = ByteArrayHelper.Slice(data, (int)offset + 1, 8);
					// The stored bytes are big-endian, while BitConverter follows host order, so
					// they are reversed on little-endian hosts.
					if (BitConverter.IsLittleEndian)
					{
						Array.Reverse(realBytes);
					}
					node = new PlistValue<double>(BitConverter.ToDouble(realBytes, 0));
					break;
				case MarkerType.Array:
					long arrayStart = offset + 1;
					if (size == 15)
					{
						size = ReadCount(data, ref arrayStart);
					}
					node = new PlistArray();
					for (int i = 0; i < size; i++)
					{
						var itemIndex = ReadBigEndian(data, arrayStart + i * trailer.ObjectRefSize, trailer.ObjectRefSize);
						var item = ReadObject(data, trailer, itemIndex);
						((PlistArray)node).Add(item);
					}
					break;
				case MarkerType.Data:
					long dataStart = offset + 1;
					if (size == 15)
					{
						size = ReadCount(data, ref dataStart);
					}
					CheckRange(data, dataStart, size);
					node = new PlistData(data, dataStart, size);
					break;
				case MarkerType.Date:
					// Only the 8-byte form is decoded; any other size leaves node null and returns
					// null.
					if (size == 3)
					{
						CheckRange(data, offset + 1, 8);
						byte[] dateBytes = ByteArrayHelper.Slice(data, (int)offset + 1, 8);
						if (BitConverter.IsLittleEndian)
						{
							Array.Reverse(dateBytes);
						}
						var date = BinaryPlist.ReferenceDate.AddSeconds(BitConverter.ToDouble(dateBytes, 0));
						node = new PlistValue<DateTime>(date);
					}
					break;
				// Sets and any marker not listed above land here.
				default:
					throw new NotImplementedException("BPlist Marker not supported: " + marker);
			}
			return node;
		}

		public static byte[] WritePlist(PropertyList plist)
		{
			byte[] result;

			var stream = new MemoryStream();
			try
			{
				stream.Write(Header, 0, Header.Length);

				var refs = new List<ObjectRef>();
				// Collection starts at the root, so the root is always object 0, which matches the
				// zero top-object index that WriteTrailer writes.
				CollectObjects(refs, plist.GetRoot());

				// The reference width is the byte count of the object count; for example, 300
				// objects give 2-byte references.
				int refSize = BytesNeeded(refs.Count);
				WriteObjects(stream, refs, refSize);

				// The offset table starts right after the last object, and this position sets how
				// wide each table entry must be.
				long offsetTableOffset = stream.Position;

				int offsetSize = BytesNeeded(offsetTableOffset);
				WriteOffsetTable(stream, refs, offsetSize);

				WriteTrailer(stream, offsetSize, refSize, refs.Count, offsetTableOffset);

				result = new byte[stream.Length];

				// GetBuffer returns the whole internal buffer, which can be longer than what was
				// written, so only stream.Length bytes are copied.
				Array.Copy(stream.GetBuffer(), result, (int)stream.Length);
			}
			finally
			{
				stream.Dispose();
			}

			return result;
		}

		/// <summary>
		/// Counts the bytes needed for a non-negative value: 255 gives 1 and 256 gives 2. Zero is
		/// special-cased because the loop would otherwise return 0.
		/// </summary>
		private static int BytesNeeded(long value)
		{
			if (value == 0L)
			{
				return 1;
			}
			int count = 0;
			while (value > 0L)
			{
				value = value >> 8;
				count++;
			}
			return count;
		}

		/// <summary>
		/// Returns the width exponent for a 1-, 2-, 4- or 8-byte int: 200 gives 0, 300 gives 1 and
		/// 70000 gives 2. A negative int is sign-extended to long, so it has high bits set and gets
		/// 3.
		/// </summary>
		private static int GetIntSizeExponent(long value)
		{
			if ((value & ~0xFFFFFFFFL) != 0L)
			{
				return 3;
			}
			if ((value & ~0xFFFFL) != 0L)
			{
				return 2;
			}
			if ((value & ~0xFFL) != 0L)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Depth-first, with the parent listed before its children. A node that Equals one already
		/// listed is neither added again nor descended into, so equal values share one index.
		/// </summary>
		private static void CollectObjects(List<ObjectRef> refs, PlistNode node)
		{
			int index = IndexOf(refs, node);
			if (index == -1)
			{
				refs.Add(new ObjectRef(node));
				if (node is PlistDictionary)
				{
					var dict = node as PlistDictionary;
					var keys = dict.GetKeys();
					foreach (string key in keys)
					{
						// Keys are added as fresh string nodes, all before any value. WriteObject
						// later finds them with new wrappers too, so the lookup depends on
						// PlistNode.Equals comparing contents.
						CollectObjects(refs, new PlistValue<string>(key));
					}
					foreach (string key in keys)
					{
						CollectObjects(refs, dict[key]);
					}
					return;
				}
				if (node is PlistArray)
				{
					var array = (PlistArray)(node);
					foreach (PlistNode item in array)
					{
						CollectObjects(refs, item);
					}
				}
			}
		}

		/// <summary>
		/// Linear scan that returns the first entry equal to the node, or -1.
		/// </summary>
		private static int IndexOf(List<ObjectRef> refs, PlistNode node)
		{
			int index = 0;
			foreach (ObjectRef entry in refs)
			{
				if (entry.Node.Equals(node))
				{
					return index;
				}
				index++;
			}
			return -1;
		}

		private static void WriteObjects(MemoryStream stream, List<ObjectRef> refs, int refSize)
		{
			foreach (ObjectRef entry in refs)
			{
				// Offsets are recorded in refs order, which is also the order WriteOffsetTable
				// uses, so table entry i points at object i.
				entry.Offset = stream.Position;
				WriteObject(stream, refs, entry.Node, refSize);
			}
		}

		private static void WriteObject(MemoryStream stream, List<ObjectRef> refs, PlistNode node, int refSize)
		{
			if (node is PlistDictionary)
			{
				var dict = (PlistDictionary)node;
				int count = dict.GetCount();
				// Counts of 15 or more put 15 in the nibble, then write the count inline as an
				// int. For example, 20 entries give D0+15 = DF, then 10 14.
				stream.WriteByte((byte)(0xD0 + (count < 15 ? count : 15)));
				if (count >= 0xF)
					WriteObject(stream, refs, new PlistValue<int>(count), refSize);

				var keys = dict.GetKeys();
				// Both loops walk the same key list, so key reference i and value reference i
				// belong to the same entry, as the reader assumes.
				foreach (string key in keys)
				{
					int keyIndex = IndexOf(refs, new PlistValue<string>(key));
					WriteBigEndian(stream, keyIndex, refSize);
				}

				foreach (string key in keys)
				{
					int valueIndex = IndexOf(refs, dict[key]);
					WriteBigEndian(stream, valueIndex, refSize);
				}
				return;
			}
			if (node is PlistArray)
			{
				var array = (PlistArray)node;
				int count = array.GetCount();
				stream.WriteByte((byte)(0xA0 + (count < 15 ? count : 15)));
				if (count >= 0xF)
					WriteObject(stream, refs, new PlistValue<int>(count), refSize);

				for (int i = 0; i < array.GetCount(); i++)
				{
					int itemIndex = IndexOf(refs, array[i]);
					WriteBigEndian(stream, itemIndex, refSize);
				}
				return;
			}
			// A string is written as ASCII only if every char is at most 127; otherwise the whole
			// string is written as UTF-16 big-endian, and its length counts 16-bit units. For
			// example, "héllo" gives 10 bytes, length 5 and marker 0x65.
			if (node is PlistValue<string>)
			{
				string value = ((PlistValue<string>) node).GetValue();
				System.Text.Encoding encoding = System.Text.Encoding.ASCII;
				MarkerType marker = MarkerType.StringA;
				for (int l = 0; l < value.Length; l++) {
					char c = value[l];
					if (c > 127) {
				        encoding = System.Text.Encoding.BigEndianUnicode;
				        marker = MarkerType.StringU;
				        break;
					}
				}
				int byteCount = encoding.GetByteCount(value);
				int length = marker == MarkerType.StringA ? byteCount : byteCount / 2;
				stream.WriteByte((byte) (((int) marker << 4) + ((length < 15) ? length : 15)));
				if (length >= 0xF)
					WriteObject(stream, refs, new PlistValue<int>(length), refSize);
				stream.Write(encoding.GetBytes(value), 0, byteCount);
				return;
			}
			if (node is PlistValue<int>)
			{
				int value = ((PlistValue<int>) node).GetValue();
				int exponent = GetIntSizeExponent(value);
				int length = 1 << exponent;
				// For example, 300 has exponent 1 and is written as 11 01 2C. A negative value is
				// written as 8 sign-extended bytes.
				stream.WriteByte((byte) (0x10 + exponent));
				WriteBigEndian(stream, value, length);
				return;
			}
			if (node is PlistUid)
			{
				byte[] uidBytes = ((PlistUid) node).GetBytes();
				// The low nibble holds the UID length minus one, mirroring the reader.
				stream.WriteByte((byte) (0x80 + (uidBytes.Length - 1)));
				stream.Write(uidBytes, 0, uidBytes.Length);
				return;
			}
			if (node is PlistData)
			{
				byte[] bytes = ((PlistData) node).GetBytes();
				int length = bytes.Length;
				stream.WriteByte((byte) (0x40 + ((length < 15) ? length : 15)));
				if (length >= 0xF)
					WriteObject(stream, refs, new PlistValue<int>(length), refSize);
				stream.Write(bytes, 0, bytes.Length);
				return;
			}
			// Any other node type ends here, including the booleans, nulls, reals and dates that
			// ReadObject can produce.
			throw new NotImplementedException("Cannot serialise " + node.GetType().FullName);
		}

		private static void WriteBigEndian(MemoryStream stream, long value, int length)
		{
			for (int i = 0; i < length; i++)
			{
				// Most significant byte first; for example, 0x0102 with length 3 is written as 00
				// 01 02.
				stream.WriteByte((byte)(value >> (length - 1 - i) * 8));
			}
		}

		private static void WriteOffsetTable(MemoryStream stream, List<ObjectRef> refs, int offsetSize)
		{
			foreach (ObjectRef entry in refs)
			{
				WriteBigEndian(stream, entry.Offset, offsetSize);
			}
		}

		/// <summary>
		/// Writes exactly 32 bytes: six zeros, the offset width, the reference width, the object
		/// count, top object 0 and the offset-table position, in the layout Trailer reads.
		/// </summary>
		private static void WriteTrailer(MemoryStream stream, int offsetSize, int refSize, int objectCount, long offsetTableOffset)
		{
			WriteBigEndian(stream, 0L, 5);
			stream.WriteByte(0);
			stream.WriteByte((byte)offsetSize);
			stream.WriteByte((byte)refSize);
			WriteBigEndian(stream, objectCount, 8);
			WriteBigEndian(stream, 0L, 8);
			WriteBigEndian(stream, offsetTableOffset, 8);
		}
	}

	/// <summary>
	/// Holds two byte arrays and a count, fixed at construction because the setters are private;
	/// the arrays are kept by reference, not copied.
	/// </summary>
	internal sealed class KeyMaterial
	{
		#region private fields
		private byte[] firstBlock;
		private byte[] secondBlock;
		private int blockCount;
		#endregion private fields

		#region constructor(s)
		public KeyMaterial(byte[] first, byte[] second, int count)
		{
			this.SetFirstBlock(first);
			this.SetSecondBlock(second);
			this.SetBlockCount(count);
		}
		#endregion constructor(s)

		#region properties
		public byte[] GetFirstBlock() { return firstBlock; }

		private void SetFirstBlock(byte[] value) { firstBlock = value; }


		public byte[] GetSecondBlock() { return secondBlock; }

		private void SetSecondBlock(byte[] value) { secondBlock = value; }


		public int GetBlockCount() { return this.blockCount; }

		private void SetBlockCount(int value) { this.blockCount = value; }
		#endregion properties
	}
}
