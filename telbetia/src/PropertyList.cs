/*
 * Wraps a root dictionary: the default constructor makes an empty one, the indexer forwards to the
 * root, and ToString dumps the tree from indent 0.
 */
namespace telbetia
{
	internal sealed class PropertyList
	{
		#region private fields
		private PlistDictionary root;
		#endregion private fields

		#region constructors
		public PropertyList()
		{
			root = new PlistDictionary();
		}

		public PropertyList(PlistDictionary dictionary)
		{
			// Keeps the given dictionary itself, so changes through either reference are seen by
			// both.
			root = dictionary;
		}
		#endregion constructors

		#region properties
		public PlistDictionary GetRoot() { return root; }
		#endregion properties

		public PlistNode this[string key]
		{
			get { return root[key]; }
			set { root[key] = value; }
		}

		public override string ToString()
		{
			return root.DumpTree(0);
		}
	}
}
