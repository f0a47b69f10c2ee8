using System;

namespace telbetia
{
	internal sealed class LicenceChangedArgs : EventArgs
	{
		#region private fields
		private bool valid;
		private bool trial;
		private int daysRemaining;
		private LicenceStatus status;
		#endregion private fields

		#region properties
		public void f(bool value) { valid = value; }
		public void R(bool value) { trial = value; }
		public void f(int value) { daysRemaining = value; }
		public void f(LicenceStatus value) { status = value; }
		#endregion properties

		public override string ToString()
		{
			return string.Format("{0}, {1}, trial {2}, {3} days left", valid ? "valid" : "not valid", status, trial ? "on" : "off", daysRemaining);
		}
	}
}
