// Stand-in for the Android device: `dotnet run --project stubs/Device -- --api http://127.0.0.1:5080/`
// then one command a line: screen | tap <name or text> | type <name> <text> | answer <text> | back | quit
using System;

namespace EldeVia.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var i = Array.IndexOf(args, "--api");
            if (i < 0 || i + 1 >= args.Length) { Console.Error.WriteLine("usage: --api <shop server url>"); return 2; }
            var device = DeviceHost.Launch(args[i + 1]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2);
                var rest = parts.Length > 1 ? parts[1] : "";
                try
                {
                    switch (parts[0])
                    {
                        case "screen": Console.Write(device.Screen()); break;
                        case "tap": device.Tap(rest); break;
                        case "type": var t = rest.Split(' ', 2); device.Type(t[0], t.Length > 1 ? t[1] : ""); break;
                        case "answer": device.Answer(rest); break;
                        case "back": device.Back(); break;
                        case "quit": return 0;
                        case "": break;
                        default: Console.WriteLine("commands: screen, tap <x>, type <name> <text>, answer <text>, back, quit"); break;
                    }
                }
                catch (InvalidOperationException e) { Console.WriteLine("error: " + e.Message); }
            }
            return 0;
        }
    }
}
