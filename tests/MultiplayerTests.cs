using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

/// <summary>The multiplayer lobby and battle against the SmartFox stand-in server, run in the test
/// process on a free port; the lobby address comes from the web stand-in (FeedbackTests.cs). The
/// second player is a bare SmartFox client of the test, or the host program in a process of its own
/// (OtherHost).</summary>
public class MultiplayerTests : HostTest, IDisposable
{
    static readonly int Port = StandInServer.Listen(0);
    readonly List<SmartFox> m_rivals = new List<SmartFox>();
    readonly List<OtherHost> m_others = new List<OtherHost>();

    public MultiplayerTests() => Environment.SetEnvironmentVariable("SANGUO_SFS_PORT", Port.ToString());

    public new void Dispose()
    {
        Client.Instance?.sfs?.Disconnect();
        m_rivals.ForEach(r => r.Disconnect());
        m_others.ForEach(o => o.Dispose());
        base.Dispose();
    }

    /// <summary>Runs the game (the server answers in real time) until done holds.</summary>
    void Until(Func<bool> done)
    {
        for (var t = DateTime.Now; !done() && DateTime.Now - t < TimeSpan.FromSeconds(20); Thread.Sleep(1)) Game.Run(0.1f);
        Assert.True(done());
    }

    /// <summary>The host program run by itself with its save folder under this test's, as a second player.</summary>
    OtherHost Other(params string[] args)
    {
        var other = new OtherHost(Path.Combine(Data, "other"), args);
        m_others.Add(other);
        return other;
    }

    /// <summary>The battle has given this player its turn (the raw flag, set even while a replay is pending).</summary>
    static bool MyTurn() => UnityEngine.Object.FindObjectOfType<MultiplayerL2>() is MultiplayerL2 l2 && Host.Field<bool>(l2, "_controlable");

    static string Text(string path) => Host.Screen().FirstOrDefault(l => l.Contains(path + ": "))?.Split(": ", 2)[1];

    /// <summary>The title's multiplayer button: a new player's first login gets the account the server
    /// names and goes back to the title (the client logs in again with it); the second visit
    /// reaches the lobby with the player's profile.</summary>
    MultiPlaySimp Lobby()
    {
        Game.Start();
        Game.Execute("click m_touch2start");
        Game.Execute("click m_btn_multiplayer");
        Until(() => Game.Scene == "startscene" && Client.Instance.isLogin);
        Assert.NotEqual("", PlayerPrefs.GetString(Client.KEY_USERNAME));
        Game.Execute("click m_btn_multiplayer");
        var mp = UnityEngine.Object.FindObjectOfType<MultiPlaySimp>();
        Until(() => mp.m_btn_match.interactable);
        return mp;
    }

    /// <summary>A second player, logged in with its own new account; its events are collected.</summary>
    (SmartFox sfs, List<BaseEvent> events) Rival()
    {
        var sfs = new SmartFox();
        var events = new List<BaseEvent>();
        foreach (string t in new[] { SFSEvent.CONNECTION, SFSEvent.LOGIN, SFSEvent.EXTENSION_RESPONSE })
            sfs.AddEventListener(t, events.Add);
        sfs.Connect(new ConfigData { Host = "localhost", Port = Port, Zone = "sanlite1" });
        var p = new SFSObject();
        p.PutUtfString(Client.KEY_NICKNAME, "孙权");
        sfs.Send(new LoginRequest("", "", "sanlite1", p));
        sfs.ProcessEvents();
        Assert.Equal(0, ((ISFSObject)events.Last().Params["data"]).GetInt("err"));
        m_rivals.Add(sfs);
        return (sfs, events);
    }

    static void Match(SmartFox sfs)
    {
        var p = new SFSObject();
        p.PutInt(MultiPlaySimp.PARAMS_MATCH_MODE, 0);
        sfs.Send(new ExtensionRequest(MultiPlaySimp.REQ_MATCH_GAME, p));
    }

    /// <summary>The latest extension message of that command the rival has had.</summary>
    static ISFSObject Got(SmartFox sfs, List<BaseEvent> events, string cmd)
    {
        sfs.ProcessEvents();
        return events.LastOrDefault(e => (string)e.Params.GetValueOrDefault("cmd") == cmd)?.Params["params"] as ISFSObject;
    }

    /// <summary>The lobby, then a 1v1 match with the rival that opens the battle.</summary>
    (SmartFox sfs, List<BaseEvent> events) Battle()
    {
        Lobby();
        Game.Execute("click m_btn_match");
        var rival = Rival();
        Match(rival.sfs);
        Until(() => Game.Scene == "multiplayl2" && MyTurn());
        rival.sfs.Send(new JoinRoomRequest(MultiplayerL2.RoomId, ""));
        return rival;
    }

    [Fact]
    public void LoginProfileNicknameAndMatch()
    {
        MultiPlaySimp mp = Lobby();
        Assert.Equal("开始匹配", mp.m_btn_match.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal("1", mp.m_text_onlineplayers_num.text);
        Assert.All(mp.m_mygame_cells, c => Assert.False(c.GetComponent<UnityEngine.UI.Button>().interactable));

        Game.Execute("type m_if_nickname 曹操");
        Assert.Equal("曹操", PlayerPrefs.GetString(Client.KEY_NICKNAME));

        Game.Execute("click m_btn_match");
        Assert.Equal("正在等待其它玩家...", mp.m_btn_match.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Equal("匿名玩家,", mp.m_text_1v1list.text);

        var rival = Rival();
        Match(rival.sfs);
        Until(() => Game.Scene == "multiplayl2" && Text("m_text_cityname") == "襄平");
        Assert.Equal(Got(rival.sfs, rival.events, MultiPlaySimp.NOTIFY_GAMESTART).GetInt("roomid"), MultiplayerL2.RoomId);
        Assert.Equal("剩餘30日", Text("m_text_timeremain"));
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_btn_turnend [button]"));

        // Leaving the battle keeps the game in the player's list; its cell opens it again.
        Game.Execute("click m_btn_quit");
        Until(() => Game.Scene == "multiplayerSimp" && Text("m_mygame_cells[0]/m_text_roomid") == MultiplayerL2.RoomId.ToString());
        Assert.Equal("2", Text("m_text_onlineplayers_num"));
        Game.Execute("click m_mygame_cells[0]");
        Until(() => Game.Scene == "multiplayl2" && Text("m_text_cityname") == "襄平");
    }

    [Fact]
    public void AMoveThenTheTurnPassesAndComesBackOnANewDay()
    {
        var rival = Battle();
        var army = GameObject.Find("m_armyroot").transform.Find("1").GetComponent<l2_ui_army>();
        Assert.Equal(new GRIDXY(8, 8).Code(), army.GridXY.Code());
        Game.Execute("click m_armyroot/1");
        Assert.Equal(new[] { "移动", "阵型", "方向" }, Host.Screen().Where(l => l.Contains("m_l2dynmenu1/") && l.Contains("/Text: ")).Select(l => l.Split(": ")[1]));
        Game.Execute("click m_l2dynmenu1/1");
        Game.Execute("click l2_ui_grid_indicator(Clone)@256,208");
        Game.Execute("click m_l2dirselect/m_right");
        Assert.Equal(new GRIDXY(10, 8).Code(), army.GridXY.Code());
        Assert.Equal(DIR.RIGHT, army.Dir);
        Assert.True(army.Acted);
        Until(() => Got(rival.sfs, rival.events, "notify.atomaction") != null);
        ISFSArray atoms = Got(rival.sfs, rival.events, "notify.atomaction").GetSFSArray("aaa");
        Assert.Equal(new GRIDXY(10, 8).Code(), atoms.GetSFSObject(0).GetInt("xy"));

        Game.Execute("click m_btn_turnend");
        Game.Execute("click m_uiconfirm/m_ok");
        Until(() => Got(rival.sfs, rival.events, "turnchange") != null);
        string next = Got(rival.sfs, rival.events, "turnchange").GetSFSObject("turn").GetUtfString("curplayer");
        Assert.NotEqual(Client.Instance.sfs.MySelf.Name, next);
        Until(() => Text("m_l2sysinfo/m_text") == "孙权' 的回合");
        Assert.DoesNotContain(Host.Screen(), l => l.EndsWith("m_btn_turnend [button]"));

        // The rival moves army 3 and ends its turn at once: the turn that arrives during the move's
        // replay is set up once it has been played, with the turn-end button shown.
        var move = new SFSObject();
        move.PutInt("id", 3);
        move.PutInt("l2cmd", (int)L2ARMYCMD.YIDONG);
        move.PutInt("xy", new GRIDXY(12, 8).Code());
        move.PutInt("destxy", new GRIDXY(11, 8).Code());
        move.PutInt("dir", (int)DIR.LEFT);
        rival.sfs.Send(new ExtensionRequest("room.l2armycmd", move, rival.sfs.LastJoinedRoom));
        rival.sfs.Send(new ExtensionRequest("room.turnend", new SFSObject(), rival.sfs.LastJoinedRoom));
        Until(() => MyTurn() && Host.Screen().Any(l => l.EndsWith("m_btn_quit [button]")));
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_btn_turnend [button]"));
        Assert.Equal(new GRIDXY(11, 8).Code(), GameObject.Find("m_armyroot").transform.Find("3").GetComponent<l2_ui_army>().GridXY.Code());
        Assert.Equal("剩餘29日", Text("m_text_timeremain"));
        Assert.False(army.Acted);
        Game.Execute("click m_armyroot/1");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_l2dynmenu1/1/Text: 移动"));
    }

    [Fact]
    public void AnAttackLowersTheTargetsSoldiersOnBothHosts()
    {
        // The other host, a new player, reaches its lobby on its second visit and asks for a match
        // after this one: it defends, its armies 3 and 4 at (12,8) and (12,10), 4 cells from 1 and 2.
        Lobby();
        OtherHost other = Other();
        other.Do("click m_touch2start");
        other.Do("click m_btn_multiplayer");
        Until(() => other.Screen().EndsWith("scene: startscene"));
        other.Do("wait 3");
        other.Do("click m_btn_multiplayer");
        Until(() => other.Screen().Contains("m_btn_match [button]"));
        Game.Execute("click m_btn_match");
        other.Do("click m_btn_match");
        Until(() => Game.Scene == "multiplayl2" && MyTurn());

        // Army 1 moves next to army 3 and attacks it (通常): the target loses half the attacker's
        // 5000 soldiers, shown in hundreds on the army and in the defenders' total.
        Game.Execute("click m_armyroot/1");
        Game.Execute("click m_l2dynmenu1/1");
        Game.Execute("click l2_ui_grid_indicator(Clone)@280,208");
        Assert.Equal("通常", Text("m_l2dynmenu1/1/Text"));
        Game.Execute("click m_l2dynmenu1/1");
        Game.Execute("click l2_ui_attack_ind(Clone)");
        Until(() => Text("m_armyroot/3/m_shibing") == "25" && Text("m_text_defender1shibing") == "7500");
        Until(() => other.Screen() is string s && s.Contains("m_armyroot/3/m_shibing: 25") && s.Contains("m_text_defender1shibing: 7500"));
    }

    [Fact]
    public void NoLobbyAnswerShowsTheFailureAndGoesBackToTheTitle()
    {
        Game.Start();
        Game.Execute("click m_touch2start");
        Web.Server.Stop();
        try
        {
            Game.Execute("click m_btn_multiplayer");
            Until(() => Text("m_ui_status/m_text") == "连接服务器失败");
        }
        finally { Web.Server.Start(); }
        Until(() => Game.Scene == "startscene");
    }

    [Fact]
    public void ARoomMadeInOneLobbyIsJoinedFromASecondHostAndGoesWhenBothQuit()
    {
        // Here a returning player named 曹操; the other host a new player, whose first visit makes
        // its account and goes back to the title, and whose second visit opens the lobby.
        PlayerPrefs.SetString(Client.KEY_USERNAME, "lobby" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.SetString(Client.KEY_NICKNAME, "曹操");
        Game.Start("multiplayer");
        OtherHost other = Other("--scene", "multiplayer");
        Until(() => other.Screen().Contains("scene: startscene"));
        other.Dispose();
        other = Other("--scene", "multiplayer");
        Until(() => Text("m_btn_create/Text") == "创建");
        Game.Execute("click m_btn_create");
        Until(() => Text("m_room_root/room" + UnityEngine.Object.FindObjectOfType<room_cell>()?.RoomId + "/m_text_status") == "(1/4)等待");
        Assert.Null(Text("m_btn_create/Text"));
        string room = UnityEngine.Object.FindObjectOfType<room_cell>().name;

        Until(() => other.Screen().Contains(room + "/m_text_status: (1/4)等待"));
        other.Do("click " + room);
        other.Do("click m_btn_btn1");
        Until(() => Text(room + "/m_text_status") == "(2/4)等待");
        Game.Execute("click " + room);
        Assert.Equal(new[] { "曹操", "匿名玩家", "---", "---" }, Enumerable.Range(0, 4).Select(i => Text("m_text_players[" + i + "]")));
        other.Do("click " + room);
        Until(() => other.Screen().Contains("m_text_players[0]: 曹操\nCanvas/MultiPlayer/m_text_players[1]: 匿名玩家"));

        // Each quits (退出): the room goes when the last one has, and the create button is back.
        Assert.Equal("退出", Text("m_btn_btn2/Text"));
        Game.Execute("click m_btn_btn2");
        Until(() => other.Screen().Contains(room + "/m_text_status: (1/4)等待"));
        other.Do("click " + room);
        other.Do("click m_btn_btn2");
        Until(() => Text(room + "/m_text_roomname") == null && Text("m_btn_create/Text") == "创建");
        Game.Execute("click m_btn_back");
        Assert.Equal("startscene", Game.Scene);

        // The title, reached from a scene opened by name, has what the first scene leaves: new game
        // lists the stories and shows a chosen group, load and multiplayer open their scenes.
        Game.Clicks("m_btn_newgame", "m_btn_story");
        Assert.Equal("190年  1月 董卓亂京", Text("m_btn_story[0]/Text"));
        Game.Clicks("m_btn_story[1]", "SelectStory/m_btn_ok", "m_grid/2");
        Assert.Equal("5480", Text("m_groupinfo/m_jin"));
        Game.Clicks("SelectGroup/m_btn_back", "SelectStory/m_btn_back", "m_btn_continuegame");
        Assert.Equal("loadgame", Game.Scene);
        Game.Clicks("m_btn_back", "m_btn_multiplayer");
        Until(() => Game.Scene == "multiplayerSimp");
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }
}

/// <summary>The host program in a process of its own, with its own save folder and this process's
/// settings (server port, proxy, data): commands go to its input, its screen is read back.</summary>
sealed class OtherHost : IDisposable
{
    readonly Process m_process;
    readonly List<string> m_lines = new List<string>();

    public OtherHost(string data, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        foreach (string a in args) start.ArgumentList.Add(a);
        start.Environment["SANGUO_DATA"] = data;
        m_process = Process.Start(start);
        m_process.OutputDataReceived += (s, e) => { lock (m_lines) if (e.Data != null) m_lines.Add(e.Data); };
        m_process.ErrorDataReceived += (s, e) => { };
        m_process.BeginOutputReadLine();
        m_process.BeginErrorReadLine();
    }

    public void Do(string command) => m_process.StandardInput.WriteLine(command);

    /// <summary>Plays half a second, then gives the whole screen and the scene line, joined by "\n".</summary>
    public string Screen()
    {
        int from;
        lock (m_lines) from = m_lines.Count;
        Do("wait 0.5");
        Do("show");
        Do("scene");
        for (var t = DateTime.Now; DateTime.Now - t < TimeSpan.FromSeconds(10); Thread.Sleep(10))
            lock (m_lines)
            {
                int show = m_lines.IndexOf("> show", from), scene = m_lines.IndexOf("> scene", from);
                if (show >= 0 && scene > show && m_lines.Count > scene + 1)
                    return string.Join("\n", m_lines.Skip(show + 1).Take(scene - show - 1).Append(m_lines[scene + 1]));
            }
        return "";
    }

    public void Dispose()
    {
        if (!m_process.HasExited)
        {
            Do("quit");
            if (!m_process.WaitForExit(5000)) m_process.Kill();
        }
        m_process.WaitForExit();
    }
}
