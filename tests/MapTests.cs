using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The strategy map (l1map): the month cycle, the end of the game, the turn after an AI
/// battle and a faction that dies with its ruler.</summary>
public class MapTests : HostTest
{
    /// <summary>Group 2 (劉備, city 6) plays; its officers are made strong enough that no AI
    /// attacks them within a year (L1_AI.cs:861-871).</summary>
    void OpenStrongMap(Action setup = null) => OpenMap(setup: () =>
    {
        foreach (DataHero h in Datacenter.Instance.GetDataGroup(2).GetDataHeros()) h.m_shibing = 30000;
        setup?.Invoke();
    });

    static bool Shown(Component c) => c.gameObject.activeInHierarchy;

    void EndMonth()
    {
        Game.Execute("click btn_sys");
        Game.Execute("click m_dynmenu/1");
        Assert.Equal("確定要結束本月的命令嗎？", l1_logic.Instance.m_ui_confirm.m_content.text);
        Game.Execute("click m_ui_confirm/m_ok");
        Assert.False(l1_logic.Instance.m_ui_l1_cmd.activeSelf);
    }

    [Fact]
    public void TenMonthsPassWithEndOfMonthAndTheMapShowsCities()
    {
        OpenStrongMap();
        l1_logic l = l1_logic.Instance;
        var ai = Datacenter.Instance.Groups.Where(g => !g.m_isplayer).ToDictionary(g => g.m_id, g => (g.m_jin, g.m_liang, g.GetCities().Count));
        // 本月結束 asks first; turned down, the turn stays the player's.
        Game.Execute("click btn_sys");
        Game.Execute("click m_dynmenu/1");
        Game.Execute("click m_ui_confirm/m_back");
        Assert.True(l.m_ui_l1_cmd.activeSelf);

        Game.Execute("click map/6");
        Assert.Equal("平原", l.m_l1_cityinfo.m_cityname.text);
        Assert.Equal("劉備", l.m_l1_cityinfo.m_master.text);
        Game.Execute("click Content/map");
        Assert.False(Shown(l.m_l1_cityinfo));

        for (int month = 2; month <= 11; month++)
        {
            EndMonth();
            ToCommandBar();
            Assert.Equal(month, Datacenter.Instance.Month);
            DataGroup me = Datacenter.Instance.GetDataGroup(2);
            Assert.Equal(me.m_cmdnum_max, l.m_ui_info.m_cmdnum.Count(i => i.gameObject.activeSelf));
            Assert.Equal(me.m_jin.ToString(), l.m_ui_info.m_jin.text);
        }
        Assert.Equal("194年11月 冬", l.m_ui_info.m_time.text);
        Assert.Equal("劉備", l.m_ui_info.m_mastername.text);
        Assert.Contains(Datacenter.Instance.Groups, g => ai.TryGetValue(g.m_id, out var was) && was != (g.m_jin, g.m_liang, g.GetCities().Count));
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void WhenOneGroupIsLeftItWinsAndTheGameGoesBackToTheTitle()
    {
        OpenStrongMap();
        l1_logic.Instance.Test_AllGroupDead();
        Game.Run(70);
        Assert.Single(Datacenter.Instance.Groups);
        // The fallen groups' officers are free and their cities empty.
        Assert.Equal(HEROSTATE.ZAIYE, Datacenter.Instance.GetDataHero(16).m_state);
        Assert.Equal(0, Datacenter.Instance.GetDataCity(5).m_groupid);

        EndMonth();
        for (int i = 0; i < 10 && !Shown(l1_logic.Instance.m_ui_msgbox); i++) Game.Run(1);
        string win = l1_logic.Instance.m_ui_msgbox.m_content.text;
        Assert.Contains("大人擊敗了各路諸侯,于194年2月完成了統一大業", win);
        Game.Execute("click m_ui_msgbox");
        Game.Execute("click m_ui_msgbox");
        Assert.Equal("startscene", Game.Scene);
    }

    [Fact]
    public void AnAiAttackOnThePlayerAsksForDefendersAndOpensTheBattle()
    {
        // The debug scene stages an AI attack from 袁紹's city 5 on the player's city 6 that failed
        // (l1_test.TestAIAttackFail): the map opens with no AI faction left in the turn's queue.
        // Its test-attack button then sends city 5 against city 6 through the AI's own attack
        // (L1_AI.cs:946, 1062).
        Game.Start("l1test");
        Assert.True(l1_test.TestMode);
        ToCommandBar();
        Assert.Equal(L1_INTERRUPT.NONE, l1_logic.m_interrupt);
        Assert.Equal((2, 2), (Datacenter.Instance.PlayerGroup, Datacenter.Instance.GetDataCity(6).m_groupid));
        Game.Execute("click btn_testattack");
        l1_logic l = l1_logic.Instance;
        for (int i = 0; i < 30 && !Shown(l.m_prebattle); i++) Game.Run(1);
        Assert.Equal(("平原 之战", "袁紹 軍"), (l.m_prebattle.m_destcityname.text, l.m_prebattle.m_text_attacker_name.text));
        Assert.False(l.m_prebattle.m_btnback.gameObject.activeSelf);
        Game.Execute("click m_prebattle/m_selecthero");
        Game.Execute("click m_uilistv2/m_grid/m_ui_cells[0]");
        Game.Execute("click m_uilistv2/m_ok");
        Assert.Contains("1部隊", l.m_prebattle.m_text_defender_total.text);
        Game.Execute("click m_prebattle/m_btnok");
        Assert.Equal("l2map", Game.Scene);
        Assert.Equal(L1_INTERRUPT.BATTLE_AI, l1_logic.m_interrupt);
        Assert.Equal(BATTLETYPE.DEFEND, Datacenter.Instance.m_battle.m_battletype);
        Assert.Equal(2, Datacenter.Instance.m_battle.m_groupidb);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void ARulerDyingWithNoSuccessorEndsTheGroupAndFreesItsAdvisor()
    {
        // 劉繇 (group 3, city 33) is left with only his advisor 許劭 and is past his lifespan.
        OpenStrongMap(() =>
        {
            foreach (int id in new[] { 27, 29, 42 }) Datacenter.Instance.HeroDead(Datacenter.Instance.GetDataHero(id));
            Datacenter.Instance.GetDataHero(2).m_birth = 100;
        });
        DataHero advisor = Datacenter.Instance.GetDataHero(28);
        for (int i = 0; i < 12 && Datacenter.Instance.GetDataGroup(3) != null; i++)
        {
            ToCommandBar();
            EndMonth();
        }
        ToCommandBar();
        Assert.Null(Datacenter.Instance.GetDataGroup(3));
        Assert.Equal(HEROSTATE.ZAIYE, advisor.m_state);
        Assert.Equal(0, Datacenter.Instance.GetDataCity(33).m_groupid);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }
}
