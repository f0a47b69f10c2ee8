using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Math.EC.Rfc7748;
using Org.BouncyCastle.Security;

namespace telbetia
{
	/// <summary>
	/// The client end of the link: connects, runs pair-verify with this client's identity, then sends
	/// requests (their responses matched by _x) and events, and hands on the box's events.
	/// </summary>
	internal sealed class CompanionClient : IDisposable
	{
		private const string Source = "CompanionClient";
		private const int TimeoutMs = 5000;

		#region private fields
		private readonly CompanionConnection connection;
		private readonly BlockingCollection<Dictionary<byte, byte[]>> pairVerify = new BlockingCollection<Dictionary<byte, byte[]>>();
		private readonly Dictionary<long, TaskCompletionSource<Dictionary<string, object>>> pending = new Dictionary<long, TaskCompletionSource<Dictionary<string, object>>>();
		private int transaction;
		#endregion private fields

		/// <summary>An event from the box: its _i and its _c.</summary>
		public event Action<string, Dictionary<string, object>> EventReceived;
		public event Action<CompanionClient> Closed;

		private CompanionClient(TcpClient tcp)
		{
			connection = new CompanionConnection(Source, tcp);
			connection.FrameReceived += OnPairVerify;
			connection.MessageReceived += OnMessage;
			connection.Closed += () =>
			{
				pairVerify.CompleteAdding();
				if (Closed != null)
					Closed(this);
			};
			connection.Start();
		}

		public static CompanionClient Connect(string host, int port)
		{
			var tcp = new TcpClient();
			try
			{
				tcp.ConnectAsync(host, port, new CancellationTokenSource(TimeoutMs).Token).AsTask().GetAwaiter().GetResult();
			}
			catch (OperationCanceledException)
			{
				tcp.Close();
				throw new TimeoutException("No answer from " + host + ":" + port);
			}
			return new CompanionClient(tcp);
		}

		/// <summary>
		/// Pair-verify; throws when the box refuses or does not answer. The box's signature is not checked:
		/// the settings hold no key of the box.
		/// </summary>
		public void Verify(string clientId, byte[] seed)
		{
			var privateKey = new byte[32];
			var publicKey = new byte[32];
			X25519.GeneratePrivateKey(new SecureRandom(), privateKey);
			X25519.GeneratePublicKey(privateKey, 0, publicKey, 0);
			connection.SendPairVerify(FrameCodec.FrameType.PV_Start, Tlv8.Encode((Tlv8.SeqNo, new byte[] { 1 }), (Tlv8.PublicKey, publicKey)), true);

			Dictionary<byte, byte[]> m2 = NextPairVerify();
			byte[] boxKey = m2[Tlv8.PublicKey];
			var secret = new byte[32];
			X25519.CalculateAgreement(privateKey, 0, boxKey, 0, secret, 0);
			byte[] key = CompanionConnection.PairVerifyKey(secret);
			AeadCipher.Open(key, null, m2[Tlv8.EncryptedData], CompanionConnection.Nonce("PV-Msg02"));

			byte[] encrypted = CompanionConnection.SealIdentity(key, "PV-Msg03", seed, Encoding.UTF8.GetBytes(clientId), publicKey, boxKey);
			connection.SendPairVerify(FrameCodec.FrameType.PV_Next, Tlv8.Encode((Tlv8.SeqNo, new byte[] { 3 }), (Tlv8.EncryptedData, encrypted)), false);

			NextPairVerify();
			connection.SetKeys(secret, "ClientEncrypt-main", "ServerEncrypt-main");
		}

		private Dictionary<byte, byte[]> NextPairVerify()
		{
			Dictionary<byte, byte[]> answer;
			if (!pairVerify.TryTake(out answer, TimeoutMs))
				throw new TimeoutException("Pair-verify was not answered");
			if (answer.ContainsKey(Tlv8.Error))
				throw new InvalidOperationException("The box refused pair-verify, error " + answer[Tlv8.Error][0]);
			return answer;
		}

		private void OnPairVerify(FrameCodec.FrameType type, byte[] payload)
		{
			var message = OpackSerializer.Decode(payload) as Dictionary<string, object>;
			object tlv;
			if (message != null && message.TryGetValue("_pd", out tlv))
				pairVerify.Add(Tlv8.Decode((byte[])tlv));
		}

		/// <summary>
		/// Sends a request and returns the _c of its response, or sends an event and returns an empty dict.
		/// Throws on no answer or an _em.
		/// </summary>
		public Dictionary<string, object> Send(string name, Dictionary<string, object> content, bool request)
		{
			long id = Interlocked.Increment(ref transaction);
			var message = new Dictionary<string, object> { { "_i", name }, { "_t", request ? 2 : 1 }, { "_x", id }, { "_c", content } };
			if (!request)
			{
				connection.Send(message);
				return new Dictionary<string, object>();
			}

			var answer = new TaskCompletionSource<Dictionary<string, object>>();
			lock (pending)
				pending[id] = answer;
			connection.Send(message);
			bool answered = answer.Task.Wait(TimeoutMs);
			lock (pending)
				pending.Remove(id);
			if (!answered)
				throw new TimeoutException(name + " was not answered");

			object value;
			if (answer.Task.Result.TryGetValue("_em", out value))
				throw new InvalidOperationException(name + " failed: " + value);
			return answer.Task.Result.TryGetValue("_c", out value) && value is Dictionary<string, object> ? (Dictionary<string, object>)value : new Dictionary<string, object>();
		}

		private void OnMessage(Dictionary<string, object> message)
		{
			object type, value;
			message.TryGetValue("_t", out type);
			if (Convert.ToInt32(type) == 3 && message.TryGetValue("_x", out value))
			{
				TaskCompletionSource<Dictionary<string, object>> answer;
				lock (pending)
					pending.TryGetValue(Convert.ToInt64(value), out answer);
				if (answer != null)
					answer.TrySetResult(message);
			}
			else if (Convert.ToInt32(type) == 1 && EventReceived != null)
			{
				message.TryGetValue("_c", out value);
				EventReceived(Convert.ToString(message["_i"]), value as Dictionary<string, object> ?? new Dictionary<string, object>());
			}
		}

		public void Dispose()
		{
			connection.Dispose();
		}
	}
}
