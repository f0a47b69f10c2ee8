// Stand-in for the streaming box: serves the Companion link on 127.0.0.1 with the settings in
// appletv.json, prints what it gets, and takes typed lines: "keyboard on", "keyboard off", "quit".
using System;
using System.IO;
using System.Threading;
using AppleTv;

string path = Path.Combine(AppContext.BaseDirectory, "appletv.json");
BoxSettings settings = BoxSettings.Load(path);
using (var box = new BoxServer(settings, Console.WriteLine))
{
	box.Start(settings.Port);
	Console.WriteLine("'{0}' listens on 127.0.0.1:{1}", settings.Name, box.Port);
	string line;
	while ((line = Console.ReadLine()) != "quit")
	{
		if (line == null)
			Thread.Sleep(Timeout.Infinite); // no input to read: serve until stopped
		else if (line == "keyboard on" || line == "keyboard off")
			box.SetKeyboard(line == "keyboard on");
		else
			Console.WriteLine("Unknown: {0} (keyboard on, keyboard off, quit)", line);
	}
}
