using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using telbetia;

namespace Zenvatix.SimplSharp.CompanionLink
{
	/// <summary>
	/// The client object the SIMPL+ module drives: loads the settings, keeps the licence, links to the
	/// box named in Initialise, and reports status, the app list and the text field through the callbacks.
	/// </summary>
	public class CLinkSPlus
	{
		private const string Source = "CLinkSPlus";
		private const string SettingsFileName = "CompanionLink.json";
		private const string ProductSlug = "companion-link";
		private const string ProductName = "CompanionLink";

		private sealed class Settings
		{
			public string LicenceKey { get; set; } = "";
			public string OfflineKey { get; set; } = "";
			public List<AppleTvEntry> AppleTvs { get; set; }
		}

		private sealed class AppleTvEntry
		{
			public string Name { get; set; }
			public string Host { get; set; }
			public int Port { get; set; }
			public string ClientId { get; set; }
			public string ClientSeed { get; set; }
		}

		public delegate void SPlusCallback();

		public SPlusCallback UpdateClientStatus;
		public SPlusCallback UpdateAppList;
		public SPlusCallback UpdateCurrentText;

		public ushort ConfigIsLoaded;
		public ushort InTrialMode;
		public ushort LicenceKeyIsOk;
		public ushort AppleTvFound;
		public ushort AppleTvConnected;
		public ushort AppleTvVerified;
		public ushort AppleTvSessionActive;

		#region private fields
		private readonly object linkLock = new object();
		private readonly List<KeyValuePair<string, string>> apps = new List<KeyValuePair<string, string>>();
		private string appleTvName;
		private LicenceManager licence;
		private CompanionClient client;
		private byte[] textSession;
		#endregion private fields

		public CLinkSPlus() { }

		#region properties
		public ushort DebugIsOn
		{
			get { return (ushort)(Logger.Debug ? 1 : 0); }
			set { Logger.Debug = value != 0; }
		}

		public ushort GetAppListSize { get { lock (apps) return (ushort)apps.Count; } }

		public string GetCurrentText { get; private set; } = "";

		public ushort GetTextFocus { get; private set; }

		// 0-based; "" past the end.
		public string GetAppName(ushort index)
		{
			lock (apps)
				return index < apps.Count ? apps[index].Value : "";
		}
		#endregion properties

		#region start and link
		public void Initialise(string name)
		{
			lock (linkLock)
			{
				appleTvName = name;
				Close();
				Settings settings = LoadSettings();
				ConfigIsLoaded = (ushort)(settings != null ? 1 : 0);
				Report();

				AppleTvEntry entry = null;
				if (settings == null)
				{
					InTrialMode = LicenceKeyIsOk = 0;
				}
				else if (!StartLicence(settings))
				{
					Logger.f(Source, "Initialise", "The licence is not valid ({0}): no connection is opened", licence.GetStatus());
				}
				else if ((entry = Find(settings, name)) == null)
				{
					Logger.f(Source, "Initialise", "The settings hold no box named '{0}' whose host resolves", name);
				}
				AppleTvFound = (ushort)(entry != null ? 1 : 0);
				Report();
				if (entry != null)
					Connect(entry);
			}
		}

		public void ResetConnection()
		{
			if (appleTvName == null)
			{
				Logger.f(Source, "ResetConnection", "Initialise has not run");
				return;
			}
			lock (linkLock)
				Close();
			Report();
			Initialise(appleTvName);
		}

		private Settings LoadSettings()
		{
			string path = Path.Combine(Path.GetDirectoryName(typeof(CLinkSPlus).Assembly.Location), SettingsFileName);
			try
			{
				Settings settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
				if (settings == null || settings.AppleTvs == null)
					throw new JsonException("it has no AppleTvs list");
				Logger.L(Source, "Initialise", "Loaded {0}", path);
				return settings;
			}
			catch (Exception e)
			{
				Logger.f(Source, "Initialise", "The settings {0} are not loaded: {1}", path, e.Message);
				return null;
			}
		}

		// Sets up the licence from the settings; true when it lets the client work.
		private bool StartLicence(Settings settings)
		{
			if (licence != null)
				licence.Dispose();
			licence = new LicenceManager(new LicenceOptions(settings.LicenceKey, ProductSlug, ProductName, false, true));
			licence.SetChangedHandler(OnLicenceChanged);
			licence.ApplyOfflineKey(settings.OfflineKey);
			OnLicenceChanged(licence, null);
			return licence.IsValid();
		}

		private void OnLicenceChanged(object sender, LicenceChangedArgs args)
		{
			if (args != null)
				Logger.L(Source, "Licence", "{0}", args);
			InTrialMode = (ushort)(licence.IsTrialState() ? 1 : 0);
			LicenceKeyIsOk = (ushort)(licence.IsLicensed() ? 1 : 0);
			Report();
		}

		private static AppleTvEntry Find(Settings settings, string name)
		{
			foreach (AppleTvEntry entry in settings.AppleTvs)
			{
				if (entry.Name != name)
					continue;
				try
				{
					if (Dns.GetHostAddresses(entry.Host).Length > 0)
						return entry;
				}
				catch (Exception e)
				{
					Logger.f(Source, "Initialise", "The host {0} of '{1}' does not resolve: {2}", entry.Host, name, e.Message);
				}
			}
			return null;
		}

		private void Connect(AppleTvEntry entry)
		{
			string step = "connect to";
			try
			{
				Logger.L(Source, "Initialise", "Connecting to {0}:{1}", entry.Host, entry.Port);
				client = CompanionClient.Connect(entry.Host, entry.Port);
				client.Closed += OnClosed;
				client.EventReceived += OnEvent;
				AppleTvConnected = 1;
				Report();

				step = "verify";
				client.Verify(entry.ClientId, Convert.FromHexString(entry.ClientSeed));
				AppleTvVerified = 1;
				Report();

				step = "start a session with";
				client.Send("_systemInfo", new Dictionary<string, object> { { "_idsID", entry.ClientId }, { "name", ProductName }, { "model", "SIMPL+ module" } }, true);
				Dictionary<string, object> session = client.Send("_sessionStart", new Dictionary<string, object> { { "_srvT", "com.apple.tvremoteservices" }, { "_sid", (long)(uint)new Random().Next() } }, true);
				Logger.L(Source, "Initialise", "Session started, box session {0}", session.ContainsKey("_sid") ? session["_sid"] : "?");
				AppleTvSessionActive = 1;
				Report();

				step = "fetch the apps of";
				Dictionary<string, object> list = client.Send("FetchLaunchableApplicationsEvent", new Dictionary<string, object>(), true);
				lock (apps)
				{
					apps.Clear();
					foreach (KeyValuePair<string, object> app in list)
						apps.Add(new KeyValuePair<string, string>(app.Key, Convert.ToString(app.Value)));
				}
				Logger.L(Source, "Initialise", "{0} apps", list.Count);
				Invoke(UpdateAppList);
			}
			catch (Exception e)
			{
				Logger.f(Source, "Initialise", "Could not {0} '{1}': {2}", step, appleTvName, e.Message);
			}
		}

		private void OnClosed(CompanionClient closed)
		{
			if (closed != client)
				return;
			Logger.f(Source, "Link", "The link to '{0}' dropped", appleTvName);
			AppleTvConnected = AppleTvVerified = AppleTvSessionActive = 0;
			Report();
		}

		// Closes the link, if any, and clears the link flags.
		private void Close()
		{
			CompanionClient old = client;
			client = null;
			textSession = null;
			if (old != null)
				old.Dispose();
			AppleTvConnected = AppleTvVerified = AppleTvSessionActive = 0;
		}

		private void Report()
		{
			Invoke(UpdateClientStatus);
		}

		private static void Invoke(SPlusCallback callback)
		{
			if (callback != null)
				callback();
		}

		/// <summary>
		/// Sends a request (returning its _c) or an event (returning an empty dict) in the session; logs
		/// and returns null when there is no session, no valid licence, or no good answer.
		/// </summary>
		private Dictionary<string, object> Send(string name, Dictionary<string, object> content, bool request)
		{
			CompanionClient link = client;
			if (link == null || AppleTvSessionActive == 0)
			{
				Logger.f(Source, name, "No session with the box: nothing is sent");
				return null;
			}
			if (!licence.IsValid())
			{
				Logger.f(Source, name, "The licence is not valid: nothing is sent");
				return null;
			}
			try
			{
				return link.Send(name, content, request);
			}
			catch (Exception e)
			{
				Logger.f(Source, name, e.Message);
				return null;
			}
		}
		#endregion start and link

		#region keys
		public void Up(ushort state) { Press(1, state); }
		public void Down(ushort state) { Press(2, state); }
		public void Left(ushort state) { Press(3, state); }
		public void Right(ushort state) { Press(4, state); }
		public void Menu(ushort state) { Press(5, state); }
		public void Select(ushort state) { Press(6, state); }
		public void Tv(ushort state) { Press(7, state); }
		public void Screensaver(ushort state) { Press(11, state); }
		public void Sleep(ushort state) { Press(12, state); }
		public void Wake(ushort state) { Press(13, state); }
		public void PlayPause(ushort state) { Press(14, state); }

		// Button down (_hBtS 1) for a state of 1, button up (2) for 0.
		private void Press(int command, ushort state)
		{
			Send("_hidC", new Dictionary<string, object> { { "_hBtS", state != 0 ? 1 : 2 }, { "_hidC", command } }, true);
		}
		#endregion keys

		#region apps
		public void LaunchAppByName(string name)
		{
			string bundleId = null;
			lock (apps)
			{
				foreach (KeyValuePair<string, string> app in apps)
				{
					if (app.Value == name)
					{
						bundleId = app.Key;
						break;
					}
				}
			}
			if (bundleId == null)
			{
				Logger.f(Source, "LaunchAppByName", "No app named '{0}' in the list: nothing is sent", name);
				return;
			}
			Send("_launchApp", new Dictionary<string, object> { { "_bundleID", bundleId } }, true);
		}
		#endregion apps

		#region text
		public void GetInputText()
		{
			if (Send("_tiStop", new Dictionary<string, object>(), true) == null)
				return;
			Dictionary<string, object> answer = Send("_tiStart", new Dictionary<string, object>(), true);
			if (answer != null)
				SetText(answer);
		}

		// Makes the box's text field hold text: clears it, then inserts text when there is any.
		public void TextEntry(string text)
		{
			if (textSession == null)
				GetInputText();
			byte[] session = textSession;
			if (session == null)
			{
				Logger.f(Source, "TextEntry", "No text field is up: nothing is sent");
				return;
			}
			if (Send("_tiC", TextOperation(session, null), false) == null)
				return;
			if (text.Length > 0 && Send("_tiC", TextOperation(session, text), false) == null)
				return;
			GetCurrentText = text;
			Invoke(UpdateCurrentText);
		}

		private void OnEvent(string name, Dictionary<string, object> content)
		{
			if (name == "_tiStarted" || name == "_tiStopped")
				SetText(content);
		}

		// From a _tiStart answer or a _tiStarted / _tiStopped event: a _tiD means a text field is up.
		private void SetText(Dictionary<string, object> content)
		{
			object data;
			byte[] session = null;
			string text = "";
			if (content.TryGetValue("_tiD", out data))
			{
				PropertyList archive = BinaryPlist.ReadPlist((byte[])data);
				PlistData uuid = KeyedArchive.Follow(archive, "sessionUUID") as PlistData;
				PlistValue<string> before = KeyedArchive.Follow(archive, "documentState", "docSt", "contextBeforeInput") as PlistValue<string>;
				session = uuid != null ? uuid.GetBytes() : null;
				text = before != null ? before.GetValue() : "";
			}
			textSession = session;
			GetCurrentText = text;
			GetTextFocus = (ushort)(data != null ? 1 : 0);
			Logger.L(Source, "Text", "Text field {0}, text '{1}'", data != null ? "up" : "down", text);
			Invoke(UpdateCurrentText);
		}

		// A _tiC: clears the field (text null) or inserts text, in the text session.
		private static Dictionary<string, object> TextOperation(byte[] session, string text)
		{
			var archive = new KeyedArchive();
			var output = new PlistDictionary();
			if (text != null)
				output["insertionText"] = archive.Add(new PlistValue<string>(text));
			var uuid = new PlistDictionary();
			uuid["NS.uuidbytes"] = new PlistData(session, 0, session.Length);
			var operations = new PlistDictionary();
			operations["keyboardOutput"] = archive.Add(output, "TIKeyboardOutput");
			operations["targetSessionUUID"] = archive.Add(uuid, "NSUUID");
			if (text == null)
				operations["textToAssert"] = archive.Add(new PlistValue<string>(""));
			var top = new PlistDictionary();
			top["textOperations"] = archive.Add(operations, "RTITextOperations");
			return new Dictionary<string, object> { { "_tiV", 1 }, { "_tiD", archive.Write("RTIKeyedArchiver", top) } };
		}
		#endregion text
	}
}
