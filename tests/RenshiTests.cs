/*
 * Plays each entry of the 人事 menu from the strategy map as group 2 and checks both the messages
 * shown and the state left in Datacenter. Each test opens the map with OpenMap and first drives an
 * entry into its refusal messages by setting m_cmdnum, m_jin, m_acted, m_zhong or hero states
 * directly. It then restores those values and plays the full command. Menu opens a numbered entry,
 * and Pick clicks list cells and then OK. Play fails on any report line that starts with "nothing"
 * or "not ", so an unmatched click is caught at once, and each test ends by checking Player.Errors
 * for any exception.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The 人事 menu of the strategy map's command bar (l1_cmd.OnBtnRenshi), played as group 2
/// 劉備 in city 6 平原 (officers 3 劉備, 4 關羽, 5 張飛, 6 簡雍, 40 孫乾, 41 糜竺; free 38 趙雲 and
/// hermit 39 華佗 in the city).</summary>
public class RenshiTests : HostTest
{
    l1_logic L => l1_logic.Instance;
    DataGroup Me => Datacenter.Instance.GetDataGroup(2);
    static DataHero Hero(int id) => Datacenter.Instance.GetDataHero(id);
    static DataCity City(int id) => Datacenter.Instance.GetDataCity(id);
    /// <summary>
    /// activeInHierarchy is false while any parent is inactive, so a panel counts as shown only
    /// when it is actually visible.
    /// </summary>
    static bool Shown(Component c) => c.gameObject.activeInHierarchy;

    void Play(params string[] lines)
    {
        // The first report line starting with "nothing" or "not " is compared with "" so that the
        // failure message shows it; when there is no such line, FirstOrDefault gives null, which
        // becomes "" and passes.
        foreach (string line in lines) Assert.Equal("", Game.Execute(line).Split('\n').FirstOrDefault(l => l.StartsWith("nothing") || l.StartsWith("not ")) ?? "");
    }

    /// <summary>
    /// Entries are numbered from 1: 1 search, 2 recruit, 3 reward, 4 governor, 5 advisor, 6
    /// development, 7 treasures, 8 discord.
    /// </summary>
    void Menu(int item) => Play("click btn_renshi", "click m_dynmenu/" + item);
    /// <summary>
    /// All cells are clicked before a single OK, so Pick(0, 1, 2) selects three rows, while on a
    /// single-choice list the last click stays chosen.
    /// </summary>
    void Pick(params int[] cells) => Play(cells.Select(i => "click m_uilistv2/m_grid/m_ui_cells[" + i + "]").Append("click m_uilistv2/m_ok").ToArray());
    /// <summary>
    /// Reads the first Text under each visible cell, so hidden cells left over from a longer list
    /// do not count.
    /// </summary>
    string[] ListNames() => L.m_uilistv2.m_ui_cells.Where(Shown).Select(c => c.GetComponentInChildren<UnityEngine.UI.Text>().text).ToArray();

    /// <summary>The message box shows the text; clicking it brings the command bar back.</summary>
    void Refused(string message)
    {
        Assert.True(Shown(L.m_ui_msgbox));
        Assert.Equal(message, L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        // The command bar must be active again, which shows that a refusal hands control back to
        // the map.
        Assert.True(L.m_ui_l1_cmd.activeSelf);
    }

    [Fact]
    public void SearchFindsTheHermitAndRecruitsHimThenFindsGold()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        // Zero orders gives the out-of-orders refusal; marking every officer as acted then gives
        // the no-city refusal, and both must be undone before the real run.
        Me.m_cmdnum = 0;
        Menu(1);
        Refused("本月命令書已經用完。");
        Me.m_cmdnum = cmd;
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Menu(1);
        Refused("沒有可以執行命令的城市.");
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = false;

        Menu(1);
        Play("click map/5");                          // not a city of ours: nothing happens
        Assert.False(Shown(L.m_uilistv2));
        Play("click map/6");
        Assert.Equal(new[] { "劉備", "關羽", "張飛", "簡雍", "孫乾", "糜竺" }, ListNames());
        Pick(3);                                      // 簡雍: 政治+魅力 150 over 華佗's 110
        Assert.Equal("確定要對<color=#006cd6ff>平原</color>進行搜索嗎？", L.m_ui_confirm.m_content.text);
        // Seeding the random generator makes the search roll repeatable, so 華佗 is found on this
        // run.
        Random.InitState(4);
        Play("click m_ui_confirm/m_ok");
        Assert.Equal("發現一名叫<color=#008000ff>華佗</color>的人才,是否登用?", L.m_ui_confirm.m_content.text);
        // The first OK starts the search, the second accepts recruiting, and the talk box is then
        // clicked away before the state is checked.
        Play("click m_ui_confirm/m_ok", "click m_talkbox");
        DataHero huatuo = Hero(39);
        // 華佗 now serves group 2 as an ordinary officer in city 6 and is no longer a hermit, while
        // 簡雍 (hero 6) has acted and spent one order.
        Assert.Equal((2, HEROSTATE.YIBAN, 6), (huatuo.m_groupid, huatuo.m_state, huatuo.m_city));
        Assert.Contains(huatuo, City(6).GetHeroByFilter(null));
        Assert.Empty(City(6).GetYinshiHeroList());
        Assert.True(Hero(6).m_acted);
        Assert.Equal(cmd - 1, Me.m_cmdnum);

        // No hermit is left: 關羽, wise beyond any roll in a city with no farming, finds gold.
        Hero(4).Zhi_base = 101;
        City(6).Nongye = 0;
        int jin = Me.m_jin;
        Menu(1);
        Play("click map/6");
        // 簡雍 has acted this month and drops out of the list, so index 1 is now 關羽.
        Assert.DoesNotContain("簡雍", ListNames());
        Pick(1);
        Play("click m_ui_confirm/m_ok");
        // The amount is only bounded to 101 to 636, but the message must quote exactly the gold
        // that was added.
        Assert.InRange(Me.m_jin - jin, 101, 636);
        Assert.Equal("在城中搜索到" + (Me.m_jin - jin) + "金", L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        Assert.Equal(cmd - 2, Me.m_cmdnum);
        Assert.True(L.m_ui_l1_cmd.activeSelf);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void RecruitFailsOnALoyalOfficerAndWinsADoubtingGovernor()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        Me.m_cmdnum = 0;
        Menu(2);
        Refused("本月命令書已經用完。");
        Me.m_cmdnum = cmd;
        // 499 is one short of the 500 gold cost quoted below, which triggers the no-funds refusal;
        // 5000 then covers it.
        Me.m_jin = 499;
        Menu(2);
        Refused("沒有足夠的資金執行登用。");
        Me.m_jin = 5000;
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Menu(2);
        Refused("沒有可以執行登用的武將。");
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = false;

        // 文醜 of 袁紹 (loyalty 93) can't be won: no envoy is offered, the advisor says so.
        GroupRelation rel = Datacenter.Instance.GetRelation(2, 8);
        // The relation is read once and checked after each attempt: m_hate between groups 2 and 8
        // rises by 2 after the failure and by 5 more after the success.
        int hate = rel.m_hate;
        Menu(2);
        Play("click map/5");
        Assert.Equal(new[] { "顏良", "文醜", "張郃", "高覽" }, ListNames());
        Pick(1);
        Assert.Equal("派誰去登用？", L.m_tips.m_text.text);
        // The second list offers the envoys, and index 1 is 關羽, as the confirmation text shows.
        Pick(1);
        Assert.Equal("在下認為此事甚難.", L.m_talkbox.m_talktext1.text);
        string ask = "費用:500金\n讓<color=#008000ff>關羽</color>去登用<color=#008000ff>文醜</color>吗?";
        Assert.Equal(ask, L.m_uidengyong.m_content.text);
        Play("click m_uidengyong/m_change", "click m_uilistv2/m_back");   // changes his mind: 關羽 still goes
        Assert.Equal(ask, L.m_uidengyong.m_content.text);
        Play("click m_uidengyong/m_ok");
        Assert.Equal("文醜", L.m_talkbox.m_talkname1.text);
        Play("click m_talkbox");
        // The failure leaves 文醜 (hero 18) in group 8 at city 5 and the gold at 5000, yet 關羽 has
        // acted and an order is spent.
        Assert.Equal((8, 5), (Hero(18).m_groupid, Hero(18).m_city));
        Assert.Equal(hate + 2, rel.m_hate);
        Assert.Equal(5000, Me.m_jin);
        Assert.True(Hero(4).m_acted);
        Assert.Equal(cmd - 1, Me.m_cmdnum);

        // 顏良, 南皮's governor, has lost faith in 袁紹: 糜竺 offers to go. He comes without his
        // 8000 soldiers, who stay in 南皮's reserve, and 南皮 gets a new governor.
        Hero(17).m_zhong = 0;
        int yubei = City(5).m_yubeishibing;
        Menu(2);
        Play("click map/5");
        // One Pick is enough here, because the confirm box already names 糜竺 as the envoy.
        Pick(0);
        Assert.Equal("費用:500金\n讓<color=#008000ff>糜竺</color>去登用<color=#008000ff>顏良</color>吗?", L.m_ui_confirm.m_content.text);
        Random.InitState(4);
        Play("click m_ui_confirm/m_ok");
        Assert.Equal("我對貴軍仰慕已久,我這就隨你去！", L.m_talkbox.m_talktext1.text);
        Play("click m_talkbox");
        DataHero yanliang = Hero(17);
        Assert.Equal((2, 6, 0, false), (yanliang.m_groupid, yanliang.m_city, yanliang.m_shibing, yanliang.m_taishou));
        // His soldiers move into 南皮's reserve, a group 8 officer takes over as governor, the 500
        // gold leaves 4500, and hate grows by 5 on top of the earlier 2.
        Assert.Equal(yubei + 8000, City(5).m_yubeishibing);
        Assert.True(City(5).Taishou.m_taishou);
        Assert.Equal(8, City(5).Taishou.m_groupid);
        Assert.Equal(4500, Me.m_jin);
        Assert.Equal(hate + 2 + 5, rel.m_hate);
        Assert.Equal(cmd - 2, Me.m_cmdnum);
        Assert.True(L.m_ui_l1_cmd.activeSelf);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void RewardRaisesTheLoyaltyOfTheOfficersPickedForAHundredGoldEach()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        // 99 is below the 100 gold each reward costs.
        Me.m_jin = 99;
        Menu(3);
        Refused("沒有足夠的資金進行褒獎。");
        Me.m_jin = 250;                               // pays for two
        // Loyalty 100 on every officer except the ruler leaves no one to reward; the ruler, hero
        // 3, never appears in this list.
        foreach (int id in new[] { 4, 5, 6, 40, 41 }) Hero(id).m_zhong = 100;
        Menu(3);
        Refused("沒有需要褒獎的武將。");

        foreach (int id in new[] { 4, 5, 6, 40, 41 }) Hero(id).m_zhong = 50;
        Menu(3);
        Assert.Equal(new[] { "關羽", "張飛", "簡雍", "孫乾", "糜竺" }, ListNames());
        Play("click m_uilistv2/m_titles[6]");          // sorted by 智力
        Assert.Equal(new[] { "張飛", "糜竺", "孫乾", "簡雍", "關羽" }, ListNames());
        Pick(0, 1, 2);                                // a third is more than the gold pays for
        Assert.Equal(("張飛", "多謝！"), (L.m_talkbox.m_talkname1.text, L.m_talkbox.m_talktext1.text));
        Play("click m_talkbox");
        Assert.Equal("糜竺", L.m_talkbox.m_talkname1.text);
        Play("click m_talkbox");
        // Trace: 250 gold pays for two rewards at 100 each, so 張飛 and 糜竺 are rewarded, 孫乾 is not,
        // and 50 gold remains; a rewarded officer's loyalty rises by an amount that stays within
        // 100.
        Assert.InRange(Hero(5).m_zhong, 51, 100);
        Assert.InRange(Hero(41).m_zhong, 51, 100);
        Assert.All(new[] { 4, 6, 40 }, id => Assert.Equal(50, Hero(id).m_zhong));
        Assert.Equal(50, Me.m_jin);
        Assert.Equal(cmd - 1, Me.m_cmdnum);

        Me.m_cmdnum = 0;
        Menu(3);
        Refused("本月命令書已經用完。");
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void GovernorOfACityOtherThanTheRulersIsReplaced()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        Menu(4);
        // The ruler's city 6 is never offered, so with no other city the menu refuses.
        Refused("沒有可以執行命令的城市。");

        // 孫乾 and then 糜竺 move into the empty 8, 張飛 into the empty 12.
        Datacenter.Instance.HeroMove(Hero(40), City(8));
        Datacenter.Instance.HeroMove(Hero(41), City(8));
        Datacenter.Instance.HeroMove(Hero(5), City(12));
        // The first officer to enter an empty city becomes its governor, so 孫乾 holds city 8 before
        // the command runs.
        Assert.Equal(Hero(40), City(8).Taishou);
        Menu(4);
        Play("click map/6");                          // the ruler's own city is not offered
        Assert.False(Shown(L.m_uilistv2));
        Play("click map/8");
        Assert.Equal(new[] { "孫乾", "糜竺" }, ListNames());
        // Index 1 is 糜竺; the change spends no order and leaves the governor of city 12 alone.
        Pick(1);
        Assert.Equal("<color=#006cd6ff>" + City(8).m_name + "</color>的太守現在由<color=#008000ff>糜竺</color>來擔任。", L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        Assert.Equal(Hero(41), City(8).Taishou);
        Assert.Equal((false, true), (Hero(40).m_taishou, Hero(41).m_taishou));
        Assert.Equal(Hero(5), City(12).Taishou);
        Assert.Equal(cmd, Me.m_cmdnum);
        Assert.True(L.m_ui_l1_cmd.activeSelf);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void AdvisorIsChosenAmongTheStrategists()
    {
        OpenMap();
        // With 簡雍 no longer JUNSHI there is no strategist to offer; restoring his state makes him
        // the current advisor again.
        Hero(6).m_state = HEROSTATE.YIBAN;
        Menu(5);
        Refused("沒有可以任命為參謀的武將。");
        Hero(6).m_state = HEROSTATE.JUNSHI;

        int cmd = Me.m_cmdnum;
        Assert.Equal(Hero(6), Me.Canmou);
        // Marking 孫乾 JUNSHI puts a second strategist on the list.
        Hero(40).m_state = HEROSTATE.JUNSHI;
        Menu(5);
        Assert.Equal(new[] { "簡雍", "孫乾" }, ListNames());
        Pick(0, 1);                                   // changes his mind: one advisor only
        Assert.Equal("<color=#008000ff>劉備</color>軍的參謀現在由<color=#008000ff>孫乾</color>來擔任。", L.m_ui_msgbox.m_content.text);
        Play("click m_ui_msgbox");
        // Canmou and m_canmouid must agree after the change, and naming an advisor spends no
        // order.
        Assert.Equal((Hero(40), 40), (Me.Canmou, Me.m_canmouid));
        Assert.Equal(cmd, Me.m_cmdnum);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void DevelopmentOfficersAreAssignedAutomaticallyByHandAndSwapped()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        ui_dev dev = L.m_uidev;
        // Reads the four button labels in the same order as the four Dev fields checked below.
        string[] Slots() => new[] { dev.m_btn_shangye_hero, dev.m_btn_nongye_hero, dev.m_btn_fangzhai_hero, dev.m_btn_chengfang_hero }.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text).ToArray();
        Menu(6);
        Play("click map/5");                          // not ours
        Assert.False(Shown(dev));
        Play("click map/6");
        Assert.Equal(new[] { "空缺", "空缺", "空缺", "空缺" }, Slots());
        // Auto fills all four slots, but Back must discard the result, so DevShangye stays null.
        Play("click m_uidev/btn_auto");
        Assert.Equal(new[] { "劉備", "糜竺", "關羽", "張飛" }, Slots());
        Play("click m_uidev/btn_back");               // Back keeps the city as it was
        Assert.Null(City(6).DevShangye);

        Menu(6);
        Play("click map/6", "click m_uidev/btn_auto", "click m_btn_shangye_hero");
        // The list leaves out officers auto placed in other slots: 劉備 holds this slot, and 簡雍 and
        // 孫乾 are unassigned.
        Assert.Equal(new[] { "劉備", "簡雍", "孫乾" }, ListNames());
        // Backing out of the list keeps the slot's current hero.
        Play("click m_uilistv2/m_back");
        Assert.Equal("劉備", Slots()[0]);
        Play("click m_btn_shangye_hero");
        Pick(1);
        Assert.Equal(new[] { "簡雍", "糜竺", "關羽", "張飛" }, Slots());
        Play("click m_uidev/btn_ok");
        Assert.Equal(new[] { 6, 41, 4, 5 }, new[] { City(6).DevShangye, City(6).DevNongye, City(6).DevFangzai, City(6).DevChengfang }.Select(h => h.m_id));

        // 糜竺 moves from farming to commerce and 簡雍 the other way: each keeps the new duty.
        Menu(6);
        // Clear empties every slot, so index 5 is 糜竺, and for farming index 3 is 簡雍 whether or not
        // 糜竺 is left out.
        Play("click map/6", "click m_btn_clear", "click m_btn_shangye_hero");
        Pick(5);
        Play("click m_btn_nongye_hero");
        Pick(3);
        Play("click m_uidev/btn_ok");
        Assert.Equal((Hero(41), Hero(6)), (City(6).DevShangye, City(6).DevNongye));
        // 關羽 and 張飛 held development duties from the previous OK; after Clear and OK they are back
        // to NEIZHENG.
        Assert.Equal(new[] { HERO_DANDANG.DEV_SHANGYE, HERO_DANDANG.DEV_NONGYE, HERO_DANDANG.NEIZHENG, HERO_DANDANG.NEIZHENG },
            new[] { 41, 6, 4, 5 }.Select(id => Hero(id).m_dandang));
        Assert.Equal(cmd, Me.m_cmdnum);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void TreasuresAreConfiscatedForTheRulerAndGrantedToAnOfficer()
    {
        OpenMap();
        Menu(7);
        // Granting draws on the ruler's own treasures, and he holds none yet.
        Play("click m_btnshouyu");
        Refused("沒有寶物可以授予其他的武將");
        Menu(7);
        Play("click m_btncancel");
        Assert.True(L.m_ui_l1_cmd.activeSelf);

        Menu(7);
        Play("click m_btnmoshou");
        // Only officers holding a treasure are listed.
        Assert.Equal(new[] { "關羽", "張飛" }, ListNames());
        Pick(1);
        Assert.Equal(new[] { "蛇矛" }, ListNames());
        Play("click m_uilistv2/m_grid/m_ui_cells[0]");  // the card tells of it
        Assert.Equal(("蛇矛", "張飛"), (L.m_uiitem.m_name.text, L.m_uiitem.m_owner.text));
        Play("click m_uilistv2/m_ok");
        // Confiscation moves 蛇矛 from 張飛 to the ruler, hero 3.
        Assert.Equal(new[] { ITEM.SW_SHEMAO }, Hero(3).m_items);
        Assert.Empty(Hero(5).m_items);

        Menu(7);
        Play("click m_btnshouyu");
        Pick(0);
        Assert.Equal(new[] { "關羽", "張飛", "簡雍", "孫乾", "糜竺" }, ListNames());
        Pick(3);
        Assert.Empty(Hero(3).m_items);
        Assert.Equal(new[] { ITEM.SW_SHEMAO }, Hero(40).m_items);
        // Index 3 of the officer list is 孫乾, and the item's cur_heroid must follow the move as
        // well as the heroes' item lists.
        Assert.Equal(40, Datacenter.Instance.GetDataItem(ITEM.SW_SHEMAO).cur_heroid);

        // Removing the last two treasures leaves no holder, so confiscation is refused.
        Hero(4).RemoveItem(ITEM.SW_QINGLONGYANYUEDAO);
        Hero(40).RemoveItem(ITEM.SW_SHEMAO);
        Menu(7);
        Play("click m_btnmoshou");
        Refused("沒有持有寶物的武將");
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    [Fact]
    public void SowingDiscordFailsForAFoolAndLowersTheTargetsLoyalty()
    {
        OpenMap();
        int cmd = Me.m_cmdnum;
        Me.m_cmdnum = 0;
        Menu(8);
        Refused("本月命令書已經用完。");
        Me.m_cmdnum = cmd;
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Menu(8);
        Refused("沒有可以執行離間的武將。");
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = false;

        // 張飛 with no wits at all can't succeed.
        Hero(5).Zhi_base = 0;
        Menu(8);
        Play("click map/6");                          // our own city is no target
        Assert.False(Shown(L.m_uilistv2));
        Play("click map/5");
        Assert.Equal(new[] { "顏良", "文醜", "張郃", "高覽" }, ListNames());
        // The first Pick chooses 張郃 as the target and the second chooses 張飛 as the envoy, as the
        // confirm text shows.
        Pick(2);
        Pick(2);
        Assert.Equal("派<color=#008000ff>張飛</color>去離間<color=#008000ff>張郃</color>嗎?", L.m_ui_confirm.m_content.text);
        // The outcome text is read from the report of the OK click itself, and wait 1 then
        // advances the game before loyalty is checked.
        Assert.Contains("很遺憾，沒有成功...", Game.Execute("click m_ui_confirm/m_ok"));
        Play("wait 1");
        Assert.Equal(99, Hero(19).m_zhong);
        Assert.Equal(cmd - 1, Me.m_cmdnum);

        Menu(8);
        Play("click map/5");
        Pick(2);
        // 張飛 acted on the failed attempt and is no longer offered, so index 2 is now 簡雍.
        Assert.DoesNotContain("張飛", ListNames());
        Pick(2);                                      // 簡雍
        // Seed 35 makes the success repeatable, and 張郃's loyalty drops from 99 into the 94 to 97
        // range.
        Random.InitState(35);
        Game.Execute("click m_ui_confirm/m_ok");
        Play("wait 1");
        Assert.InRange(Hero(19).m_zhong, 94, 97);
        Assert.True(Hero(6).m_acted);
        Assert.Equal(cmd - 2, Me.m_cmdnum);
        Assert.True(L.m_ui_l1_cmd.activeSelf);
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }
}
