// The short host: creates the module as the SIMPL+ runtime does, with APPLETVNAME and AUTOINIT from
// the command line, prints each output change as "NAME = value", and drives the inputs from typed
// lines: "push NAME", "release NAME", "pulse NAME", "NAME text" for a serial input, "quit".
using System;
using System.Threading;
using Crestron.Logos.SplusObjects;
using UserModule_APPLE_TV_CLIENT__ZENVATIX__V4_02;

var module = new UserModuleClass_APPLE_TV_CLIENT__ZENVATIX__V4_02("Example", "1", CrestronStringEncoding.eEncodingASCII);
module.OutputChanged += (name, value) => Console.WriteLine("{0} = {1}", name, value);
module.LogosSplusInitialize();
((StringParameter)module.Signal("APPLETVNAME")).Value = args.Length > 0 ? args[0] : "";
((UShortParameter)module.Signal("AUTOINIT")).Value = ushort.Parse(args.Length > 1 ? args[1] : "0");
module.LogosSimplSharpInitialize();
module.FunctionMain(null);

string line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
	string[] words = line.Split(' ', 2);
	string rest = words.Length > 1 ? words[1] : "";
	if (words[0] is "push" or "release" or "pulse" && module.Signal(rest) is DigitalInput input)
	{
		input.Change(words[0] != "release");
		if (words[0] == "pulse")
		{
			Thread.Sleep(200);
			input.Change(false);
		}
	}
	else if (module.Signal(words[0]) is StringInput serial)
		serial.Change(rest);
	else
		Console.WriteLine("Unknown: {0}", line);
}
