using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MapTests : HostTest
{
    readonly ITestOutputHelper m_out;
    public MapTests(ITestOutputHelper output) { m_out = output; }

    /// <summary>Boots, loads scenario 2 with group 2 (劉備, city 6) as the player and opens the map.</summary>
    void OpenMap(int player = 2)
    {
        Game.Start();
        Datacenter.Instance.Retrieve("2", true);
        foreach (DataGroup g in Datacenter.Instance.Groups) g.m_isplayer = g.m_id == player;
        l1_logic.m_interrupt = L1_INTERRUPT.NONE;
        Player.LoadScene("l1map");
        Game.Run(10);
    }

    bool Shown(Component c) => c != null && c.gameObject.activeInHierarchy;

    /// <summary>Answers whatever the map asks until the command bar is up again.</summary>
    string Step()
    {
        l1_logic l = l1_logic.Instance;
        if (Game.Scene != "l1map") return "scene " + Game.Scene;
        if (Shown(l.m_ui_confirm)) return Game.Execute("click m_ui_confirm/m_ok");
        if (Shown(l.m_ui_msgbox)) return Game.Execute("click m_ui_msgbox");
        if (Shown(l.m_talkbox)) return Game.Execute("click m_talkbox");
        if (Shown(l.m_uilistv2)) { Game.Execute("click m_uilistv2/m_grid/m_ui_cells[0]"); return Game.Execute("click m_uilistv2/m_ok"); }
        if (Shown(l.m_prebattle)) return Game.Execute(l.m_prebattle.m_btnok.gameObject.activeSelf ? "click m_prebattle/m_btnok" : "click m_prebattle/m_selecthero");
        if (Shown(l.m_uisimwar)) { Game.Run(1); return "simwar " + l.m_uisimwar.m_title.text; }
        if (Shown(l.m_proczhanfu)) return Game.Execute("click m_btnshifang");
        if (l.m_ui_l1_cmd.activeSelf)
        {
            Game.Execute("click btn_sys");
            return Game.Execute("click m_dynmenu/1");
        }
        Game.Run(1);
        return "";
    }

    [Fact]
    public void Timing()
    {
        OpenMap();
        var sw = System.Diagnostics.Stopwatch.StartNew();
        Game.Run(10);
        m_out.WriteLine("300 frames idle: " + sw.ElapsedMilliseconds + " ms, objects " + Player.Roots.Sum(r => Player.Tree(r.transform, true).Count()));
    }

    [Fact]
    public void Explore()
    {
        OpenMap();
        int month = 0;
        var sw = System.Diagnostics.Stopwatch.StartNew(); for (int i = 0; i < 20000 && Game.Scene == "l1map" && sw.Elapsed.TotalSeconds < 400; i++)
        {
            string s = Step();
            if (Datacenter.Instance.Month != month) { month = Datacenter.Instance.Month; m_out.WriteLine($"{Datacenter.Instance.Year}/{month} frame {Player.FrameCount}"); }
            if (s.Contains("sysinfo") || s.Contains("msgbox") || s.Contains("m_prebattle") || s.Contains("simwar")) m_out.WriteLine(s);
        }
        m_out.WriteLine("end scene " + Game.Scene + " " + Datacenter.Instance.Year + "/" + Datacenter.Instance.Month);
        foreach (string e in Player.Errors) m_out.WriteLine("ERR " + e);
    }
}
