// The start program: starts the stand-in server, launches the app as the phone's launcher does,
// then reads the user's and the system's acts on standard input, one command a line, and prints
// what the phone shows. `help` lists the commands. With --no-launch the phone is only switched on:
// the app is not started, and its pending alarms run without it.
using System;
using System.Linq;
using PhoneDevice;

var handset = new Handset();
handset.Start(launch: !args.Contains("--no-launch"));
Console.WriteLine(handset.Run("screen"));
string line;
while (!handset.Quit && (line = Console.ReadLine()) != null)
{
    if (line.Trim() == "")
        continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(handset.Run(line));
}
