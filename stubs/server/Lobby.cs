// Stand-in for the multiplayer lobby pages (http://1.lobby.example/server.php and debug.php) that
// MultiPlaySimp.GetServerInfo fetches: the reply body is the SmartFox host the client connects to,
// used verbatim (Client.Instance.Host), so it is the address of this machine the request came in on
// (127.0.0.1), with no trailing newline.
using System;
using System.Collections.Generic;

namespace WebStandIn
{
    public static class Lobby
    {
        public static void Map(Dictionary<string, Func<Request, string>> routes)
        {
            routes["/server.php"] = r => r.LocalAddress.ToString();
            routes["/debug.php"] = r => r.LocalAddress.ToString();
        }
    }
}
