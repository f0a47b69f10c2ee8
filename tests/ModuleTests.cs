using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CompanionLink.Tests
{
	/// <summary>The module's jobs, through the module on the host stand-in against the box stand-in.</summary>
	public class ModuleTests
	{
		private static readonly string[] StatusOutputs = { "CONFIGLOADED", "TRIALMODEACTIVE", "APPLETVFOUND", "APPLETVCONNECTED", "APPLETVVERIFIED", "APPLETVSESSIONACTIVE" };

		[Fact]
		public void StartReachesASessionAndShowsTheAppList()
		{
			using (var rig = new Rig())
			{
				foreach (string output in StatusOutputs)
					Assert.Equal(1, rig.Digital(output));
				Assert.Equal(0, rig.Digital("LICENCEKEYOK"));
				Assert.Equal(new[] { "Movies", "Music", "Photos", "News", "" }, Enumerable.Range(1, 5).Select(i => rig.Serial("APPNAME[" + i + "]")));
				Assert.Contains("Pair-verify: client verified", rig.BoxLines);
			}
		}

		[Fact]
		public void UnknownNameIsNotFoundAndKeysThenSendNothing()
		{
			using (var rig = new Rig("Kitchen"))
			{
				Assert.Equal(1, rig.Digital("CONFIGLOADED"));
				Assert.Equal(0, rig.Digital("APPLETVFOUND"));
				rig.Pulse("NAVUP");
				Thread.Sleep(300);
				Assert.Empty(rig.BoxLines);
			}
		}

		[Fact]
		public void WrongOfflineKeyLeavesTheTrialOn()
		{
			using (var rig = new Rig(offlineKey: "ACEGJLNPRTVXBDFHACEGJLNPRTVXBDFH"))
			{
				Assert.Equal(0, rig.Digital("LICENCEKEYOK"));
				Assert.Equal(1, rig.Digital("TRIALMODEACTIVE"));
				Assert.Equal(1, rig.Digital("APPLETVSESSIONACTIVE"));
			}
		}

		[Fact]
		public void EndedTrialStopsTheClient()
		{
			string path = Path.Combine(Rig.Folder, "CompanionLink.trial.json");
			string saved = File.Exists(path) ? File.ReadAllText(path) : null;
			File.WriteAllText(path, "{\"valid_to\":" + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1) + "}");
			try
			{
				using (var rig = new Rig())
				{
					Assert.Equal(1, rig.Digital("CONFIGLOADED"));
					Assert.Equal(0, rig.Digital("TRIALMODEACTIVE"));
					Assert.Equal(0, rig.Digital("APPLETVFOUND"));
					Assert.Empty(rig.BoxLines);
				}
			}
			finally
			{
				if (saved == null)
					File.Delete(path);
				else
					File.WriteAllText(path, saved);
			}
		}

		[Fact]
		public void UnknownClientSeedIsNotVerified()
		{
			using (var rig = new Rig(clientSeed: new string('7', 64)))
			{
				Assert.Equal(1, rig.Digital("APPLETVCONNECTED"));
				Assert.Equal(0, rig.Digital("APPLETVVERIFIED"));
				Assert.Equal(0, rig.Digital("APPLETVSESSIONACTIVE"));
				Assert.Contains(rig.BoxLines, line => line.StartsWith("Pair-verify refused"));
			}
		}

		[Fact]
		public void NoBoxListeningIsNotConnected()
		{
			using (var rig = new Rig(withBox: false))
			{
				Assert.Equal(1, rig.Digital("APPLETVFOUND"));
				Assert.Equal(0, rig.Digital("APPLETVCONNECTED"));
			}
		}

		[Fact]
		public void ResetConnectionDropsAndRestoresTheSession()
		{
			using (var rig = new Rig())
			{
				rig.Pulse("RESETCONNECTION");
				Rig.WaitFor(() => rig.BoxLines.Count(line => line == "Pair-verify: client verified") == 2 && rig.Digital("APPLETVSESSIONACTIVE") == 1);
				string[] outputs = rig.Outputs;
				Assert.True(Array.LastIndexOf(outputs, "APPLETVSESSIONACTIVE = 0") > Array.IndexOf(outputs, "APPLETVSESSIONACTIVE = 1"));
				Assert.Equal("APPLETVSESSIONACTIVE = 1", outputs.Last(line => line.StartsWith("APPLETVSESSIONACTIVE")));
			}
		}

		[Fact]
		public void LinkThatDropsClearsTheLinkFlags()
		{
			var rig = new Rig();
			rig.Dispose();
			Rig.WaitFor(() => rig.Digital("APPLETVCONNECTED") == 0);
			Assert.Equal(0, rig.Digital("APPLETVVERIFIED"));
			Assert.Equal(0, rig.Digital("APPLETVSESSIONACTIVE"));
		}

		[Fact]
		public void KeysSendButtonDownThenUp()
		{
			using (var rig = new Rig())
			{
				rig.Set("NAVUP", true);
				rig.WaitForBox("Up down");
				Assert.DoesNotContain("Up up", rig.BoxLines);
				rig.Set("NAVUP", false);
				rig.WaitForBox("Up up");
				Assert.Contains(rig.BoxLines, line => line.Contains("{\"_hBtS\":1,\"_hidC\":1}"));

				rig.Pulse("NAVTV");
				rig.WaitForBox("Home up");
				Assert.Contains(rig.BoxLines, line => line.Contains("{\"_hBtS\":1,\"_hidC\":7}"));
			}
		}

		[Fact]
		public void LaunchAppByNameSendsItsBundleId()
		{
			using (var rig = new Rig())
			{
				rig.Type("LAUNCHAPPBYNAME$", "Solitaire");
				Thread.Sleep(300);
				rig.Type("LAUNCHAPPBYNAME$", "Photos");
				rig.WaitForBox("Launch com.example.photos");
				Assert.Single(rig.BoxLines, line => line.StartsWith("Launch"));
			}
		}

		[Fact]
		public void TextEntryReplacesAndClearsTheField()
		{
			using (var rig = new Rig())
			{
				rig.Pulse("GETINPUTTEXT");
				Rig.WaitFor(() => rig.Digital("INPUTTEXTFOCUS") == 1);
				Assert.Equal("Star", rig.Serial("CURRENTTEXT$"));

				rig.Type("TEXTENTRY$", "abc");
				Rig.WaitFor(() => rig.Box.Text == "abc");
				Assert.Equal("abc", rig.Serial("CURRENTTEXT$"));

				rig.Pulse("CLEARINPUTTEXT");
				Rig.WaitFor(() => rig.Box.Text == "");
				Assert.Equal("", rig.Serial("CURRENTTEXT$"));

				rig.Box.SetKeyboard(false);
				Rig.WaitFor(() => rig.Digital("INPUTTEXTFOCUS") == 0);
				rig.Type("TEXTENTRY$", "lost");
				Thread.Sleep(300);
				Assert.Equal("", rig.Box.Text);
			}
		}
	}
}
