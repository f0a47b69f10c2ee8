using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AppleTv;
using Crestron.Logos.SplusObjects;
using Newtonsoft.Json;
using UserModule_APPLE_TV_CLIENT__ZENVATIX__V4_02;
using Xunit;

// The tests share the settings and trial files beside the library, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CompanionLink.Tests
{
	/// <summary>
	/// The box stand-in on a free port, the client's settings beside the library pointing at it, and
	/// the module started as the runtime starts it, its output changes recorded.
	/// </summary>
	internal sealed class Rig : IDisposable
	{
		public const string ClientSeed = "D911A13C8F8F2124D8516F5EED3B2F18BABE87FDF8598E7B1BD283C2C921E132";
		public static readonly string Folder = Path.GetDirectoryName(typeof(Zenvatix.SimplSharp.CompanionLink.CLinkSPlus).Assembly.Location);

		private readonly List<string> boxLines = new List<string>();
		private readonly List<string> outputs = new List<string>();
		public readonly BoxServer Box;
		public readonly UserModuleClass_APPLE_TV_CLIENT__ZENVATIX__V4_02 Module;

		public Rig(string name = "Living Room", bool withBox = true, string offlineKey = "", string clientSeed = ClientSeed)
		{
			BoxSettings settings = BoxSettings.Load(Path.Combine(AppContext.BaseDirectory, "appletv.json"));
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			if (withBox)
			{
				Box = new BoxServer(settings, line => { lock (boxLines) boxLines.Add(line); });
				Box.Start(port);
			}
			var entry = new { Name = "Living Room", Host = "127.0.0.1", Port = port, settings.ClientId, ClientSeed = clientSeed };
			File.WriteAllText(Path.Combine(Folder, "CompanionLink.json"), JsonConvert.SerializeObject(new { OfflineKey = offlineKey, AppleTvs = new[] { entry } }));

			Module = new UserModuleClass_APPLE_TV_CLIENT__ZENVATIX__V4_02("Test", "1", CrestronStringEncoding.eEncodingASCII);
			Module.OutputChanged += (output, value) => { lock (outputs) outputs.Add(output + " = " + value); };
			Module.LogosSplusInitialize();
			((StringParameter)Module.Signal("APPLETVNAME")).Value = name;
			((UShortParameter)Module.Signal("AUTOINIT")).Value = 1;
			Module.LogosSimplSharpInitialize();
			Module.FunctionMain(null);
		}

		public string[] BoxLines { get { lock (boxLines) return boxLines.ToArray(); } }

		public string[] Outputs { get { lock (outputs) return outputs.ToArray(); } }

		public ushort Digital(string name) { return ((DigitalOutput)Module.Signal(name)).Value; }

		public string Serial(string name) { return ((StringOutput)Module.Signal(name)).Value; }

		public void Set(string name, bool high) { ((DigitalInput)Module.Signal(name)).Change(high); }

		public void Type(string name, string text) { ((StringInput)Module.Signal(name)).Change(text); }

		public void Pulse(string name)
		{
			Set(name, true);
			Thread.Sleep(100);
			Set(name, false);
		}

		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(50);
			Assert.True(condition());
		}

		public void WaitForBox(string line) { WaitFor(() => BoxLines.Contains(line)); }

		public void Dispose()
		{
			if (Box != null)
				Box.Dispose();
		}
	}
}
