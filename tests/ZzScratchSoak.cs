using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ZzScratchSoak : HostTest
{
    [Theory]
    [InlineData(8, 10)]
    [InlineData(8, 11)]
    [InlineData(8, 12)]
    [InlineData(8, 13)]
    [InlineData(8, 14)]
    [InlineData(8, 15)]
    [InlineData(8, 16)]
    [InlineData(8, 17)]
    [InlineData(8, 18)]
    [InlineData(8, 19)]
    [InlineData(8, 20)]
    [InlineData(8, 21)]
    [InlineData(2, 10)]
    [InlineData(2, 11)]
    [InlineData(2, 12)]
    [InlineData(2, 13)]
    [InlineData(2, 14)]
    [InlineData(2, 15)]
    [InlineData(2, 16)]
    [InlineData(2, 17)]
    [InlineData(2, 18)]
    [InlineData(2, 19)]
    [InlineData(2, 20)]
    [InlineData(2, 21)]
    public void Soak(int player, int seed)
    {
        UnityEngine.Random.InitState(seed);
        Game.Start();
        Misc.m_story_idx = "2";
        Datacenter dc = Datacenter.Instance;
        dc.Retrieve("2", true);
        dc.PlayerGroup = player;
        dc.GetDataGroup(player).m_isplayer = true;
        var b = new DataBattle { m_defend_city = dc.GetDataCity(5), m_groupa_bingliang = 100000, m_groupb_bingliang = 100000 };
        foreach (int id in new[] { 3, 4, 5, 6, 40, 41 }) { var h = dc.GetDataHero(id); h.m_skill_valid = 6; h.m_qili = 100; b.m_groupa.Add(new DataArmy(h) { m_attacker = true, m_daystowar = id % 3 }); }
        foreach (int id in new[] { 17, 18, 19, 20 }) { var h = dc.GetDataHero(id); h.m_skill_valid = 6; b.m_groupb.Add(new DataArmy(h) { m_attacker = false }); }
        b.m_groupida = 2; b.m_groupidb = 8;
        b.m_battletype = player == 2 ? BATTLETYPE.ATTACK : BATTLETYPE.DEFEND;
        l1_logic.m_interrupt = player == 2 ? L1_INTERRUPT.BATTLE_PLAYER : L1_INTERRUPT.BATTLE_AI;
        dc.m_battle = b;
        Player.LoadScene("l2map");
        Game.Run(0.1f);
        int day = 0;
        for (int t = 0; t < 4000 && Game.Scene == "l2map"; t++)
        {
            var scr = Host.Screen();
            if (scr.Any(l => l.Contains("l2_ui_grid_indicator"))) { var l = scr.First(x => x.Contains("l2_ui_grid_indicator")); Game.Execute("click " + l.Substring(0, l.IndexOf(" ["))); continue; }
            if (scr.Any(l => l.EndsWith("m_uitalk [button]"))) { Game.Execute("click m_uitalk"); continue; }
            if (scr.Any(l => l.EndsWith("m_msgbox [button]"))) { Game.Execute("click m_msgbox"); continue; }
            if (scr.Any(l => l.EndsWith("m_confirmbox/m_ok [button]"))) { Game.Execute("click m_confirmbox/m_ok"); continue; }
            if (l2_battle_logic.Instance != null && l2_battle_logic.Instance.m_l2uisys.activeSelf) { Game.Execute("click m_btn_turnend"); day++; continue; }
            Game.Run(0.5f);
        }
        Console.WriteLine($"soak {player}/{seed}: scene {Game.Scene} turns {day} remain {b.m_remaintime} win {b.m_win}");
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }
}
