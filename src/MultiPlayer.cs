/*
 * Runs a multiplayer room lobby screen on top of the SmartFoxServer client held by
 * Client.Instance. On Start it either connects and waits for the login callback, or, when already
 * logged in, registers room and extension listeners and builds one room cell per game room in the
 * client's room list. Room add, remove and variable-update events then add, remove or rebuild
 * those cells. Clicking a cell stores its id in m_selected_roomid and fills the detail panel with
 * map, player names and one action button. The buttons send extension requests to create, join or
 * quit a room, and the back button or the client's dispose event clears the screen and loads the
 * start scene.
 */
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiPlayer : MonoBehaviour
{
    private const int SUPPORT_ROOM_VER = 1;

    /// <summary>
    /// Number of player name slots UpdateRoomInfo fills; m_text_players needs at least this many
    /// entries, and CleanRoomInfo clears indices 0 to 3 by hand.
    /// </summary>
    public const int PLAYER_SLOT_NUM = 4;
    public const string ROOM_STATUS_WAITING = "waiting";
    public const string ROOM_STATUS_PLAYING = "playing";
    /// <summary>
    /// Extension command names sent by the request methods and matched against the "cmd" parameter
    /// in OnExtensionResponse.
    /// </summary>
    public const string CMD_REQ_CREATE_ROOM = "req.create_room";
    public const string CMD_REQ_QUIT_ROOM = "req.quit_room";
    public const string CMD_REQ_JOIN_ROOM = "req.join_room";
    public const string CMD_NOTIFY_ROOM_START = "notify_room_start";
    /// <summary>
    /// Key under which join and quit requests carry the room id.
    /// </summary>
    public const string CMD_PARAMS_ROOMID = "roomid";
    /// <summary>
    /// Room variable names read by UpdateRoomInfo.
    /// </summary>
    public const string RV_STATUS_KEY = "status";
    public const string RV_MAPID_KEY = "mapid";
    public const string RV_PLAYERS_KEY = "players";

    public Image m_image_status;
    public Text m_text_cityname;
    public Text m_text_status;
    public GridLayoutGroup m_room_root;
    public Button m_btn_back;
    public Button m_btn_create;

    /// <summary>
    /// Id of the selected room, or -1 when none; RemarkSelectedRoom and RemoveRoomCell reset it to
    /// -1 once that room's cell is gone.
    /// </summary>
    private int m_selected_roomid = -1;

    private static Dictionary<string, int> sf;

    public Image m_image_map;
    public Text[] m_text_players;
    public Button m_btn_btn1;
    public Button m_btn_btn2;

    /// <summary>
    /// Blanks the detail panel before Start runs, so nothing stale shows while connecting.
    /// </summary>
    void Awake() { Application.targetFrameRate = 30;
        CleanRoomInfo();

    }

    /// <summary>
    /// Shows the status bar with the text and hides it after stay seconds; with stay of zero or
    /// less it hides at once.
    /// </summary>
    IEnumerator ShowStatus(string text, float stay=1.0f)
    {
        StopCoroutine("ShowStatus");
        m_image_status.gameObject.SetActive(true);
        m_text_status.text = text;
        if (stay > 0.0f)
            yield return new WaitForSeconds(stay);
        m_image_status.gameObject.SetActive(false);
    }

    void CleanRooms()
    {
        var cells = m_room_root.GetComponentsInChildren<room_cell>();
        for (var i = 0; i < cells.Length; i++)
        {
            // DestroyImmediate rather than Destroy, so the cells are gone before RefreshRooms
            // creates new ones and searches the grid again in the same frame.
            DestroyImmediate(cells[i].gameObject);
        }
    }

    /// <summary>
    /// Rebuilds the whole list from the client's room list, keeping only game rooms, then
    /// re-applies the selection highlight and hides the create button whenever one of the cells is
    /// the player's own game.
    /// </summary>
    void RefreshRooms()
    {
        SmartFox sfs = Client.Instance.sfs;
        CleanRooms();

        CleanRoomInfo();

        for (var i = 0; i < sfs.RoomList.Count; i++)
        {
            if (sfs.RoomList[i].Name == "hall")
            {
            }
            if (sfs.RoomList[i].IsGame)
            {
                CreateRoomCell(sfs.RoomList[i]);
            }
        }
        // The panel was cleared above and is not refilled here, so a still-selected room stays
        // highlighted but its details only show again after another click.
        RemarkSelectedRoom();

        var cells = m_room_root.GetComponentsInChildren<room_cell>();
        bool found = false;
        for (var i = 0; i < cells.Length; i++) {
            if (cells[i].IsMyGame)
            {
                found = true;
            }
        }

        if (found)
        {
            m_btn_create.gameObject.SetActive(false);
        } else {
            m_btn_create.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Flags only the cell whose RoomId equals m_selected_roomid, searching every room_cell below
    /// this object; if none matches, the stored id drops to -1.
    /// </summary>
    void RemarkSelectedRoom()
    {
        bool found = false;
        var cells = GetComponentsInChildren<room_cell>();
        for (var i = 0; i < cells.Length; i++)
        {
            if (m_selected_roomid == cells[i].RoomId)
            {
                cells[i].Selected = true;
                found = true;
            }
            else
            {
                cells[i].Selected = false;
            }
        }
        if (!found)
            m_selected_roomid = -1;
    }

    /// <summary>
    /// Loads the cell prefab, parents it under the grid with worldPositionStays false so the layout
    /// places it, and hands it the room.
    /// </summary>
    room_cell CreateRoomCell(Room room)
    {
        room_cell ret = PerfabManager.Load("perfabs/multi/cell").GetComponent<room_cell>();
        ret.name = room.Name;
        ret.transform.SetParent(m_room_root.transform, false);
        ret.SetRoom(room);

        if (ret.IsMyGame)
        {
            // The player's own game is moved to the front of the grid.
            ret.transform.SetAsFirstSibling();
        } else { 
        }

        // Local copy captured by the click listener, which passes this cell to OnRoomSelected.
        room_cell roomcell = ret;
        ret.GetComponent<Button>().onClick.AddListener(() => { OnRoomSelected(roomcell); });
        return ret;
    }

    void RemoveRoomCell(Room room)
    {
        var cells = m_room_root.GetComponentsInChildren<room_cell>();
        foreach (var cell in cells)
        {
            if (cell.RoomId == room.Id)
            {
                // Destroy is deferred to the end of the frame; the detail panel is left as it is.
                Destroy(cell.gameObject);
                if (m_selected_roomid == cell.RoomId) 
                {
                    m_selected_roomid = -1;
                }
            }
        }
    }
    /// <summary>
    /// Each request sends an SFSObject with needrsp set to true as an extension request; the
    /// command name is the one OnExtensionResponse switches on.
    /// </summary>
    void ReqCreateRoom()
    {
        Debug.Log("send CMD_REQ_CREATE_ROOM");
        var sfso = new SFSObject();
        sfso.PutBool("needrsp", true);
        Client.Instance.sfs.Send(new ExtensionRequest(CMD_REQ_CREATE_ROOM, sfso));
    }

    /// <summary>
    /// Join and quit also send the room id under CMD_PARAMS_ROOMID.
    /// </summary>
    void ReqJoinRoom(int id)
    {
        var sfso = new SFSObject();
        sfso.PutInt(CMD_PARAMS_ROOMID, id);
        sfso.PutBool("needrsp", true);
        Client.Instance.sfs.Send(new ExtensionRequest(CMD_REQ_JOIN_ROOM, sfso));
    }

    void ReqQuitRoom(int id)
    {
        var sfso = new SFSObject();
        sfso.PutInt(CMD_PARAMS_ROOMID, id);
        sfso.PutBool("needrsp", true);
        Client.Instance.sfs.Send(new ExtensionRequest(CMD_REQ_QUIT_ROOM, sfso));
    }
    void Start()
    {
        if (!Client.Instance.isLogin)
        {
            Client.Instance.DoConnect();
            if (Client.Instance.sfs != null)
            {
                // The login callback is only subscribed when DoConnect left a client object.
                Client.Instance.OnSfsLogin += OnSfsLogin;
            }
        } else {
            OnLogin();
        }
        // Subscribed in both branches, so disposal of the client always leads back to the start
        // scene.
        Client.Instance.OnSfsDispose += OnDispose;


        m_btn_create.onClick.AddListener(() => {
            // Clicks before login send nothing.
            if (Client.Instance.isLogin)
            {
                ReqCreateRoom();
            }
        });

        // When already logged in, OnLogin has just run above, so it runs twice here; it removes
        // its listeners before adding them.
        if (Client.Instance.isLogin)
        {
            OnLogin();
        } else
        {
            // Until login the create button stays hidden; OnLogin shows it.
            m_btn_create.gameObject.SetActive(false);
        }

        m_btn_back.onClick.AddListener(() => {
            // The back button runs the same teardown as client disposal.
            OnDispose();
        }
  );
    }

    /// <summary>
    /// Drops both Client subscriptions and, when a client exists, all four SFS listeners, so a
    /// disabled lobby no longer reacts to server events.
    /// </summary>
    void OnDisable()
    {
        Client.Instance.OnSfsDispose -= OnDispose;
        Client.Instance.OnSfsLogin -= OnSfsLogin;

        if (Client.Instance.sfs != null)
        {
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_ADD, OnRoomAdd);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_REMOVE, OnRoomRemove);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariableUpdate);
            Client.Instance.sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        }
    }
    /// <summary>
    /// Only error code 0 counts as a successful login.
    /// </summary>
    void OnSfsLogin(int err, string errinfo) { if (err == 0) OnLogin(); }
    /// <summary>
    /// Removing each listener before adding it keeps exactly one registration per event however
    /// often OnLogin runs.
    /// </summary>
    void OnLogin()
    {
        Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_ADD, OnRoomAdd);
        Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_REMOVE, OnRoomRemove);
        Client.Instance.sfs.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        Client.Instance.sfs.RemoveEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariableUpdate);
        Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_ADD, OnRoomAdd);
        Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_REMOVE, OnRoomRemove);
        Client.Instance.sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
        Client.Instance.sfs.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomVariableUpdate);

        m_btn_create.gameObject.SetActive(true);
        RefreshRooms();
    }

    void OnDispose() {
        CleanRoomInfo();
        CleanRooms();
        Misc.LoadScene("startscene", SceneTransStyle.FADE);
    }

    void OnExtensionResponse(BaseEvent evt) {
        Debug.Log("recive:" + evt.ToString());

        // Branches on the "cmd" parameter; any other command matches no case.
        string cmd = evt.Params["cmd"] as string;
        switch (cmd)
        {
            case CMD_REQ_CREATE_ROOM:
                {
                }
                break;
            case CMD_REQ_JOIN_ROOM:
                {
                }
                break;
            case CMD_REQ_QUIT_ROOM:
                {
                }
                break;
            case CMD_NOTIFY_ROOM_START:
                {
                }
                break;
        }
    }

    /// <summary>
    /// Adds a single cell without a full rebuild, so create-button visibility and the selection are
    /// left unchanged.
    /// </summary>
    void OnRoomAdd(BaseEvent evt) {
        Room room = evt.Params["room"] as Room;
        Debug.Log("add a room " + room.ToString());
        CreateRoomCell(room);
    }

    void OnRoomRemove(BaseEvent evt) {
        Room room = evt.Params["room"] as Room;
        RemoveRoomCell(room);
    }

    /// <summary>
    /// A variable change on any room rebuilds the whole list through RefreshRooms, which also
    /// clears the detail panel.
    /// </summary>
    void OnRoomVariableUpdate(BaseEvent evt) {
        Room room = evt.Params["room"] as Room;
        Debug.Log(room.ToString() + " var changed");
        ArrayList changedVars = (ArrayList)evt.Params["changedVars"];
        Debug.Log(changedVars.ToString());

        RefreshRooms();
    }

    void OnRoomSelected(room_cell cell)
    {
        // The id is stored so RefreshRooms and RemoveRoomCell can keep or drop the selection
        // later.
        m_selected_roomid = cell.RoomId;
        cell.Selected = true;
        UpdateRoomInfo(cell);
    }

    /// <summary>
    /// A null cell just clears the panel; otherwise map, players and buttons are filled from the
    /// cell's room variables, each part only when its variable exists.
    /// </summary>
    void UpdateRoomInfo(room_cell cell)
    {
        if (cell != null)
        {
            int mapid = 0;
            if (cell.room.ContainsVariable(RV_MAPID_KEY))
            {
                // Map ids index Mapimgs from 1, so mapid 3 shows Mapimgs[2].
                mapid = ((UserVariable)cell.room.GetVariable(RV_MAPID_KEY)).GetIntValue();
                m_image_map.sprite = Refs.Instance.Mapimgs[mapid - 1];
                m_image_map.color = Color.white;
                m_text_cityname.text = GetCityNameById(mapid);
            }
            if (cell.room.ContainsVariable(RV_STATUS_KEY))
            {
            }

            if (cell.room.ContainsVariable(RV_PLAYERS_KEY))
            {
                var players = ((UserVariable)cell.room.GetVariable(RV_PLAYERS_KEY)).GetSFSArrayValue();
                int size = players.Count;
                Debug.Log(size.ToString());

                // With two players in the array, slots 0 and 1 get nicknames and slots 2 and 3
                // show "---"; players past the fourth are not shown.
                for (int i = 0; i < MultiPlayer.PLAYER_SLOT_NUM; i++)
                {
                    var player = i < size ? players.GetSFSObject(i) : null;
                    if (player != null)
                    {
                        m_text_players[i].text = player.GetUtfString("nickname");
                    }
                    else
                    {
                        m_text_players[i].text = "---";
                    }
                }
            }

            // Both buttons are hidden first and at most one is shown: own waiting game gets btn2
            // wired to quit, own started game gets btn1 with no listener, another waiting game
            // gets btn1 wired to join, another started game gets none.
            m_btn_btn1.gameObject.SetActive(false);
            m_btn_btn2.gameObject.SetActive(false);
            if (cell.IsMyGame)
            {
                if (cell.isWaiting)
                {
                    m_btn_btn2.gameObject.SetActive(true);
                    m_btn_btn2.GetComponentInChildren<Text>().text = "退出";
                    m_btn_btn2.onClick.RemoveAllListeners();
                    m_btn_btn2.onClick.AddListener(() => {
                        // Quit reads m_selected_roomid when clicked, not when the button was set
                        // up.
                        ReqQuitRoom(m_selected_roomid);
                    });
                }
                else {
                    m_btn_btn1.gameObject.SetActive(true);
                    m_btn_btn1.GetComponentInChildren<Text>().text = "继续游戏";
                    m_btn_btn1.onClick.RemoveAllListeners();
                }

            } else {
                if (cell.isWaiting)
                {
                    m_btn_btn1.gameObject.SetActive(true);
                    m_btn_btn1.GetComponentInChildren<Text>().text = "加入";
                    m_btn_btn1.onClick.RemoveAllListeners();
                    // Join captures this cell's id now, so later selection changes don't affect
                    // this listener.
                    int selectedroomid = cell.RoomId;
                    m_btn_btn1.onClick.AddListener(() => {
                        ReqJoinRoom(selectedroomid);
                    });
                }
            }
        }
        else
        {
            CleanRoomInfo();
        }
    }

    /// <summary>
    /// Resets the panel to a black map with no sprite, empty texts and both action buttons hidden.
    /// </summary>
    void CleanRoomInfo()
    {
        m_image_map.sprite = null;
        m_image_map.color = Color.black;
        m_text_players[0].text = string.Empty;
        m_text_players[1].text = string.Empty;
        m_text_players[2].text = string.Empty;
        m_text_players[3].text = string.Empty;
        m_text_cityname.text = string.Empty;

        m_btn_btn1.gameObject.SetActive(false);
        m_btn_btn2.gameObject.SetActive(false);
    }

    string GetCityNameById(int mapid)
    {
        // Returns the id as text, for example 3 gives "3".
        return mapid.ToString();
    }
}
