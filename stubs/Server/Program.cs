// Stand-in for the app's backend and hologram device, as a program:
// dotnet run --project stubs/Server -- [--port 18080] [--no-device]   (Ctrl+C stops it)
using System;

namespace Server
{
    static class Program
    {
        static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--port");
            int port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 18080;
            using (Backend b = Backend.Start(port, Array.IndexOf(args, "--no-device") < 0))
            {
                Backend.Log("ready: set http_proxy=http://127.0.0.1:" + b.Port + " and use http://www.showroom.example/...; Ctrl+C stops");
                b.WaitForShutdown();
            }
        }
    }
}
