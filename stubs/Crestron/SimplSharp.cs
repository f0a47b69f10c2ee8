// Stand-in for the control system's SimplSharp platform types: only the members this project calls,
// each handing on to the .NET class that does the same work.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
	public class CCriticalSection
	{
	}

	public class CEvent
	{
		private readonly AutoResetEvent handle = new AutoResetEvent(false);

		public void Close() { handle.Close(); }
		public bool Reset() { return handle.Reset(); }
		public bool Set() { return handle.Set(); }
		public bool Wait(int timeOutInMs) { return handle.WaitOne(timeOutInMs); }
	}

	public class CMutex
	{
		private readonly Mutex mutex = new Mutex();

		public void Close() { mutex.Close(); }
		public void ReleaseMutex() { mutex.ReleaseMutex(); }
		public bool WaitForMutex() { return mutex.WaitOne(); }
	}

	public static class CrestronConsole
	{
		public static void PrintLine(string message, params object[] args)
		{
			Console.WriteLine(args.Length == 0 ? message : string.Format(message, args));
		}
	}
}

namespace Crestron.SimplSharp.CrestronIO
{
	public class MemoryStream : System.IO.MemoryStream
	{
	}
}

namespace Crestron.SimplSharp.Cryptography
{
	public static class MD5
	{
		public static System.Security.Cryptography.MD5 Create() { return System.Security.Cryptography.MD5.Create(); }
	}
}
