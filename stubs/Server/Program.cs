// Stand-in for the app's backend: starts BackendServer from the command line (data file, optional --urls).
using System;
using ServerStandIn;

var file = "data.json";
var url = "http://127.0.0.1:5080";
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls")
        url = args[++i];
    else
        file = args[i];
}

var server = new BackendServer(file, new Uri(url).Port);
server.Start();
Console.WriteLine($"[server] {file} on http://127.0.0.1:{new Uri(url).Port}/");
server.WaitForShutdown();
