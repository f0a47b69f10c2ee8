/*
 * Splits a byte stream into frames with a 4-byte header: one type byte, then a 24-bit big-endian
 * payload length. Feed keeps state between calls, so a header or body split across reads is
 * reassembled. Each complete frame, header included, goes to the frame handler. The static helpers
 * build and inspect single frames.
 */
using System;
using Crestron.SimplSharp;

namespace telbetia
{
	internal sealed class FrameCodec
	{
		/**
		 * Peer authentication message types.
		 */
		internal enum FrameType
		{
			Unknown = 0,
			NoOp = 1,

			PS_Start = 3,
			PS_Next = 4,
			PV_Start = 5,
			PV_Next = 6,

			U_OPACK = 7,
			E_OPACK = 8,
			P_OPACK = 9,

			PA_Req = 0x0A,
			PA_Rsp = 0x0B,

			SessionStartRequest = 0x10,    // 16
			SessionStartResponse = 0x11,   // 17
			SessionData = 0x12,            // 18

			FamilyIdentityRequest = 0x20,  // 32
			FamilyIdentityResponse = 0x21, // 33
			FamilyIdentityUpdate = 0x22    // 34
		}

		#region private fields
		/// <summary>
		/// Starts as Header, the enum's default value.
		/// </summary>
		ReceiveState state;
		byte[] frame;
		private byte[] pendingHeader;
		private int received;
		private Action<byte[]> frameHandler;
		#endregion private fields

		public FrameCodec() { }

		#region properties
		public Action<byte[]> GetFrameHandler() { return this.frameHandler; }
		public void SetFrameHandler(Action<byte[]> handler) { this.frameHandler = handler; }
		#endregion properties

		#region Methods

		/// <summary>
		/// Consumes the first count bytes of data. The handler must be set before a complete frame
		/// arrives, because invoking a null delegate throws NullReferenceException.
		/// </summary>
		public void Feed(byte[] data, int count)
		{
			if (pendingHeader != null)
			{
				// A header split over two feeds: its first bytes go in front of this feed.
				data = ByteArrayHelper.Concat(pendingHeader, ByteArrayHelper.Slice(data, 0, count));
				count = data.Length;
				pendingHeader = null;
			}
			int offset = 0;
			while (offset < count)
			{
				switch (state)
				{
					case ReceiveState.Header:
						if (count - offset < 4)
						{
							// Fewer than four bytes cannot hold a header, so they are kept and put
							// in front of the next feed.
							pendingHeader = ByteArrayHelper.Slice(data, offset, count - offset);
							return;
						}
						int length = ReadLength(data, offset); // payload length
						// A new array per frame, so the handler may keep the one it receives. For
						// example, header 12 00 01 00 means 256 payload bytes and a 260-byte
						// frame.
						frame = new byte[length + 4];
						if (length + 4 <= count - offset)
						{
							Array.Copy(data, offset, frame, 0, length + 4);
							GetFrameHandler().Invoke(frame);
							offset += length + 4;
							// The whole frame was in this buffer, so the loop goes on to parse any
							// further frame that follows it.
							continue;
						} else
						{
							// Records how much of the frame arrived; Body state fills in the rest
							// on later feeds.
							this.received = count - offset;
							Array.Copy(data, offset, frame, 0, this.received);
							state = ReceiveState.Body;
							return;
						}
					case ReceiveState.Body:
						int remaining = frame.Length - this.received;
						int available = count - offset;
						if (available >= remaining)
						{
							// Only the missing bytes are copied, so anything after the frame's end
							// stays for the next header.
							Array.Copy(data, offset, frame, this.received, remaining);
							offset += remaining;
							GetFrameHandler().Invoke(frame);
							state = ReceiveState.Header;
						} else
						{
							Array.Copy(data, offset, frame, this.received, available);
							this.received += available;
							return;
						}
						break;
					default: break;
				}
			}
		}
		#endregion Methods

		#region CLHeader static helpers
		// Create Companion Link Header
		public static byte[] Encode(FrameType type, byte[] payload)
		{
			int length = payload.Length;
			var result = new byte[length + 4];
			result[0] = (byte)type;
			result[1] = (byte)(length >> 16);
			result[2] = (byte)(length >> 8);
			result[3] = (byte)length;
			Array.Copy(payload, 0, result, 4, length);
			return result;
		}

		// Predicates
		public static FrameType GetFrameType(byte[] data)
		{
			if (data.Length < 1)
				throw new ArgumentException("Companion Link header type is missing");
			return (FrameType)data[0];
		}

		public static int ReadLength(byte[] data, int offset)
		{
			if ((data.Length - offset) < 4)
				throw new ArgumentException("Companion Link header length is too short");
			// Skips the type byte at offset and combines the next three bytes.
			return (data[offset+1] << 16) + (data[offset+2] << 8) + data[offset+3];
		}

		/// <summary>
		/// Strips the header; any bytes past the declared length are ignored.
		/// </summary>
		public static byte[] GetPayload(byte[] data)
		{
			int length = ReadLength(data, 0);
			if ((data.Length - 4) < length)
				throw new ArgumentException("Companion Link data length is shorter than the header length");
			var payload = new byte[length];
			Array.Copy(data, 4, payload, 0, length);
			return payload;
		}

		/// <summary>
		/// Copies the first frame, header included, out of a buffer that may hold more data after
		/// it.
		/// </summary>
		public static byte[] ExtractFrame(byte[] data)
		{
			if (data.Length < 4) throw new ArgumentException("Companion Link header length is too short");

			int length = ((data[1] << 16) + (data[2] << 8) + data[3]) + 4;
			if (data.Length < length) throw new ArgumentException("Companion Link data length is shorter than the header length");


			var result = new byte[length];
			Array.Copy(data, result, length);
			return result;
		}
		#endregion CLHeader static helpers

		private enum ReceiveState
		{
			Header,
			Body
		}
	}
}
