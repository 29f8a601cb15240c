/*
 * Runs the multiplayer lobby scene. It finds a game server host, connects through the shared
 * Client, and exchanges SmartFoxServer extension requests for the player profile, matchmaking and
 * server statistics. Start either fetches the host over HTTP or uses a fixed host, depending on
 * the static ipmode. A successful login registers the SFS event listeners, requests the profile
 * and server info, and starts a repeating server-info poll. OnExtensionResponse dispatches replies
 * by their cmd string to the Rsp methods, which update the buttons, game cells and counters.
 * OnDisable removes what Start and OnLogin added, and a login failure or disposal returns to the
 * start scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class MultiPlaySimp : MonoBehaviour
{
    const int SUPPORT_ROOM_VER = 1;
    /// <summary>
    /// Static, so the debug choice survives leaving and reloading this scene; it is shown on
    /// m_tg_debug in Awake.
    /// </summary>
    public static bool testmode = false;
    public Button m_btn_back;
    public Button m_btn_match;
    public Button[] m_btn_continue;
    /// <summary>
    /// One cell per saved game slot; RefreshPlayerProfile fills them in order from the profile's
    /// game ids.
    /// </summary>
    public mygame_cell[] m_mygame_cells;  
    public ui_status m_ui_status;
    public InputField m_if_nickname;
    public Toggle m_tg_debug;
    public Dropdown m_dp_ipmode;
    public Dropdown m_dp_gamemode;
    public Text m_text_onlineplayers_num;
    public Text m_text_rooms_num;
    public Text m_text_1v1list;
    public Text m_text_2v2list;
    /// <summary>
    /// Selects how the host is found: 0 and 2 fetch it over HTTP from different endpoints, and 1
    /// uses a fixed host. It is static so the value cycled by a failed login is still set when the
    /// scene is loaded again.
    /// </summary>
    public static int ipmode = 0;
    void Awake()
    {
        // The client prefab must exist before any Client.Instance access below, so it is loaded
        // here only when no Client is already in the scene.
        if (FindObjectOfType<Client>() == null)
        {
            PerfabManager.Load("perfabs/multi/client");
        }
        Application.targetFrameRate = 30;
        m_btn_match.onClick.AddListener(() =>
        {
            ReqMatchGame();
        });
        m_btn_back.onClick.AddListener(() =>
        {
            BackToStartScene();
        });

        m_if_nickname.text = Client.Instance.Nickname;
        m_if_nickname.onEndEdit.AddListener((arg0) =>
        { 
            Client.Instance.Nickname = arg0;
        });

        // Changing the debug flag drops the current connection and starts host discovery again.
        // StopAllCoroutines first cancels any pending GetServerInfo or Delay, so two lookups
        // cannot run at once.
        m_tg_debug.isOn = testmode;
        m_tg_debug.onValueChanged.AddListener((arg0) =>
        {
            testmode = arg0;

            StopAllCoroutines();
            Client.Instance.DisposeSFS();
            StartCoroutine(GetServerInfo());
        });
        // The ip mode selector is only visible when running in the macOS editor; elsewhere ipmode
        // keeps its stored value without a way to change it here.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            m_dp_ipmode.gameObject.SetActive(true);
        }
        else
        {
            m_dp_ipmode.gameObject.SetActive(false);
        }
        m_dp_ipmode.value = ipmode;
        m_dp_ipmode.onValueChanged.AddListener((arg0) =>
        {
            // Only the connection is dropped; the new mode takes effect the next time Start runs.
            ipmode = arg0;
            Client.Instance.DisposeSFS();
        });

        foreach (var item in m_mygame_cells)
        {
            // The local copy gives each listener its own cell, whatever scope the compiler gives
            // the loop variable, so a tap opens that cell's room.
            var room = item;
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnGameStart(room.RoomId);
            });            
        }

        m_ui_status.Close();
        Datacenter.Instance.RetrieveCitysFixData("2");
    }

    void BackToStartScene()
    {
        Misc.LoadScene("startscene", SceneTransStyle.FADE);
    }
    /// <summary>
    /// Stops any ShowStatus coroutine started by name, then waits stay seconds; a stay of 0 or less
    /// ends at once.
    /// </summary>
    IEnumerator ShowStatus(string text, float stay = 1f)
    {
        StopCoroutine("ShowStatus");
        if (stay > 0)
        {
            yield return new WaitForSeconds(stay);
        }
    }

    /// <summary>
    /// Sends the selected mode index (for example 1 for the second dropdown entry) with needrsp
    /// set. The match controls stay disabled until RspMatchGame re-enables them.
    /// </summary>
    void ReqMatchGame()
    {
        Debug.Log("send match a game :");
        ISFSObject param = new SFSObject();
        param.PutBool(PARAM_NEEDRSP, true);
        param.PutInt(PARAMS_MATCH_MODE, m_dp_gamemode.value);
        Client.Instance.sfs.Send(new ExtensionRequest(REQ_MATCH_GAME, param));
        m_ui_status.Show("communicating with server...");
        m_btn_match.interactable = false;
        m_dp_gamemode.interactable = false;
    }
    /// <summary>
    /// With matching enabled, the button stays usable but the mode is locked while waiting.
    /// Otherwise both are unlocked and the label is reset. The server counters are then refreshed.
    /// </summary>
    void RspMatchGame(bool matchenable)
    {
        Debug.Log("rsp match game from server :" + matchenable);
        m_ui_status.Close();
        if (matchenable)
        {
            m_btn_match.interactable = true;
            m_dp_gamemode.interactable = false;
            m_btn_match.GetComponentInChildren<Text>().text = "正在等待其它玩家...";
        }
        else
        {
            m_btn_match.interactable = true;
            m_dp_gamemode.interactable = true;
            m_btn_match.GetComponentInChildren<Text>().text = "快速开始";
        }

        ReqServerInfo();
    }

    /// <summary>
    /// Needs a logged-in connection, because the request carries the user name from sfs.MySelf. The
    /// match controls stay locked until RefreshPlayerProfile decides their state.
    /// </summary>
    void ReqUserProfile()
    {
        Debug.Log("send req user profile");
        ISFSObject param = new SFSObject();
        param.PutUtfString(PARAM_USERNAME, Client.Instance.sfs.MySelf.Name);
        Client.Instance.sfs.Send(new ExtensionRequest(REQ_USER_PROFILE, param));
        m_ui_status.Show("正在获取玩家信息...");
        m_btn_match.interactable = false;
        m_dp_gamemode.interactable = false;
    }
    void RspUserProfile(ISFSObject param)
    {
        Debug.Log("rsp user profile:" + param.GetDump());
        m_ui_status.Close();
        RefreshPlayerProfile(param);
    }
    
    /// <summary>
    /// Sends an empty request; the reply is handled by RspServerInfo. It also runs every 10 seconds
    /// through the timer named by funname.
    /// </summary>
    void ReqServerInfo()
    {
        Debug.Log("send req server info");
        ISFSObject param = new SFSObject();
        Client.Instance.sfs.Send(new ExtensionRequest(REQ_SERVERINFO, param));
    }
    /// <summary>
    /// Each field is optional, and a missing key leaves its text as it was. The lists are joined
    /// with a comma after every entry, so ["a","b"] shows as "a,b,".
    /// </summary>
    void RspServerInfo(ISFSObject param)
    {
        Debug.Log("rsp server info:" + param.GetDump());
        if (param.ContainsKey(PARAM_ONPLAYERNUM))
        {
            int num = param.GetInt(PARAM_ONPLAYERNUM);
            m_text_onlineplayers_num.text = num.ToString();
        }
        if (param.ContainsKey(PARAM_ROOMSNUM))
        {
            int num = param.GetInt(PARAM_ROOMSNUM);
            m_text_rooms_num.text = num.ToString();
        }
        if (param.ContainsKey(PARAM_1V1LIST))
        {
            var list = param.GetUtfStringArray(PARAM_1V1LIST);
            string text = string.Empty;
            foreach (var item in list)
            {
                text += item;
                text += ",";
            }
            m_text_1v1list.text = text;
        }
        if (param.ContainsKey(PARAM_2V2LIST))
        {
            var list = param.GetUtfStringArray(PARAM_2V2LIST);
            string text = string.Empty;
            foreach (var item in list)
            {
                text += item;
                text += ",";
            }
            m_text_2v2list.text = text;
        }
    }
    /// <summary>
    /// InvokeRepeating and IsInvoking look the method up by this string, so it must match
    /// ReqServerInfo exactly.
    /// </summary>
    const string funname = "ReqServerInfo";
    /// <summary>
    /// One-shot flag: after the next successful login it shows a notice for 5 seconds and is
    /// cleared.
    /// </summary>
    public bool NotifyPushEnable;
    void Start()
    {
        // The match controls start locked; RefreshPlayerProfile unlocks them once the profile has
        // arrived.
        m_btn_match.interactable = false;
        m_dp_gamemode.interactable = false;

        foreach (var item in m_mygame_cells)
        {
            item.Init();
        }

        // These subscriptions are removed in OnDisable, so the Client cannot call this component
        // after it has been disabled.
        Client.Instance.OnSfsLogin += OnLogin;
        Client.Instance.OnSfsDispose += OnDispose;
        // Modes 0 and 2 find the host over HTTP, while mode 1 connects directly. Any other value
        // does neither.
        if (ipmode == 0 || ipmode == 2)
        {
            StartCoroutine(GetServerInfo());
        }
        else if (ipmode == 1)
        {
            Client.Instance.Host = "203.0.113.10";
            Client.Instance.DoConnect();
        }
    }
    /// <summary>
    /// Polls the request once per frame until it is done. Success requires no error and a non-empty
    /// body, and the body is used as the host as it stands. If already logged in, calling
    /// OnLogin(0, "") skips reconnecting but still registers listeners and requests data. On
    /// failure the message stays for 5 seconds, then the scene goes back.
    /// </summary>
    IEnumerator GetServerInfo()
    {
        m_ui_status.Show("获取服务器信息...");
        
        string url_serverinfo = "http://1.lobby.example/server.php";
        if (ipmode == 2)
        {
            url_serverinfo = "http://1.lobby.example/debug.php";
        }

        WWW www = new WWW(url_serverinfo);
        while (!www.isDone)
        {
            yield return 1;
        }
        
        Debug.Log(www.text + " err:" + www.error);
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            Client.Instance.Host = www.text;

            if (!Client.Instance.isLogin)
            {
                Client.Instance.DoConnect();
                m_ui_status.Show("正在连接服务器");
            }
            else
            {
                OnLogin(0, string.Empty);
            }
        }
        else
        {
            m_ui_status.Show("连接服务器失败");
            yield return new WaitForSeconds(5f);
            BackToStartScene();
        }
    }
    void OnDisable()
    {
        Client.Instance.OnSfsLogin -= OnLogin;
        Client.Instance.OnSfsDispose -= OnDispose;
        // The listeners were added to this sfs instance in OnLogin; the check skips removal when
        // no connection object exists.
        if (Client.Instance.sfs != null)
        {
            Client.Instance.sfs.RemoveEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_ADD, OnRoomAdd);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_REMOVE, OnRoomRemove);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariableUpdate);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        }
    }

    /// <summary>
    /// Listeners are added only after login, when Client.Instance.sfs is available. On success it
    /// requests the profile and server info and starts the poll. On failure it shows errinfo, and 3
    /// seconds later advances ipmode, wrapping at the dropdown option count, before going back.
    /// With 3 options, ipmode 2 becomes 0, so the next visit tries a different host source.
    /// </summary>
    void OnLogin(int err, string errinfo)
    {
        if (err == 0)
        {
            Client.Instance.sfs.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
            Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_ADD, OnRoomAdd);
            Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_REMOVE, OnRoomRemove);
            Client.Instance.sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariableUpdate);

            ReqUserProfile();
            ReqServerInfo();
            StartReqServerInfoTimer();
            if (NotifyPushEnable)
            {
                NotifyPushEnable = false;
                m_ui_status.Show("推送功能未打开...");
                StartCoroutine(Delay(5f, () =>
                {
                    m_ui_status.Close();
                }));
            }
        }
        else
        {
            m_ui_status.Show(errinfo);
            StartCoroutine(Delay(3f, () =>
            {
                if (err != 0)
                {
                    ipmode++;
                    if (ipmode >= m_dp_ipmode.options.Count)
                    {
                        ipmode = 0;
                    }
                }
                BackToStartScene();
            }));
        }        
    }

    /// <summary>
    /// The poll is stopped first so ReqServerInfo is not invoked again on a disposed connection.
    /// </summary>
    void OnDispose()
    {
        StopReqServerInfoTimer();
        BackToStartScene();
    }
    /// <summary>
    /// Dispatches on the cmd string in evt.Params; commands not listed are ignored. A game-start
    /// notice loads the game scene for the room id sent by the server.
    /// </summary>
    void OnExtensionResponse(BaseEvent evt)
    {
        string cmd = evt.Params["cmd"] as string;
        Debug.Log("ExtRsp cmd:" + cmd);
        ISFSObject param = evt.Params["params"] as ISFSObject;
        switch (cmd)
        {
            case RSP_USER_PROFILE:
                {
                    RspUserProfile(param);
                }
                break;
            case RSP_MATCH_GAME:
                {
                    bool matchenable = param.GetBool(PARAM_MATCHENABLE_KEY);
                    RspMatchGame(matchenable);
                }
                break;
            case NOTIFY_GAMESTART:
                {
                    int roomId = param.GetInt(PARAM_ROOMID);                    
                    OnGameStart(roomId);
                }
                break;
            case RSP_SERVERINFO:
                {
                    RspServerInfo(param);
                }
                break;
        }
    }
    void OnUserVariableUpdate(BaseEvent evt)
    {
        Debug.Log("user variable update");
    }
    void OnRoomAdd(BaseEvent evt)
    {
        Room room = evt.Params["room"] as Room;
        Debug.Log("add a room " + room);
    }
    void OnRoomRemove(BaseEvent evt)
    {
    }
    void OnRoomVariableUpdate(BaseEvent evt)
    {
        Room room = evt.Params["room"] as Room;
        Debug.Log(room + " var changed");
        // The changed variables come as an untyped list, so they are cast before logging.
        System.Collections.ArrayList vars = (System.Collections.ArrayList)evt.Params["changedVars"];
        Debug.Log(vars);
    }

    /// <summary>
    /// The room id is stored on MultiplayerL2 before loading, so the next scene can read which room
    /// to join.
    /// </summary>
    void OnGameStart(int roomid)
    {
        MultiplayerL2.RoomId = roomid;
        Debug.Log("game start :" + roomid);
        Misc.LoadScene("multiplayl2", SceneTransStyle.FADE);
    }

    /// <summary>
    /// All cells are reset and disabled first, so slots beyond the new list do not keep old games.
    /// For example, with 3 cells and game ids [5,7], cells 0 and 1 are set and enabled, and cell 2
    /// stays empty. Extra ids beyond the cell count are ignored. The match button then has three
    /// states: waiting when matching is already on, startable when a slot is free (here 2 &lt; 3),
    /// and disabled when every cell holds a game.
    /// </summary>
    void RefreshPlayerProfile(ISFSObject param)
    {
        bool matchenable = GetUserMatchEnable(param);
        for (int i = 0; i < m_mygame_cells.Length; i++)
        {
            m_mygame_cells[i].Init();
            m_mygame_cells[i].GetComponent<Button>().interactable = false;
        }
        var gameids = GetUserGameids(param);
        if (gameids != null)
        {
            for (int i = 0; i < gameids.Length && i < m_mygame_cells.Length; i++)
            {
                m_mygame_cells[i].SetGame(gameids[i]);
                m_mygame_cells[i].GetComponent<Button>().interactable = true;
            }
        }
        if (matchenable)
        {
            m_btn_match.interactable = true;
            m_dp_gamemode.interactable = false;
            m_btn_match.GetComponentInChildren<Text>().text = "正在等待其它玩家...";
        }
        else if (gameids == null || gameids.Length < m_mygame_cells.Length)
        {
            m_btn_match.interactable = true;
            m_dp_gamemode.interactable = true;
            m_btn_match.GetComponentInChildren<Text>().text = "开始匹配";
        }
        else
        {
            m_btn_match.interactable = false;
            m_dp_gamemode.interactable = false;
            m_btn_match.GetComponentInChildren<Text>().text = "无法匹配";
        }
    }
    /// <summary>
    /// Returns the id as decimal text, so 12 gives "12".
    /// </summary>
    string GetCityNameById(int mapid)
    {
        return mapid.ToString();
    }

    /// <summary>
    /// Both helpers read from the nested userprofile object in the reply, not from the top level of
    /// the reply.
    /// </summary>
    bool GetUserMatchEnable(ISFSObject param)
    {
        ISFSObject userprofile = param.GetSFSObject(PARAM_USER_PROFILE);
        return userprofile.GetBool(PARAM_MATCHENABLE_KEY);
    }
    int[] GetUserGameids(ISFSObject param)
    {
        ISFSObject userprofile = param.GetSFSObject(PARAM_USER_PROFILE);
        return userprofile.GetIntArray(PARAM_GAMESIDS_KEY);
    }

    /// <summary>
    /// The IsInvoking check stops a second login from stacking another schedule. The first call
    /// comes after 1 second, then every 10 seconds.
    /// </summary>
    void StartReqServerInfoTimer()
    {
        if (!IsInvoking(funname))
        {
            InvokeRepeating(funname, 1, 10);
        }
    }
    void StopReqServerInfoTimer()
    {
        if (IsInvoking(funname))
        {
            CancelInvoke(funname);
        }
    }
    System.Collections.IEnumerator Delay(float seconds, System.Action todo)
    {
        yield return new WaitForSeconds(seconds);
        if (todo != null)
        {
            todo();
        }
    }
    /// <summary>
    /// Command names and parameter keys of the server protocol. In the room commands, the request
    /// and response share one string, so a reply carries the same cmd as its request.
    /// </summary>
    public const int PLAYER_SLOT_NUM = 2;
    public const string REQ_USER_PROFILE = "req.userprofile";
    public const string RSP_USER_PROFILE = "rsp.userprofile";

    public const string REQ_MATCH_GAME = "req.matchgame";
    public const string RSP_MATCH_GAME = "rsp.matchgame";
    
    public const string REQ_QUITGAME = "req.quitroom";
    public const string RSP_QUITGAME = "rsp.quitroom";
    
    public const string REQ_SERVERINFO = "req.serverinfo";
    public const string RSP_SERVERINFO = "rsp.serverinfo";

    public const string REQ_ROOMINFO = "room.roominfo";
    public const string RSP_ROOMINFO = "room.roominfo";
    public const string REQ_TURNREMAIN = "room.turnremain";
    public const string RSP_TURNREMAIN = "room.turnremain";
    public const string REQ_GETMENU = "room.getmenu";
    public const string RSP_GETMENU = "room.getmenu";
    public const string REQ_L2ARMYCMD = "room.l2armycmd";
    public const string RSP_L2ARMYCMD = "room.l2armycmd";
    public const string REQ_TURNEND = "room.turnend";
    public const string RSP_TURNEND = "room.turnend";

    public const string NOTIFY_GAMESTART = "gamestart";
    public const string NOTIFY_NEWDAY = "newday";
    public const string NOTIFY_TURNCHANGE = "turnchange";
    public const string NOTIFY_GAMEOVER = "gameover";

    public const string PARAM_USER_PROFILE = "userprofile";
    public const string PARAM_MATCHENABLE_KEY = "matchenable";
    public const string PARAM_GAMESIDS_KEY = "gameids";
    public const string PARAM_ONPLAYERNUM = "playercount";
    public const string PARAM_ROOMSNUM = "roomcount";
    public const string PARAM_1V1LIST = "1v1list";
    public const string PARAM_2V2LIST = "2v2list";
    public const string PARAM_USERNAME = "username";
    public const string PARAMS_MATCH_MODE = "gamemode";

    public const string PARAM_ROOMID = "roomid";
    public const string PARAM_NEEDRSP = "needrsp";
    public const string PARAM_ERR = "err";
    public const string PARAM_TURNREMAIN = "turnremain";
    public const string PARAM_NEWDAY = "newday";
    public const string PARAM_XY = "xy";
    public const string PARAM_ARMYID = "id";
    public const string PARAM_DEST_XY = "destxy";
    public const string PARAM_DEST_ARMYID = "destid";
    public const string PARAM_L2ARMYCMD = "l2cmd";
    public const string PARAM_SYNID = "synid";
    public const string PARAM_DIR = "dir";
    public const string PARAM_FORMAT = "format";
    public const string PARAM_CLIENT_ACTED = "acted";

    public const string PARAM_INFO_KEY = "info";
    public const string PARAM_INFO_MAPID_KEY = "mapid";
    public const string PARAM_INFO_PLAYERS_KEY = "players";
    public const string PARAM_CONST_HERO_KEY = "chero";
    public const string PARAM_CONST_HERO_ID_KEY = "id";
    public const string PARAM_CONST_HERO_NAME_KEY = "name";
    public const string PARAM_CONST_HERO_WU_KEY = "wu";
    public const string PARAM_CONST_HERO_ZHI_KEY = "zhi";
    public const string PARAM_CONST_HERO_ZXDF_KEY = "zxdf";
    public const string PARAM_CONST_HERO_ZXBITS_KEY = "zxbits";
    public const string PARAM_CONST_HERO_SKILLS_KEY = "skills";

    public const string PARAM_CONST_MAP_KEY = "cmap";
    public const string PARAM_CONST_MAP_X_KEY = "x";
    public const string PARAM_CONST_MAP_Y_KEY = "y";
    public const string PARAM_CONST_MAP_TERRAIN_KEY = "tr";

    public const string PARAM_TURN_KEY = "turn";
    public const string PARAM_TURN_CURPLAYER_KEY = "curplayer";
    public const string PARAM_TURN_GAMEPHASE_KEY = "phase";

    public const string PARAM_GS_KEY = "gamestatus";
    public const string PARAM_GS_DAYSREMAIN_KEY = "daysremain";
    public const string PARAM_GS_MAXDAYS_KEY = "maxdays";
    public const string PARAM_GS_WEATHER_KEY = "weather";
    public const string PARAM_GS_WINDDIR_KEY = "winddir";
    
    public const string PARAM_GS_MAPDATA_KEY = "mapdata";
    public const string PARAM_GS_MAPDATA_X_KEY = "x";
    public const string PARAM_GS_MAPDATA_Y_KEY = "y";
    public const string PARAM_GS_MAPDATA_FIRED_KEY = "fired";

    public const string PARAM_GS_ARMYDATA_KEY = "armydata";
    public const string PARAM_GS_ARMYDATA_ID_KEY = "id";
    public const string PARAM_GS_ARMYDATA_ZX_KEY = "zx";
    public const string PARAM_GS_ARMYDATA_TILI_KEY = "tili";
    public const string PARAM_GS_ARMYDATA_QILI_KEY = "qili";
    public const string PARAM_GS_ARMYDATA_X_KEY = "x";
    public const string PARAM_GS_ARMYDATA_Y_KEY = "y";
    public const string PARAM_GS_ARMYDATA_DIR_KEY = "dir";
    public const string PARAM_GS_ARMYDATA_SHIBING_KEY = "shib";
    public const string PARAM_GS_ARMYDATA_SHANGBING_KEY = "shab";
    public const string PARAM_GS_ARMYDATA_HUNLUAN_KEY = "hunluan";
    public const string PARAM_GS_ARMYDATA_DEAD_KEY = "dead";
    public const string PARAM_GS_ARMYDATA_ACTED_KEY = "acted";
    public const string PARAM_GS_ARMYDATA_OWNER_KEY = "owner";
    public const string PARAM_GS_ARMYDATA_MOVED_KEY = "moved";
    public const string PARAM_GS_ARMYDATA_SUGONG_KEY = "sugong";
}
