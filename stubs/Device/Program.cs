// The start program: starts the stand-in server, launches the app as the phone's launcher does,
// then reads the user's and the system's acts on standard input, one command a line, and prints
// what the phone shows. `help` lists the commands.
using System;
using PhoneDevice;

var handset = new Handset();
handset.Start();
Console.WriteLine(handset.Run("screen"));
string line;
while (!handset.Quit && (line = Console.ReadLine()) != null)
{
    if (line.Trim() == "")
        continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(handset.Run(line));
}
