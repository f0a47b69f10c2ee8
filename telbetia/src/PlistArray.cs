/*
 * An ordered list of plist nodes that can be enumerated, compared by value and dumped as an
 * indented tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace telbetia
{
	internal sealed class PlistArray : PlistNode, IEnumerable<PlistNode>
	{
		private List<PlistNode> items = new List<PlistNode>();
		public PlistArray() { }
		public int GetCount() { return items.Count; }
		public PlistNode this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public void Add(PlistNode node)
		{
			items.Add(node);
		}

		public IEnumerator<PlistNode> GetEnumerator()
		{
			return new PlistNodeEnumerator(items);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			return "\n";
		}

		/// <summary>
		/// Containers print a header line followed by their own dump, indented two more spaces;
		/// other nodes print their type and ToString in quotes. The index is two hex digits, so the
		/// 17th item shows [10].
		/// </summary>
		public override string DumpTree(int indent)
		{
			var builder = new StringBuilder();
			var index = 0;
			foreach (PlistNode node in items) 
			{
				if ((node is PlistArray) || (node is PlistDictionary))
				{
					builder.AppendFormat("{0} [{1:X02}] {2}:\n", new string(' ', indent), index++, node.GetType().Name);
					builder.Append(node.DumpTree(indent + 2));
				} else
				{
					builder.AppendFormat("{0} [{1:X02}] {2} => '{3}'\n", new string(' ', indent), index++, node.GetType().Name, node.ToString());
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Equal only with the same length and pairwise-equal items in the same order; BinaryPlist
		/// relies on this to merge equal arrays into one object.
		/// </summary>
		public override bool Equals(PlistNode node)
		{
			PlistArray other = node as PlistArray;
			if (other == null)
				return false;
		
			if (other.GetCount() != this.GetCount())
				return false;
			
			for (int i = 0; i < this.GetCount(); i++)
			{
				if (!items[i].Equals(other[i]))
					return false;
			}
			
			return true;
		}
	}
}
