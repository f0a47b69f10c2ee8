// Stand-in for the streaming box: the box's end of the Companion link, built on the library's own
// codecs. It runs pair-verify against its paired client's key, answers the requests the client sends,
// keeps an app list and one text field, and prints each message it gets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Org.BouncyCastle.Math.EC.Rfc7748;
using Org.BouncyCastle.Math.EC.Rfc8032;
using Org.BouncyCastle.Security;
using telbetia;

namespace AppleTv
{
	public sealed class BoxSettings
	{
		public string Name { get; set; }
		public int Port { get; set; }
		public string Identifier { get; set; }
		public string Seed { get; set; }
		public string ClientId { get; set; }
		public string ClientPublicKey { get; set; }
		public Dictionary<string, string> Apps { get; set; }
		public bool KeyboardUp { get; set; }
		public string Text { get; set; }

		public static BoxSettings Load(string path)
		{
			return JsonConvert.DeserializeObject<BoxSettings>(File.ReadAllText(path));
		}
	}

	public sealed class BoxServer : IDisposable
	{
		private static readonly string[] Buttons = { "", "Up", "Down", "Left", "Right", "Menu", "Select", "Home", "", "", "", "Screensaver", "Sleep", "Wake", "PlayPause" };

		private readonly BoxSettings settings;
		private readonly Action<string> print;
		private readonly List<CompanionConnection> sessions = new List<CompanionConnection>();
		private readonly object sync = new object();
		private TcpListener listener;
		private byte[] textSession = RandomNumberGenerator.GetBytes(16);

		public BoxServer(BoxSettings settings, Action<string> print)
		{
			this.settings = settings;
			this.print = print;
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		/// <summary>The text in the box's text field.</summary>
		public string Text { get { lock (sync) return settings.Text; } }

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		private void Accept()
		{
			try
			{
				while (true)
					new Session(this, listener.AcceptTcpClient());
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>Raises or drops the text field, and tells each verified client with _tiStarted or _tiStopped.</summary>
		public void SetKeyboard(bool up)
		{
			Dictionary<string, object> content;
			lock (sync)
			{
				settings.KeyboardUp = up;
				textSession = RandomNumberGenerator.GetBytes(16);
				content = TextState();
			}
			print("Keyboard " + (up ? "on" : "off"));
			foreach (CompanionConnection session in Sessions())
				session.Send(new Dictionary<string, object> { { "_i", up ? "_tiStarted" : "_tiStopped" }, { "_t", 1 }, { "_c", content } });
		}

		private CompanionConnection[] Sessions()
		{
			lock (sessions)
				return sessions.ToArray();
		}

		// The _tiStart answer: while the field is up, a keyed archive with the session UUID and the text.
		private Dictionary<string, object> TextState()
		{
			var content = new Dictionary<string, object>();
			if (!settings.KeyboardUp)
				return content;
			var archive = new KeyedArchive();
			var docSt = new PlistDictionary();
			if (settings.Text.Length > 0)
				docSt["contextBeforeInput"] = archive.Add(new PlistValue<string>(settings.Text));
			var state = new PlistDictionary();
			state["docSt"] = archive.Add(docSt, "TIDocumentState");
			var top = new PlistDictionary();
			top["sessionUUID"] = archive.Add(new PlistData(textSession, 0, textSession.Length));
			top["documentState"] = archive.Add(state, "RTIDocumentState");
			content["_tiD"] = archive.Write("NSKeyedArchiver", top);
			return content;
		}

		// A _tiC: textToAssert replaces the text, then insertionText is added to it.
		private void ApplyText(Dictionary<string, object> content)
		{
			PropertyList archive = BinaryPlist.ReadPlist((byte[])content["_tiD"]);
			var assert = KeyedArchive.Follow(archive, "textOperations", "textToAssert") as PlistValue<string>;
			var insert = KeyedArchive.Follow(archive, "textOperations", "keyboardOutput", "insertionText") as PlistValue<string>;
			lock (sync)
			{
				if (assert != null)
					settings.Text = assert.GetValue();
				if (insert != null)
					settings.Text += insert.GetValue();
				print("Text: '" + settings.Text + "'");
			}
		}

		private Dictionary<string, object> Answer(string name, Dictionary<string, object> content)
		{
			switch (name)
			{
				case "_systemInfo":
					return new Dictionary<string, object> { { "name", settings.Name }, { "_idsID", settings.Identifier } };
				case "_sessionStart":
					return new Dictionary<string, object> { { "_sid", (long)(uint)new Random().Next() } };
				case "FetchLaunchableApplicationsEvent":
					return settings.Apps.ToDictionary(app => app.Key, app => (object)app.Value);
				case "_launchApp":
					print("Launch " + content["_bundleID"]);
					return new Dictionary<string, object>();
				case "_hidC":
					int code = Convert.ToInt32(content["_hidC"]);
					print((code < Buttons.Length ? Buttons[code] : "Button " + code) + (Convert.ToInt32(content["_hBtS"]) == 1 ? " down" : " up"));
					return new Dictionary<string, object>();
				case "_tiStart":
					lock (sync)
						return TextState();
				case "_tiStop":
					return new Dictionary<string, object>();
				default:
					return null;
			}
		}

		public void Dispose()
		{
			listener.Stop();
			foreach (CompanionConnection session in Sessions())
				session.Dispose();
		}

		/// <summary>One client's connection: pair-verify, then its messages.</summary>
		private sealed class Session
		{
			private readonly BoxServer box;
			private readonly CompanionConnection connection;
			private readonly byte[] privateKey = new byte[32];
			private readonly byte[] publicKey = new byte[32];
			private byte[] clientKey;
			private byte[] secret;
			private byte[] key;

			public Session(BoxServer box, TcpClient tcp)
			{
				this.box = box;
				connection = new CompanionConnection("Box", tcp);
				connection.FrameReceived += OnPairVerify;
				connection.MessageReceived += OnMessage;
				connection.Closed += () => { lock (box.sessions) box.sessions.Remove(connection); };
				connection.Start();
			}

			private void OnPairVerify(FrameCodec.FrameType type, byte[] payload)
			{
				var request = (Dictionary<string, object>)OpackSerializer.Decode(payload);
				Dictionary<byte, byte[]> tlv = Tlv8.Decode((byte[])request["_pd"]);
				byte[] id = Encoding.UTF8.GetBytes(box.settings.Identifier);
				if (tlv[Tlv8.SeqNo][0] == 1)
				{
					clientKey = tlv[Tlv8.PublicKey];
					X25519.GeneratePrivateKey(new SecureRandom(), privateKey);
					X25519.GeneratePublicKey(privateKey, 0, publicKey, 0);
					secret = new byte[32];
					X25519.CalculateAgreement(privateKey, 0, clientKey, 0, secret, 0);
					key = CompanionConnection.PairVerifyKey(secret);
					byte[] encrypted = CompanionConnection.SealIdentity(key, "PV-Msg02", Convert.FromHexString(box.settings.Seed), id, publicKey, clientKey);
					connection.SendPairVerify(FrameCodec.FrameType.PV_Next, Tlv8.Encode((Tlv8.SeqNo, new byte[] { 2 }), (Tlv8.PublicKey, publicKey), (Tlv8.EncryptedData, encrypted)), false);
					return;
				}

				Dictionary<byte, byte[]> inner = Tlv8.Decode(AeadCipher.Open(key, null, tlv[Tlv8.EncryptedData], CompanionConnection.Nonce("PV-Msg03")));
				byte[] clientId = inner[Tlv8.Identifier];
				byte[] signed = ByteArrayHelper.Concat(ByteArrayHelper.Concat(clientKey, clientId), publicKey);
				bool paired = Encoding.UTF8.GetString(clientId) == box.settings.ClientId
					&& Ed25519.Verify(inner[Tlv8.Signature], 0, Convert.FromHexString(box.settings.ClientPublicKey), 0, signed, 0, signed.Length);
				if (!paired)
				{
					box.print("Pair-verify refused: '" + Encoding.UTF8.GetString(clientId) + "' is not the paired client");
					connection.SendPairVerify(FrameCodec.FrameType.PV_Next, Tlv8.Encode((Tlv8.SeqNo, new byte[] { 4 }), (Tlv8.Error, new byte[] { 2 })), false);
					return;
				}
				connection.SendPairVerify(FrameCodec.FrameType.PV_Next, Tlv8.Encode((Tlv8.SeqNo, new byte[] { 4 })), false);
				connection.SetKeys(secret, "ServerEncrypt-main", "ClientEncrypt-main");
				lock (box.sessions)
					box.sessions.Add(connection);
				box.print("Pair-verify: client verified");
			}

			private void OnMessage(Dictionary<string, object> message)
			{
				string name = Convert.ToString(message["_i"]);
				var content = message.ContainsKey("_c") ? message["_c"] as Dictionary<string, object> : null;
				box.print("Received " + CompanionConnection.Describe(message));
				if (name == "_tiC")
				{
					box.ApplyText(content);
					return;
				}
				if (Convert.ToInt32(message["_t"]) != 2)
					return;
				Dictionary<string, object> answer = box.Answer(name, content);
				var response = new Dictionary<string, object> { { "_i", name }, { "_t", 3 }, { "_x", message["_x"] } };
				if (answer == null)
					response["_em"] = "Unknown request " + name;
				else
					response["_c"] = answer;
				connection.Send(response);
			}
		}
	}
}
