using System;
using System.Numerics;

namespace telbetia
{
	/// <summary>
	/// An unbounded unsigned integer for the Poly1305 arithmetic, built from big-endian bytes.
	/// </summary>
	internal sealed class Poly1305Number
	{
		private readonly BigInteger value;

		public Poly1305Number(byte[] bigEndian) : this(new BigInteger(bigEndian, true, true)) { }

		private Poly1305Number(BigInteger value) { this.value = value; }

		public static explicit operator Poly1305Number(int value) { return new Poly1305Number(new BigInteger(value)); }

		public static Poly1305Number operator +(Poly1305Number a, Poly1305Number b) { return new Poly1305Number(a.value + b.value); }
		public static Poly1305Number operator -(Poly1305Number a, Poly1305Number b) { return new Poly1305Number(a.value - b.value); }
		public static Poly1305Number operator *(Poly1305Number a, Poly1305Number b) { return new Poly1305Number(a.value * b.value); }
		public static Poly1305Number operator %(Poly1305Number a, Poly1305Number b) { return new Poly1305Number(a.value % b.value); }

		public static Poly1305Number Pow(Poly1305Number number, Poly1305Number exponent)
		{
			return new Poly1305Number(BigInteger.Pow(number.value, (int)exponent.value));
		}

		// The low length bytes, big-endian.
		public byte[] ToByteArray(int length)
		{
			byte[] bytes = value.ToByteArray(true, true);
			var result = new byte[length];
			int count = Math.Min(length, bytes.Length);
			Array.Copy(bytes, bytes.Length - count, result, length - count, count);
			return result;
		}
	}
}
