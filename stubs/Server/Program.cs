// Stand-in for the shop's REST server: command line. `dotnet run --project stubs/Server -- --port 5080 [--data seed.json]`
using System.Globalization;

namespace EldeVia.Server;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 5080;
        string? data = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port" when i + 1 < args.Length && int.TryParse(args[i + 1], NumberStyles.None, CultureInfo.InvariantCulture, out var p) && p is >= 0 and <= 65535:
                    port = p; i++; break;
                case "--data" when i + 1 < args.Length:
                    data = args[++i]; break;
                default:
                    Console.Error.WriteLine("usage: EldeVia.Server [--port N] [--data seed.json]");
                    return 2;
            }
        }
        using var server = ShopServer.Start(port, data);
        Console.WriteLine($"EldeVia shop server listening on {server.BaseUrl} (Google Places at {server.GooglePlacesBaseUrl})");
        server.WaitForShutdown(); // Ctrl+C or SIGTERM
        return 0;
    }
}
