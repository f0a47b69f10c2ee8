using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace telbetia
{
	/// <summary>
	/// One Companion-link connection, either end: frames through FrameCodec; once the keys are set,
	/// E_OPACK messages sealed with ChaCha20-Poly1305, a nonce counter a direction and the frame header
	/// as additional data.
	/// </summary>
	internal sealed class CompanionConnection : IDisposable
	{
		#region private fields
		private readonly string name;
		private readonly TcpClient tcp;
		private readonly NetworkStream stream;
		private readonly FrameCodec codec = new FrameCodec();
		private readonly object sendLock = new object();
		private byte[] sendKey;
		private byte[] receiveKey;
		private ulong sendCounter;
		private ulong receiveCounter;
		#endregion private fields

		/// <summary>The payload of each frame that is not a sealed message (pair-verify).</summary>
		public event Action<FrameCodec.FrameType, byte[]> FrameReceived;
		public event Action<Dictionary<string, object>> MessageReceived;
		public event Action Closed;

		public CompanionConnection(string name, TcpClient tcp)
		{
			this.name = name;
			this.tcp = tcp;
			this.stream = tcp.GetStream();
			codec.SetFrameHandler(OnFrame);
		}

		public void Start()
		{
			new Thread(Receive) { IsBackground = true }.Start();
		}

		#region key helpers
		public static byte[] DeriveKey(byte[] secret, string salt, string info)
		{
			return HKDF.DeriveKey(HashAlgorithmName.SHA512, secret, 32, Encoding.ASCII.GetBytes(salt), Encoding.ASCII.GetBytes(info));
		}

		public static byte[] PairVerifyKey(byte[] secret)
		{
			return DeriveKey(secret, "Pair-Verify-Encrypt-Salt", "Pair-Verify-Encrypt-Info");
		}

		/// <summary>
		/// The sealed part of M2 (box) and M3 (client): this end's identifier and its Ed25519 signature,
		/// under the key of its seed, over its own X25519 key, its identifier and the peer's X25519 key.
		/// </summary>
		public static byte[] SealIdentity(byte[] key, string label, byte[] seed, byte[] id, byte[] ownKey, byte[] peerKey)
		{
			byte[] signingKey = ByteArrayHelper.Concat(seed, CurveKeys.ComputePublicKey(seed));
			byte[] signature = CurveKeys.Sign(ByteArrayHelper.Concat(ByteArrayHelper.Concat(ownKey, id), peerKey), signingKey);
			return AeadCipher.Seal(key, null, Tlv8.Encode((Tlv8.Identifier, id), (Tlv8.Signature, signature)), Nonce(label));
		}

		// Four zero bytes, then the label ("PV-Msg02") or the counter, little-endian.
		public static byte[] Nonce(string label)
		{
			return ByteArrayHelper.Concat(new byte[4], Encoding.ASCII.GetBytes(label));
		}

		private static byte[] Nonce(ulong counter)
		{
			return ByteArrayHelper.Concat(new byte[4], BitConverter.GetBytes(counter));
		}

		/// <summary>After pair-verify: seals what is sent and opens what is received, counters from 0.</summary>
		public void SetKeys(byte[] secret, string sendInfo, string receiveInfo)
		{
			lock (sendLock)
			{
				sendKey = DeriveKey(secret, "", sendInfo);
				receiveKey = DeriveKey(secret, "", receiveInfo);
				sendCounter = 0;
				receiveCounter = 0;
			}
		}
		#endregion key helpers

		#region sending
		// A pair-verify frame: an OPACK dict whose _pd is the TLV8.
		public void SendPairVerify(FrameCodec.FrameType type, byte[] tlv, bool first)
		{
			var payload = new Dictionary<string, object> { { "_pd", tlv } };
			if (first)
				payload["_auTy"] = 4;
			Logger.L(name, "Send", "{0} {1}", type, Describe(payload));
			Write(FrameCodec.Encode(type, OpackSerializer.Encode(payload)));
		}

		public void Send(Dictionary<string, object> message)
		{
			byte[] plain = OpackSerializer.Encode(message);
			byte[] frame = FrameCodec.Encode(FrameCodec.FrameType.E_OPACK, new byte[plain.Length + 16]);
			lock (sendLock)
			{
				Logger.L(name, "Send", Describe(message));
				byte[] sealedData = AeadCipher.Seal(sendKey, ByteArrayHelper.Slice(frame, 0, 4), plain, Nonce(sendCounter++));
				Array.Copy(sealedData, 0, frame, 4, sealedData.Length);
				Write(frame);
			}
		}

		private void Write(byte[] frame)
		{
			lock (sendLock)
			{
				stream.Write(frame, 0, frame.Length);
			}
		}
		#endregion sending

		#region receiving
		private void Receive()
		{
			var buffer = new byte[4096];
			try
			{
				int count;
				while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
					codec.Feed(buffer, count);
			}
			catch (Exception e)
			{
				if (tcp.Connected)
					Logger.f(name, "Receive", "The link failed: {0}", e.Message);
			}
			Dispose();
			if (Closed != null)
				Closed();
		}

		private void OnFrame(byte[] frame)
		{
			FrameCodec.FrameType type = FrameCodec.GetFrameType(frame);
			byte[] payload = FrameCodec.GetPayload(frame);
			if (type == FrameCodec.FrameType.E_OPACK && receiveKey != null)
			{
				byte[] plain = AeadCipher.Open(receiveKey, ByteArrayHelper.Slice(frame, 0, 4), payload, Nonce(receiveCounter++));
				var message = (Dictionary<string, object>)OpackSerializer.Decode(plain);
				Logger.L(name, "Receive", Describe(message));
				if (MessageReceived != null)
					MessageReceived(message);
			}
			else
			{
				Logger.L(name, "Receive", "{0} frame of {1} bytes", type, payload.Length);
				if (FrameReceived != null)
					FrameReceived(type, payload);
			}
		}
		#endregion receiving

		public static string Describe(object message)
		{
			return JsonConvert.SerializeObject(message);
		}

		public void Dispose()
		{
			tcp.Close();
		}
	}
}
