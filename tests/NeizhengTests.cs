/*
 * Drives the player's strategy-map commands by text: each step goes through Game.Execute, and the
 * checks read the group, city, hero and relation objects from Datacenter and the texts of the
 * panels. Each test opens the map, then sets the state it needs straight on those objects, such as
 * gold, a development officer, the market month, acted flags or the command count. It snapshots
 * the values it expects to change, plays the command through the bar, menu, list, calculator and
 * confirm helpers, and compares the results. Refused plays a command that is turned down and
 * clears its message box, so the command bar is back for the next call.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The player's commands on the strategy map: 內政 (開發, 巡察, 掠奪, 市場, 科技), 外交 (結盟,
/// 解盟, 進貢), 情報 and the hero list of the last clicked city, played through the command bar.</summary>
public class NeizhengTests : HostTest
{
    /// <summary>
    /// L and Me are read again on every use, so they follow whatever group PlayerGroup names at
    /// that moment.
    /// </summary>
    static l1_logic L => l1_logic.Instance;
    static DataGroup Me => Datacenter.Instance.GetDataGroup(Datacenter.Instance.PlayerGroup);
    static DataCity City(int id) => Datacenter.Instance.GetDataCity(id);
    static DataHero Hero(int id) => Datacenter.Instance.GetDataHero(id);
    /// <summary>
    /// activeInHierarchy is false when any parent is inactive, so a panel under a hidden root
    /// counts as not shown.
    /// </summary>
    static bool Shown(Component c) => c.gameObject.activeInHierarchy;
    /// <summary>
    /// Gives an empty string while the box is hidden, so reading it after AckAll would lose the
    /// text; callers read it first.
    /// </summary>
    static string Message => Shown(L.m_ui_msgbox) ? L.m_ui_msgbox.m_content.text : "";
    /// <summary>Solid command-point slots on the group panel.</summary>
    static int CmdShown => L.m_ui_info.m_cmdnum.Count(i => i.gameObject.activeSelf && i.color.a == 1f);

    /// <summary>
    /// Fails the test as soon as the host reports that a command found no target, matched more than
    /// one, or hit a control it can't use. The failing line and the host's reply go into the
    /// message.
    /// </summary>
    void Play(params string[] lines)
    {
        foreach (string line in lines)
        {
            string r = Game.Execute(line);
            Assert.False(r.StartsWith("nothing to use") || r.StartsWith("ambiguous") || r.StartsWith("not interactable"), line + ": " + r);
        }
    }

    /// <summary>
    /// For example, Menu("btn_neizheng", 1) runs "click btn_neizheng" and then "click m_dynmenu/1".
    /// </summary>
    void Menu(string bar, int item) => Play("click " + bar, "click m_dynmenu/" + item);

    /// <summary>Picks rows of the list and confirms.</summary>
    void Pick(params int[] rows) => Play(rows.Select(r => "click m_uilistv2/m_grid/m_ui_cells[" + r + "]").Append("click m_uilistv2/m_ok").ToArray());

    /// <summary>Clicks the message box until the command bar is back.</summary>
    void AckAll()
    {
        // At most ten clicks, so a box that keeps coming back fails the assertion instead of
        // looping.
        for (int i = 0; i < 10 && Shown(L.m_ui_msgbox); i++) Play("click m_ui_msgbox");
        Assert.True(L.m_ui_l1_cmd.activeSelf, "no command bar");
    }

    /// <summary>
    /// The message is compared before AckAll, because Message is empty once the box is dismissed.
    /// </summary>
    void Refused(string bar, int item, string message)
    {
        Menu(bar, item);
        Assert.Equal(message, Message);
        AckAll();
    }

    // ---- 內政 ----

    [Fact]
    public void KaifaDevelopsEachChosenCityForGoldAndACommandEach()
    {
        OpenMap(5);  // 曹操: cities 9 and 10
        DataCity c9 = City(9), c10 = City(10);
        c9.DevShangye = Hero(15);  // development officers, as 人事/擔當 would set them
        c10.DevChengfang = Hero(12);
        // Snapshots taken before the command, so that each assertion below checks a difference.
        int jin = Me.m_jin, cmd = Me.m_cmdnum, shangye = c9.Shangye, chengfang = c10.Chengfang;
        Menu("btn_neizheng", 1);
        // The tip counts the cities that can be chosen, here the two that have an officer.
        Assert.Equal("可以選擇的城市數量2", L.m_tips.m_text.text);
        Play("click map/6");  // not one of ours: ignored
        // The yes button stays hidden, so the click on city 6 added no selection.
        Assert.False(L.m_yesno.m_btnyes.gameObject.activeSelf);
        Play("click map/9", "click map/10", "click m_yesno/m_btnyes");
        Assert.Equal("消耗200金進行開發嗎？", L.m_ui_confirm.m_content.text);
        Play("click m_ui_confirm/m_ok");
        string result = Message;
        AckAll();
        // The 200 gold is asked once for both cities, but each city takes a command, and the solid
        // slots on the panel match the new count.
        Assert.Equal((jin - 200, cmd - 2, cmd - 2), (Me.m_jin, Me.m_cmdnum, CmdShown));
        Assert.True(c9.Shangye > shangye && c10.Chengfang > chengfang);
        // The report starts with city 9's line, giving the new value and the gain; if 商業 went from
        // 100 to 120 it would read "商業:120(+20)".
        Assert.StartsWith("<color=#006cd6ff>濮陽</color>的開發結果:\n商業:" + c9.Shangye + "(+" + (c9.Shangye - shangye) + ")", result);
        Assert.Equal(jin - 200 + "", L.m_ui_info.m_jin.text);
    }

    [Fact]
    public void XunchaSendsTheChosenOfficerAndARefusedPleaLowersLoyalty()
    {
        OpenMap();
        // With little money only the bandit and kidnap events can come (l1_cmd.cs XunchaRandomEvent).
        Me.m_jin = 200;
        Me.m_liang = 1000;
        DataCity pingyuan = City(6);
        int minzhong = pingyuan.Minzhong, shengwang = Me.ShengwangBase, cmd = Me.m_cmdnum;
        Menu("btn_neizheng", 2);
        Play("click map/6");
        Pick(1);  // 關羽
        // Refuse whatever happens: leave the bandits alone or turn the plea down.
        for (int i = 0; i < 10 && !L.m_ui_l1_cmd.activeSelf; i++)
            if (Shown(L.m_ui_confirm)) Play("click m_ui_confirm/m_back");
            else if (Shown(L.m_dynmenu)) Play("click m_dynmenu/3");
            else if (Shown(L.m_ui_msgbox)) Play("click m_ui_msgbox");
        // The loop above gives up after ten steps; the command bar must be back by then.
        Assert.True(L.m_ui_l1_cmd.activeSelf);
        // Whichever refusal came up, the assertion needs 民眾 and renown to drop by 4 each and one
        // command to be used.
        Assert.Equal((minzhong - 4, shengwang - 4, cmd - 1), (pingyuan.Minzhong, Me.ShengwangBase, Me.m_cmdnum));
        // Only the picked officer is marked as acted; hero 3 stays free.
        Assert.True(Hero(4).m_acted);
        Assert.False(Hero(3).m_acted);
    }

    [Fact]
    public void LueduoTakesGoldAndGrainAtTheCostOfLoyaltyAndRenown()
    {
        OpenMap();
        DataCity pingyuan = City(6);
        int jin = Me.m_jin, liang = Me.m_liang, minzhong = pingyuan.Minzhong, shengwang = Me.ShengwangBase, cmd = Me.m_cmdnum;
        Menu("btn_neizheng", 3);
        Play("click map/6");
        Pick(2);  // 張飛
        // The warning is shown before the confirm, and it doesn't end the command.
        Assert.Equal("這樣必定會引起民眾的公憤,請三思...", L.m_talkbox.m_talktext1.text);
        Play("click m_ui_confirm/m_ok");
        Assert.Equal("<color=#008000ff>劉備</color>軍的聲望降低了", Message);
        AckAll();
        DataHero zhangfei = Hero(5);
        // The gain lies between 2 and 3 times WU*2*(m_kind+1); with WU 90 and m_kind 0 that is 360
        // to 540 gold.
        Assert.InRange(Me.m_jin - jin, zhangfei.WU * 2 * (zhangfei.m_kind + 1) * 2, zhangfei.WU * 2 * (zhangfei.m_kind + 1) * 3);
        Assert.True(Me.m_liang > liang);
        // Loyalty and renown each fall by 10 to 19.
        Assert.InRange(minzhong - pingyuan.Minzhong, 10, 19);
        Assert.InRange(shengwang - Me.ShengwangBase, 10, 19);
        Assert.Equal(cmd - 1, Me.m_cmdnum);
        Assert.True(zhangfei.m_acted);
    }

    [Fact]
    public void ShichangResplitsGoldAndGrainAtTheMonthsRate()
    {
        OpenMap();
        Me.m_marketmask = 1;  // market in January
        // The group's worth in gold at 1:3; integer division drops any grain below 3. With 1000
        // gold and 3000 grain the worth is 2000, and moving the slider to 1000 leaves 1000*3 =
        // 3000 grain.
        int value = Me.m_jin + Me.m_liang / 3, cmd = Me.m_cmdnum;
        Menu("btn_neizheng", 4);
        Assert.Equal("金:米=1:3", L.m_uimaimai.m_text_jiage.text);
        Play("set m_uimaimai/m_slider 1000");
        Assert.Equal("米:" + (value - 1000) * 3, L.m_uimaimai.m_text_cur_mi.text);
        Play("click m_uimaimai/m_btn_ok");
        Assert.Equal((1000, (value - 1000) * 3, cmd - 1), (Me.m_jin, Me.m_liang, Me.m_cmdnum));
        Assert.True(L.m_ui_l1_cmd.activeSelf);
    }

    [Fact]
    public void TechStartsGoldResearchAndBuysRenownItemsWithoutACommand()
    {
        OpenMap();
        // 20000 gold is too little for the 36000 item but enough for the 9000 one.
        Me.m_jin = 20000;
        Me.ShengwangBase = 1000;
        int cmd = Me.m_cmdnum;
        Menu("btn_neizheng", 5);
        Play("click m_uilistv2/m_grid/m_ui_cells[0]");  // 強騎兵 costs 36000: cannot start
        Assert.False(L.m_uilistv2.m_ok.gameObject.activeSelf);
        Play("click m_uilistv2/m_grid/m_ui_cells[6]", "click m_uilistv2/m_ok");  // 戰車
        Assert.Contains("需要花費9000金,消耗3個月的時間。是否繼續？", L.m_ui_confirm.m_content.text);
        Play("click m_ui_confirm/m_ok");
        // 20000 - 9000 = 11000 gold left, and no month of the research has passed yet.
        Assert.Equal((TECH_ITEM.ZHANCHE, 0, 11000), (Me.m_techdata.m_cur_research_item, Me.m_techdata.m_used_month, Me.m_jin));

        Menu("btn_neizheng", 5);
        // The third column shows months done out of months needed.
        Assert.Equal("0/3", L.m_uilistv2.m_ui_cells[6].m_texts[2].text);
        Play("click m_uilistv2/m_grid/m_ui_cells[8]");  // 袖筒鎧: one research at a time
        Assert.False(L.m_uilistv2.m_ok.gameObject.activeSelf);
        Play("click m_uilistv2/m_grid/m_ui_cells[4]", "click m_uilistv2/m_ok");  // 沖車, renown 500
        // The confirm's reply already holds the gain notice, so the purchase finishes without
        // another dialog.
        Assert.Contains("m_uisysinfo/m_text: 獲得<color=", Game.Execute("click m_ui_confirm/m_ok"));
        Play("wait 2");
        Assert.Contains(TECH_ITEM.CHONGCHE, Me.m_techdata.m_item_valid);
        // Gold ends at 2000 and the command count is unchanged: the renown purchase uses no
        // command.
        Assert.Equal((2000, cmd), (Me.m_jin, Me.m_cmdnum));
        Assert.True(L.m_ui_l1_cmd.activeSelf);
    }

    [Fact]
    public void NeizhengCommandsRefuseWithTheirMessages()
    {
        OpenMap();
        // The order of the refusals matters: each step changes one thing so that the next check is
        // the one that fails.
        Refused("btn_neizheng", 1, "沒有可以執行命令的城市.");  // no city has a development officer
        City(6).DevNongye = Hero(41);
        // 99 gold is below the 200 that development costs.
        Me.m_jin = 99;
        Refused("btn_neizheng", 1, "沒有足夠的資金進行開發.");
        // The map opens in January, so a market mask for February turns the trade down.
        Me.m_marketmask = 2;  // market in February only
        Refused("btn_neizheng", 4, "本月不可進行交易");
        // With every officer acted, 巡察 and 掠奪 are refused; their texts differ only by the final
        // period, and they are compared exactly.
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Refused("btn_neizheng", 2, "沒有可以執行命令的城市");
        Refused("btn_neizheng", 3, "沒有可以執行命令的城市.");
        Me.m_cmdnum = 0;
        // 開發 still has 99 gold here, yet the used-up message shows, so the command count is
        // checked before the money.
        foreach (int item in new[] { 1, 2, 3 }) Refused("btn_neizheng", item, "本月命令書已經用完。");
        // The market mask is set back to January so that the command count, not the month, is what
        // refuses the trade.
        Me.m_marketmask = 1;
        Refused("btn_neizheng", 4, "本月命令書已經用完。");
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
    }

    // ---- 外交 ----

    /// <summary>Fills the alliance or tribute form: target group row, gold or grain by the
    /// calculator's keys, envoy row.</summary>
    void Form(string panel, int groupRow, string amountButton, string[] keys, int envoyRow)
    {
        // The order is target group, then amount, then envoy; the ok button can only be clicked
        // once all three are set.
        Play("click " + panel + "/m_btn_group");
        Pick(groupRow);
        Play("click " + panel + "/" + amountButton);
        // The calculator keys are clicked in the order given, then its ok.
        Play(keys.Select(k => "click m_ui_calc/btn_" + k).Append("click m_ui_calc/m_ok").ToArray());
        Play("click " + panel + "/m_btn_shizhe");
        Pick(envoyRow);
        Play("click " + panel + "/m_btn_ok");
    }

    [Fact]
    public void JiemengIsRefusedForTooLittleAndMadeForEnoughGold()
    {
        OpenMap();
        GroupRelation rel = Datacenter.Instance.GetRelation(2, 3);  // hate 10
        DataGroup liuyao = Datacenter.Instance.GetDataGroup(3);
        int jin = Me.m_jin, hisjin = liuyao.m_jin, cmd = Me.m_cmdnum;

        Menu("btn_waijiao", 1);
        Assert.False(L.m_uijiemeng.m_btn_ok.gameObject.activeSelf);  // no target, no envoy yet
        Form("m_uijiemeng", 1, "m_btn_jin", new[] { "1", "100", "10" }, 3);  // 劉繇, 1000 gold, 簡雍
        Assert.Equal("在下認為,以現在條件提出結盟,<color=#008000ff>劉繇</color>軍是不會答應的", L.m_talkbox.m_talktext1.text);
        Play("click m_ui_confirm/m_ok");
        Assert.Equal("我與妳家主公不共戴天!還不快走!", L.m_talkbox.m_talktext1.text);
        Play("click m_talkbox");
        // The refused offer leaves the alliance unset and the gold unspent, but still uses a
        // command and the envoy.
        Assert.Equal((0, jin, cmd - 1), (rel.m_jiemeng_month, Me.m_jin, Me.m_cmdnum));
        Assert.True(Hero(6).m_acted);

        Menu("btn_waijiao", 1);
        Form("m_uijiemeng", 1, "m_btn_jin", new[] { "2", "100", "10" }, 3);  // 2000 gold, 孫乾 (簡雍 has acted)
        Assert.Equal("在下認為<color=#008000ff>劉繇</color>軍壹定會同意結盟的", L.m_talkbox.m_talktext1.text);
        Play("click m_ui_confirm/m_ok", "click m_talkbox");
        // Accepted: the alliance lasts 6 months and the hate between the two groups is cleared.
        Assert.Equal((6, 0), (rel.m_jiemeng_month, rel.m_hate));
        // The 2000 gold moves from the player to 劉繇, and this is the second command of the test.
        Assert.Equal((jin - 2000, hisjin + 2000, cmd - 2), (Me.m_jin, liuyao.m_jin, Me.m_cmdnum));
        Assert.True(Hero(40).m_acted);

        // While this alliance runs, a new one is refused with the partner's name in the message.
        Refused("btn_waijiao", 1, "我軍已經與<color=#008000ff>劉繇</color>軍結盟,同時不能再與其他勢力結盟");
    }

    [Fact]
    public void JiemengDeactiveEndsTheAllianceWithoutACommand()
    {
        OpenMap();
        Refused("btn_waijiao", 2, "沒有與任何勢力結盟");
        GroupRelation rel = Datacenter.Instance.GetRelation(2, 5);
        // Sets a 12-month alliance with group 5 by hand, with no offer played.
        rel.m_jiemeng_month = 12;
        int cmd = Me.m_cmdnum;
        Menu("btn_waijiao", 2);
        Assert.Equal("確定要與<color=#008000ff>曹操</color>軍解除盟約嗎?", L.m_ui_confirm.m_content.text);
        Play("click m_ui_confirm/m_ok");
        Assert.Equal("<color=#008000ff>劉備</color>軍與<color=#008000ff>曹操</color>軍解除了盟約", Message);
        AckAll();
        // Ending the alliance clears its months and uses no command.
        Assert.Equal((0, cmd), (rel.m_jiemeng_month, Me.m_cmdnum));
    }

    [Fact]
    public void JingongSendsGrainAndLowersTheReceiversHate()
    {
        OpenMap();
        GroupRelation rel = Datacenter.Instance.GetRelation(2, 4);
        rel.m_hate = 80;
        DataGroup gongsun = Datacenter.Instance.GetDataGroup(4);
        int liang = Me.m_liang, hisliang = gongsun.m_liang, cmd = Me.m_cmdnum;
        Menu("btn_waijiao", 3);
        Assert.False(L.m_wjjingong.m_btn_ok.gameObject.activeSelf);
        Form("m_wjjingong", 2, "m_btn_liang", new[] { "5", "100", "10" }, 4);  // 公孫瓚, 5000 grain, 孫乾
        Assert.Equal("確定要向<color=#008000ff>公孫瓚</color>進貢嗎?", L.m_ui_confirm.m_content.text);
        Assert.Contains("m_uisysinfo/m_text: <color=#008000ff>劉備</color>軍與<color=#008000ff>公孫瓚</color>軍的友好度提高了", Game.Execute("click m_ui_confirm/m_ok"));
        Play("wait 1");
        Assert.Equal((liang - 5000, hisliang + 5000, cmd - 1), (Me.m_liang, gongsun.m_liang, Me.m_cmdnum));
        // The square root of 5000 is about 70.7, and hate drops by the whole part: 80 - 70 = 10.
        Assert.Equal(80 - 70, rel.m_hate);  // sqrt(5000)
        Assert.True(Hero(40).m_acted);
        Assert.True(L.m_ui_l1_cmd.activeSelf);
    }

    [Fact]
    public void WaijiaoCommandsRefuseWithTheirMessages()
    {
        OpenMap();
        foreach (DataHero h in Me.GetDataHeros()) h.m_acted = true;
        Refused("btn_waijiao", 1, "沒有可以執行結盟的武將。");
        Refused("btn_waijiao", 3, "沒有可以執行進貢的武將。");
        // All officers have already acted, yet the used-up message shows, so the command count is
        // checked before the envoys.
        Me.m_cmdnum = 0;
        Refused("btn_waijiao", 1, "本月命令書已經用完。");
        Refused("btn_waijiao", 3, "本月命令書已經用完。");
    }

    // ---- 情報 and the hero list ----

    [Fact]
    public void QingbaoListsGroupsCitiesHeroesAndItems()
    {
        OpenMap();
        string Row(int r, int c = 0) => L.m_uilistv2.m_ui_cells[r].m_texts[c].text;

        Menu("btn_qingbao", 1);
        Assert.Equal("孫策", Row(0));
        Play("click m_uilistv2/m_back");
        Menu("btn_qingbao", 2);
        // A list of 47 cities with 10 visible rows scrolls over 47 - 10 = 37 positions.
        Assert.Equal(37f, L.m_uilistv2.m_slider_v.maxValue);  // 47 cities, 10 rows
        Play("click m_uilistv2/m_back");
        Menu("btn_qingbao", 3);
        Assert.Equal(6, L.m_uilistv2.m_ui_cells.Count(c => c.gameObject.activeSelf));
        Play("click m_uilistv2/m_grid/m_ui_cells[2]");
        Assert.Equal("張飛", L.m_l1_heroinfo.m_name.text);
        Play("click m_uilistv2/m_back");
        // Going back from the list also hides the hero panel it opened.
        Assert.False(Shown(L.m_l1_heroinfo));
        Menu("btn_qingbao", 4);
        Play("click m_uilistv2/m_grid/m_ui_cells[7]");
        Assert.Equal(Row(7), L.m_l1_heroinfo.m_name.text);
        Play("click m_uilistv2/m_back");
        Menu("btn_qingbao", 5);
        Play("click m_uilistv2/m_grid/m_ui_cells[0]");
        Assert.Equal(Row(0), L.m_uiitem.m_name.text);
        Play("click m_uilistv2/m_back");
        Assert.False(Shown(L.m_uiitem));
        Assert.True(L.m_ui_l1_cmd.activeSelf);
    }

    [Fact]
    public void HeroListShowsTheLastClickedCitysOfficersAndFreeHeroes()
    {
        OpenMap();
        Play("click map/6", "click btn_herolist");
        DataCity pingyuan = City(6);
        // One row for each officer of the city plus one for each free hero in it.
        Assert.Equal(pingyuan.GetHeroByFilter(null).Count + pingyuan.GetZaiyeHeroList().Count, L.m_uilistv2.m_ui_cells.Count(c => c.gameObject.activeSelf));
        Play("click m_uilistv2/m_grid/m_ui_cells[1]");
        Assert.Equal("關羽", L.m_l1_heroinfo.m_name.text);
        // Pressing the button again closes both the list and the hero panel.
        Play("click btn_herolist");
        Assert.False(Shown(L.m_uilistv2));
        Assert.False(Shown(L.m_l1_heroinfo));

        // A city with nobody in it shows no list.
        DataCity empty = Datacenter.Instance.GetCityByFilter(c => c.m_groupid == 0 && c.GetHeroByFilter(null).Count == 0 && c.GetZaiyeHeroList().Count == 0).First();
        // The first unowned city with no officers and no free heroes; pressing the button then
        // opens nothing.
        Play("click map/" + empty.m_id, "click btn_herolist");
        Assert.False(Shown(L.m_uilistv2));
    }
}
