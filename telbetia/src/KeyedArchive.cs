namespace telbetia
{
	/// <summary>
	/// A keyed archive in a binary plist: $top and object dicts point into $objects by UID, and each
	/// object with a class points to a dict holding $classname and $classes.
	/// </summary>
	internal sealed class KeyedArchive
	{
		private readonly PlistArray objects = new PlistArray();

		public KeyedArchive()
		{
			objects.Add(new PlistValue<string>("$null"));
		}

		// Adds the node to $objects, with the class of that name when one is given; returns its UID.
		public PlistUid Add(PlistNode node, string className = null)
		{
			if (className != null)
			{
				var classes = new PlistArray();
				classes.Add(new PlistValue<string>(className));
				classes.Add(new PlistValue<string>("NSObject"));
				var classDict = new PlistDictionary();
				classDict["$classname"] = new PlistValue<string>(className);
				classDict["$classes"] = classes;
				((PlistDictionary)node)["$class"] = Add(classDict);
			}
			objects.Add(node);
			int index = objects.GetCount() - 1;
			return new PlistUid(new byte[] { (byte)(index >> 8), (byte)index }, index < 256 ? 1 : 0, index < 256 ? 1 : 2);
		}

		public byte[] Write(string archiver, PlistDictionary top)
		{
			var plist = new PropertyList();
			plist["$archiver"] = new PlistValue<string>(archiver);
			plist["$objects"] = objects;
			plist["$top"] = top;
			plist["$version"] = new PlistValue<int>(100000);
			return BinaryPlist.WritePlist(plist);
		}

		// Follows the keys from $top, each UID read as its object; null where a key is absent.
		public static PlistNode Follow(PropertyList archive, params string[] path)
		{
			PlistArray objects = archive["$objects"] as PlistArray ?? new PlistArray();
			PlistNode node = Resolve(objects, archive["$top"]);
			foreach (string key in path)
			{
				PlistDictionary dict = node as PlistDictionary;
				node = dict == null ? null : Resolve(objects, dict[key]);
			}
			return node;
		}

		private static PlistNode Resolve(PlistArray objects, PlistNode node)
		{
			PlistUid uid = node as PlistUid;
			if (uid == null)
				return node;
			long index = 0;
			foreach (byte b in uid.GetBytes())
				index = (index << 8) | b;
			return index < objects.GetCount() ? objects[(int)index] : null;
		}
	}
}
