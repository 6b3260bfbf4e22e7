// Stand-in for the car: serves one car from a JSON file on 127.0.0.1 (E: Wi-Fi adapter port 35000, F: ENET port 6801).
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CarStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : (string)JObject.Parse(File.ReadAllText(args[0]))["Series"] == "F" ? 6801 : 35000;
            new CarServer(args[0], port).Start();
            Console.WriteLine($"[car] {args[0]} on 127.0.0.1:{port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
