/*
 * Tracks whether the product is licensed and keeps a local flag in step with LicenceState. The
 * constructor passes the key and product details to LicenceState's static methods, subscribes to
 * two of its events, then seeds the flag. Either a flag change or an event from LicenceState
 * reaches subscribers through RaiseStateChanged. ApplyOfflineKey checks a hand-entered key against
 * a code derived from an MD5 hash. Dispose removes both subscriptions.
 */
using System;
using System.Linq;
using System.Text;
using Crestron.SimplSharp.Cryptography;

namespace telbetia
{
	internal sealed class LicenceManager : IDisposable
	{
		#region private fields
		private bool licensed;
		private EventHandler<LicenceChangedArgs> changedHandler;
		private int graceCount;
		#endregion private fields

		#region constructor(s)
		/// <summary>
		/// Passes the options' values through to the main constructor in order.
		/// </summary>
		public LicenceManager(LicenceOptions options) : this(options.f(), options.R(), options.L(), options.hp(), options.hq()) { }

		public LicenceManager(string licenceKey, string productSlug, string productName, bool flag, bool persist)
		{
			LicenceState.R(licenceKey);
			LicenceState.f(productSlug);
			LicenceState.L(productName);
			LicenceState.jp(flag);
			LicenceState.dx = persist;

			// Track licence state events
			LicenceState state = LicenceState.iu();
			// The handler is added by reading the current delegate from iy(), combining it with
			// this handler and storing the result back with f.
			state.f(state.iy() + new EventHandler<LicenceChangedArgs>(OnLicenceStateChanged));

			// Track validation events
			LicenceState validation = LicenceState.iu();
			validation.R(validation.jh() + new EventHandler(OnValidationCompleted));

			// Perform validation
			SetLicensed(LicenceState.iu().jr());
		}
		#endregion constructor(s)

		#region properties
		public EventHandler<LicenceChangedArgs> GetChangedHandler() { return this.changedHandler; }

		public void SetChangedHandler(EventHandler<LicenceChangedArgs> handler) { this.changedHandler = handler; }


		public bool IsLicensed() { return this.licensed; }
		
		/// <summary>
		/// Raises the event only when the value actually changes.
		/// </summary>
		private void SetLicensed(bool value)
		{
			if (this.licensed != value)
			{
				this.licensed = value;
				RaiseStateChanged();
			}
		}


		/***
		 * Licence is valid if the validation has passed, OR we're free, OR we're in trial mode
		 */
		public bool IsValid()
		{
			var rv = (IsLicensed() && LicenceState.iu().f() != LicenceStatus.LicenceRevoked && !(LicenceState.iu().f() == LicenceStatus.LicenceExpired));
			bool valid = (LicenceState.iu().f() == LicenceStatus.Free) ||
			                     IsTrialState() ||
			                     rv;

			if (LicenceState.ix())
			{
				return valid && (GetGraceCount() <= LicenceState.iu().iq());
			}

			return valid;
		}

		/// <summary>
		/// Builds the args from IsValid, jt(), GetDaysRemaining and GetStatus; it does nothing when
		/// no handler is set.
		/// </summary>
		public void RaiseStateChanged()
		{
			if (GetChangedHandler() != null)
			{
				EventHandler<LicenceChangedArgs> handler = GetChangedHandler();
				var args = new LicenceChangedArgs();
				args.f(IsValid());
				args.R(LicenceState.iu().jt());
				args.f(GetDaysRemaining());
				args.f(GetStatus());
				handler.Invoke(this, args);
			}
		}

		private void OnLicenceStateChanged(object sender, LicenceChangedArgs args)
		{
			RaiseStateChanged();
		}


		public bool IsTrialState() { return LicenceState.iu().jt(); }


		public LicenceStatus GetStatus() { return LicenceState.iu().f(); }


		public int GetDaysRemaining() { return LicenceState.iu().iq(); }


		/// <summary>
		/// Allows user to enter a product key manually for offline licence verification purposes
		/// </summary>
		/// <param name="key"></param>
		public void ApplyOfflineKey(string key)
		{
			// A null or empty key returns with no state change.
			if (string.IsNullOrEmpty(key))
			{
				return;
			} 
		
			LicenceState.iu().R(null);

			if (LicenceState.iu().f() == LicenceStatus.Free)
			{
				return;
			} 
		
			if (LicenceState.iu().f() == LicenceStatus.LicenceRevoked)
			{
				Logger.f(LicenceState.io(), "ApplyOfflineKey", "Offline key verification failed - Licence is revoked");
				return;
			}

			// The key is passed through jc before the comparison below.
			key = LicenceState.jc(key);

			using (var md5Hasher = MD5.Create())
			{
				// The hashed text joins R() and L(), both trimmed and lowercased, with ip()
				// lowercased; Encoding.ASCII turns any non-ASCII char into '?'.
				string hashme = string.Format(
					"{0}{1}{2}",
					LicenceState.R().ToLower().Trim(),
					LicenceState.iu().ip().ToLower(),
					LicenceState.L().ToLower().Trim()
					);

				byte[] hblob = Encoding.ASCII.GetBytes(hashme);

				var hash = md5Hasher.ComputeHash(hblob);

				char[] da = new char[]{'A', 'C', 'E', 'G', 'J', 'L', 'N', 'P', 'R', 'T', 'V', 'X', 'B', 'D', 'F', 'H'};
				string offline_md5_parsable = string.Empty;
				// Each of the 16 hash bytes gives two chars, high nibble first, looked up in da,
				// which yields 32 chars. For example, byte 0x3F gives da[3] then da[15].
				for (var i = 0; i < 16 * 2; i++)
				{
					offline_md5_parsable += da[(i % 2 == 0) ? (hash[i / 2] >> 4) : (hash[i / 2] & 0x0f)];
				}

				// An exact, case-sensitive match against the normalised key.
				if (offline_md5_parsable == key)
				{
					Logger.L(LicenceState.io(), "ApplyOfflineKey", "Offline key applied successfully!");
					if (LicenceState.iu().jt())
					{
						//if still in trial state, elevate it to a valid licensing state
						Logger.L(LicenceState.io(), "TrialState", "Elevating from trial state to valid offline key.");
						// In trial state, K() is called before the flag is set.
						LicenceState.iu().K();
					}

					SetLicensed(true);
					LicenceState.iu().jn(offline_md5_parsable);

				}
				else
				{
					Logger.L(LicenceState.io(), "ApplyOfflineKey", "Invalid offline key entered [{0}] for MAC Address : {1}", key, LicenceState.iu().ip());
					// On a mismatch, v() is called and the flag is cleared.
					LicenceState.iu().v();
					SetLicensed(false);
				}
			}
		}

		public int GetGraceCount() { return this.graceCount; }

		private void SetGraceCount(int value) { this.graceCount = value; }

		private void OnValidationCompleted(object sender, EventArgs args)
		{
			SetLicensed(LicenceState.iu().jr());
		}
		#endregion properties

		#region IDisposable implementation
		public void Dispose()
		{
			LicenceState state = LicenceState.iu();
			// Removal with new delegate instances works because delegates compare equal when their
			// target and method match.
			state.f(state.iy() - new EventHandler<LicenceChangedArgs>(OnLicenceStateChanged));
			LicenceState validation = LicenceState.iu();
			validation.R(validation.jh() - new EventHandler(OnValidationCompleted));
			LicenceState.iu().C();
		}
		#endregion IDisposable implementation
	}
}
