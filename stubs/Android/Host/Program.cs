// Stand-in for the Android host: a text-mode launcher that drives the app through HostRuntime; not the real thing.
using System;
using System.Reflection;
using Android.App;

static class Program
{
    // Usage: Host [APP-ASSEMBLY-NAME] (default syreFen), then commands on standard input; each is echoed, then the screen.
    static int Main(string[] args)
    {
        HostRuntime.Start(Assembly.Load(args.Length > 0 ? args[0] : "syreFen"));
        HostRuntime.WaitIdle(1000);
        Console.WriteLine(HostRuntime.Screen());
        string line;
        while (HostRuntime.Running && (line = Console.ReadLine()?.Trim()) != null)
        {
            if (line.Length == 0 || line.StartsWith('#')) continue;
            Console.WriteLine("> " + line);
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = line.Substring(words[0].Length).Trim();
            Action command = words[0] switch
            {
                "tap" => () => HostRuntime.Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : -1),
                "type" => () => HostRuntime.Type(words[1], rest.Substring(words[1].Length).Trim()),
                "menu" => () => HostRuntime.Menu(rest),
                "dialog" => () => HostRuntime.DialogButton(rest),
                "back" => HostRuntime.Back,
                "usb" when rest == "attach" => HostRuntime.UsbAttach,
                "usb" when rest == "detach" => HostRuntime.UsbDetach,
                "network" when rest == "on" || rest == "off" => () => HostRuntime.Network = rest == "on",
                "wait" => () => HostRuntime.WaitIdle(rest.Length > 0 ? int.Parse(rest) * 1000 : 2000, 120000),
                "quit" => null,
                _ => () => throw new ArgumentException($"unknown command '{line}' (tap ID [ROW], type ID TEXT, menu ITEM, dialog BUTTON, back, usb attach|detach, network on|off, wait [SECONDS], quit)")
            };
            if (command == null) break;
            try
            {
                command();
                HostRuntime.WaitIdle();
                Console.WriteLine(HostRuntime.Screen());
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        HostRuntime.Stop();
        return 0;
    }
}
