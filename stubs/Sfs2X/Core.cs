// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Core): events and listener delegate, written
// from what the game's scripts call. Not the real client library.
using System.Collections.Generic;
using System.Text;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        private readonly string m_type;
        private readonly Dictionary<string, object> m_params;

        public BaseEvent(string type, Dictionary<string, object> args)
        {
            m_type = type;
            m_params = args ?? new Dictionary<string, object>();
        }

        public string Type
        {
            get { return m_type; }
        }

        /// <summary>Event arguments by name; indexing a name the event does not carry throws.</summary>
        public Dictionary<string, object> Params
        {
            get { return m_params; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(m_type).Append(" {");
            bool first = true;
            foreach (var kv in m_params)
            {
                if (!first)
                {
                    sb.Append(", ");
                }
                first = false;
                sb.Append(kv.Key).Append('=').Append(kv.Value);
            }
            sb.Append('}');
            return sb.ToString();
        }
    }

    /// <summary>
    /// Only fourteen event types are defined in this stub; the real SFSEvent also defines others,
    /// such as LOGOUT and PUBLIC_MESSAGE.
    /// </summary>
    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string PING_PONG = "pingPong";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_REMOVE = "roomRemove";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string EXTENSION_RESPONSE = "extensionResponse";

        public SFSEvent(string type, Dictionary<string, object> args) : base(type, args)
        {
        }
    }
}
