// Stand-in for the Android device: `dotnet run --project stubs/Device -- --api http://127.0.0.1:5080/ [--link <app link>]`
// then one command a line: screen | tap <name or text> | type <name> <text> | type <label>: <text> | keyin <name> <text> | answer <text> | back | resume | google <id> <email> [name] | facebook <profile json> | tapin <target> in <item> | search <text> | link <url> | push <url> <title> | hold <row text> | <action> | follow <url> | quit
using System;

namespace EldeVia.Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var i = Array.IndexOf(args, "--api");
            if (i < 0 || i + 1 >= args.Length) { Console.Error.WriteLine("usage: --api <shop server url> [--link <app link>]"); return 2; }
            var l = Array.IndexOf(args, "--link");   // started by tapping an app link
            var device = DeviceHost.Launch(args[i + 1], l >= 0 && l + 1 < args.Length ? DeviceHost.LinkIntent(args[l + 1]) : null);
            string line;
            var seen = Xamarin.Essentials.ExternalRequests.All.Count;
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
                        case "type": var t = rest.Contains(": ") ? rest.Split(": ", 2) : rest.Split(' ', 2); device.Type(t[0], t.Length > 1 ? t[1] : ""); break;
                        case "keyin": var k = rest.Split(' ', 2); device.Type(k[0], k.Length > 1 ? k[1] : "", stay: true); break;
                        case "answer": device.Answer(rest); break;
                        case "back": device.Back(); break;
                        case "resume": device.Resume(); break;
                        case "google": var g = rest.Split(' ', 3); Plugin.GoogleClient.CrossGoogleClient.User = new Plugin.GoogleClient.Shared.GoogleUser { Id = g[0], Email = g.Length > 1 ? g[1] : null, Name = g.Length > 2 ? g[2] : null }; break;
                        case "facebook": Plugin.FacebookClient.CrossFacebookClient.UserData = rest; break;
                        case "search": device.Search(rest); break;
                        case "tapin": var ti = rest.Split(" in ", 2); device.TapIn(ti.Length > 1 ? ti[1] : "", ti[0]); break;
                        case "link": device.Link(rest); break;
                        case "push": var u = rest.Split(' ', 2); device.Push(u[0], u.Length > 1 ? u[1] : ""); break;
                        case "hold": var h = rest.Split(" | ", 2); device.Hold(h[0], h.Length > 1 ? h[1] : ""); break;
                        case "follow": device.Follow(rest); break;
                        case "quit": return 0;
                        case "": break;
                        default: Console.WriteLine("commands: screen, tap <x>, type <name> <text>, type <label>: <text>, keyin <name> <text>, answer <text>, back, resume, google <id> <email> [name], facebook <profile json>, tapin <target> in <item>, search <text>, link <url>, push <url> <title>, hold <row text> | <action>, follow <url>, quit"); break;
                    }
                }
                catch (InvalidOperationException e) { Console.WriteLine("error: " + e.Message); }
                foreach (var m in device.Shown) Console.WriteLine("shown: " + m);   // messages a timer has cleared since
                device.Shown.Clear();
                var sent = Xamarin.Essentials.ExternalRequests.All;   // what left the app (mail, dialer, map, share, browser)
                for (; seen < sent.Count; seen++) Console.WriteLine("opened: " + sent[seen]);
            }
            return 0;
        }
    }
}
