// Stand-in for the app switch pages the game reads: http://appswitch.example/version.php (latest
// version, PreStart.CheckVersion), http://appswitch.example/sanlite.php (face switch,
// ReleaseVersion.GetFaceSwitch) and http://switch.example/switchv2.php (ad switch "enable,daily max",
// Admob/UnityAds.FetchConfig). A request without appname gets "err", as the callers expect.
using System;
using System.Collections.Generic;

namespace WebStandIn
{
    public static class Switches
    {
        /// <summary>The version version.php names as the latest (the game's own: no update asked).</summary>
        public static string LatestVersion = "1.2.0";
        /// <summary>The face switch sanlite.php answers ("1" on).</summary>
        public static string FaceSwitch = "1";
        /// <summary>The ad switch switchv2.php answers: enable flag, daily maximum.</summary>
        public static string AdSwitch = "1,999";

        public static void Map(Dictionary<string, Func<Request, string>> routes)
        {
            routes["/version.php"] = r => Answer(r, LatestVersion);
            routes["/sanlite.php"] = r => Answer(r, FaceSwitch);
            routes["/switchv2.php"] = r => Answer(r, AdSwitch);
        }

        static string Answer(Request r, string value) => r.Query.ContainsKey("appname") ? value : "err: no appname";
    }
}
