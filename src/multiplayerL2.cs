/*
 * Runs the client side of a networked turn-based battle on a 21x21 grid, talking to a
 * SmartFoxServer 2X room extension through Client.Instance.sfs. Start sets up the panels and
 * buttons, then EnterScene leaves any room still joined and joins RoomId. The join triggers
 * "room.roominfo", whose response builds the player, hero and army tables and starts the first
 * turn. Server replies come through OnExtensionResponse by command string. Request/response pairs
 * share the m_rsp_param and m_rsp_err slots, which coroutines poll. Batches of "notify.atomaction"
 * are queued and replayed one at a time as animations. Local input runs from army click, to a
 * server-built menu, to a per-command coroutine that sends "room.l2armycmd", with Controlable and
 * InCommunicating blocking input while work is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
//乱战入口
public class MultiplayerL2 : MonoBehaviour
{
    /// <summary>
    /// Scene references set in the Inspector. Start and the handlers use them without null checks,
    /// so each must be assigned before the scene starts.
    /// </summary>
    public l2_ui_map m_l2uimap;
    public l2_ui_MP_info m_l2mpinfo;
    public ui_status m_l2status;
    public ui_sysinfo m_l2sysinfo;
    public ui_mp_armyinfo m_l2mparmyinfo;
    public ui_mp_terrian m_l2mpterrian;
    public l2_ui_dir_select m_l2dirselect;
    public Image m_l2pointer;
    public ui_dynmenu m_l2dynmenu1;
    public l2_ui_confirm m_l2bconfirm;
    public ui_confirm m_uiconfirm;
    public l2_ui_hpchange m_l2uihpchange;
    public ui_mp_zhenxing m_l2uiformat;
    public l2_battle_map m_l2bmap;
    public ui_bottom_info m_l2bottominfo;
    public ui_mp_detail m_l2mpdetail;
    public Button m_btn_detail;
    public ui_mp_battlers m_l2mpbattlers;
    public Text m_l2Online;
    public Button m_btn_turnend;
    public Button m_btn_quit;
    /// <summary>
    /// Skill effect animations. The Atom* coroutines play them at a grid through
    /// m_l2uimap.PlaySkill and then poll their Completed flag frame by frame before moving on.
    /// </summary>
    public ui_anim m_skill_critcal;
    public ui_anim m_skill_luoshi;
    public ui_anim m_skill_shuiji;
    public ui_anim m_skill_huifu;
    public ui_anim m_skill_tengjia;
    public ui_anim m_skill_tengjia_fire;
    public ui_anim m_skill_guwu;
    public ui_anim m_skill_yaoshu;
    public ui_anim m_skill_huanshu;
    public ui_anim m_skill_fubing;
    public ui_anim m_skill_shuishen;
    public ui_anim m_skill_fanji;
    public ui_anim m_skill_tuji;
    public ui_anim m_skill_leiji;

    /// <summary>
    /// Room to join, set before this scene loads. EnterRoomSynStatus joins it, and ReqRoomInfo,
    /// ReqGetTurnRemain and ReqQuitRoom also send it as "roomid".
    /// </summary>
    public static int RoomId;

    /// <summary>
    /// Parts of the "room.roominfo" reply. m_rv_gs is kept after the initial sync because LgNewDay
    /// later reads "maxdays" from it to number the days.
    /// </summary>
    ISFSObject m_rv_info;
    ISFSObject m_rv_turn;
    ISFSObject m_rv_gs;
    ISFSArray m_rv_const_hero;
    ISFSObject m_rv_const_map;

    /// <summary>
    /// m_heros, m_armys and m_l2armys all share one key: the hero id, which the server also uses as
    /// the army id. CreateL2Army keys the view by m_hero.m_id, while SynRVArmyData and every Atom*
    /// handler look armies up by "armyid".
    /// </summary>
    Dictionary<int, DataHero> m_heros;
    Dictionary<int, DataArmy> m_armys;
    /// <summary>
    /// m_players maps username to player for lookups. m_playerpos holds the same DataPlayer objects
    /// in the order the server listed them, for the totals and the detail panel.
    /// </summary>
    Dictionary<string, DataPlayer> m_players;
    List<DataPlayer> m_playerpos;
    Dictionary<int, l2_ui_army> m_l2armys;

    /// <summary>
    /// Command currently being entered for an army. Its setter shows the end-turn button only while
    /// no command is in progress. The Controlable setter also writes that button's visibility, so
    /// the last of the two assignments wins.
    /// </summary>
    L2ARMYCMD m_cmd = L2ARMYCMD.NONE;
    L2ARMYCMD L2Cmd
    {
        get
        {
            return m_cmd;
        }
        set
        {
            m_cmd = value;
            m_btn_turnend.gameObject.SetActive(m_cmd == L2ARMYCMD.NONE);
        }
    }
    string m_curplayer;
    GamePhase m_gamephase;

    /// <summary>
    /// True while a request or atom playback is pending. The setter hides the quit button for that
    /// time, and Controlable reads false while it is set.
    /// </summary>
    bool m_WaitingRsp = false;
    bool InCommunicating
    {
        get
        {
            return m_WaitingRsp;
        }
        set
        {
            m_WaitingRsp = value;
            m_btn_quit.gameObject.SetActive(!m_WaitingRsp);
        }
    }
    /// <summary>
    /// Current handler for army clicks, reached through OnArmyClickDelagate. It is set to null
    /// while a command waits for input, so clicks on armies are ignored, and CmdEnd or LgTurnChange
    /// restore OnArmyClick.
    /// </summary>
    System.Action<l2_ui_army> OnArmyClickedDelegate;

    /// <summary>
    /// m_atomque holds notify batches that have not been played yet. m_curaction is the batch being
    /// played, and it stays non-null for the whole playback, which LgTurnChange and LgGameOver wait
    /// on.
    /// </summary>
    List<ISFSObject> m_atomque;
    ISFSObject m_curaction;
    /// <summary>
    /// m_rsp_param is the single reply slot for menu and command requests. Requests clear it to
    /// null and the waiting coroutine polls until a response handler fills it, so only one such
    /// request can be outstanding at a time.
    /// </summary>
    ISFSObject m_rsp_param;
    int m_rsp_err;
    bool m_atomaction_playing;
    /// <summary>
    /// Position and facing saved by OnCmdYidong before a local move, so backing out can put the
    /// army back where it was. No server request has been sent at that point.
    /// </summary>
    GRIDXY m_prev_gridxy;
    DIR m_prev_dir;

    /// <summary>
    /// Every army view's OnClickEvent is wired here in SynRVArmyData. Swapping
    /// OnArmyClickedDelegate therefore changes the click behaviour of all armies at once, and a
    /// null delegate turns clicks into no-ops.
    /// </summary>
    private void OnArmyClickDelagate(l2_ui_army l2army)
    {
        if (OnArmyClickedDelegate != null)
        {
            OnArmyClickedDelegate(l2army);
        }
    }
    // Use this for initialization
    void Start()
    {
        // The tables must exist before EnterScene runs, because the room-info reply fills them
        // through Dictionary.Add.
        m_heros = new Dictionary<int, DataHero>();
        m_armys = new Dictionary<int, DataArmy>();
        m_players = new Dictionary<string, DataPlayer>();
        m_playerpos = new List<DataPlayer>();
        m_l2armys = new Dictionary<int, l2_ui_army>();




        // Other code calls SoundManager.instance without checking it, so the sound prefab is
        // loaded here when the scene is entered without one.
        if (SoundManager.instance == null)
        {
            PerfabManager.Load("perfabs/common/sound");
        }
        m_l2uimap.Initialize();
        m_l2mpinfo.Init();
        m_l2bmap = l2_battle_map.Instance;
        m_l2status.Close();
        m_l2uimap.Scrollable(true);
        m_l2uimap.OnGridClick = OnMapClick;
        m_l2mparmyinfo.Close();
        m_l2mpterrian.Close();
        m_l2dirselect.Close();
        m_l2dynmenu1.Close();
        m_l2bconfirm.Close();
        m_uiconfirm.Close();
        m_l2uiformat.Close();
        m_l2bottominfo.Show(string.Empty);
        m_l2mpdetail.Close();
        // Detail button: shows every player in server order with the current player's nickname.
        // The nickname stays empty when m_curplayer is not a key in m_players.
        m_btn_detail.onClick.AddListener(()=>
        {
			string nickname = string.Empty;
			if(m_players.ContainsKey(m_curplayer))
			{
				nickname = m_players[m_curplayer].m_nickname;
			}
			m_l2mpdetail.Show(m_playerpos,nickname);
        });
        m_l2mpbattlers.Close();
        m_l2Online.gameObject.SetActive(false);
        m_btn_quit.onClick.AddListener(() =>
        {
            DoExitScene();
        }
        );
        // End-turn opens a confirmation only when input is allowed. The actual turn switch arrives
        // later as a "turnchange" notify from the server.
        m_btn_turnend.onClick.AddListener(() =>
        {
            if (Controlable)
            {
                StartCoroutine(ReqTurnEnd());
            }
        });
        // Panel setup and listener hooks come first, so the first server reply finds its UI ready.
        EnterScene();
    }

    /// <summary>
    /// Removes the SmartFox listeners and the dispose hook, so handlers on this destroyed object
    /// are no longer called after the scene changes.
    /// </summary>
    private void OnDestroy()
    {
        ExitScene();
    }

    /// <summary>
    /// On regaining focus during a turn, the remaining turn time is requested again, so the
    /// countdown is re-synced with the server value after time spent in the background.
    /// </summary>
    void OnApplicationFocus(bool onfocus)
    {
        if (onfocus && Client.Instance != null && Client.Instance.sfs != null &&  m_gamephase == GamePhase.TURN)
        {
            ReqGetTurnRemain();
        }
    }

    /// <summary>
    /// Registers the room and extension handlers, and returns to the "multiplayerSimp" scene if the
    /// SmartFox client is disposed. Each registration is undone in ExitScene.
    /// </summary>
    void EnterScene()
    {
        Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoined);
        Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinedErr);
        Client.Instance.sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        Client.Instance.sfs.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
        Client.Instance.sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);

        Client.Instance.OnSfsDispose += DoExitScene;

        StartCoroutine(EnterRoomSynStatus());
    }

    /// <summary>
    /// A player counts as online only when a user with their username is in the last joined room.
    /// With no client, connection or room, every player is marked offline.
    /// </summary>
    void RefreshOnline()
    {
        foreach (DataPlayer p in m_players.Values)
        {
            if (Client.Instance == null || Client.Instance.sfs == null || Client.Instance.sfs.LastJoinedRoom == null)
            {
                p.m_online = false;
            }
            else
            {
                User u = Client.Instance.sfs.LastJoinedRoom.GetUserByName(p.m_username);
                if (u != null)
                {
                    p.m_online = true;
                }
                else
                {
                    p.m_online = false;
                }
            }
        }
    }

    /// <summary>
    /// Shows the online or offline banner for a player. Any pending hide is cancelled first, so a
    /// second event within 5 seconds shows the newer text for a full 5 seconds. The timer is found
    /// by method name, so renaming NotifyOnlineEventTimeout breaks the hide.
    /// </summary>
    void NotifyOnlineEvent(string nickname, bool online)
    {
        m_l2Online.gameObject.SetActive(true);

        if (online)
        {
            m_l2Online.text = string.Format("{0} 上线",nickname);
        }
        else
        {
            m_l2Online.text = string.Format("{0} 离线",nickname);
        }

        if (IsInvoking("NotifyOnlineEventTimeout"))
        {
            CancelInvoke("NotifyOnlineEventTimeout");
        }

        Invoke("NotifyOnlineEventTimeout", 5.0f);
    }

    private void NotifyOnlineEventTimeout()
    {
        m_l2Online.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only sfs is checked here. Client.Instance itself must still exist when this runs from
    /// OnDestroy.
    /// </summary>
    void ExitScene()
    {
        if (Client.Instance.sfs != null)
        {
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoined);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinedErr);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
        }

        Client.Instance.OnSfsDispose -= DoExitScene;
    }

    /// <summary>
    /// If the client is still in a room, a leave request is sent, and the coroutine waits for a
    /// USER_EXIT_ROOM event before joining RoomId with an empty password. Any USER_EXIT_ROOM event
    /// ends the wait. The temporary listener is removed before the join so later exits do not touch
    /// the local flag.
    /// </summary>
    IEnumerator EnterRoomSynStatus()
    {
        Room lastroom = Client.Instance.sfs.LastJoinedRoom;
        bool leavedroom = true;
        if (lastroom != null)
        {
            leavedroom = false;
            Client.Instance.sfs.Send(new LeaveRoomRequest(lastroom));
            EventListenerDelegate leavedelegate = delegate(BaseEvent evt)
            {
                leavedroom = true;
            };
            Client.Instance.sfs.AddEventListener(SFSEvent.USER_EXIT_ROOM,leavedelegate);
            while(!leavedroom)
            {
                yield return 1;
            }
           Client.Instance.sfs.RemoveEventListener(SFSEvent.USER_EXIT_ROOM,leavedelegate);
        }
        Client.Instance.sfs.Send(new JoinRoomRequest(RoomId, string.Empty));
    }

    /// <summary>
    /// Routes extension replies by their "cmd" string. Replies to requests fill shared slots or
    /// update the UI, while server-pushed events such as newday, turnchange, notify.atomaction and
    /// gameover start their own flows. Unknown commands fall through the switch and are ignored.
    /// </summary>
    void OnExtensionResponse(BaseEvent evt)
    {
        string cmd = evt.Params["cmd"] as string;
        ISFSObject param = evt.Params["params"] as ISFSObject;

        Debug.Log("ExtRsp cmd:" + cmd + " params:" + param.GetDump());

        switch (cmd)
        {
            case "room.roominfo":
                {
                    RspRoomInfo(param);
                }
                break;
            case "room.turnremain":
                {
                    RspGetTurnRemain(param);
                }
                break;
            case "room.getmenu":
                {
                    RspArmyMenu(param);
                }
                break;
            case "newday":
                {
                    int daysremain = param.GetInt("daysremain");
                    WEATHER weather = (WEATHER)param.GetInt("weather");
                    WIND_DIR winddir = (WIND_DIR)param.GetInt("winddir");
                    OnNewDay(daysremain, weather, winddir);
                }
                break;
            case "turnchange":
                {
                    int turntime = param.GetInt("turnremain");
                    ISFSObject turn = param.GetSFSObject("turn");
                    Debug.Log(turn.GetDump());
                    OnTurnChange(turntime, turn);
                }
                break;
            case "room.l2armycmd":
                {
                    RspL2ArmyCmd(param);
                }
                break;

            // Each batch gets its own coroutine. Only the first one plays; the others just
            // enqueue, which keeps batches in arrival order.
            case "notify.atomaction":
                {

                    StartCoroutine ( PushAtomActions(param));
                }
                break;
            case "gameover":
                {
                    OnGameOver();
                }
                break;
            case "rsp.quitroom":
                {
                    RspQuitRoom();
                }
                break;

        }
    }

    /// <summary>
    /// Queues a batch and plays the queue unless a playback is already running. Example: batch A
    /// arrives and starts playing; batch B arrives meanwhile, is appended, and its coroutine exits
    /// because m_curaction is A. When A finishes the queue still holds B, so after one frame B
    /// plays. When B finishes the queue is empty, so m_curaction is cleared and InCommunicating is
    /// released.
    /// </summary>
    IEnumerator PushAtomActions(ISFSObject param)
    {
        if(m_atomque==null)
        {
            m_atomque = new List<ISFSObject>();
        }

        m_atomque.Add(param);
        if(m_curaction != null)
        {
            yield break;
        }

        while(m_atomque.Count>0)
        {
            InCommunicating = true;
            m_curaction = m_atomque[0];
            m_atomque.RemoveAt(0);
            yield return StartCoroutine(PlayAtomAction(m_curaction));
            if(m_atomque.Count == 0)
            {
                m_curaction = null;
                InCommunicating = false;
                yield break;
            }
            else
            {
                yield return 1;
            }
        }

        yield return 1;
    }

    /// <summary>
    /// Plays the atom list stored under "aaa". A missing or empty list plays nothing, but the batch
    /// still counts as played.
    /// </summary>
    IEnumerator PlayAtomAction(ISFSObject actions)
    {
        ISFSArray atoms = actions.GetSFSArray("aaa");
        if(atoms!=null && atoms.Size()>0)
        {
            yield return StartCoroutine(DoAtomAction(atoms));
        }
    }

    /// <summary>
    /// Announces a user only when they are a known player of this battle, then recomputes the
    /// online flags of all players from the room's user list.
    /// </summary>
    void OnUserEnterRoom(BaseEvent evt)
    {
        User u = (User)evt.Params["user"];
        DataPlayer dp = null;
        if (m_players.ContainsKey(u.Name))
        {
            dp = m_players[u.Name];
            NotifyOnlineEvent(dp.m_nickname, true);
        }
        RefreshOnline();
    }

    void OnUserExitRoom(BaseEvent evt)
    {
        User u = (User)evt.Params["user"];
        DataPlayer dp = null;
        if (m_players.ContainsKey(u.Name))
        {
            dp = m_players[u.Name];
            NotifyOnlineEvent(dp.m_nickname, false);
        }
        RefreshOnline();
    }

    /// <summary>
    /// Room info is requested only after the join succeeds, because the request is sent to
    /// LastJoinedRoom.
    /// </summary>
    void OnRoomJoined(BaseEvent evt)
    {
        OnJoindRoom();
    }

    /// <summary>
    /// A failed join leaves the battle scene and goes back to "multiplayerSimp".
    /// </summary>
    void OnRoomJoinedErr(BaseEvent evt)
    {
        Debug.Log("join room err");
        DoExitScene();
    }

    /// <summary>
    /// Updates the day counter, weather and wind on the info panel and the map. LgNewDay then shows
    /// the day number for 2 seconds.
    /// </summary>
    void OnNewDay(int daysremain, WEATHER weather, WIND_DIR winddir)
    {
        Debug.Log(string.Format("new day {0},weather={1},winddir={2}", daysremain, weather, winddir));
        m_l2mpinfo.SetTimeRemain(daysremain);
        m_l2mpinfo.SetWeather(weather);
        m_l2mpinfo.SetWindDir(winddir);
        m_l2uimap.UpdateWeather(weather);
        StartCoroutine(LgNewDay(daysremain));

    }

    /// <summary>
    /// Records whose turn it is and the new phase, resets the turn countdown, and hands off to
    /// LgTurnChange. That coroutine waits for any atom playback before switching control, so
    /// animations from the previous turn finish first.
    /// </summary>
    void OnTurnChange(int turntime, ISFSObject turn)
    {
        if (Client.Instance.sfs == null)
        {
            return;
        }
        m_curplayer = GetRVCurplayer(turn);
        m_l2mpinfo.SetCurPlayer(0);
        m_gamephase = GetRvGamePhase(turn);
        m_l2mpinfo.SetTurnRemain(turntime);
        StopCoroutine(ReqTurnEnd());
        StartCoroutine(LgTurnChange(m_curplayer, false));
    }

    /// <summary>
    /// Blocks input immediately, then LgGameOver waits for running animations before showing the
    /// result.
    /// </summary>
    void OnGameOver()
    {
        m_gamephase = GamePhase.GAMEOVER;
        Controlable = false;
        StartCoroutine(LgGameOver());
    }

    void OnJoindRoom()
    {
        ReqRoomInfo();
    }

    /// <summary>
    /// Asks for confirmation and polls the dialog's Yes/No flags each frame. Only Yes sends
    /// "room.turnend", with empty parameters; No just ends the coroutine.
    /// </summary>
    IEnumerator ReqTurnEnd()
    {
        m_uiconfirm.Show("确定要结束本回合吗?");
        while (!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
        {
            yield return 1;
        }

        if (m_uiconfirm.YesClicked)
        {
            ISFSObject param = SFSObject.NewInstance();

            Client.Instance.sfs.Send(new ExtensionRequest("room.turnend", param, Client.Instance.sfs.LastJoinedRoom));
        }
    }

    /// <summary>
    /// The status text stays up until RspGetTurnRemain closes it.
    /// </summary>
    void ReqGetTurnRemain()
    {
        ISFSObject param = SFSObject.NewInstance();
        param.PutInt("roomid", RoomId);
        Client.Instance.sfs.Send(new ExtensionRequest("room.turnremain", param, Client.Instance.sfs.LastJoinedRoom));
        m_l2status.Show("获取服务器信息...");

    }

    /// <summary>
    /// Replaces the displayed countdown with the server's remaining turn time.
    /// </summary>
    void RspGetTurnRemain(ISFSObject param)
    {
        int turnremain = param.GetInt("turnremain");
        m_l2mpinfo.SetTurnRemain(turnremain);
        m_l2status.Close();
    }

    void ReqRoomInfo()
    {
        ISFSObject param = SFSObject.NewInstance();
        param.PutInt("roomid", RoomId);
        Client.Instance.sfs.Send(new ExtensionRequest("room.roominfo", param, Client.Instance.sfs.LastJoinedRoom));
        m_l2status.Show("获取战场信息...");

    }

    /// <summary>
    /// Builds the local state from a full snapshot. The order matters: SynConstData must fill
    /// m_heros and m_players before SynRVArmyData looks up armies by hero id and owner name. The
    /// map must be loaded before fire flags are applied to it. If the game is not over, the turn
    /// starts with init true, so the Moved and Gray flags just read from the server are not reset.
    /// </summary>
    void RspRoomInfo(ISFSObject param)
    {
        ISFSObject data = param;
        m_rv_info = data.GetSFSObject("info");
        m_rv_const_hero = data.GetSFSArray("chero");
        m_rv_turn = data.GetSFSObject("turn");
        m_rv_gs = data.GetSFSObject("gamestatus");

        WEATHER weather = GetRVWeather(m_rv_gs);
        WIND_DIR winddir = GetRVWindDir(m_rv_gs);
        m_l2mpinfo.SetWeather(weather);
        m_l2uimap.UpdateWeather(weather);
        m_l2mpinfo.SetWindDir(winddir);
        int daysremain = GetRVDaysRemain(m_rv_gs);
        m_l2mpinfo.SetTimeRemain(daysremain);

        Debug.Log(string.Format("new day {0},weather={1},winddir={2}", daysremain, weather, winddir));

        SynConstData(m_rv_info, m_rv_const_hero);
        SynRVMapData(m_rv_gs);
        SynRVArmyData(m_rv_gs, true);
        UpdateGameInfo();

        m_l2status.Close();
        RefreshOnline();

        //是否结束
        m_gamephase = GetRvGamePhase(m_rv_turn);
        if (m_gamephase == GamePhase.GAMEOVER)
        {
            StartCoroutine(LgGameOver());
        }
        else
        {
            ReqGetTurnRemain();
            m_curplayer = GetRVCurplayer(m_rv_turn);
            StartCoroutine(LgTurnChange(m_curplayer, true));
        }
    }

    /// <summary>
    /// Sends "req.quitroom" without a target room and waits each frame until the "rsp.quitroom"
    /// handler sets m_quit_room.
    /// </summary>
    bool m_quit_room = false;
    IEnumerator ReqQuitRoom()
    {
        m_quit_room = false;
        ISFSObject param = SFSObject.NewInstance();
        param.PutInt("roomid", RoomId);
        Client.Instance.sfs.Send(new ExtensionRequest("req.quitroom", param));
        m_l2status.Show("暂时离开...");
        while (!m_quit_room)
        {
            yield return 1;
        }
    }

    void RspQuitRoom()
    {
        m_quit_room = true;
    }

    /// <summary>
    /// Clears the reply slot so LgReqArmyMenu waits for this answer, then asks for the menu of the
    /// army at its current grid. After a local move the new grid is sent, so the server builds the
    /// menu for the position the army has moved to.
    /// </summary>
    void ReqArmyMenu(l2_ui_army l2army)
    {
        m_rsp_err = 0;
        m_rsp_param = null;

        ISFSObject param = SFSObject.NewInstance();

        param.PutInt("id", l2army.ArmyId);
        param.PutInt("xy", l2army.GridXY.Code());
        Client.Instance.sfs.Send(new ExtensionRequest("room.getmenu", param, Client.Instance.sfs.LastJoinedRoom));
    }

    /// <summary>
    /// A menu reply carries no error code, so the error is reset and the whole reply becomes the
    /// slot value.
    /// </summary>
    void RspArmyMenu(ISFSObject param)
    {
        m_rsp_err = 0;
        m_rsp_param = param;
    }



    /// <summary>
    /// Sends one army command with the army's current grid, the destination grid, facing and
    /// formation, all taken from the view's current values. The "acted" flag is added only for a
    /// move or facing command on an army that has already acted.
    /// </summary>
    void ReqL2ArmyCmd(l2_ui_army l2army, L2ARMYCMD l2armycmd, GRIDXY dest_xy)
    {
        m_rsp_err = 0;
        m_rsp_param = null;

        ISFSObject param = SFSObject.NewInstance();

        param.PutInt("id", l2army.ArmyId);
        param.PutInt("l2cmd", (int)l2armycmd);
        param.PutInt("xy", l2army.GridXY.Code());
        param.PutInt("destxy", dest_xy.Code());
        param.PutInt("dir", (int)l2army.Dir);
        param.PutInt("format", (int)l2army.Zhenxing);
        if (l2army.Acted)
        {
            if (l2armycmd == L2ARMYCMD.YIDONG || l2armycmd == L2ARMYCMD.FANGXIANG)
            {
                param.PutBool("acted", l2army.Acted);
            }
        }

        Client.Instance.sfs.Send(new ExtensionRequest("room.l2armycmd", param, Client.Instance.sfs.LastJoinedRoom));
    }

    /// <summary>
    /// A non-zero "err" is acted on by LgReqL2ArmyCmd once the slot is filled.
    /// </summary>
    void RspL2ArmyCmd(ISFSObject param)
    {
        m_rsp_err = param.GetInt("err");
        m_rsp_param = param;
    }


    /// <summary>
    /// Loading the other scene destroys this object, and OnDestroy then removes the listeners.
    /// </summary>
    void DoExitScene()
    {
        Misc.LoadScene("multiplayerSimp", SceneTransStyle.FADE);
    }

    /// <summary>
    /// Loads the battle map and city name from the map id, then builds the player and hero tables
    /// from the snapshot. Dictionary.Add throws on a repeated key, so both tables must be empty
    /// when this runs.
    /// </summary>
    void SynConstData(ISFSObject info, ISFSArray heroarray)
    {
        int MapId = GetMapId(info);
        m_l2bmap.LoadMap(MapId);
        m_l2uimap.SetMapId(MapId);

        DataCity dc = Datacenter.Instance.GetDataCity(MapId);
        m_l2mpinfo.SetCityName(dc.m_name);

        //合成player表
        ISFSArray pa = info.GetSFSArray("players");
        for (int i = 0; i < pa.Size(); i++)
        {
            ISFSObject p = pa.GetSFSObject(i);
            Debug.Log(p.GetDump());

            // Each player is stored twice: by username for lookups, and in list order for the
            // totals and the detail panel.
            DataPlayer dp = new DataPlayer();
            dp.m_pos = p.GetInt("pos");
            dp.m_attacker = p.GetBool("attacker");
            dp.m_assist = p.GetBool("assist");
            dp.m_nickname = p.GetUtfString("nickname");
            dp.m_username = p.GetUtfString("username");

            m_players.Add(dp.m_username, dp);
            m_playerpos.Add(dp);
        }

        // Hero stats come as single bytes. Skills are plain integers cast to SKILL, and "zxdf"
        // becomes the hero's starting formation.
        for (int i = 0; i < heroarray.Size(); i++)
        {
            ISFSObject hero = heroarray.GetSFSObject(i);
            DataHero dh = new DataHero();
            dh.m_id = hero.GetInt("id");
            dh.m_name_t = hero.GetUtfString("name");
            dh.WU_base = hero.GetByte("wu");
            dh.Zhi_base = hero.GetByte("zhi");
            dh.m_zhengbits = hero.GetInt("zxbits");
            dh.Zhengxing = (ZHENXING)hero.GetInt("zxdf");
            dh.m_skills = new List<SKILL>();
            int[] skillids = hero.GetIntArray("skills");
            foreach (int k in skillids)
            {
                dh.m_skills.Add((SKILL)k);
            }
            m_heros.Add(dh.m_id, dh);
        }

    }

    /// <summary>
    /// Input is allowed only when it is this client's turn and nothing is pending. The setter sets
    /// the end-turn button from the combined value at the moment of assignment. This setter and
    /// L2Cmd's setter are the only places that set it.
    /// </summary>
    bool _controlable = false;
    bool Controlable
    {
        get
        {
            return _controlable && !InCommunicating;
        }
        set
        {
            _controlable = value;
            Debug.Log("controlable = " + _controlable);
            m_btn_turnend.gameObject.SetActive(Controlable);
        }
    }

    /// <summary>
    /// Adds up soldiers per side for the info panel. A player counts for the attackers when
    /// m_attacker is set and for the defenders otherwise, so assist players count toward whichever
    /// side their flag names.
    /// </summary>
    void UpdateGameInfo()
    {
        int shibingAttack = 0;
        int shibingDefend = 0;
        foreach (DataPlayer p in m_playerpos)
        {
            if (p.m_attacker)
            {
                shibingAttack += p.GetShibing(false);
            }
            else
            {
                shibingDefend += p.GetShibing(false);
            }
        }

        m_l2mpinfo.SetShibing(shibingAttack, shibingDefend);
    }

    /// <summary>
    /// Decides the local player's result from local soldier totals. The attackers win only when
    /// they have soldiers left and the defenders have none; every other case counts as a defender
    /// win, including both sides at zero. Example: attack 1200 and defend 0 gives true for attacker
    /// players. Attack 0 and defend 0 gives true for defender players.
    /// </summary>
    bool CheckImWin()
    {
        // The local username must be a key in m_players, or the lookup throws.
        DataPlayer dp_me = m_players[Client.Instance.sfs.MySelf.Name];

        int shibingAttack = 0;
        int shibingDefend = 0;
        foreach (DataPlayer p in m_players.Values)
        {
            if (p.m_attacker)
            {
                shibingAttack += p.GetShibing(false);
            }
            else
            {
                shibingDefend += p.GetShibing(false);
            }
        }

        bool bAttackerWin = false;
        if (shibingAttack != 0 && shibingDefend == 0)
        {
            bAttackerWin = true;
        }
        else if (shibingAttack == 0 && shibingDefend != 0)
        {
            bAttackerWin = false;
        }
        else
        {
            bAttackerWin = false;
        }

        if (dp_me.m_attacker == bAttackerWin)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// These helpers read single named fields from the server objects, so each key name lives in
    /// one place.
    /// </summary>
    int GetMapId(ISFSObject info)
    {
        return info.GetInt("mapid");
    }

    string GetRVCurplayer(ISFSObject turn)
    {
        return turn.GetUtfString("curplayer");
    }

    int GetRVDaysRemain(ISFSObject gs)
    {
        return gs.GetInt("daysremain");
    }

    int GetRVMaxDays(ISFSObject gs)
    {
        return gs.GetInt("maxdays");
    }

    WEATHER GetRVWeather(ISFSObject gs)
    {
        return (WEATHER)gs.GetInt("weather");
    }

    WIND_DIR GetRVWindDir(ISFSObject gs)
    {
        return (WIND_DIR)gs.GetInt("winddir");
    }

    string GetRVNickname(string username)
    {
        return m_players[username].m_nickname;
    }

    GamePhase GetRvGamePhase(ISFSObject turn)
    {
        return (GamePhase)turn.GetInt("phase");
    }

    /// <summary>
    /// Applies the fire flags from a flat array of 21x21 = 441 booleans, laid out row by row, with
    /// index x + y*21. Example: grid (3,2) reads index 3 + 42 = 45. An array of any other length is
    /// logged and ignored, leaving the map unchanged.
    /// </summary>
    void SynRVMapData(ISFSObject gs)
    {
        bool[] data = gs.GetBoolArray("mapdata");
        if (data.Length != 441)
        {
            Debug.LogError("wrong mapdata");
            return;
        }

        for (int x = 0; x < 21; x++)
        {
            for (int y = 0; y < 21; y++)
            {
                m_l2bmap.SetFire(x, y, data[x + y * 21]);
            }
        }
    }

    /// <summary>
    /// Applies army state from the snapshot. With init true, a DataArmy and an army view are
    /// created and linked to the owning player, taking the attacker and assist flags from that
    /// player. Otherwise the existing objects are reused. The army id must be a hero id and the
    /// owner must be a known username, or the lookups throw.
    /// </summary>
    void SynRVArmyData(ISFSObject gs, bool init)
    {
        ISFSArray ar = gs.GetSFSArray("armydata");
        for (int i = 0; i < ar.Size(); i++)
        {
            ISFSObject data = ar.GetSFSObject(i);
            int armyid = data.GetInt("id");
            DataHero dh = m_heros[armyid];
            DataArmy darmy = null;
            l2_ui_army l2army = null;
            if (init)
            {
                darmy = new DataArmy(m_heros[armyid]);
                m_armys.Add(armyid, darmy);

                l2army = CreateL2Army(darmy);
                l2army.OnClickEvent = OnArmyClickDelagate;

                string username = data.GetUtfString("owner");
                DataPlayer dp = m_players[username];

                l2army.isAttacker = dp.m_attacker;
                darmy.m_assis = dp.m_assist;

                dp.m_armys.Add(darmy);
                darmy.m_player = dp;
            }
            else
            {
                darmy = m_armys[armyid];
                l2army = m_l2armys[armyid];
            }

            // Stamina and morale are stored on the hero data, while position, facing, troops and
            // status flags go to the view. The view's setters handle how each is displayed.
            l2army.Zhenxing = (ZHENXING)data.GetInt("zx");
            dh.m_tili = data.GetByte("tili");
            dh.m_qili = data.GetByte("qili");
            int x = data.GetByte("x");
            int y = data.GetByte("y");
            l2army.GridXY = new GRIDXY(x, y);
            l2army.Dir = (DIR)data.GetByte("dir");
            l2army.Shangbing = data.GetInt("shab");
            l2army.Shibing = data.GetInt("shib");
            l2army.Hunluan = data.GetBool("hunluan");
            l2army.Dead = data.GetBool("dead");
            l2army.Acted = data.GetBool("acted");
            l2army.Moved = data.GetBool("moved");
            l2army.Sugong = data.GetBool("sugong");


        }
    }


    /// <summary>
    /// Creates the army view from its prefab under the map's army root, keeping local layout, and
    /// registers it by hero id so atom handlers and menu target lists can find it.
    /// </summary>
    l2_ui_army CreateL2Army(DataArmy darmy)
    {
        GameObject gobj = PerfabManager.Load("perfabs/l2/l2_ui_army");
        gobj.transform.SetParent(m_l2uimap.m_armyroot, false);

        l2_ui_army l2army = gobj.GetComponent<l2_ui_army>();
        l2army.InitWith(darmy);
        m_l2armys.Add(l2army.m_dataarmy.m_hero.m_id, l2army);

        return l2army;
    }

    /// <summary>
    /// Turns a menu reply into the army's command list and per-command target lists. Without
    /// "armymenu" an empty list is returned and the army's target lists keep their old values.
    /// Otherwise each target list is rebuilt from its own key. A key the reply omits leaves that
    /// list null, which OnCmdArmyTarget shows as no indicators.
    /// </summary>
    List<L2ARMYCMD> GetMenu(l2_ui_army l2army, ISFSObject menus)
    {
        if (!menus.ContainsKey("armymenu"))
        {
            return new List<L2ARMYCMD>();
        }
        int[] items = menus.GetIntArray("armymenu");
        List<L2ARMYCMD> list = new List<L2ARMYCMD>();
        foreach (int v in items)
        {
            list.Add((L2ARMYCMD)v);
        }

        l2army.m_mainmenu = list;

        GetArmyIdsToL2Army(ref l2army.m_tongchang, menus, "attack");
        GetArmyIdsToL2Army(ref l2army.m_tuji, menus, "rush");
        GetArmyIdsToL2Army(ref l2army.m_gongshi, menus, "arch");
        GetArmyIdsToL2Army(ref l2army.m_huoshi, menus, "firearch");
        GetArmyIdsToL2Army(ref l2army.m_yiqi, menus, "toggther");
        GetGridIdsToGridXY(ref l2army.m_huoji, menus, "fire");
        GetGridIdsToGridXY(ref l2army.m_miehuo, menus, "unfire");
        GetArmyIdsToL2Army(ref l2army.m_fubing, menus, "hide");
        GetArmyIdsToL2Army(ref l2army.m_hunluan, menus, "chaos");
        GetArmyIdsToL2Army(ref l2army.m_neihong, menus, "inner");
        GetArmyIdsToL2Army(ref l2army.m_luoshi, menus, "rock");
        GetArmyIdsToL2Army(ref l2army.m_luosha, menus, "sand");
        GetArmyIdsToL2Army(ref l2army.m_shuiji, menus, "water");
        GetArmyIdsToL2Army(ref l2army.m_yaoshu, menus, "ghost");
        GetArmyIdsToL2Army(ref l2army.m_huanshu, menus, "illusion");
        GetArmyIdsToL2Army(ref l2army.m_luanshe, menus, "rangearch");
        GetArmyIdsToL2Army(ref l2army.m_fenfa, menus, "struggle");
        GetArmyIdsToL2Army(ref l2army.m_shoushi, menus, "unchaos");



        return list;
    }

    /// <summary>
    /// Resolves army ids through m_l2armys, so an id without a view throws. The list is replaced,
    /// not appended to, and set to null when the key is absent.
    /// </summary>
    void GetArmyIdsToL2Army(ref List<l2_ui_army> list, ISFSObject menus, string key)
    {
        list = null;
        if (menus.ContainsKey(key))
        {
            list = new List<l2_ui_army>();
            int[] attr = menus.GetIntArray(key);
            foreach (int v in attr)
            {
                list.Add(m_l2armys[v]);
            }
        }
    }

    /// <summary>
    /// Same as the army version, but the integers are grid codes decoded through the GRIDXY(int)
    /// constructor, the same form ReqL2ArmyCmd sends with Code().
    /// </summary>
    void GetGridIdsToGridXY(ref List<GRIDXY> list, ISFSObject menus, string key)
    {
        list = null;
        if (menus.ContainsKey(key))
        {
            list = new List<GRIDXY>();
            int[] attr = menus.GetIntArray(key);
            foreach (int v in attr)
            {
                list.Add(new GRIDXY(v));
            }
        }
    }


    /// <summary>
    /// Reads the reachable grids that the server included in the menu reply. OnCmdYidong passes the
    /// reply saved in m_mp_menu.
    /// </summary>
    List<GRIDXY> GetMoveRange(l2_ui_army l2army, ISFSObject menus)
    {
        int[] items = menus.GetIntArray("moverange");
        List<GRIDXY> list = new List<GRIDXY>();
        foreach (int v in items)
        {
            list.Add(new GRIDXY(v));
        }

        return list;
    }

    /// <summary>
    /// Sends one command and waits for its reply, keeping InCommunicating set while waiting. Any
    /// non-zero error code is logged, shown for 4 seconds and ends the battle scene. The results of
    /// a successful command arrive separately as atom batches.
    /// </summary>
    IEnumerator LgReqL2ArmyCmd(l2_ui_army l2army, L2ARMYCMD l2armycmd, GRIDXY dest_xy)
    {
        InCommunicating = true;
        ReqL2ArmyCmd(l2army, l2armycmd, dest_xy);
        while (m_rsp_param == null)
        {
            yield return 1;
        }
        InCommunicating = false;
        Debug.Log("req l2armycmd:" + l2armycmd.ToString() + " with err:" + m_rsp_err.ToString());
        if (m_rsp_err != 0)
        {
            Debug.LogError(m_rsp_err);

            m_l2sysinfo.ShowSysInfo("Response err("
                 + m_rsp_err.ToString() + ") from server", 4);
            DoExitScene();
        }
    }

    /// <summary>
    /// Plays a batch at once, without the m_atomque queue or the m_curaction guard that
    /// PushAtomActions uses.
    /// </summary>
    void OnAtomAction(ISFSObject param)
    {
        ISFSArray atoms = param.GetSFSArray("aaa");
        if(atoms!=null && atoms.Size()>0)
        {
            StartCoroutine(DoAtomAction(atoms));
        }
    }

    /// <summary>
    /// Plays the atoms of one batch strictly in order, each one finishing before the next starts.
    /// m_atomaction_playing stays true for the whole list, which LgTurnChange waits on. Unknown
    /// commands and HEROCONSUME play nothing and take no time.
    /// </summary>
    IEnumerator DoAtomAction(ISFSArray actions)
    {
        m_atomaction_playing = true; 

        for(int i=0;i<actions.Size();i++)
        {
            ISFSObject action = actions.GetSFSObject(i);
            AtomCmd cmd = (AtomCmd)action.GetInt("cmd");
            Debug.Log(cmd.ToString());
            switch(cmd)
            {
                case AtomCmd.MOVE:
                    {
                        yield return StartCoroutine(AtomMove(action));
                    }
                    break;
                case AtomCmd.ATTACK:
                    {
                        yield return StartCoroutine(AtomAttack(action));
                    }
                    break;
                case AtomCmd.RUSH:
                    {
                        yield return StartCoroutine(AtomRush(action));
                    }
                    break;
                case AtomCmd.FORMAT:
                    {
                        yield return StartCoroutine(AtomFormat(action));
                    }
                    break;
                case AtomCmd.ARCH:
                    {
                        yield return StartCoroutine(AtomArch(action));                        
                    }
                    break;
                case AtomCmd.HP_CHANGE:
                    {
                        yield return StartCoroutine(AtomHPChange(action));
          
                    }
                    break;
                case AtomCmd.DIR:
                    {
                        yield return StartCoroutine(AtomDir(action));                        
                    }
                    break;
                case AtomCmd.REFLECT:
                    {
                        yield return StartCoroutine(AtomReflect(action));                        
                    }
                    break;
                case AtomCmd.TENGJIA:
                    {
                        yield return StartCoroutine(AtomTengjiaDef(action));                        
                    }
                    break;
                case AtomCmd.FIRED:
                    {
                        yield return StartCoroutine(AtomFire(action));
    
                    }
                    break;
                case AtomCmd.ACTED:
                    {
                        yield return StartCoroutine(AtomActed(action));                        
                    }
                    break;
                case AtomCmd.CHAOS:
                    {
                        yield return StartCoroutine(AtomChaos(action));                        
                    }
                    break;
                case AtomCmd.OCCUPT:
                    {
                        yield return StartCoroutine(AtomOccupt(action));                        
                    }
                    break;
                case AtomCmd.ENCOURAGE:
                    {
                        yield return StartCoroutine(AtomEncourage(action));                       
                    }
                    break;
                case AtomCmd.THUMDER:
                    {
                        yield return StartCoroutine(AtomThumder(action));                       
                    }
                    break;
                case AtomCmd.REDFOG:
                    {
                        yield return StartCoroutine(AtomRedFog(action));
                    }
                    break;
                case AtomCmd.WEATHER:
                    {
                        yield return StartCoroutine(AtomWeather(action));
                    }
                    break;
                case AtomCmd.ROCK:
                    {
                        yield return StartCoroutine(AtomRock(action));  
                }
                    break;
                case AtomCmd.SAND:
                    {
                        yield return StartCoroutine(AtomSand(action));
                    }
                    break;
                case AtomCmd.WATER:
                    {
                        yield return StartCoroutine(AtomWater(action));
                    }
                    break;
                case AtomCmd.DRAGON:
                    {
                        yield return StartCoroutine(AtomDragon(action));
                    }
                    break;
                case AtomCmd.HEALTH:
                    {
                        yield return StartCoroutine(AtomHealth(action));
                    }
                    break;
                case AtomCmd.GHOST:
                    {
                        yield return StartCoroutine(AtomGhost(action));
                    }
                    break;
                case AtomCmd.ILLUSION:
                    {
                        yield return StartCoroutine(AtomIllusion(action));
                    }
                    break;
                case AtomCmd.HEROCONSUME:
                    {
                    }
                    break;
                case AtomCmd.TENGJIAFIRE:
                    {
                        yield return StartCoroutine(AtomTengjiaFire(action));
                    }
                    break;
                case AtomCmd.SKILL_RS:
                    {
                        yield return StartCoroutine(AtomSkillRs(action));
                    }
                    break;
                    case AtomCmd.SB:
                    {
                        yield return StartCoroutine(AtomSynSb(action));
                    }
                    break;
                    case AtomCmd.QILI:
                    {
                        yield return StartCoroutine(AtomSynQili(action));
                    }
                    break;
            }
        }
        m_atomaction_playing = false;
    }

    /// <summary>
    /// A move by this client's own army was already animated during input, so its view is only
    /// snapped to the server's grid. Other players' moves are pointed at and animated along a found
    /// path. Like most atoms it ends with a one-second pause, so a batch of a move and an HP change
    /// takes at least 2 seconds plus its animations.
    /// </summary>
    IEnumerator AtomMove(ISFSObject param)
    {

        int armyid = param.GetInt("armyid");
        int xycode= param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);

        l2_ui_army l2army = m_l2armys[armyid];
        if(isMyArmy(l2army))
        {
            l2army.GridXY  = xy;
        }
        else
        {
            SetPointer(l2army.GridXY);
            yield return StartCoroutine(DoMoveInternal(l2army, xy));
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Plays the normal attack from the source toward the target grid. On a critical hit, the
    /// critical effect and sound then play at the target until done.
    /// </summary>
    IEnumerator AtomAttack(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        int xycode = param.GetInt("xy");
        bool critical = param.GetBool("critical");
        GRIDXY xy = new GRIDXY(xycode);

        l2_ui_army source = m_l2armys[armyid];
        SetPointer(source.GridXY);

        yield return StartCoroutine(m_l2uimap.PlayAttackNormalV2(source, xy));
        if(critical)
        {
            m_l2uimap.PlaySkill(m_skill_critcal, xy);
            SoundManager.instance.PlayBEF(BATTLE_EFFECT.CRITICAL);
            while (!m_skill_critcal.Completed)
            {
                yield return 1;
            }
        }
        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Plays the rush effect "times" times, hiding the attacking army during each play and waiting
    /// 0.4 s between plays. Example: times = 2 gives two effect plays, 0.8 s of gaps and the final
    /// 1 s pause. With times = 0 only the pause remains.
    /// </summary>
    IEnumerator AtomRush(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        int xycode = param.GetInt("xy");
        int times = param.GetInt("times");
        GRIDXY xy = new GRIDXY(xycode);

        l2_ui_army source = m_l2armys[armyid];
        SetPointer(source.GridXY);
        int count = 0;

        while (count < times)
        {
            source.gameObject.SetActive(false);
            SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_TUJI);
            m_l2uimap.PlaySkill(m_skill_tuji, xy);
            while (!m_skill_tuji.Completed)
            {
                yield return 1;
            }
            source.gameObject.SetActive(true);
            count++;
            
            yield return new WaitForSeconds(0.4f);
        }
        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Applies the new formation to the view and plays the move sound.
    /// </summary>
    IEnumerator AtomFormat(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        ZHENXING zx = (ZHENXING)param.GetInt("format");
        SetPointer(m_l2armys[armyid].GridXY);
        m_l2armys[armyid].Zhenxing = zx;
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.MOVE);
        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// The archery animation is started without being yielded, so completion is detected by polling
    /// the map's m_PlayCompleted flag. A critical hit then adds the critical effect at the target.
    /// </summary>
    IEnumerator AtomArch(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        bool fire = param.GetBool("fire");
        bool critical = param.GetBool("critical");
        int destid = param.GetInt("destid");
        l2_ui_army source = m_l2armys[armyid];
        l2_ui_army dest = m_l2armys[destid];
        SetPointer(source.GridXY);

        m_l2uimap.PlayAttackGongshi(source, dest, fire, null);
        while(!m_l2uimap.m_PlayCompleted)
        {
            yield return 1;
        }

        if (critical)
        {
            m_l2uimap.PlaySkill(m_skill_critcal, dest.GridXY);
            SoundManager.instance.PlayBEF(BATTLE_EFFECT.CRITICAL);
            while(!m_skill_critcal.Completed)
            {
                yield return 1;
            }
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Shows the troop-change popup first and applies the change only after it completes. amount is
    /// added as is, so damage comes as a negative value. Example: 800 soldiers with amount -150
    /// leaves 650. The side totals are then recomputed.
    /// </summary>
    IEnumerator AtomHPChange(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        int amount = param.GetInt("amount");
        bool dead = param.GetBool("dead");
        l2_ui_army army = m_l2armys[armyid];
        SetPointer(army.GridXY);

        m_l2uihpchange.Show(army, amount, HC_TYPE.HP);
        while (!m_l2uihpchange.Completed)
        {
            yield return 1;
        }

        army.Shibing += amount;
        army.Dead = dead;
        UpdateGameInfo();
    
        yield return new WaitForSeconds(1);        
        yield break;
    }

    /// <summary>
    /// Turns the army to the server's facing and plays the move sound.
    /// </summary>
    IEnumerator AtomDir(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        DIR dir = (DIR)param.GetInt("dir");
        l2_ui_army army = m_l2armys[armyid];
        SetPointer(army.GridXY);
        army.Dir = dir;
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.MOVE);
        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Plays the counterattack effect on the army and waits for it to finish.
    /// </summary>
    IEnumerator AtomReflect(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        l2_ui_army army = m_l2armys[armyid];
        SetPointer(army.GridXY);

        m_l2uimap.PlaySkill(m_skill_fanji, army.GridXY);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.TENGJIA_DEFEND);
        while (!m_skill_fanji.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Shield-defence notice: points at the army, plays an effect there with the defend sound, and
    /// waits before the pause.
    /// </summary>
    IEnumerator AtomTengjiaDef(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        l2_ui_army army = m_l2armys[armyid];
        SetPointer(army.GridXY);

        m_l2uimap.PlaySkill(m_skill_fanji, army.GridXY);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.TENGJIA_DEFEND);
        while (!m_skill_tengjia.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Burning-shield notice: points at the army, plays an effect there with the fire sound, and
    /// waits before the pause.
    /// </summary>
    IEnumerator AtomTengjiaFire(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        l2_ui_army army = m_l2armys[armyid];
        SetPointer(army.GridXY);

        m_l2uimap.PlaySkill(m_skill_fanji, army.GridXY);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.FIRE);
        while (!m_skill_tengjia_fire.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Sets or clears fire on a single grid, as given by "fire".
    /// </summary>
    IEnumerator AtomFire(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        bool fire = param.GetBool("fire");
        m_l2bmap.SetFire(xy, fire);

        if (!isPlaying)
            PlayFireSound();

        yield return new WaitForSeconds(1);
        yield break;
    }

    bool isPlaying;
    IEnumerator PlayFireSound()
    {
        if (isPlaying)
            yield break;

        isPlaying = true;

        while(isPlaying)
        {
            yield return new WaitForSeconds(2.0f);
        }

        isPlaying = false;
    }

    /// <summary>
    /// Updates only the acted flag, with no pointer move and no pause, so it does not lengthen
    /// playback.
    /// </summary>
    IEnumerator AtomActed(ISFSObject param)
    {        
        int armyid = param.GetInt("armyid");
        bool acted = param.GetBool("acted");
        l2_ui_army army = m_l2armys[armyid];

        army.Acted = acted;

        yield break;
    }

    /// <summary>
    /// Sets or clears confusion, with a different sound for each direction.
    /// </summary>
    IEnumerator AtomChaos(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        bool chaos = param.GetBool("chaos");
        l2_ui_army army = m_l2armys[armyid];
        SetPointer(army.GridXY);

        army.Hunluan = chaos;
        if (chaos)
        {
            SoundManager.instance.PlayBEF(BATTLE_EFFECT.BAD_DOWN);
        }
        else
        {
            SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Sets or clears the occupation flag on a grid.
    /// </summary>
    IEnumerator AtomOccupt(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        bool occupt = param.GetBool("occupt");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);
        m_l2bmap.SetFlag(xy, occupt);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHIQI_UP);

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// The grid-targeted skill atoms below share one pattern: point at the grid, play that skill's
    /// animation with its sound, wait for Completed, then pause one second.
    /// </summary>
    IEnumerator AtomEncourage(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_guwu, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHIQI_UP);
        while (!m_skill_guwu.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    IEnumerator AtomThumder(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);
        m_l2uimap.PlaySkill(m_skill_leiji, xy); 
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.LEIJI);
        while (!m_skill_leiji.Completed)
        {
            yield return 1;
        }


        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Ambush reveal: plays the m_skill_fubing animation with the rush sound.
    /// </summary>
    IEnumerator AtomRedFog(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);
        

        m_l2uimap.PlaySkill(m_skill_fubing, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_TUJI);
        while (!m_skill_fubing.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Updates weather and wind on the panel and the map, without pointing at any grid.
    /// </summary>
    IEnumerator AtomWeather(ISFSObject param)
    {
        int wth = param.GetInt("weather");
        int wd = param.GetInt("winddir");
        m_l2mpinfo.SetWeather((WEATHER)wth);
        m_l2mpinfo.SetWindDir((WIND_DIR)wd);
        m_l2uimap.UpdateWeather((WEATHER)wth);

        yield return new WaitForSeconds(1);
        yield break;
    }

    IEnumerator AtomRock(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_luoshi, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.LUOSHI);
        while (!m_skill_luoshi.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Uses the same m_skill_luoshi animation and LUOSHI sound as AtomRock.
    /// </summary>
    IEnumerator AtomSand(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_luoshi, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.LUOSHI);
        while (!m_skill_luoshi.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    IEnumerator AtomWater(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_shuiji, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHUIJI);
        while (!m_skill_shuiji.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Plays the m_skill_shuishen animation with the defend sound.
    /// </summary>
    IEnumerator AtomDragon(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_shuishen, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.TENGJIA_DEFEND);
        while (!m_skill_shuishen.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Plays the recovery animation with the RECOVER sound.
    /// </summary>
    IEnumerator AtomHealth(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_huifu, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
        while (!m_skill_huifu.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    IEnumerator AtomGhost(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_yaoshu, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.YAOSHU);
        while (!m_skill_yaoshu.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    IEnumerator AtomIllusion(ISFSObject param)
    {
        int xycode = param.GetInt("xy");
        GRIDXY xy = new GRIDXY(xycode);
        SetPointer(xy);

        m_l2uimap.PlaySkill(m_skill_huanshu, xy);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.BAD_DOWN);
        while (!m_skill_huanshu.Completed)
        {
            yield return 1;
        }

        yield return new WaitForSeconds(1);
        yield break;
    }

    /// <summary>
    /// Reports a failed scheme. A "destid" of -1 means there is no target, so the pointer goes to
    /// the target when one exists and to the caster otherwise. The failure message stays up for 4
    /// seconds before the usual pause, so this atom takes at least 5 seconds.
    /// </summary>
    IEnumerator AtomSkillRs(ISFSObject param)
    {
        int sourceid = param.GetInt("armyid");
        int destid = param.GetInt("destid");
        l2_ui_army source = m_l2armys[sourceid];
        l2_ui_army dest = null;
        if (destid != -1)
        {
            dest = m_l2armys[destid];
        }
        if (dest != null)
        {
            SetPointer(dest.GridXY);
        }
        else if (source != null)
        {
            SetPointer(source.GridXY);
        }

        if (source != null)
        {
            m_l2sysinfo.ShowSysInfo(source.m_dataarmy.m_hero.ToColorStr(false) 
                + " 的计谋失败", 4);

            SoundManager.instance.PlayEF(EFFECT.FAILD, 0);
            yield return new WaitForSeconds(4);
        }
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Sets the wounded-soldier count directly, with no animation or pause.
    /// </summary>
    IEnumerator AtomSynSb(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        l2_ui_army l2army = m_l2armys[armyid];
        int sb = param.GetInt("sb");
        l2army.Shangbing = sb;
        yield break;
    }

    /// <summary>
    /// Sets morale directly, with no animation or pause.
    /// </summary>
    IEnumerator AtomSynQili(ISFSObject param)
    {
        int armyid = param.GetInt("armyid");
        l2_ui_army l2army = m_l2armys[armyid];
        int qili = param.GetInt("qili");
        l2army.Qili = qili;
        yield break;
    }

    /// <summary>
    /// Clears every piece of command UI and restores normal army clicks. Setting L2Cmd to NONE
    /// shows the end-turn button even when it is not this client's turn. For that reason
    /// LgTurnChange calls this before it assigns Controlable.
    /// </summary>
    void CmdEnd()
    {
        m_l2dynmenu1.Close();
        m_l2bconfirm.Close();
        m_l2uimap.Clicked = false;
        m_l2uimap.CloseRange();
        m_l2uimap.CloseAttackInd();
        m_l2dirselect.Close();

        OnArmyClickedDelegate = OnArmyClick;
        L2Cmd = L2ARMYCMD.NONE;
        m_l2uimap.Scrollable(true);
    }

    /// <summary>
    /// Stops the countdown and waits for the current atom batch so final troop changes are applied
    /// before the local totals are compared. After the result panel is clicked, it leaves the room
    /// on the server and then returns to "multiplayerSimp".
    /// </summary>
    IEnumerator LgGameOver()
    {
        m_l2mpinfo.StopTurnRemain();
        while (m_curaction != null) yield return 1;
        bool win =  CheckImWin();
        m_l2mpbattlers.Show(win);
        while (!m_l2mpbattlers.Clicked)
        {
            yield return 1;
        }
        yield return StartCoroutine(ReqQuitRoom());
        DoExitScene();

    }

    /// <summary>
    /// Shows the day number as maxdays minus days remaining, read from the snapshot's "maxdays".
    /// Example: maxdays 30 and daysremain 27 shows day 3. The banner shows for 2 seconds.
    /// </summary>
    IEnumerator LgNewDay(int daysremain)
    {
        int maxdat = GetRVMaxDays(m_rv_gs);
        string strdays = string.Format("第 {0} 天",
            maxdat - daysremain);
        m_l2sysinfo.ShowSysInfo(strdays, 2);
        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// Switches control to the new player. It clears any half-entered command, then waits until
    /// atom playback has finished. Outside the initial sync, every army's Gray and Moved flags are
    /// reset, while Acted is left to the server's atoms. The camera goes to the first living army
    /// of the current player. The music depends on that player's side, and a banner with their
    /// nickname shows for 2 seconds.
    /// </summary>
    IEnumerator LgTurnChange(string curusername, bool init)
    {
        CmdEnd();
        while(m_atomaction_playing || m_curaction != null)
        {
            yield return 1;
        }

        UpdateGameInfo();

        OnArmyClickedDelegate = OnArmyClick;
        if (!init)
        {
            foreach (l2_ui_army army in m_l2armys.Values)
            {
                army.Gray = false;
                army.Moved = false;
            }
        }
        if (curusername == Client.Instance.sfs.MySelf.Name)
        {
            Controlable = true;
        }
        else
        {
            Controlable = false;
        }

        DataPlayer curplayer = m_players[curusername];
        DataArmy firstdarmy = null;
        foreach (DataArmy darmy in curplayer.m_armys)
        {
            if (!darmy.m_dead && firstdarmy == null)
            {
                firstdarmy = darmy;
            }
        }
        if (firstdarmy != null)
        {
            l2_ui_army firstl2army = m_l2armys[firstdarmy.m_hero.m_id];
            SetPointer(firstl2army.GridXY);
            m_l2mparmyinfo.Close();
            m_l2uimap.ScrollingToArmy(firstl2army,false);
        }

        if (curplayer.m_attacker)
        {
            SoundManager.instance.PlayBG(BGM.SAN11_1);
        }
        else
        {
            SoundManager.instance.PlayBG(BGM.SAN11_2);
        }
        string nickname = GetRVNickname(curusername);

        string strcurplayer = string.Format("{0}' 的回合",
            nickname);
        Debug.Log(strcurplayer + ":" + curusername);
        m_l2sysinfo.ShowSysInfo(strcurplayer, 2);
        yield return new WaitForSeconds(2);

    }

    /// <summary>
    /// Requests the menu and waits for the reply slot. The whole reply is kept in m_mp_menu because
    /// OnCmdYidong later reads the move range from it.
    /// </summary>
    IEnumerator LgReqArmyMenu(l2_ui_army l2army)
    {
        ReqArmyMenu(l2army);
        while (m_rsp_param == null)
        {
            yield return 1;
        }

        l2army.m_mainmenu = GetMenu(l2army, m_rsp_param);
        l2army.m_mp_menu = m_rsp_param;
        yield break;
    }

    /// <summary>
    /// Any army click shows its info and moves the pointer without scrolling. A menu opens only on
    /// this client's turn, for its own army that has neither acted nor moved.
    /// </summary>
    private void OnArmyClick(l2_ui_army l2army)
    {
        m_l2mparmyinfo.Show(l2army.m_dataarmy);
        SetPointer(l2army.GridXY, false);

        if (Controlable)
        {
            if (isMyControlableArmy(l2army))
            {
                StartCoroutine(LgOnMyArmyClicked(l2army));
            }
        }
    }

    /// <summary>
    /// A click on empty ground hides the army panel and moves the pointer there without scrolling
    /// the view.
    /// </summary>
    private void OnMapClick(GRIDXY xy)
    {
        m_l2mparmyinfo.Close();
        SetPointer(xy, false);
    }

    private void OnGridIndicatorClick(GRIDXY xy)
    {
        SetPointer(xy, false);
    }

    /// <summary>
    /// Disables army clicks while the menu is fetched and shown. A map click cancels. Menu buttons
    /// are numbered from 1 and 0 means no command, so the choice is m_mainmenu[LastBtnId - 1].
    /// Example: LastBtnId 2 runs m_mainmenu[1]. CmdEnd runs on every exit path to restore normal
    /// input.
    /// </summary>
    IEnumerator LgOnMyArmyClicked(l2_ui_army l2army)
    {
        OnArmyClickedDelegate = null;
        yield return StartCoroutine(LgReqArmyMenu(l2army));
        m_l2dynmenu1.Show(L2CmdToStrings(l2army.m_mainmenu), null);

        m_l2uimap.Clicked = false;
        while (!m_l2dynmenu1.Clicked && !m_l2uimap.Clicked)
        {
            yield return 1;
        }
        if (m_l2uimap.Clicked == true)
        {
            CmdEnd();
            yield break;
        }
        if (m_l2dynmenu1.Clicked && m_l2dynmenu1.LastBtnId!=0)
        {
            Debug.Log("enter on menu");
            yield return StartCoroutine(LgOnMenu(l2army,
                l2army.m_mainmenu[m_l2dynmenu1.LastBtnId - 1]));
            Debug.Log("exit on menu");
        }

        CmdEnd();
        yield break;
    }

    /// <summary>
    /// Records the chosen command, which hides the end-turn button, and runs its input flow to the
    /// end. YIJI and any command not listed return at once.
    /// </summary>
    IEnumerator LgOnMenu(l2_ui_army l2army, L2ARMYCMD l2armycmd)
    {
        SoundManager.instance.PlayEF(EFFECT.BTN,0);
        L2Cmd = l2armycmd;
        m_l2bconfirm.Close();
        m_l2dynmenu1.Close();
        switch (l2armycmd)
        {
            case L2ARMYCMD.YIDONG:
                {
                    yield return StartCoroutine(OnCmdYidong(l2army));
                }
                break;
            case L2ARMYCMD.ZHENXING:
                {
                    yield return StartCoroutine(OnCmdFormat(l2army));
                }
                break;
            case L2ARMYCMD.BUZHEN:
                {
                    yield return StartCoroutine(OnCmdSetFormat(l2army));
                }
                break;
            case L2ARMYCMD.FANGXIANG:
                {
                    yield return StartCoroutine(OnCmdDir(l2army));
                }
                break;
            case L2ARMYCMD.TONGCHANG:
                {
                    yield return StartCoroutine(OnCmdAttack(l2army));
                }
                break;
            case L2ARMYCMD.YIJI:
                {
                }
                break;
            case L2ARMYCMD.GONGSHI:
                {
                    yield return StartCoroutine(OnCmdArch(l2army));
                }
                break;
            case L2ARMYCMD.YIQI:
                {
                    yield return StartCoroutine(OnCmdToggther(l2army));
                }
                break;
            case L2ARMYCMD.TUJI:
                {
                    yield return StartCoroutine(OnCmdRush(l2army));
                }
                break;
            case L2ARMYCMD.HUOJIAN:
                {
                    yield return StartCoroutine(OnCmdFireArch(l2army));
                }
                break;
            case L2ARMYCMD.HUOJI:
                {
                    yield return StartCoroutine(OnCmdFire(l2army));
                }
                break;
            case L2ARMYCMD.FUBING:
                {
                    yield return StartCoroutine(OnCmdHide(l2army));
                }
                break;
            case L2ARMYCMD.HUNLUAN:
                {
                    yield return StartCoroutine(OnCmdChaos(l2army));
                }
                break;
            case L2ARMYCMD.NEIHONG:
                {
                    yield return StartCoroutine(OnCmdInner(l2army));
                }
                break;
            case L2ARMYCMD.SHOUSHI:
                {
                    yield return StartCoroutine(OnCmdUnChaos(l2army));
                }
                break;
            case L2ARMYCMD.MIEHUO:
                {
                    yield return StartCoroutine(OnCmdUnFire(l2army));
                }
                break;
            case L2ARMYCMD.QIYU:
                {
                    yield return StartCoroutine(OnCmdRain(l2army));
                }
                break;
            case L2ARMYCMD.TIANBIAN:
                {
                    yield return StartCoroutine(OnCmdWeather(l2army));
                }
                break;
            case L2ARMYCMD.GUWU:
                {
                    yield return StartCoroutine(OnCmdEncourage(l2army));
                }
                break;
            case L2ARMYCMD.JILI:
                {
                    yield return StartCoroutine(OnCmdAllEncourage(l2army));
                }
                break;
            case L2ARMYCMD.LUOSHI:
                {
                    yield return StartCoroutine(OnCmdRock(l2army));
                }
                break;
            case L2ARMYCMD.LUOSHA:
                {
                    yield return StartCoroutine(OnCmdSand(l2army));
                }
                break;
            case L2ARMYCMD.SHUIJI:
                {
                    yield return StartCoroutine(OnCmdWater(l2army));
                }
                break;
            case L2ARMYCMD.ZHANBU:
                {
                   yield return StartCoroutine(OnCmdCalc(l2army));
                }
                break;
            case L2ARMYCMD.YAOSHU:
                {
                    yield return StartCoroutine(OnCmdGhost(l2army));
                }
                break;
            case L2ARMYCMD.HUANSHU:
                {
                    yield return StartCoroutine(OnCmdIllusion(l2army));
                }
                break;
            case L2ARMYCMD.ZHILIAO:
                {
                    yield return StartCoroutine(OnCmdHealth(l2army));
                }
                break;
            case L2ARMYCMD.XIANSHU:
                {
                    yield return StartCoroutine(OnCmdGod(l2army));
                }
                break;
            case L2ARMYCMD.SUGONG:
                {
                    yield return StartCoroutine(OnCmdSpeedUp(l2army));
                }
                break;
            case L2ARMYCMD.LUANSHE:
                {
                    yield return StartCoroutine(OnCmdRangeArch(l2army));
                }
                break;
            case L2ARMYCMD.FENFA:
                {
                    yield return StartCoroutine(OnCmdStruggle(l2army));
                }
                break;
        }
    }


    /// <summary>
    /// Moves an army in two phases. The move is shown locally first, then the army's menu is
    /// fetched again at the new grid. Choosing a follow-up command marks the army Moved so
    /// attack-type commands send the move before their own request. If that command leaves the army
    /// without Acted, the army is put back at the saved grid. Backing out of the menu, or getting
    /// an empty menu, goes to facing selection, where backing out also restores the saved grid and
    /// facing. Only a chosen facing sets Acted and sends the move.
    /// </summary>
    IEnumerator OnCmdYidong(l2_ui_army source)
    {
        m_l2uimap.ShowRange(GetMoveRange(source, (ISFSObject)source.m_mp_menu));
        m_prev_gridxy = source.GridXY.Clone();
        m_prev_dir = source.Dir;
        m_l2bconfirm.Open(false, true);
        while (!m_l2uimap.OnGridClicked && !m_l2bconfirm.OnBackClicked)
        {
            yield return 1;
        }

        if (m_l2bconfirm.OnBackClicked)
        {
            m_l2bconfirm.Close();
            m_l2uimap.CloseRange();
            yield break;
        }

        if (m_l2uimap.OnGridClicked)
        {
            SoundManager.instance.PlayEF(EFFECT.BTN,0);
        }

        SetPointer(m_l2uimap.SelectedGridXY, false);
        m_l2uimap.CloseRange();
        // The move animation plays before the server hears about it, which is why the later
        // backing-out steps only need to restore the view locally.
        yield return StartCoroutine(DoMoveInternal(source, m_l2uimap.SelectedGridXY));

        bool showdir = false;
        yield return StartCoroutine(LgReqArmyMenu(source));
        string[] menu = L2CmdToStrings(source.m_mainmenu);
        if (menu.Length > 0)
        {
            m_l2dynmenu1.Show(menu, null);
            m_l2bconfirm.Open(false, true);
            while (!m_l2bconfirm.OnBackClicked && !m_l2dynmenu1.Clicked)
            {
                yield return 1;
            }

            if (m_l2bconfirm.OnBackClicked)
            {
                m_l2bconfirm.Close();
                showdir = true;
            }
            else if (m_l2dynmenu1.Clicked)
            {
                source.Moved = true;
                yield return StartCoroutine(LgOnMenu(source, 
                    source.m_mainmenu[m_l2dynmenu1.LastBtnId-1] ));

                if (!source.Acted)
                {
                    source.GridXY = m_prev_gridxy;
                    source.Dir = m_prev_dir;
                    SetPointer(source.GridXY);
                    source.Moved = false;

                    CmdEnd();
                    yield break;
                }
                yield break;
            }
        }
        else
        {
            showdir = true;
        }

        m_l2dynmenu1.Close();

        if (showdir)
        {

            m_l2bconfirm.Open(false, true);
            m_l2dirselect.Open(source.transform.position);
            m_l2uimap.Scrollable(false);
            while (!m_l2bconfirm.OnBackClicked && !m_l2dirselect.OnDirSelected)
            {
                yield return 1;
            }

            if (m_l2bconfirm.OnBackClicked)
            {
                m_l2bconfirm.Close();
                m_l2uimap.CloseRange();
                m_l2dirselect.Close();

                source.GridXY = m_prev_gridxy;
                source.Dir = m_prev_dir;
                SetPointer(source.GridXY);
                source.Moved = false;

                CmdEnd();
                yield break;
            }

            if (m_l2dirselect.OnDirSelected)
            {
                m_l2bconfirm.Close();
                m_l2uimap.CloseRange();
                m_l2dirselect.Close();
                source.Dir = m_l2dirselect.SelectedDir;
                SetPointer(source.GridXY, false);
                source.Acted = true;
            }
        }
        // Sends the move only if no follow-up command has replaced L2Cmd during this flow.
        if(m_cmd == L2ARMYCMD.YIDONG)
        { 
            yield return StartCoroutine(LgReqL2ArmyCmd(source,
            L2ARMYCMD.YIDONG, source.GridXY));
        }


        yield break;
    }

    /// <summary>
    /// Shows target markers on the grids of the server-supplied target armies and waits for a
    /// marker or Back. A null or empty list closes the markers, so only Back can end the wait. The
    /// target is sent as the clicked grid, and the army is marked Acted only after the reply.
    /// </summary>
    IEnumerator OnCmdArmyTarget(l2_ui_army source,
        List<l2_ui_army> target, L2ARMYCMD cmd)
    {
        OnArmyClickedDelegate = null;
         ShowAttackIndbyArmy(target);
        m_l2bconfirm.Open(false, true);
        while (!m_l2bconfirm.OnBackClicked && !m_l2uimap.AttackIndClicked)
        {
            yield return 1;
        }

        if (m_l2bconfirm.OnBackClicked == true)
        {
            yield break;
        }

        if (m_l2uimap.AttackIndClicked)
        {
            m_l2uimap.CloseAttackInd();
            yield return StartCoroutine(LgReqL2ArmyCmd(source,
                cmd, m_l2uimap.AttackIndGrid));

            source.Acted = true;
        }
    }

    /// <summary>
    /// Same flow as OnCmdArmyTarget, but the markers come straight from a list of grids.
    /// </summary>
    IEnumerator OnCmdGridTarget(l2_ui_army source,
    List<GRIDXY> target, L2ARMYCMD cmd)
    {
        OnArmyClickedDelegate = null;
        ShowAttackInd(target);
        m_l2bconfirm.Open(false, true);
        while (!m_l2bconfirm.OnBackClicked && !m_l2uimap.AttackIndClicked)
        {
            yield return 1;
        }

        if (m_l2bconfirm.OnBackClicked == true)
        {
            yield break;
        }

        if (m_l2uimap.AttackIndClicked)
        {
            m_l2uimap.CloseAttackInd();
            yield return StartCoroutine(LgReqL2ArmyCmd(source,
                cmd, m_l2uimap.AttackIndGrid));

            source.Acted = true;
        }
    }

    /// <summary>
    /// Converts target armies to their grids and reuses the grid version.
    /// </summary>
    IEnumerator OnCmdRangeTarget(l2_ui_army source,
        List<l2_ui_army> target, L2ARMYCMD cmd)
    {
        List<GRIDXY> rangelist = new List<GRIDXY>();
        foreach (l2_ui_army l2army in target)
        {
            rangelist.Add(l2army.GridXY);
        }
        yield return StartCoroutine(OnCmdRangeTarget(source, rangelist, cmd));
    }

    /// <summary>
    /// Shows an area and waits for OK or Back, without picking a single target. The request uses
    /// the caster's own grid as destination, so the server decides which armies the area covers.
    /// </summary>
    IEnumerator OnCmdRangeTarget(l2_ui_army source,
         List<GRIDXY> target, L2ARMYCMD cmd)
    {
        OnArmyClickedDelegate = null;
        m_l2uimap.ShowRange(target);
        m_l2bconfirm.Open(true, true);
        while (!m_l2bconfirm.OnBackClicked && !m_l2bconfirm.OnOkClicked)
        {
            yield return 1;
        }

        if (m_l2bconfirm.OnBackClicked == true)
        {
            yield break;
        }

        if (m_l2bconfirm.OnOkClicked)
        {
            m_l2uimap.CloseRange();
            yield return StartCoroutine(LgReqL2ArmyCmd(source,
                cmd, source.GridXY));

            source.Acted = true;
        }
    }

    /// <summary>
    /// When this runs as a follow-up to a move, the move is sent first so the server applies the
    /// attack from the new grid. OnCmdArch, OnCmdRush and OnCmdFireArch do the same.
    /// </summary>
    IEnumerator OnCmdAttack(l2_ui_army source)
    {
        if(source.Moved)
        { 
        yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.YIDONG,
                source.GridXY ));
        }
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_tongchang,L2ARMYCMD.TONGCHANG));
        yield break;
    }

    /// <summary>
    /// Applies the chosen formation to the view before the request is sent. Cancel closes the
    /// picker and changes nothing.
    /// </summary>
    IEnumerator OnCmdFormat(l2_ui_army source)
    {
        m_l2uiformat.Open(source.m_dataarmy.m_hero);
        while(!m_l2uiformat.OnOkClicked && !m_l2uiformat.OnCancelClicked)
        {
            yield return 1;
        }

        if(m_l2uiformat.OnOkClicked)
        {
            m_l2uiformat.Close();
            source.Zhenxing = m_l2uiformat.ZhenxingSelected;
            yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.ZHENXING,
                source.GridXY ));
        }
        else if(m_l2uiformat.OnCancelClicked)
        {
            m_l2uiformat.Close();
        }

        yield break;
    }

    /// <summary>
    /// Same picker as OnCmdFormat, but the command sent is BUZHEN.
    /// </summary>
    IEnumerator OnCmdSetFormat(l2_ui_army source)
    {
        m_l2uiformat.Open(source.m_dataarmy.m_hero);
        while (!m_l2uiformat.OnOkClicked && !m_l2uiformat.OnCancelClicked)
        {
            yield return 1;
        }

        if (m_l2uiformat.OnOkClicked)
        {
            m_l2uiformat.Close();
            source.Zhenxing = m_l2uiformat.ZhenxingSelected;
            if (source.Moved)
            {
                yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.BUZHEN,
                    source.GridXY));
            }
            yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.BUZHEN,
                    source.GridXY));
        }
        else if (m_l2uiformat.OnCancelClicked)
        {
            m_l2uiformat.Close();
        }

        yield break;
    }

    /// <summary>
    /// Has no Back path: it waits until a facing is chosen, then sends it.
    /// </summary>
    IEnumerator OnCmdDir(l2_ui_army source)
    {
        m_l2dirselect.Open(source.transform.position);
        while(!m_l2dirselect.OnDirSelected)
        {
            yield return 1;
        }
        source.Dir = m_l2dirselect.SelectedDir;
        yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.FANGXIANG,
                source.GridXY ));
    }

    IEnumerator OnCmdArch(l2_ui_army source)
    {
        if(source.Moved)
{ 
        yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.YIDONG,
                    source.GridXY ));
        }
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_gongshi, L2ARMYCMD.GONGSHI));
        yield break;
    }

    /// <summary>
    /// Like the other single-target commands below, this passes the target list the server put in
    /// the last menu reply to OnCmdArmyTarget.
    /// </summary>
    IEnumerator OnCmdToggther(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_yiqi, L2ARMYCMD.YIQI));
        yield break;
    }

    IEnumerator OnCmdRush(l2_ui_army source)
    {
        if(source.Moved)
{ 
        yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.YIDONG,
                    source.GridXY ));
        }
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_tuji, L2ARMYCMD.TUJI));
        yield break;
    }

    IEnumerator OnCmdFireArch(l2_ui_army source)
    {
        if(source.Moved)
{ 
        yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.YIDONG,
                    source.GridXY ));
        }
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_huoshi, L2ARMYCMD.HUOJIAN));
        yield break;
    }

    /// <summary>
    /// Fire targets are grids taken from the menu's "fire" key, so the grid-target flow is used.
    /// </summary>
    IEnumerator OnCmdFire(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdGridTarget(source,
            source.m_huoji, L2ARMYCMD.HUOJI));
        yield break;
    }

    IEnumerator OnCmdHide(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_fubing, L2ARMYCMD.FUBING));
        yield break;
    }

    IEnumerator OnCmdChaos(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_hunluan, L2ARMYCMD.HUNLUAN));
        yield break;
    }
    IEnumerator OnCmdInner(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_neihong, L2ARMYCMD.NEIHONG));
        yield break;
    }

    IEnumerator OnCmdUnChaos(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_shoushi, L2ARMYCMD.SHOUSHI));
        yield break;
    }

    /// <summary>
    /// Fire-fighting shows the server's "unfire" grids as an area to confirm, not as single
    /// targets.
    /// </summary>
    IEnumerator OnCmdUnFire(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdRangeTarget(source,
            source.m_miehuo, L2ARMYCMD.MIEHUO));
        yield break;
    }

    IEnumerator OnCmdRain(l2_ui_army source)
    {
        yield break;
    }

    IEnumerator OnCmdWeather(l2_ui_army source)
    {
        yield break;
    }

    /// <summary>
    /// The area is the battle map's range of radius 1 around the caster. It is only shown for
    /// confirmation; the server applies the effect.
    /// </summary>
    IEnumerator OnCmdEncourage(l2_ui_army source)
    {
        List<GRIDXY> range = m_l2bmap.GetRange(source.GridXY, 1);
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.GUWU));
        yield break;
    }

    /// <summary>
    /// Marks every living, non-confused army on the caster's side, including the caster and any
    /// assist players' armies, as the area to confirm.
    /// </summary>
    IEnumerator OnCmdAllEncourage(l2_ui_army source)
    {
        List<GRIDXY> range = new List<GRIDXY>();
        foreach (l2_ui_army l2army in m_l2armys.Values)
        {
            if (!l2army.Dead && !l2army.Hunluan && 
                l2army.m_dataarmy.m_player.m_attacker ==
                source.m_dataarmy.m_player.m_attacker)
            {
                range.Add(l2army.GridXY);
            }
        }
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.JILI));
        yield break;
    }

    IEnumerator OnCmdRock(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_luoshi, L2ARMYCMD.LUOSHI));
        yield break;
    }

    IEnumerator OnCmdSand(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdArmyTarget(source,
            source.m_luosha, L2ARMYCMD.LUOSHA));

        yield break;
    }

    /// <summary>
    /// Shows a radius-4 area around the caster.
    /// </summary>
    IEnumerator OnCmdWater(l2_ui_army source)
    {
        List<GRIDXY> range = m_l2bmap.GetRange(source.GridXY, 4);
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.SHUIJI));

        yield break;
    }

    /// <summary>
    /// Has no target selection: the request is sent at once with the caster's own grid.
    /// </summary>
    IEnumerator OnCmdCalc(l2_ui_army source)
    {
        yield return StartCoroutine(LgReqL2ArmyCmd(source,
        L2ARMYCMD.ZHANBU, source.GridXY));
        yield break;
    }
    /// <summary>
    /// Uses the armies the server listed under "ghost" as the area shown.
    /// </summary>
    IEnumerator OnCmdGhost(l2_ui_army source)
    {
        yield return StartCoroutine(OnCmdRangeTarget(source,
            source.m_yaoshu, L2ARMYCMD.YAOSHU));

        yield break;
    }

    IEnumerator OnCmdIllusion(l2_ui_army source)
    {
        List<GRIDXY> range = m_l2bmap.GetRange(source.GridXY, 4);
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.HUANSHU));

        yield break;
    }

    IEnumerator OnCmdHealth(l2_ui_army source)
    {
        List<GRIDXY> range = m_l2bmap.GetRange(source.GridXY, 1);
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.ZHILIAO));

        yield break;
    }

    /// <summary>
    /// Uses the same side-wide area as OnCmdAllEncourage.
    /// </summary>
    IEnumerator OnCmdGod(l2_ui_army source)
    {
        List<GRIDXY> range = new List<GRIDXY>();
        foreach (l2_ui_army l2army in m_l2armys.Values)
        {
            if (!l2army.Dead && !l2army.Hunluan &&
                l2army.m_dataarmy.m_player.m_attacker ==
                source.m_dataarmy.m_player.m_attacker)
            {
                range.Add(l2army.GridXY);
            }
        }
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.XIANSHU));
        yield break;
    }

    /// <summary>
    /// Has no target selection, like OnCmdCalc.
    /// </summary>
    IEnumerator OnCmdSpeedUp(l2_ui_army source)
    {
        yield return StartCoroutine(LgReqL2ArmyCmd(source, L2ARMYCMD.SUGONG,
    source.GridXY));
        yield break;
    }

    /// <summary>
    /// The area radius is the caster's shooting range from l2_helper.CalcShecheng.
    /// </summary>
    IEnumerator OnCmdRangeArch(l2_ui_army source)
    {
        int shecheng = l2_helper.CalcShecheng(source);
        List<GRIDXY> range = m_l2bmap.GetRange(source.GridXY, shecheng);
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.LUANSHE));
        yield break;
    }

    IEnumerator OnCmdStruggle(l2_ui_army source)
    {
        List<GRIDXY> range = m_l2bmap.GetRange(source.GridXY, 1);
        yield return StartCoroutine(OnCmdRangeTarget(source,
            range, L2ARMYCMD.FENFA));
        yield break;
    }

    /// <summary>
    /// Copy of the last grid the pointer was placed on, kept public so it can be inspected.
    /// </summary>
    public GRIDXY m_debug_last_point;
    /// <summary>
    /// Moves the pointer image to the grid, shows that grid's terrain, and by default scrolls the
    /// view there. Calls made from direct clicks pass false, so the view stays where it is.
    /// </summary>
    void SetPointer(GRIDXY xy, bool movecam = true)
    {
        m_debug_last_point = xy.Clone();
        m_l2pointer.transform.localPosition = m_l2uimap.Grid2Pos(xy);
        L2Terrian terr = l2_battle_map.Instance.GetTerrian(xy);
        m_l2mpterrian.Show(terr);
        if (movecam)
        {
            m_l2uimap.ScrollingToGrid(xy, false);
        }
    }

    /// <summary>
    /// Ownership is decided by comparing the local SmartFox username with the army owner's
    /// username.
    /// </summary>
    bool isMyArmy(l2_ui_army l2army)
    {
        return Client.Instance.sfs.MySelf.Name == l2army.m_dataarmy.m_player.m_username;
    }

    /// <summary>
    /// An army takes commands only when it is this client's, and has neither acted nor moved this
    /// turn.
    /// </summary>
    bool isMyControlableArmy(l2_ui_army l2army)
    {
        return isMyArmy(l2army) && !l2army.Acted && !l2army.Moved;
    }

    /// <summary>
    /// Keeps the list order, so menu button n stands for list[n - 1], the mapping LgOnMyArmyClicked
    /// and OnCmdYidong rely on.
    /// </summary>
    string[] L2CmdToStrings(List<L2ARMYCMD> list)
    {
        string[] strarray = new string[list.Count];
        for (int i = 0; i < list.Count; i++)
        {
            strarray[i] = L2ArmyCmdToString(list[i]);
        }
        return strarray;
    }

    /// <summary>
    /// Gives the menu label for each command. A command without a label is logged as an error and
    /// shown as "err".
    /// </summary>
    string L2ArmyCmdToString(L2ARMYCMD cmd)
    {
        switch (cmd)
        {
            case L2ARMYCMD.YIDONG:
                return "移动";
            case L2ARMYCMD.ZHENXING:
                return "阵型";
            case L2ARMYCMD.FANGXIANG:
                return "方向";
            case L2ARMYCMD.TONGCHANG:
                return "通常";
            case L2ARMYCMD.YIJI://一骑
                return "一骑";
            case L2ARMYCMD.GONGSHI:
                return "弓箭";
            case L2ARMYCMD.YIQI:
                return "一齐";
            case L2ARMYCMD.TUJI:   //突击
                return "突击";
            case L2ARMYCMD.HUOJIAN:    //火箭
                return "火箭";
            case L2ARMYCMD.HUOJI: //火计
                return "火计";
            case L2ARMYCMD.FUBING:         //伏兵
                return "伏兵";
            case L2ARMYCMD.HUNLUAN:          //混乱
                return "混乱";
            case L2ARMYCMD.NEIHONG:          //内讧
                return "内讧";
            case L2ARMYCMD.SHOUSHI:      //收拾
                return "收拾";
            case L2ARMYCMD.MIEHUO:       //灭火
                return "灭火";
            case L2ARMYCMD.QIYU:     //祈雨
                return "祈雨";
            case L2ARMYCMD.TIANBIAN: //天变
                return "天变";
            case L2ARMYCMD.GUWU: //鼓舞
                return "鼓舞";
            case L2ARMYCMD.JILI: //激励
                return "激励";
            case L2ARMYCMD.LUOSHI: //落石
                return "落石";
            case L2ARMYCMD.LUOSHA: //落砂
                return "落砂";
            case L2ARMYCMD.SHUIJI: //水计
                return "水计";
            case L2ARMYCMD.ZHANBU: //占卜
                return "占卜";
            case L2ARMYCMD.YAOSHU: //妖术
                return "妖术";
            case L2ARMYCMD.HUANSHU: //幻术
                return "幻术";
            case L2ARMYCMD.ZHILIAO: //治疗
                return "治疗";
            case L2ARMYCMD.XIANSHU: //仙术
                return "仙术";
            case L2ARMYCMD.SUGONG: //速攻
                return "速攻";
            case L2ARMYCMD.LUANSHE: //乱射
                return "乱射";
            case L2ARMYCMD.FENFA: //奋发
                return "奋发";
            case L2ARMYCMD.BUZHEN:         //布阵
                return "布阵";
        }
        Debug.LogError(cmd.ToString());
        return "err";
    }

    /// <summary>
    /// Finds a path using the movement details of the army's current formation. The move sound
    /// plays before the path is used. A null or empty path places the army at the destination at
    /// once; otherwise the map animates it step by step.
    /// </summary>
    IEnumerator DoMoveInternal(l2_ui_army source, GRIDXY xy)
    {
        ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(source.Zhenxing);
        ZhenxingTypeDetail ztd = Datacenter.Instance.GetZhenxingTypeDetail(zi.m_type);
        List<GRIDXY> path =
            l2_battle_map.Instance.FindWay(source.GridXY, xy, ztd);
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.MOVE);
        if (path == null || path.Count == 0)
        {
            source.GridXY = xy;
        }
        else
        {
            yield return StartCoroutine(m_l2uimap.PlayMove(source, path));
        }

    }
    /// <summary>
    /// Converts target armies to their grids for the markers. A null list is passed on as null,
    /// which closes the markers.
    /// </summary>
    void ShowAttackIndbyArmy(List<l2_ui_army> list)
    {
        Debug.Log("attack idn size =" + (list == null ? 0 : list.Count));
        if (list == null)
        {
            ShowAttackInd(null);
        }
        else
        {
            List<GRIDXY> glist = new List<GRIDXY>();
            foreach (l2_ui_army l in list)
            {
                glist.Add(l.GridXY);
            }
            ShowAttackInd(glist);
        }
    }

    /// <summary>
    /// A null or empty list closes the markers instead of showing none, so an earlier set of
    /// markers never stays visible.
    /// </summary>
    void ShowAttackInd(List<GRIDXY> list)
    {
        if (list == null || list.Count == 0)
        {
            m_l2uimap.CloseAttackInd();
        }
        else
        {
            m_l2uimap.ShowAttackInd(list);
        }
    }
}
