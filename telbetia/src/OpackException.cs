using System;

namespace telbetia
{
	internal sealed class OpackException : Exception
	{
		private readonly byte tag;

		public OpackException(byte tag, string message) : base(message)
		{
			this.tag = tag;
		}

		public byte GetTag() { return tag; }
	}
}
