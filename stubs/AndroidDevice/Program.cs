// Stand-in for the phone, as a console program: `dotnet run --project stubs/AndroidDevice [-- --data <folder>]` with
// NETPAY_API_URL; prints the screen, then takes one command a line on stdin and prints the screen after each.
using System;
using AndroidDevice;

var data = ".device-data";
for (var i = 0; i < args.Length - 1; i++)
{
	if (args[i] == "--data")
	{
		data = args[i + 1];
	}
}
var device = Device.Start(Environment.GetEnvironmentVariable("NETPAY_API_URL"), data, false);
var printed = 0;
string Errors()
{
	var text = "";
	for (; printed < device.Errors.Count; printed++)
	{
		text += "!! the app threw: " + device.Errors[printed] + Environment.NewLine;
	}
	return text;
}
Console.Write(device.Screen() + Errors());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
	Console.WriteLine("> " + line);
	try
	{
		Console.Write(device.Run(line) + Errors());
	}
	catch (Exception e) when (!(e is AppCrashException))
	{
		Console.WriteLine("?? " + e.Message);
	}
}
