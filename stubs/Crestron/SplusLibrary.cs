// Stand-in for the SIMPL+ runtime's function library: the functions the module calls.
using System;
using System.Threading;

namespace Crestron.Logos.SplusLibrary
{
	public static class Functions
	{
		public static bool TestForTrue(int value) { return value != 0; }

		// SIMPL+ delays are given in hundredths of a second.
		public static void Delay(int hundredths) { Thread.Sleep(hundredths * 10); }

		public static int Min(int first, int second) { return Math.Min(first, second); }

		public static int BoolToInt(bool value) { return value ? 1 : 0; }
	}
}
