/*
 * Plays the military and system commands from the strategy map's command bar in scenario 2, and
 * checks both the dialogs shown and the data they change. Each test starts with OpenMap and sets
 * up money, command count, relations or troops directly in the data center. It then drives the UI
 * through Junshi and Sys, which open a menu item, and Play, which sends raw host commands. Pick
 * selects officers by the name text in their list cell and confirms. Refused expects a message box
 * and dismisses it. Most expected values are worked out from data read before the command, so the
 * assertions trace the game's own formulas.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The player's 軍事 and 系統 commands on the strategy map (l1_cmd), played from the command
/// bar in scenario 2 as 劉備 (group 2, city 6 平原: 劉備 3, 關羽 4, 張飛 5, 簡雍 6, 孫乾 40, 糜竺 41;
/// neighbours 5 南皮 and 7 鄴 of 袁紹, 9 of 曹操, 8 北海 empty).</summary>
public class JunshiTests : HostTest
{
    /// <summary>
    /// These are properties, not fields, so every access reads the map logic and data center in use
    /// at that moment.
    /// </summary>
    static l1_logic L => l1_logic.Instance;
    static DataGroup Me => Datacenter.Instance.GetDataGroup(2);
    static DataCity City(int id) => Datacenter.Instance.GetDataCity(id);
    static DataHero Hero(int id) => Datacenter.Instance.GetDataHero(id);
    /// <summary>
    /// activeInHierarchy is also false when a parent is hidden, unlike the activeSelf that BarUp
    /// checks on the bar itself.
    /// </summary>
    static bool Shown(Component c) => c.gameObject.activeInHierarchy;
    static bool BarUp => L.m_ui_l1_cmd.activeSelf;

    void Play(params string[] lines)
    {
        foreach (string line in lines) Game.Execute(line);
    }

    /// <summary>
    /// Opens the command bar's military menu and clicks the entry at the given position; Sys does
    /// the same for the system menu.
    /// </summary>
    void Junshi(int item) => Play("click btn_junshi", "click m_dynmenu/" + item);
    void Sys(int item) => Play("click btn_sys", "click m_dynmenu/" + item);

    /// <summary>Picks the named officers in the open list, then OK.</summary>
    void Pick(params string[] names)
    {
        // The screen is read once, so every name is looked up among the cells shown when the list
        // opened.
        var screen = Host.Screen();
        foreach (string name in names)
        {
            // Single needs exactly one cell whose first text is the name, so a missing or repeated
            // officer fails the test here.
            string cell = screen.Single(l => l.Contains("m_uilistv2/m_grid/m_ui_cells[") && l.EndsWith("/m_texts[0]: " + name));
            // The click targets the cell itself, so its path is cut just before the text child.
            Game.Execute("click " + cell.Substring(0, cell.IndexOf("/m_texts[0]")));
        }
        Game.Execute("click m_uilistv2/m_ok");
    }

    /// <summary>The command refuses with its message and the command bar comes back.</summary>
    void Refused(string message)
    {
        Assert.True(Shown(L.m_ui_msgbox));
        Assert.Equal(message, L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        Assert.True(BarUp);
    }

    // ---------------- 軍事 ----------------

    [Fact]
    public void MubingBuysReserveSoldiersAndOffersToReorganiseThem()
    {
        OpenMap();
        DataCity pingyuan = City(6);
        DataHero guanyu = Hero(4);
        // Command count, reserve and population are captured before the command, so the later
        // checks can be derived from them.
        int cmd = Me.m_cmdnum, reserve = pingyuan.m_yubeishibing, renkou = pingyuan.m_renkou;
        // 1999 is too little, so the command refuses before asking for a city; 5000 later leaves
        // 3000, which is a cost of 2000.
        Me.m_jin = 1999;
        Junshi(1);
        Refused("沒有足夠的資金執行募兵。");

        Me.m_jin = 5000;
        Junshi(1);
        Play("click map/6");
        Pick("關羽");
        // The gain is read back rather than computed, and the same number must leave the
        // population: a gain of 800 lowers m_renkou by 800.
        int grow = pingyuan.m_yubeishibing - reserve;
        Assert.True(grow > 0);
        Assert.Equal($"<color=#006cd6ff>平原</color>增加{grow}名預備士兵.\n是否進行編成？", L.m_ui_confirm.m_content.text);
        Assert.Equal((3000, cmd - 1, renkou - grow), (Me.m_jin, Me.m_cmdnum, pingyuan.m_renkou));
        Assert.True(guanyu.m_acted);

        // 編成 at once: 關羽 takes as many as he may lead.
        Play("click m_ui_confirm/m_ok");
        Pick("關羽");
        Play("click m_ui_calc/m_btnmax", "click m_ui_calc/m_ok", "click m_uilistv2/m_back");
        // Officer 4 ends with the smaller of his CalcMaxShibing cap and the whole pool, which is
        // his 4000 plus the earlier reserve plus the recruits; what he does not take stays in
        // reserve.
        int max = Math.Min(Datacenter.Instance.CalcMaxShibing(guanyu), 4000 + reserve + grow);
        Assert.Equal((max, 4000 + reserve + grow - max), (guanyu.m_shibing, pingyuan.m_yubeishibing));
        Assert.True(BarUp);
    }

    [Fact]
    public void XunlianDrillsEveryArmyInTheCityFromOneOfficer()
    {
        OpenMap();
        DataHero zhangfei = Hero(5);
        // Drill and morale of every officer in city 6 are recorded, keyed by hero, before
        // drilling.
        var before = City(6).GetHeroByFilter(null).ToDictionary(h => h, h => (h.m_xunlian, h.m_shiqi));
        int cmd = Me.m_cmdnum, exp = zhangfei.m_exp;
        Junshi(2);
        Play("click map/5"); // not one of ours: the map goes on waiting
        Play("click map/6");
        Pick("張飛");
        Assert.Equal("<color=#006cd6ff>平原</color>士兵訓練度得到了提升.", L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        foreach (var (h, (xunlian, shiqi)) in before)
        {
            // Each officer gains a tenth of the drilling officer's WU plus a tenth of his own, and
            // morale gains half that, both capped at 100. For example, WU 99 and 80 give 9 + 8 =
            // 17 drill and 8 morale.
            int add = zhangfei.WU / 10 + h.WU / 10;
            Assert.Equal((Math.Min(100, xunlian + add), Math.Min(100, shiqi + add / 2)), (h.m_xunlian, h.m_shiqi));
            Assert.Equal(h == zhangfei, h.m_acted);
        }
        // One command is spent, and only the drilling officer is marked as acted and earns 75
        // experience.
        Assert.Equal((cmd - 1, exp + 75), (Me.m_cmdnum, zhangfei.m_exp));

        // With every officer marked as acted, no city can issue the command and it refuses at
        // once.
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Junshi(2);
        Refused("沒有可以執行命令的都市.");
    }

    [Fact]
    public void HuibingConscriptsAfterAConfirmAndCostsPeopleAndReputation()
    {
        OpenMap();
        DataCity pingyuan = City(6);
        DataHero zhangfei = Hero(5);
        int cmd = Me.m_cmdnum, reserve = pingyuan.m_yubeishibing, minzhong = pingyuan.Minzhong;
        Junshi(3);
        Play("click map/6");
        Pick("張飛");
        Assert.Equal("確定要在<color=#006cd6ff>平原</color>進行徽兵嗎?", L.m_ui_confirm.m_content.text);
        Play("click m_ui_confirm/m_back");
        Assert.True(BarUp);
        // Backing out at the confirm leaves the command count, the reserve and the officer's acted
        // flag as they were.
        Assert.Equal((cmd, reserve, false), (Me.m_cmdnum, pingyuan.m_yubeishibing, zhangfei.m_acted));

        // The levy is WU × 10 × (m_kind + 1), capped at a tenth of the population. For example, WU
        // 90 and m_kind 1 give 1800, unless the city has fewer than 18000 people.
        int renkou = pingyuan.m_renkou, grow = Math.Min(zhangfei.WU * 10 * (zhangfei.m_kind + 1), renkou / 10);
        Junshi(3);
        Play("click map/6");
        Pick("張飛");
        Play("click m_ui_confirm/m_ok");
        Assert.Equal($"<color=#006cd6ff>平原</color>增加{grow}名預備士兵.\n是否進行編成？", L.m_ui_confirm.m_content.text);
        Play("click m_ui_confirm/m_back");
        // Declining the offered reorganisation still keeps the levy: the reserve rises by grow,
        // the population falls by grow, Minzhong drops by 5 and one command is spent.
        Assert.Equal((cmd - 1, reserve + grow, renkou - grow, minzhong - 5), (Me.m_cmdnum, pingyuan.m_yubeishibing, pingyuan.m_renkou, pingyuan.Minzhong));
        Assert.True(zhangfei.m_acted);

        // With no commands left, the refusal comes before any city is picked.
        Me.m_cmdnum = 0;
        Junshi(3);
        Refused("本月命令書已經用完。");
    }

    [Fact]
    public void BianchengSharesSoldiersBetweenReserveAndOfficersForFree()
    {
        OpenMap();
        DataCity pingyuan = City(6);
        DataHero guanyu = Hero(4), zhangfei = Hero(5);
        Me.m_cmdnum = 0; // 編成 spends no command
        Junshi(4);
        Play("click map/6");
        Pick("關羽");
        Assert.Equal("4000 (0-7000)", L.m_ui_calc.m_shibing2.text); // 4000 led + 3000 reserve
        // Clear, then 5, then 100 appending two zeros and 10 appending one, gives 5000 before the
        // 9 is tried.
        Play("click m_ui_calc/btn_clear", "click m_ui_calc/btn_5", "click m_ui_calc/btn_100", "click m_ui_calc/btn_10");
        Play("click m_ui_calc/btn_9"); // 50009 is over the limit: refused
        // With 5000 taken, the reserve shows the 2000 left of the 7000 pool.
        Assert.Equal("2000", L.m_ui_calc.m_yubei1.text);
        Play("click m_ui_calc/m_ok");
        Pick("張飛");
        // Clearing and cancelling for the second officer leaves his 4000 soldiers as they were.
        Play("click m_ui_calc/btn_clear", "click m_ui_calc/m_cancel", "click m_uilistv2/m_back");
        Assert.Equal((5000, 4000, 2000, 0), (guanyu.m_shibing, zhangfei.m_shibing, pingyuan.m_yubeishibing, Me.m_cmdnum));
        Assert.True(BarUp);

        // With no soldiers led and none in reserve, no city has anything to reorganise.
        foreach (DataHero h in pingyuan.GetHeroByFilter(null)) h.m_shibing = 0;
        pingyuan.m_yubeishibing = 0;
        Junshi(4);
        Refused("沒有可以執行命令的城市");
    }

    [Fact]
    public void YidongMovesSeveralOfficersForOneCommandAndTakesTheEmptyCity()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        Junshi(5);
        Play("click map/5", "click map/8");
        Pick("劉備", "關羽");
        // The governor left 平原: the player names a new one.
        Assert.Equal("請任命<color=#006cd6ff>平原</color>的太守", L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        Pick("簡雍");
        Play("click m_ui_msgbox");
        Assert.True(BarUp);
        // Moving into the empty city gives it to group 2 with officer 3, the first picked, as
        // governor, while officer 6 becomes governor of city 6.
        Assert.Equal((2, 3, 6), (City(8).m_groupid, City(8).Taishou.m_id, City(6).Taishou.m_id));
        // Keys are hero ids; they are sorted so that the check does not depend on dictionary
        // order.
        Assert.Equal(new[] { 3, 4 }, City(8).m_herolist.Keys.OrderBy(k => k));
        Assert.Equal(cmd - 1, Me.m_cmdnum);

        Junshi(5);
        Play("click map/8");
        Pick("張飛");
        // A second move out of the same city costs another command.
        Assert.Equal(cmd - 2, Me.m_cmdnum);
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Junshi(5);
        Play("click map/8");
        Refused("沒有可以移動的武將.");
    }

    [Fact]
    public void ZhanzhengWithAnAllyOpensTheBattleAndPaysTheAlly()
    {
        OpenMap();
        // 曹操 (group 5) is allied, on good terms, and has troops next to 鄴 (city 9).
        Datacenter.Instance.GetRelation(2, 5).m_jiemeng_month = 12;
        Datacenter.Instance.GetRelation(2, 5).m_hate = 0;
        foreach (DataHero h in City(9).GetHeroByFilter(null)) h.m_shibing = 9000;
        DataGroup cao = Datacenter.Instance.GetDataGroup(5);
        Me.m_jin = Me.m_liang = 100000;
        // Hatred toward group 8, which owns the target, is read first so that the rise of 20 from
        // going to war can be checked.
        int cmd = Me.m_cmdnum, jin = Me.m_jin, liang = Me.m_liang, caojin = cao.m_jin, hate = Datacenter.Instance.GetRelation(2, 8).m_hate;
        Junshi(6);
        Play("click map/7");
        Assert.Equal("鄴 之战", L.m_prebattle.m_destcityname.text);
        Play("click m_prebattle/m_btnback"); // backing out costs nothing
        Assert.True(BarUp);
        Assert.Equal(cmd, Me.m_cmdnum);

        Junshi(6);
        Play("click map/7", "click m_prebattle/m_selecthero");
        Pick("關羽", "張飛");
        // The two officers lead 4000 soldiers each, which the screen shows as 8000 in two units.
        Assert.Equal("8000    2部隊", L.m_prebattle.m_text_attacker_total.text);
        Play("click m_prebattle/m_btn_zhenxing[0]", "click m_uizhenxing/m_changshe", "click m_uizhenxing/m_btn_ok");
        // The formation chosen for the first slot is stored on officer 4.
        Assert.Equal(ZHENXING.CHANGSHE, Hero(4).Zhengxing);

        // An ally that is allied with the enemy too says no.
        Datacenter.Instance.GetRelation(5, 8).m_jiemeng_month = 12;
        Play("click m_prebattle/m_btn_attacker_allies");
        Pick("曹操");
        Assert.Equal("我軍已經與<color=#008000ff>袁紹</color>軍結為盟友，我絕不會背叛盟友。", L.m_talkbox.m_talktext1.text);
        Play("click m_talkbox");
        Datacenter.Instance.GetRelation(5, 8).m_jiemeng_month = 0;
        Play("click m_prebattle/m_btn_attacker_allies");
        Pick("曹操");
        Play("click m_talkbox", "click m_ui_confirm/m_ok", "click m_talkbox");
        Assert.Equal("曹操", L.m_prebattle.m_text_attacker_allies_name.text);
        DataBattle battle = L.m_prebattle.m_battle;
        Play("click m_prebattle/m_btnok");
        // Up to ten one-second runs are allowed for the battle scene to load.
        for (int i = 0; i < 10 && Game.Scene != "l2map"; i++) Game.Run(1);

        Assert.Equal("l2map", Game.Scene);
        Assert.Equal(L1_INTERRUPT.BATTLE_PLAYER, l1_logic.m_interrupt);
        Assert.Same(battle, Datacenter.Instance.m_battle);
        // These are the battle type, defending city 7, attacker group 2, defender group 8 and the
        // attacker's ally, group 5.
        Assert.Equal((BATTLETYPE.ATTACK, 7, 2, 8, 5), (battle.m_battletype, battle.m_defend_city.m_id, battle.m_groupida, battle.m_groupidb, battle.m_groupida_allies));
        Assert.Equal(new[] { 4, 5 }, battle.m_groupa.Select(a => a.m_hero.m_id));
        Assert.True(battle.m_alliesa_need_gold > 0 && battle.m_groupa_bingliang > 0);
        // The player pays the ally's gold and grain, and also pays the army's own provisions out
        // of grain.
        Assert.Equal((cmd - 1, jin - battle.m_alliesa_need_gold, liang - battle.m_alliesa_need_liang - battle.m_groupa_bingliang),
            (Me.m_cmdnum, Me.m_jin, Me.m_liang));
        // The gold the player paid arrives in the ally's treasury.
        Assert.Equal(caojin + battle.m_alliesa_need_gold, cao.m_jin);
        Assert.Equal(hate + 20, Datacenter.Instance.GetRelation(2, 8).m_hate);
    }

    [Fact]
    public void ZhanzhengOnADefenderWithNoSoldiersTakesTheCityWithoutABattle()
    {
        OpenMap();
        // The defenders of city 5 are gathered before the attack so they can be followed after the
        // city changes hands.
        var captives = City(5).GetHeroByFilter(null);
        foreach (DataHero h in captives) h.m_shibing = 0;
        Junshi(6);
        Play("click map/5", "click m_prebattle/m_selecthero");
        Pick("關羽");
        Play("click m_prebattle/m_btnok");
        // The captives are let go, then 關羽 is stationed in the city.
        for (int i = 0; i < 60 && !BarUp; i++)
        {
            if (Shown(L.m_proczhanfu)) Play("click m_btnshifang");
            else if (Shown(L.m_talkbox)) Play("click m_talkbox");
            else if (Shown(L.m_ui_msgbox)) Play("click m_ui_msgbox");
            else if (Shown(L.m_uilistv2)) Pick("關羽");
            else Game.Run(1);
        }
        Assert.Equal("l1map", Game.Scene);
        Assert.Equal(2, City(5).m_groupid);
        Assert.Equal(new[] { 4 }, City(5).m_herolist.Keys);
        Assert.All(captives, h => Assert.Equal(7, h.m_city)); // back to 鄴
    }

    [Fact]
    public void ZhanzhengOnAnotherPlayerLetsTheDefenderChooseItsArmies()
    {
        OpenMap();
        // Making group 8 a player hands its defence to the UI, so the defender picks its armies
        // itself.
        Datacenter.Instance.GetDataGroup(8).m_isplayer = true;
        // Officer 22 is moved only if he is not already in city 7, so the test does not depend on
        // the scenario's placement.
        if (Hero(22).m_city != 7) Datacenter.Instance.HeroMove(Hero(22), City(7)); // 審配 in 鄴
        DataHero inNanpi = City(5).GetHeroByFilter(null)[0];
        Datacenter.Instance.GetRelation(2, 5).m_jiemeng_month = 12;
        Datacenter.Instance.GetRelation(2, 8).m_jiemeng_month = 12;
        Junshi(6);
        // While allied with both groups 5 and 8, the player has no city to attack and the command
        // refuses.
        Refused("沒有可以進攻的城市.");

        Datacenter.Instance.GetRelation(2, 8).m_jiemeng_month = 0;
        Junshi(6);
        Play("click map/5", "click m_prebattle/m_selecthero");
        Pick("關羽");
        Play("click m_prebattle/m_btnok");
        // Waits for the defender's prebattle screen, giving it up to ten one-second runs.
        for (int i = 0; i < 10 && !Shown(L.m_prebattle); i++) Game.Run(1);
        Assert.Equal("<color=#ff8080ff>袁紹</color>大人請選擇派誰出戰？", L.m_uisysinfo.m_text.text);
        // The defender has no back button: it must send someone.
        Assert.False(L.m_prebattle.m_btnback.gameObject.activeSelf);
        Play("click m_prebattle/m_selecthero");
        Pick("審配"); // from 鄴 he comes 5 days after 關羽
        Assert.Equal("至少要選擇壹名0日或更早達到戰場的武將", L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        // Adding an officer already in the besieged city meets the day-0 rule, so officer 22 can
        // come too.
        Pick(inNanpi.m_name_t, "審配");
        Play("click m_prebattle/m_btnok");
        Assert.Equal("l2map", Game.Scene);
        // These are compared as sets so that the order of the defending units does not matter.
        Assert.Equal(new[] { inNanpi.m_id, 22 }.ToHashSet(), Datacenter.Instance.m_battle.m_groupb.Select(a => a.m_hero.m_id).ToHashSet());
        Assert.Equal(L1_INTERRUPT.BATTLE_PLAYER, l1_logic.m_interrupt);
    }

    // ---------------- 系統 ----------------

    [Fact]
    public void SysSaveWritesTheSlotAndTheTurnGoesOnWithTheCommandsLeft()
    {
        OpenMap();
        // With one command left, the later check shows that saving spends none and the turn stays
        // in month 1.
        Me.m_cmdnum = 1;
        Sys(3);
        Assert.Equal("loadgame", Game.Scene);
        Assert.Contains("Canvas/SaveLoad/m_title: 保存檔案", Host.Screen());
        // Cell index 2 is slot 3, saved as 3_save.dat, and after saving the game returns to the
        // map.
        Play("click m_cells[2]");
        Assert.True(File.Exists(Path.Combine(Data, "3_save.dat")));
        Assert.Equal("l1map", Game.Scene);
        ToCommandBar();
        Assert.Equal((1, 1), (Datacenter.Instance.Month, Me.m_cmdnum));
    }

    [Fact]
    public void SysSettingsSetVolumesAndTipsAndKeepThem()
    {
        OpenMap();
        Sys(4);
        // The slider shows 0..100, while the sound manager holds 0..1, so 40 becomes 0.4.
        Assert.Contains("Canvas/l1map/m_uisetting/m_slider_bgm [slider 80 of 0..100]", Host.Screen());
        Play("set m_slider_bgm 40", "set m_slider_effect 25", "set m_toggle_gametips_enable off", "click m_btn_close");
        Assert.False(Shown(L.m_uisetting));
        Assert.True(BarUp);
        Assert.Equal((0.4f, 0.25f), (SoundManager.instance.MaxBGM, SoundManager.instance.MaxEFF));
        // The settings persist in PlayerPrefs, and the tips toggle is stored as an int, with 0 for
        // off.
        Assert.Equal((0.4f, 0.25f, 0), (PlayerPrefs.GetFloat("bgm_volume"), PlayerPrefs.GetFloat("eff_volume"), PlayerPrefs.GetInt("tips_enable")));
    }

    [Fact]
    public void SysQuitAsksFirstThenGoesBackToTheTitle()
    {
        OpenMap();
        Sys(5);
        // Quitting asks first; Back returns to the command bar, and OK leads to the title scene.
        Assert.Equal("確定要離開遊戲嗎？", L.m_ui_confirm.m_content.text);
        Play("click m_ui_confirm/m_back");
        Assert.True(BarUp);
        Sys(5);
        Play("click m_ui_confirm/m_ok");
        Assert.Equal("startscene", Game.Scene);
    }
}
