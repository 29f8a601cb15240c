// Runs the SmartFox stand-in server (stubs/Sfs2X/StandInServer.cs) in this program, so that every
// game process reaches one game server at the host the lobby answers: --sfs-port PORT (default
// 9933, the game's port; the game's setting SANGUO_SFS_PORT names another).
using System;

namespace WebStandIn
{
    static class SmartFoxStandIn
    {
        public static void Start(string[] args)
        {
            int port = 9933;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--sfs-port") port = int.Parse(args[i + 1]);
            }
            port = Sfs2X.Util.StandInServer.Listen(port);
            Console.WriteLine("SmartFox stand-in on port " + port);
        }
    }
}
