namespace telbetia
{
	internal sealed class LicenceOptions
	{
		#region private fields
		private readonly string licenceKey;
		private readonly string productSlug;
		private readonly string productName;
		private readonly bool graceChecked;
		private readonly bool persist;
		#endregion private fields

		public LicenceOptions(string licenceKey, string productSlug, string productName, bool graceChecked, bool persist)
		{
			this.licenceKey = licenceKey;
			this.productSlug = productSlug;
			this.productName = productName;
			this.graceChecked = graceChecked;
			this.persist = persist;
		}

		#region properties
		public string f() { return licenceKey; }
		public string R() { return productSlug; }
		public string L() { return productName; }
		public bool hp() { return graceChecked; }
		public bool hq() { return persist; }
		#endregion properties
	}
}
