// Starts the stand-in for the game's web servers (see WebServer.cs) until it is stopped:
//   dotnet run --project stubs/server -- [--port 8080] [--reports DIR]
// then run the game with http_proxy=http://127.0.0.1:PORT.
using System;
using System.IO;
using System.Threading;

namespace WebStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 8080;
            string reports = Path.Combine(Path.GetTempPath(), "sanguo-feedback");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--reports") reports = args[i + 1];
            }
            var server = new WebServer(reports);
            server.Start(port);
            Console.WriteLine("web stand-in on 127.0.0.1:" + server.Port + ", feedback reports in " + reports);
            Console.WriteLine("start the game with http_proxy=http://127.0.0.1:" + server.Port);
            // The multiplayer game server (SmartFoxStandIn.cs).
            SmartFoxStandIn.Start(args);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
