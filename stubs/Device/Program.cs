// The start of the app on the stand-in device: dotnet run --project stubs/Device -- [--data DIR] [--assets DIR]
using System;
using System.Collections.Generic;
using GaldaLin.TouchApp.Device;

string data = "device-data";
var assets = new List<string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data") data = args[i + 1];
    else if (args[i] == "--assets") assets.Add(args[i + 1]);
}

var session = new Session(data, assets);
Console.WriteLine(session.Launch());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "quit") break;
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(session.Execute(line));
}
