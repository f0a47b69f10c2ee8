using Crestron.SimplSharp;

namespace telbetia
{
	internal static class Logger
	{
		/// <summary>Info lines print only while this is on; errors always print.</summary>
		public static bool Debug;

		// An error line.
		public static void f(string source, string method, string message, params object[] args)
		{
			Print(source, method, message, args);
		}

		// An info line.
		public static void L(string source, string method, string message, params object[] args)
		{
			if (Debug)
				Print(source, method, message, args);
		}

		private static void Print(string source, string method, string message, object[] args)
		{
			CrestronConsole.PrintLine("[{0}] {1}: {2}", source, method, args.Length == 0 ? message : string.Format(message, args));
		}
	}
}
