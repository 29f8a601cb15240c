// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Util): connection settings and disconnection
// reasons, written from what the game's scripts call. Not the real client library.
namespace Sfs2X.Util
{
    public class ConfigData
    {
        public ConfigData()
        {
            Host = "127.0.0.1";
            Port = 9933;
            Zone = string.Empty;
        }

        public string Host { get; set; }
        public int Port { get; set; }
        public string Zone { get; set; }
    }

    public static class ClientDisconnectionReason
    {
        public const string MANUAL = "manual";
        public const string IDLE = "idle";
        public const string KICK = "kick";
        public const string BAN = "ban";
        public const string UNKNOWN = "unknown";
    }
}
