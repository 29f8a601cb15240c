using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The battle (l2map) played through the host: small battles of story 2 entered the way
/// l1map enters them (Datacenter.m_battle + l1_logic.m_interrupt), commands given by clicks.</summary>
public class BattleTests : HostTest
{
    static l2_battle_logic Logic => l2_battle_logic.Instance;
    static l2_ui_army Army(int hero) => Logic.m_army[hero];

    /// <summary>A battle of story 2 for a city, armies by hero id; the player's group is the given one.</summary>
    DataBattle Battle(int player, int city, int[] attackers, int[] defenders, int grain = 10000)
    {
        Game.Start();
        Misc.m_story_idx = "2";
        Datacenter dc = Datacenter.Instance;
        dc.Retrieve("2", true);
        dc.PlayerGroup = player;
        dc.GetDataGroup(player).m_isplayer = true;
        var b = new DataBattle { m_defend_city = dc.GetDataCity(city), m_groupa_bingliang = grain, m_groupb_bingliang = grain };
        foreach (int id in attackers) b.m_groupa.Add(new DataArmy(dc.GetDataHero(id)) { m_attacker = true });
        foreach (int id in defenders) b.m_groupb.Add(new DataArmy(dc.GetDataHero(id)) { m_attacker = false });
        b.m_groupida = b.m_groupa[0].m_hero.m_groupid;
        b.m_groupidb = b.m_groupb[0].m_hero.m_groupid;
        b.m_battletype = b.m_groupida == player ? BATTLETYPE.ATTACK : BATTLETYPE.DEFEND;
        l1_logic.m_interrupt = b.m_groupida == player ? L1_INTERRUPT.BATTLE_PLAYER : L1_INTERRUPT.BATTLE_AI;
        b.RecordInitData();
        dc.m_battle = b;
        Player.LoadScene("l2map");
        Game.Run(0.1f);
        return b;
    }

    /// <summary>Runs the game until the condition holds, clicking through what the armies say.</summary>
    void Until(Func<bool> done, float seconds = 120)
    {
        for (float t = 0; t < seconds; t += 0.5f)
        {
            if (done()) return;
            if (Shown("m_uitalk")) Click("m_uitalk");
            else if (Shown("m_msgbox")) Click("m_msgbox");
            else Game.Run(0.5f);
        }
        Assert.Fail("not reached; screen:\n" + string.Join("\n", Host.Screen()));
    }

    static bool Shown(string path) => Host.Screen().Any(l => Regex.IsMatch(l, "/" + Regex.Escape(path) + "(@-?\\d+,-?\\d+)?( \\[|: )"));
    static bool PlayerTurn() => Logic.m_l2uisys.activeSelf;

    void Click(string path)
    {
        string r = Game.Execute("click " + path);
        Assert.False(r.StartsWith("nothing") || r.StartsWith("ambiguous") || r.StartsWith("not interactable"), r);
    }

    /// <summary>The cell (x, y) of the grid indicators offered.</summary>
    void Cell(int x, int y) => Click($"m_gridroot/l2_ui_grid_indicator(Clone)@{16 + 24 * x},{16 + 24 * y}");
    /// <summary>The target marker on (x, y).</summary>
    void Target(int x, int y) => Click($"m_effectroot/l2_ui_attack_ind(Clone)@{16 + 24 * x},{16 + 24 * y}");

    /// <summary>Opens an army's menu and picks a command by its label.</summary>
    void Command(int hero, string label)
    {
        Click("m_armyroot/" + hero);
        Menu(label);
    }

    void Menu(string label)
    {
        Match m = Host.Screen().Select(l => Regex.Match(l, @"(m_dynmenu_\w+/\d+)/Text: " + label + "$")).FirstOrDefault(x => x.Success);
        Assert.True(m != null, label + " not in the menu:\n" + string.Join("\n", Host.Screen().Where(l => l.Contains("m_dynmenu"))));
        Click(m.Groups[1].Value);
    }

    static void Put(int hero, int x, int y) => Army(hero).GridXY = new GRIDXY(x, y);
    static List<string> Menu() => Host.Screen().Select(l => Regex.Match(l, @"m_dynmenu_armymain/\d+/Text: (.*)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();

    [Fact]
    public void MovesFormationFacingCityTileAndMarsh()
    {
        // 關羽, 張飛 and 簡雍 (group 2, from city 6) attack 南皮 (city 5) held by 顏良.
        Battle(2, 5, new[] { 4, 5, 6 }, new[] { 17 });
        foreach (int x in new[] { 9, 10, 11, 8 })
        {
            Until(() => Shown("l2_ui_grid_indicator(Clone)"));
            Cell(x, x == 8 ? 0 : 1);
        }
        Until(PlayerTurn);
        // 關羽 moves onto a city tile, faces left: the tile is taken.
        Put(4, 8, 7);
        Command(4, "移動");
        Cell(8, 8);
        if (Menu().Count > 0) Click("m_l2bconfirm/m_btnCancel");
        Click("m_uidir_select/m_left");
        Until(() => !Shown("m_uitalk") && PlayerTurn());
        Assert.Equal((8, 8, DIR.LEFT, true), (Army(4).GridXY.x, Army(4).GridXY.y, Army(4).Dir, Army(4).Acted));
        Assert.True(l2_battle_map.Instance.GetL2Tile(new GRIDXY(8, 8)).m_occput);
        // 張飛 turns (free), then changes formation (his action).
        Command(5, "方向");
        Click("m_uidir_select/m_up");
        Assert.Equal((DIR.UP, false), (Army(5).Dir, Army(5).Acted));
        Command(5, "陣型");
        Click("m_uizhenxing/m_fengshi");
        Click("m_uizhenxing/m_btn_ok");
        Until(PlayerTurn);
        Assert.Equal((ZHENXING.FENGSHI, true), (Army(5).Zhenxing, Army(5).Acted));
        // 簡雍, untrained, walks into the marsh at (5,2) and is stuck there, confused.
        Put(6, 6, 2);
        Army(6).Xunlian = 0;
        Command(6, "移動");
        UnityEngine.Random.InitState(1);
        Cell(5, 2);
        if (Menu().Count > 0) Click("m_l2bconfirm/m_btnCancel");
        Click("m_uidir_select/m_left");
        Until(() => Army(6).Acted);
        Assert.True(Army(6).Hunluan);
    }
}
