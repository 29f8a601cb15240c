/*
 * Keeps a single persistent SmartFox connection for the app and logs the player in automatically.
 * Awake loads saved credentials and picks the platform name and push id. DoConnect builds a new
 * SmartFox object, registers the handlers and connects, and FixedUpdate calls ProcessEvents so
 * those handlers run. On connect, OnConnection sends a login carrying the stored credentials.
 * OnLogin then either reports a result through OnSfsLogin or saves new credentials from the server
 * and reconnects two seconds later. DisposeSFS detaches the handlers, drops the connection and
 * clears the login flag, and it dereferences sfs, so it is only reached while sfs is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Client : MonoBehaviour
{
    public const string KEY_USERNAME = "username";
    public const string KEY_PASSWORD = "password";
    public const string KEY_NICKNAME = "nickname";
    public const string KEY_PLATFORM = "platform";
    public const string KEY_PUSHAID = "pushaid";
    public const string KEY_ERRINFO = "errinfo";
    public const string KEY_PROTOCOL_VERSION = "pv";
    public const string KEY_PF_USERNAME = "username";
    public const string KEY_PF_PASSWORD = "password";
    public const string KEY_PF_NICKNAME = "nickname";
    /// <summary>
    /// Assigned in Awake, so Instance stays null until this component has woken, and a later Awake
    /// replaces it.
    /// </summary>
    static Client _inst;
    public static Client Instance { get { return _inst; } }

    public string Host = "127.0.0.1";
    public int TcpPort = 9933;

    /// <summary>
    /// Sent to the server as the "pv" integer in the login parameters.
    /// </summary>
    public int PROTOCOL_VERAION = 101;

    public Sfs2X.SmartFox sfs;

    static string m_debug_ip;

    string errorMsg;

    /// <summary>
    /// One-way lag estimate in the units of the SmartFox lagValue, written by OnPingPong.
    /// </summary>
    int clientServerLag = 0;
    public int ClientServerLag
    {
        get
        {
            return clientServerLag;
        }
    }

    /// <summary>
    /// Receives (code, message): 0 is success, 3 is a connection failure, and any other code comes
    /// from the server's "err" field except 1, which OnLogin handles internally.
    /// </summary>
    public System.Action<int, string> OnSfsLogin;
    public System.Action OnSfsDispose;
    /// <summary>
    /// Set only after a matching login or joining the room "hall", and cleared by DoConnect,
    /// OnLoginError, OnRoomJoinError and DisposeSFS.
    /// </summary>
    private bool _login;

    string m_nickname = string.Empty;
    string m_username = string.Empty;
    string m_password = string.Empty;
    string m_platform = "ios";
    string m_pushaid = string.Empty;
    public class RoomStatus
    {
        public const int WAITING = 1;
        public const int PLAYING = 2;
        public const int END = 3;
    }	
    void Awake()
    {
        // On a first run the username and password are empty and the nickname falls back to a
        // fixed default string.
        m_username = PlayerPrefs.GetString(KEY_USERNAME, string.Empty);
        m_nickname = PlayerPrefs.GetString(KEY_NICKNAME, "匿名玩家");
        m_password = PlayerPrefs.GetString(KEY_PASSWORD, string.Empty);
        // Keeps the connection object alive across scene loads.
        DontDestroyOnLoad(gameObject);
        _inst = this;
        
        if (Application.platform == RuntimePlatform.Android)
        {
            m_platform = "android";
            m_pushaid = AndroidPushNotification.Instance.Aid;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            m_platform = "ios";
            m_pushaid = IOSPushNotification.Instance.Aid;
        }
        else
        {
            // Other platforms send the RuntimePlatform enum name, for example "WindowsEditor",
            // with no push id.
            m_platform = Application.platform.ToString();
            m_pushaid = string.Empty;
        }
    }

    void FixedUpdate()
    {
        // sfs is null before the first DoConnect and after DisposeSFS, so no events are processed
        // then.
        if (null != sfs)
            sfs.ProcessEvents();
    }

    public void OnApplicationQuit()
    {
        if (null != sfs)
            sfs.Disconnect();
    }
    public string Username { get { return m_username; } }
    public string Nickname
    {
        get
        {
            return m_nickname;
        }
        set
        {
            m_nickname = value;
            // Every assignment is saved to PlayerPrefs at once.
            PlayerPrefs.SetString(KEY_NICKNAME, m_nickname);
        }
    }

    public bool isLogin
    {
        get
        {
            return _login;
        }
    }

    public void OnConnection(Sfs2X.Core.BaseEvent evt)
    {
        bool success = (bool)evt.Params["success"];

        if (success)
        {
            Sfs2X.Entities.Data.SFSObject param = new Sfs2X.Entities.Data.SFSObject();
            param.PutUtfString(KEY_USERNAME, m_username);
            param.PutUtfString(KEY_NICKNAME, m_nickname);
            param.PutUtfString(KEY_PASSWORD, m_password);
            param.PutUtfString(KEY_PLATFORM, m_platform);
            param.PutUtfString(KEY_PUSHAID, m_pushaid);
            param.PutInt(KEY_PROTOCOL_VERSION, PROTOCOL_VERAION);
            // The real username and password travel in the params object, while the request's own
            // password argument is empty; zone "sanlite1" matches the zone set in DoConnect.
            sfs.Send(new Sfs2X.Requests.LoginRequest(m_username, string.Empty, "sanlite1", param));
        }
        else
        {
            // On a failed connect the object is disposed first and then listeners get code 3.
            errorMsg = "Unable to connect to " + sfs.Config.Host + ":"
                + sfs.Config.Port + "\nIs the server running at all?";
            Debug.Log(errorMsg);
            DisposeSFS();
            if (null != OnSfsLogin)
                OnSfsLogin(3, "can't connect to server...");
        }
    }

    public void OnConnectionLost(Sfs2X.Core.BaseEvent evt)
    {
        errorMsg = "Connection lost; reason: " + (string)evt.Params["reason"];
        // The connection is disposed before the reason is examined, and a MANUAL reason keeps the
        // generic message built above.
        DisposeSFS();
        string reason = evt.Params["reason"] as string;

        if (reason != Sfs2X.Util.ClientDisconnectionReason.MANUAL)
        {
            if (reason == Sfs2X.Util.ClientDisconnectionReason.IDLE)
                errorMsg = "A disconnection occurred due to inactivity";

            else if (reason == Sfs2X.Util.ClientDisconnectionReason.KICK)
                errorMsg = "You have been kicked by the administrator";

            else if (reason == Sfs2X.Util.ClientDisconnectionReason.BAN)
                errorMsg = "You have been banned by the administrator";

            else errorMsg = "A disconnection occurred due to unknown reason; please check the server log";
        }

        Debug.Log(errorMsg);
    }

    private void OnLogin(Sfs2X.Core.BaseEvent evt)
    {
        Sfs2X.Entities.User user = evt.Params["user"] as Sfs2X.Entities.User;
        Sfs2X.Entities.Data.ISFSObject param = evt.Params["data"] as Sfs2X.Entities.Data.ISFSObject;

        // The server reports its outcome in the integer "err" of the login data, with 0 meaning
        // accepted.
        int err = param.GetInt("err");
        if (err != 0)
        {
            if (err == 1)//passwordError
            {
                // A wrong password clears the saved username and a reconnect follows two seconds
                // later with the empty username; OnSfsLogin is not called.
                OnLoginErrorPassword();
                StartCoroutine(Delay(2.0f,()=>DoConnect()));
            }
            else if (err == 2)
            {
                string msg = param.GetUtfString("errinfo");
                if(null != OnSfsLogin)
                {
                    OnSfsLogin(err, msg);
                }
            }
            else
            {
                // Unlisted codes pass errinfo when present, otherwise a text such as " unknown
                // err:5".
                string msg = string.Empty;
                if(param.ContainsKey(KEY_ERRINFO))
                {
                    msg = param.GetUtfString(KEY_ERRINFO);
                }
                else
                {
                    msg = " unknown err:" + err;
                }

                if (null != OnSfsLogin)
                {
                    OnSfsLogin(err, msg);
                }
            }
            
        }
        else
        {
            user.SetVariable(new Sfs2X.Entities.Variables.SFSUserVariable("nickname", m_nickname));

            string userid = param.GetUtfString("username");
            string passwd = param.GetUtfString("password");
            // If the server returns credentials that differ from the stored ones (for example on a
            // first run with an empty username), they are saved and the client reconnects, so
            // success is only reported on a login whose credentials already match.
            if (userid != m_username
                || passwd != m_password)
            {
                m_username = userid;
                PlayerPrefs.SetString(KEY_USERNAME, m_username);

                m_password = passwd;
                PlayerPrefs.SetString(KEY_PASSWORD, m_password);


                DisposeSFS();
                StartCoroutine(Delay(2.0f, () => DoConnect()));
            }
            else
            {
                Debug.Log(user.ToString() + " id=" + userid + " nickname=" + m_nickname);
                // Runs the Nickname setter so the current nickname is written to PlayerPrefs
                // again.
                Nickname = m_nickname;
                user.SetVariable(new Sfs2X.Entities.Variables.SFSUserVariable(KEY_USERNAME, userid));
                _login = true;

                if (null != OnSfsLogin)
                {
                    OnSfsLogin(0, string.Empty);
                }
            }
        }
        
    }
    #region Warning ok
    private void OnLoginErrorPassword()
    {
        Debug.Log("login err with err password");
        m_username = string.Empty;
        PlayerPrefs.SetString(KEY_USERNAME, m_username);
    }
    #endregion
    public void OnLoginError(Sfs2X.Core.BaseEvent evt)
    {

        errorMsg = evt.Params["errorMessage"] as string;
        Debug.Log(errorMsg);
        _login = false;
    }
    public void OnPingPong(Sfs2X.Core.BaseEvent evt)
    {
        // lagValue is a round trip, so halving gives one way; integer division makes 121 become
        // 60.
        clientServerLag = (int)evt.Params["lagValue"] / 2;
    }
    public void OnRoomJoin(Sfs2X.Core.BaseEvent evt)
    {
        Sfs2X.Entities.Room room = evt.Params["room"] as Sfs2X.Entities.Room;

        // Only the room named "hall" marks the client as logged in.
        if (room.Name == "hall")
        {
            _login = true;
        }        
    }
    public void OnRoomJoinError(Sfs2X.Core.BaseEvent evt)
    {
        errorMsg = evt.Params["errorMessage"] as string;
        Debug.Log(errorMsg);

        _login = false;
        DisposeSFS();
    }

    public void OnUserExitRoom(Sfs2X.Core.BaseEvent evt)
    {
        if (evt.Params["user"] == sfs.MySelf)
        {
        }
    }


    //EventListenerDelegate
    public void OnUserVarsUpdate(Sfs2X.Core.BaseEvent evt)
    {
    }
    //EventListenerDelegate
    public void OnProximityListUpdate(Sfs2X.Core.BaseEvent evt)
    {
    }

    public void OnExtensionResponse(Sfs2X.Core.BaseEvent evt)
    {
    }

    public void DoConnect()
    {
        // Each call replaces sfs with a fresh SmartFox object and resets the login flag.
        sfs = new Sfs2X.SmartFox();
        sfs.Debug = true;

        _login = false;
        sfs.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION, OnConnection);
        sfs.AddEventListener(Sfs2X.Core.SFSEvent.CONNECTION_LOST, OnConnectionLost);
        sfs.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN, OnLogin);
        sfs.AddEventListener(Sfs2X.Core.SFSEvent.LOGIN_ERROR, OnLoginError);
        sfs.AddEventListener(Sfs2X.Core.SFSEvent.PING_PONG, OnPingPong);
        // Every SmartFox DEBUG-level log message is echoed to the Unity console.
        sfs.AddLogListener(Sfs2X.Logging.LogLevel.DEBUG, (evt)=>
        {
            Debug.Log(evt);
        });

        errorMsg = string.Empty;
        Sfs2X.Util.ConfigData cfg = new Sfs2X.Util.ConfigData();
        cfg.Host = Host;
        cfg.Port = TcpPort;
        cfg.Zone = "sanlite1";
        sfs.Connect(cfg);
    }

    public void DisposeSFS()
    {
        // Removes the same five listeners DoConnect added, so a later DoConnect starts from a
        // clean object.
        sfs.RemoveEventListener(Sfs2X.Core.SFSEvent.CONNECTION, OnConnection);
        sfs.RemoveEventListener(Sfs2X.Core.SFSEvent.CONNECTION_LOST, OnConnectionLost);
        sfs.RemoveEventListener(Sfs2X.Core.SFSEvent.LOGIN, OnLogin);
        sfs.RemoveEventListener(Sfs2X.Core.SFSEvent.LOGIN_ERROR, OnLoginError);
        sfs.RemoveEventListener(Sfs2X.Core.SFSEvent.PING_PONG, OnPingPong);
        if (sfs.IsConnected)
            sfs.Disconnect();
        // Clearing sfs stops FixedUpdate processing and makes OnApplicationQuit skip the
        // disconnect.
        sfs = null;
        _login = false;

        if(null != OnSfsDispose)
        {
            OnSfsDispose();
        }
    }

    /// <summary>
    /// Waits the given scaled-time seconds and then runs the action, if one was given.
    /// </summary>
    IEnumerator Delay(float seconds, System.Action todo)
    {
        yield return new WaitForSeconds(seconds);
        if (null != todo)
        {
            todo();
        }
    }
}
