using System;
using System.Collections.Generic;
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
/// second player is a bare SmartFox client of the test.</summary>
public class MultiplayerTests : HostTest, IDisposable
{
    static readonly int Port = StandInServer.Listen(0);
    readonly List<SmartFox> m_rivals = new List<SmartFox>();

    public MultiplayerTests() => Environment.SetEnvironmentVariable("SANGUO_SFS_PORT", Port.ToString());

    public new void Dispose()
    {
        Client.Instance?.sfs?.Disconnect();
        m_rivals.ForEach(r => r.Disconnect());
        base.Dispose();
    }

    /// <summary>Runs the game (the server answers in real time) until done holds.</summary>
    void Until(Func<bool> done)
    {
        for (var t = DateTime.Now; !done() && DateTime.Now - t < TimeSpan.FromSeconds(20); Thread.Sleep(1)) Game.Run(0.1f);
        Assert.True(done());
    }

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
        Until(() => Game.Scene == "multiplayl2" && UnityEngine.Object.FindObjectOfType<MultiplayerL2>() is MultiplayerL2 l2 && Host.Field<bool>(l2, "_controlable"));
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
        Assert.Equal(new GRIDXY(3, 8).Code(), army.GridXY.Code());
        Game.Execute("click m_armyroot/1");
        Assert.Equal(new[] { "移动", "阵型", "方向" }, Host.Screen().Where(l => l.Contains("m_l2dynmenu1/") && l.Contains("/Text: ")).Select(l => l.Split(": ")[1]));
        Game.Execute("click m_l2dynmenu1/1");
        Game.Execute("click l2_ui_grid_indicator(Clone)@136,208");
        Game.Execute("click m_l2dirselect/m_right");
        Assert.Equal(new GRIDXY(5, 8).Code(), army.GridXY.Code());
        Assert.Equal(DIR.RIGHT, army.Dir);
        Assert.True(army.Acted);
        Until(() => Got(rival.sfs, rival.events, "notify.atomaction") != null);
        ISFSArray atoms = Got(rival.sfs, rival.events, "notify.atomaction").GetSFSArray("aaa");
        Assert.Equal(new GRIDXY(5, 8).Code(), atoms.GetSFSObject(0).GetInt("xy"));

        Game.Execute("click m_btn_turnend");
        Game.Execute("click m_uiconfirm/m_ok");
        Until(() => Got(rival.sfs, rival.events, "turnchange") != null);
        string next = Got(rival.sfs, rival.events, "turnchange").GetSFSObject("turn").GetUtfString("curplayer");
        Assert.NotEqual(Client.Instance.sfs.MySelf.Name, next);
        Until(() => Text("m_l2sysinfo/m_text") == "孙权' 的回合");
        Assert.DoesNotContain(Host.Screen(), l => l.EndsWith("m_btn_turnend [button]"));

        rival.sfs.Send(new ExtensionRequest("room.turnend", new SFSObject(), rival.sfs.LastJoinedRoom));
        Until(() => Host.Screen().Any(l => l.EndsWith("m_btn_turnend [button]")));
        Assert.Equal("剩餘29日", Text("m_text_timeremain"));
        Assert.False(army.Acted);
        Game.Execute("click m_armyroot/1");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_l2dynmenu1/1/Text: 移动"));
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
}
