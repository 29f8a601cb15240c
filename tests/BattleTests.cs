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

    /// <summary>A battle of story 2 for a city, armies by hero id, arranged before it starts; the
    /// player's group is the given one.</summary>
    DataBattle Battle(int player, int city, int[] attackers, int[] defenders, Action<DataBattle> arrange = null)
    {
        Game.Start();
        Misc.m_story_idx = "2";
        Datacenter dc = Datacenter.Instance;
        dc.Retrieve("2", true);
        dc.PlayerGroup = player;
        dc.GetDataGroup(player).m_isplayer = true;
        var b = new DataBattle { m_defend_city = dc.GetDataCity(city), m_groupa_bingliang = 10000, m_groupb_bingliang = 10000 };
        foreach (int id in attackers) b.m_groupa.Add(new DataArmy(dc.GetDataHero(id)) { m_attacker = true });
        foreach (int id in defenders) b.m_groupb.Add(new DataArmy(dc.GetDataHero(id)) { m_attacker = false });
        b.m_groupida = b.m_groupa[0].m_hero.m_groupid;
        b.m_groupidb = b.m_groupb[0].m_hero.m_groupid;
        b.m_battletype = b.m_groupida == player ? BATTLETYPE.ATTACK : BATTLETYPE.DEFEND;
        l1_logic.m_interrupt = b.m_groupida == player ? L1_INTERRUPT.BATTLE_PLAYER : L1_INTERRUPT.BATTLE_AI;
        arrange?.Invoke(b);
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

    /// <summary>The cell (x, y) of the grid indicators offered, once they are.</summary>
    void Cell(int x, int y) => Marker("m_gridroot/l2_ui_grid_indicator(Clone)", x, y);
    /// <summary>The target marker on (x, y), once the markers are shown.</summary>
    void Target(int x, int y) => Marker("m_effectroot/l2_ui_attack_ind(Clone)", x, y);

    void Marker(string path, int x, int y)
    {
        Until(() => Shown(path));
        Click($"{path}@{16 + 24 * x},{16 + 24 * y}");
    }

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

    /// <summary>Places the player's arriving attackers on entry cells from (9, 1) on, then the
    /// base on (8, 0), and runs to the player's first turn.</summary>
    void Place(int armies)
    {
        for (int i = 0; i <= armies; i++)
            if (i < armies) Cell(9 + i % 3, 1 + i / 3); else Cell(8, 0);
        Until(PlayerTurn);
    }

    static void NoFaults() => Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));

    /// <summary>Gives the hero a skill: the first of his six, learned.</summary>
    static void Skill(int hero, SKILL skill)
    {
        DataHero h = Datacenter.Instance.GetDataHero(hero);
        h.m_skills[0] = skill;
        h.m_skill_valid = Math.Max(h.m_skill_valid, 1);
    }

    static void Put(int hero, int x, int y) => Army(hero).GridXY = new GRIDXY(x, y);
    static List<string> Menu() => Host.Screen().Select(l => Regex.Match(l, @"m_dynmenu_armymain/\d+/Text: (.*)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();

    [Fact]
    public void MovesFormationFacingCityTileAndMarsh()
    {
        // 關羽, 張飛 and 簡雍 (group 2, from city 6) attack 南皮 (city 5) held by 顏良.
        Battle(2, 5, new[] { 4, 5, 6 }, new[] { 17 });
        Place(3);
        // The right button opens the minimap, a click closes it; the info panel's portrait shows
        // the last army tapped; a tap on the map closes the army menu; Back leaves a move unmade.
        Game.Execute("key Mouse1");
        Assert.True(Shown("m_uiminimap"));
        Click("m_uiminimap");
        Put(4, 8, 7);
        Click("m_armyroot/4");
        Click("m_heroimage");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_uiherolifo/m_name: 關羽"));
        Click("m_uiherolifo");
        Click("m_map");
        Assert.Empty(Menu());
        Command(4, "移動");
        Click("m_l2bconfirm/m_btnCancel");
        Until(PlayerTurn);
        Assert.Equal((8, 7, false), (Army(4).GridXY.x, Army(4).GridXY.y, Army(4).Acted));
        // 關羽 moves onto a city tile, faces left: the tile is taken.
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
        NoFaults();
    }

    [Fact]
    public void AttackTogetherArrowsFireArrowsAndCharge()
    {
        // 劉備 (鶴翼), 關羽, 張飛 and 簡雍 close round 顏良; 孫乾, with fire arrows, faces 文醜
        // (his skills, 藤甲 among them, off).
        Battle(2, 5, new[] { 3, 4, 5, 6, 40 }, new[] { 17, 18 });
        Place(5);
        Logic.SendMessage("UpdateWeather", WEATHER.FINE);
        Put(3, 9, 8); Put(4, 8, 7); Put(5, 10, 9); Put(6, 9, 10);
        Put(18, 5, 5); Put(40, 5, 6);
        Army(5).Zhenxing = ZHENXING.FENGSHI;
        Skill(40, SKILL.HUOJIAN);
        Army(18).m_dataarmy.m_hero.m_skill_valid = 0;
        int yan = Army(17).Shibing, wen = Army(18).Shibing;
        // 關羽 marches up beside 顏良 and attacks from the menu offered after the move.
        Command(4, "移動");
        Cell(8, 9);
        foreach (var (hero, label, x, y) in new[] { (4, "攻擊", 9, 9), (3, "一齊", 9, 9), (6, "弓矢", 9, 9), (5, "突擊", 9, 9), (40, "火矢", 5, 5) })
        {
            if (hero == 4) Menu(label); else Command(hero, label);
            Target(x, y);
            Until(() => PlayerTurn() && (Army(hero).Acted || Logic.m_army_groupa.All(a => !a.Acted)));
        }
        Assert.True(Army(17).Shibing < yan && Army(18).Shibing < wen);
        NoFaults();
    }

    [Fact]
    public void DuelRetreatOnHorseAndDuelToTheEnd()
    {
        // 關羽 on 赤兔馬 challenges 顏良 and rides off mid-duel; 張飛 then fights 文醜 to the end.
        Battle(2, 5, new[] { 4, 5 }, new[] { 17, 18 });
        Place(2);
        Put(4, 9, 8); Put(5, 4, 4); Put(18, 4, 5);
        Army(4).m_dataarmy.m_hero.m_items.Add(ITEM.HS_CHITUMA);
        Army(17).m_dataarmy.m_hero.m_lenjing = 0;
        Army(18).m_dataarmy.m_hero.m_lenjing = 0;
        Command(4, "一騎");
        UnityEngine.Random.InitState(3);
        Target(9, 9);
        Until(() => Host.Screen().Any(l => l.EndsWith("m_uipk/m_btn_fallback [button]")));
        Click("m_uipk/m_btn_fallback");
        Until(() => PlayerTurn() && Army(4).Acted);
        Assert.True(Army(4).m_dataarmy.m_hero.m_tili > 0 && Army(17).m_dataarmy.m_hero.m_tili > 0);
        Assert.False(Army(17).Dead);
        Command(5, "一騎");
        UnityEngine.Random.InitState(3);
        Target(4, 5);
        Until(() => PlayerTurn() && (Army(5).Dead || Army(18).Dead), 240);
        Assert.True(Army(5).m_dataarmy.m_hero.m_tili <= 0 || Army(18).m_dataarmy.m_hero.m_tili <= 0);
        NoFaults();
    }

    [Fact]
    public void EveryStrategyOfTheArmyMenu()
    {
        // 劉備 (wise, seasoned) casts every strategy in turn, made ready again after each; 關羽
        // stands by him (away while he cheers alone), 張飛 stays back so the turn stays the
        // player's. 顏良 in the forest, 文醜 on the mountain beside him, 張郃 on the river; none of
        // them with a skill.
        Battle(2, 5, new[] { 3, 4, 5 }, new[] { 17, 18, 19 });
        Place(3);
        foreach (int e in new[] { 17, 18, 19 }) { DataHero h = Army(e).m_dataarmy.m_hero; h.m_skill_valid = 0; h.Zhi_base = 1; h.m_exp = 0; Army(e).Shibing = 30000; }
        DataHero liu = Army(3).m_dataarmy.m_hero;
        liu.Zhi_base = 100;
        liu.m_exp = 60000;
        Put(17, 8, 14); Put(18, 8, 13); Put(19, 11, 5); Put(3, 7, 14); Put(4, 6, 14); Put(5, 15, 15);
        Logic.SendMessage("UpdateWeather", WEATHER.FINE);
        l2_battle_map map = l2_battle_map.Instance;
        var before = new Dictionary<int, int>();
        Func<int, bool> hit = h => Army(h).Shibing < before[h];
        var steps = new (SKILL skill, string label, Action arrange, Action pick, Func<bool> done)[]
        {
            (SKILL.HUNLUAN, "混亂", null, () => Target(8, 14), () => Army(17).Hunluan),
            (SKILL.HUOJI, "火計", () => Army(17).Hunluan = false, () => Target(8, 14), () => map.GetFire(new GRIDXY(8, 14)) && hit(17)),
            (SKILL.MIEHUO, "滅火", null, Ok, () => !map.GetFire(new GRIDXY(8, 14))),
            (SKILL.FUBING, "伏兵", null, () => Target(8, 14), () => Army(17).Hunluan && hit(17)),
            (SKILL.SHOUSHI, "收拾", () => Army(4).Hunluan = true, Ok, () => !Army(4).Hunluan),
            (SKILL.NEIHONG, "內訌", () => Army(17).Hunluan = false, () => Target(8, 14), () => hit(18)),
            (SKILL.QIYU, "祈雨", null, Ok, () => Datacenter.Instance.m_battle.m_weather >= WEATHER.RAIN),
            (SKILL.TIANBIAN, "天變", null, () => { Ok(); Menu("晴"); }, () => Datacenter.Instance.m_battle.m_weather == WEATHER.FINE),
            (SKILL.GUWU, "鼓舞", () => { Put(4, 6, 12); Army(3).Shiqi = 50; }, Ok, () => Army(3).Shiqi == 65),
            (SKILL.JILI, "激勵", () => Army(5).Shiqi = 50, Ok, () => Army(5).Shiqi == 70),
            (SKILL.LUOSHI, "落石", () => { Put(3, 8, 10); Put(19, 8, 11); }, () => Target(8, 11), () => hit(19)),
            (SKILL.LUOSHA, "落沙", () => { Put(3, 7, 14); Put(19, 11, 5); }, Ok, () => hit(18)),
            (SKILL.SHUIJI, "水計", () => Put(3, 11, 6), Ok, () => hit(19)),
            (SKILL.YAOSHU, "妖術", () => Put(3, 7, 14), Ok, () => hit(17) && hit(18)),
            (SKILL.HUANSHU, "幻術", () => Army(18).Hunluan = false, Ok, () => Army(18).Hunluan && hit(18)),
            (SKILL.ZHILIAO, "治療", () => { Put(4, 6, 14); Army(4).Shangbing = 500; }, Ok, () => Army(4).Shangbing == 0),
            (SKILL.XIANSHU, "仙術", () => Army(5).Shangbing = 500, Ok, () => Army(5).Shangbing == 0),
            (SKILL.SUGONG, "速攻", null, Ok, () => Army(3).Sugong && !Army(3).Acted),
            (SKILL.LUANSHE, "亂射", () => Army(3).Sugong = false, Ok, () => hit(17)),
            (SKILL.FENFA, "奮發", () => Put(18, 7, 13), Ok, () => hit(17) && hit(18)),
            (SKILL.ZHANBU, "占卜", null, Ok, () => Army(3).Qili == 450),
        };
        foreach (var step in steps)
        {
            Skill(3, step.skill);
            Army(3).Acted = false;
            Army(3).Qili = 500;
            step.arrange?.Invoke();
            foreach (l2_ui_army a in Logic.m_army.Values) before[a.ArmyId] = a.Shibing;
            Command(3, step.label);
            step.pick();
            Until(() => PlayerTurn() && !Shown("m_uitalk") && step.done());
        }
        NoFaults();
    }

    void Ok() => Click("m_l2bconfirm/m_btnOk");

    /// <summary>Ends the player's turn, at most n times, until the battle is over.</summary>
    void EndTurns(int n)
    {
        for (int i = 0; i < n && !Logic.m_l2uiresult.gameObject.activeSelf; i++)
        {
            Until(() => PlayerTurn() || Logic.m_l2uiresult.gameObject.activeSelf);
            if (!PlayerTurn()) break;
            Click("m_btn_turnend");
            Click("m_confirmbox/m_ok");
        }
    }

    /// <summary>Runs to the result screen and back to l1map; true if the player's side won.</summary>
    bool Result()
    {
        l2_ui_battleresult result = Logic.m_l2uiresult;
        Until(() => result.gameObject.activeSelf);
        bool won = result.GetComponent<UnityEngine.UI.Image>().sprite == result.m_sp_win;
        NoFaults();
        Until(() => Game.Scene == "l1map", 10);
        return won;
    }

    [Fact]
    public void ADayHealsOnTheBaseCalmsTheSteadyEatsGrainAndBringsLateArmies()
    {
        // 關羽 rests wounded on his base, 張飛 (沉著) is confused; 簡雍 is a day's march behind;
        // 文醜, with one soldier left, stands in fire.
        DataBattle b = Battle(2, 5, new[] { 4, 5, 6 }, new[] { 17, 18 }, x => x.m_groupa[2].m_daystowar = 1);
        Place(2);
        Put(4, Logic.m_attackerbase_pos.x, Logic.m_attackerbase_pos.y);
        Army(4).Shangbing = 1000;
        Skill(5, SKILL.CHENZHUO);
        Army(5).Hunluan = true;
        Put(18, 18, 18);
        Army(18).Shibing = 1;
        l2_battle_map.Instance.SetFire(18, 18, true);
        UnityEngine.Random.InitState(4);
        EndTurns(1);
        Cell(11, 1);
        Until(PlayerTurn);
        Assert.True(Army(18).Dead);
        Assert.Equal(29, b.m_remaintime);
        Assert.True(Army(4).Shangbing < 1000 && b.m_groupa_bingliang < 10000);
        Assert.False(Army(5).Hunluan);
        Assert.True(Army(6).gameObject.activeSelf && Army(6).GridXY.Equals(new GRIDXY(11, 1)));
        NoFaults();
    }

    [Fact]
    public void ADefendingAllyAlreadyAtHandIsPlacedAndShown()
    {
        // 公孫瓚 (group 4, from city 2) comes to 顏良's aid with no days to march.
        Battle(2, 5, new[] { 4 }, new[] { 17 }, x =>
        {
            x.m_groupidb_allies = 4;
            x.m_groupb_allies.Add(new DataArmy(Datacenter.Instance.GetDataHero(7)) { m_attacker = false });
        });
        Place(1);
        Assert.True(Army(7).gameObject.activeSelf && Army(7).GridXY.x >= 0);
        NoFaults();
    }

    [Fact]
    public void WonAsAttackerWhenTheDefenderIsWipedOut()
    {
        DataBattle b = Battle(2, 5, new[] { 4 }, new[] { 17 });
        Place(1);
        Army(17).Shibing = 1;
        Put(4, 9, 8);
        Command(4, "攻擊");
        Target(9, 9);
        Assert.True(Result());
        Assert.True(b.m_win && b.m_groupb[0].m_dead);
    }

    [Fact]
    public void AiAttackDefendedWhenTheDaysRunOut()
    {
        // 關羽 arrives on the last day of the month: one day is left to take the city.
        DataBattle b = Battle(8, 5, new[] { 4 }, new[] { 17 }, x => x.m_groupa[0].m_daystowar = 29);
        Until(PlayerTurn);
        Assert.Equal(1, b.m_remaintime);
        EndTurns(2);
        Assert.True(Result());
        Assert.Equal((0, false), (b.m_remaintime, b.m_win));
    }

    [Fact]
    public void CityTakenWhenEveryCityTileIsFlagged()
    {
        DataBattle b = Battle(2, 5, new[] { 4 }, new[] { 17 });
        Place(1);
        l2_battle_map map = l2_battle_map.Instance;
        foreach (GRIDXY xy in map.GetMainL2CityList().Where(xy => xy.x != 8 || xy.y != 8)) map.SetFlag(xy, true);
        Put(4, 8, 7);
        Command(4, "移動");
        Cell(8, 8);
        if (Menu().Count > 0) Click("m_l2bconfirm/m_btnCancel");
        Click("m_uidir_select/m_up");
        Assert.True(Result());
        Assert.True(b.m_win);
    }

    [Fact]
    public void AttackLostWhenTheGrainRunsOut()
    {
        DataBattle b = Battle(2, 5, new[] { 4 }, new[] { 17 }, x => x.m_groupa_bingliang = 1);
        Place(1);
        EndTurns(1);
        Assert.False(Result());
        Assert.Equal((0, false), (b.m_groupa_bingliang, b.m_win));
    }

    [Fact]
    public void AttackLostWhenADefenderTakesTheBase()
    {
        // 文醜 stands two cells from the base; the player's army is far off.
        DataBattle b = Battle(2, 5, new[] { 4 }, new[] { 17, 18 });
        Place(1);
        Put(4, 18, 18);
        Put(18, 8, 2);
        Army(18).AI_Point = 0;
        EndTurns(3);
        Assert.False(Result());
        Assert.True(Army(18).GridXY.Equals(Logic.m_attackerbase_pos));
        Assert.False(b.m_win);
    }

    [Fact]
    public void AttackLostWhenEveryArmyRetreats()
    {
        DataBattle b = Battle(2, 5, new[] { 4, 5 }, new[] { 17 });
        Place(2);
        Click("m_btn_fallback");
        Until(() => Shown("m_uilistv2/m_back"));
        Click("m_uilistv2/m_grid/m_ui_cells[0]");
        Click("m_uilistv2/m_grid/m_ui_cells[1]");
        Click("m_uilistv2/m_ok");
        Assert.False(Result());
        Assert.Empty(b.m_groupa);
        Assert.False(b.m_win);
    }

    [Fact]
    public void L2TestSetsUpTheBattleAndItsButtonsWork()
    {
        // l2_test: story 2, 袁紹 (group 8) holds 南皮 against three armies of 平原.
        Game.Start("l2test");
        Until(PlayerTurn);
        DataBattle b = Datacenter.Instance.m_battle;
        Assert.Equal((5, 8, 3), (b.m_defend_city.m_id, b.m_groupidb, b.m_groupa.Count));
        Logic.SendMessage("UpdateWeather", WEATHER.RAIN);
        Game.Execute("click fine");
        Assert.Equal(WEATHER.FINE, b.m_weather);
        Click("m_armyroot/17");
        Click("m_map");
        GRIDXY at = Army(17).GridXY.Clone();
        Game.Execute("click up");
        Game.Execute("click LUAN");
        Game.Execute("click fireOn(F)");
        Assert.Equal((at.x, at.y + 1, true), (Army(17).GridXY.x, Army(17).GridXY.y, Army(17).Hunluan));
        Game.Execute("click showarmyid");
        Assert.Contains("GUI 17", Host.Screen());
        Game.Execute("click pk");
        Until(() => Shown("m_uipk/TextHeroName2_up"));
        Assert.True(l2_battle_map.Instance.GetFire(Logic.m_debug_last_point));
        NoFaults();
    }
}
