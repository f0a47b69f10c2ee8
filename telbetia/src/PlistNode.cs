using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace telbetia
{
	internal abstract class PlistNode
	{
		public virtual string DumpTree(int indent)
		{
			return string.Format("{0} {1} => '{2}'\n", new string(' ', indent), GetType().Name, ToString());
		}

		public abstract bool Equals(PlistNode node);
	}

	internal sealed class PlistDictionary : PlistNode
	{
		private readonly OrderedDictionary<string, PlistNode> items = new OrderedDictionary<string, PlistNode>();

		// Null when the key is absent.
		public PlistNode this[string key]
		{
			get { PlistNode node; return items.TryGetValue(key, out node) ? node : null; }
			set { items[key] = value; }
		}

		// Keys in insertion order.
		public IEnumerable<string> GetKeys() { return items.Keys; }

		public int GetCount() { return items.Count; }

		public override string DumpTree(int indent)
		{
			var builder = new StringBuilder();
			foreach (KeyValuePair<string, PlistNode> item in items)
			{
				if ((item.Value is PlistArray) || (item.Value is PlistDictionary))
				{
					builder.AppendFormat("{0} {1} {2}:\n", new string(' ', indent), item.Key, item.Value.GetType().Name);
					builder.Append(item.Value.DumpTree(indent + 2));
				} else
				{
					builder.AppendFormat("{0} {1} {2} => '{3}'\n", new string(' ', indent), item.Key, item.Value.GetType().Name, item.Value);
				}
			}
			return builder.ToString();
		}

		public override bool Equals(PlistNode node)
		{
			PlistDictionary other = node as PlistDictionary;
			if (other == null || other.GetCount() != GetCount())
				return false;
			foreach (KeyValuePair<string, PlistNode> item in items)
			{
				PlistNode value = other[item.Key];
				if (value == null || !item.Value.Equals(value))
					return false;
			}
			return true;
		}
	}

	internal sealed class PlistValue<T> : PlistNode
	{
		private readonly T value;

		public PlistValue(T value) { this.value = value; }

		public T GetValue() { return value; }

		public override string ToString() { return Convert.ToString(value); }

		public override bool Equals(PlistNode node)
		{
			PlistValue<T> other = node as PlistValue<T>;
			return other != null && EqualityComparer<T>.Default.Equals(value, other.value);
		}
	}

	internal class PlistData : PlistNode
	{
		private readonly byte[] bytes;

		public PlistData(byte[] data, long offset, int length)
		{
			bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
		}

		public byte[] GetBytes() { return bytes; }

		public override string ToString() { return BitConverter.ToString(bytes); }

		// A UID and data with the same bytes are different nodes.
		public override bool Equals(PlistNode node)
		{
			PlistData other = node as PlistData;
			return other != null && other.GetType() == GetType() && bytes.AsSpan().SequenceEqual(other.bytes);
		}
	}

	// A keyed archive's reference: its bytes are a big-endian index into $objects.
	internal sealed class PlistUid : PlistData
	{
		public PlistUid(byte[] data, long offset, int length) : base(data, offset, length) { }
	}

	// The plist null.
	internal sealed class PlistNull : PlistNode
	{
		public override bool Equals(PlistNode node) { return node is PlistNull; }
	}

	internal sealed class PlistNodeEnumerator : IEnumerator<PlistNode>
	{
		private readonly List<PlistNode> items;
		private int index = -1;

		public PlistNodeEnumerator(List<PlistNode> items) { this.items = items; }

		public PlistNode Current { get { return items[index]; } }

		object IEnumerator.Current { get { return Current; } }

		public bool MoveNext() { return ++index < items.Count; }

		public void Reset() { index = -1; }

		public void Dispose() { }
	}
}
