// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Logging): log levels and log events, written
// from what the game's scripts call. Not the real client library.
using System.Collections.Generic;
using Sfs2X.Core;

namespace Sfs2X.Logging
{
    public enum LogLevel
    {
        DEBUG = 100,
        INFO = 200,
        WARN = 300,
        ERROR = 400
    }

    /// <summary>Handed to log listeners; Params["message"] holds the text, which ToString returns.</summary>
    public class LoggerEvent : BaseEvent
    {
        public LoggerEvent(LogLevel level, string message)
            : base(level.ToString(), new Dictionary<string, object> { { "message", message } })
        {
        }

        public override string ToString()
        {
            return "[SFS - " + Type + "] " + Params["message"];
        }
    }
}
