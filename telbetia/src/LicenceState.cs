using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace telbetia
{
	/// <summary>
	/// What LicenceManager sets and reads. With no accepted key the product runs in trial for TrialDays
	/// from its first start on this machine; the trial's end is kept in a file beside the settings, so
	/// that a restart does not renew it. No licence server is reached from here, so a licence key is
	/// never validated online.
	/// </summary>
	internal sealed class LicenceState
	{
		private const int TrialDays = 30;
		private const long SecondsPerDay = 86400;
		private const string TrialFileName = "CompanionLink.trial.json";

		#region private fields
		private static readonly object sync = new object();
		private static LicenceState instance;
		private static string licenceKey = "";
		private static string productSlug = "";
		private static string productName = "";
		private static bool graceChecked;

		private EventHandler<LicenceChangedArgs> changed;
		private EventHandler validated;
		private LicenceStatus status = LicenceStatus.Trial;
		private bool trial;
		private int daysRemaining;
		private string acceptedKey;
		#endregion private fields

		/// <summary>Whether the trial's end is written to its file.</summary>
		public static bool dx;

		#region static properties
		public static void R(string value) { licenceKey = value ?? ""; }
		public static string R() { return licenceKey; }
		public static void f(string value) { productSlug = value ?? ""; }
		public static string io() { return productSlug; }
		public static void L(string value) { productName = value ?? ""; }
		public static string L() { return productName; }
		public static void jp(bool value) { graceChecked = value; }
		public static bool ix() { return graceChecked; }

		// A key as typed: spaces and case do not count.
		public static string jc(string key) { return key.Trim().ToUpperInvariant(); }

		public static LicenceState iu()
		{
			lock (sync)
			{
				return instance ?? (instance = new LicenceState());
			}
		}
		#endregion static properties

		#region properties
		public void f(EventHandler<LicenceChangedArgs> handler) { changed = handler; }
		public EventHandler<LicenceChangedArgs> iy() { return changed; }
		public void R(EventHandler handler) { validated = handler; }
		public EventHandler jh() { return validated; }

		public LicenceStatus f() { return status; }
		public int iq() { return daysRemaining; }
		public bool jt() { return trial; }

		// This machine's MAC address.
		public string ip()
		{
			PhysicalAddress address = NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(n => n.GetPhysicalAddress())
				.FirstOrDefault(a => a.GetAddressBytes().Length == 6);
			return address == null ? "" : string.Join(":", address.GetAddressBytes().Select(b => b.ToString("x2")));
		}
		#endregion properties

		#region methods
		/// <summary>
		/// Validates: reads the trial's end (a first start begins the trial), sets the trial state and
		/// status from it, and tells whether a key is accepted: with no licence server, only an offline key can be.
		/// </summary>
		public bool jr()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			string path = Path.Combine(Path.GetDirectoryName(typeof(LicenceState).Assembly.Location), TrialFileName);
			ValidityInfo info;
			if (File.Exists(path))
			{
				try { info = JsonConvert.DeserializeObject<ValidityInfo>(File.ReadAllText(path)); }
				catch (JsonException) { info = null; }
				if (info == null || info.ValidTo == null)
				{
					Logger.f(io(), "Validate", "The trial file {0} is unreadable; the trial is taken as ended", path);
					info = new ValidityInfo { ValidTo = 0 };
				}
			}
			else
			{
				info = new ValidityInfo { ValidTo = now + TrialDays * SecondsPerDay };
				if (dx)
					File.WriteAllText(path, JsonConvert.SerializeObject(info));
			}

			long left = info.ValidTo.Value - now;
			trial = left > 0;
			daysRemaining = trial ? (int)((left + SecondsPerDay - 1) / SecondsPerDay) : 0;
			status = trial ? LicenceStatus.Trial : LicenceStatus.LicenceExpired;
			if (licenceKey.Length > 0)
				Logger.f(io(), "Validate", "No licence server can be reached; the licence key is not validated");

			if (changed != null)
				changed.Invoke(this, new LicenceChangedArgs());
			return acceptedKey != null;
		}

		// Ends the trial for an accepted key.
		public void K()
		{
			trial = false;
		}

		// Keeps the accepted key.
		public void jn(string key)
		{
			acceptedKey = key;
			status = LicenceStatus.Licensed;
		}

		// Forgets the accepted key after a wrong one.
		public void v()
		{
			acceptedKey = null;
		}

		// Drops this state; the next iu() starts anew.
		public void C()
		{
			lock (sync)
			{
				if (instance == this)
					instance = null;
			}
		}
		#endregion methods
	}
}
