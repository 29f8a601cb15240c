using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Starting a new game: story, random mode and custom group, each path played to l1map.</summary>
public class NewGameTests : HostTest
{
    void Play(params string[] lines)
    {
        foreach (string line in lines) Game.Execute(line);
    }

    /// <summary>Adds a custom hero as the hero editor does, and writes customhero.dat.</summary>
    static DataHero CustomHero(string name)
    {
        var hero = new DataHero { m_id = Datacenter.Instance.GenNewHeroID(), m_name_t = name, m_state = HEROSTATE.DAIMING, m_birth = 25, m_life_val = 4, WU_base = 80, Zhi_base = 60, Zheng_base = 50, Mei_base = 70 };
        hero.m_skills.Add((SKILL)1);
        Datacenter.Instance.m_custom_dataheros.Add(hero.m_id, hero);
        Datacenter.Instance.SaveCustomHero();
        return hero;
    }

    static bool Flashing(int city) => Host.Field<bool>(UnityEngine.Object.FindObjectOfType<l1_ui_map>().m_citys[city - 1], "m_anim");

    [Fact]
    public void StoryPathStartsTheChosenStoryWithTheChosenGroups()
    {
        Game.Start();
        Play("click m_touch2start", "click m_btn_newgame", "click m_btn_story", "click m_btn_story[1]", "click SelectStory/m_btn_ok");
        Assert.Equal("selectgroup", Game.Scene);
        Play("click m_grid/2", "click m_grid/5");
        Assert.Contains("Canvas/SelectGroup/m_groupinfo/m_groupname: 曹操", Host.Screen());
        Assert.Contains("Canvas/SelectGroup/m_groupinfo/m_chanmou: 荀彧", Host.Screen());
        Assert.True(Flashing(9) && Flashing(10) && !Flashing(6));
        // at most 4 groups (3 is refused); clicking a selected group drops it
        Play("click m_grid/8", "click m_grid/1", "click m_grid/3", "click m_grid/1");
        Play("click SelectGroup/m_btn_ok", "set m_tg_life off", "set m_sd_difficult 2", "click StoryCfg/m_btn_ok");
        Assert.Equal("l1map", Game.Scene);
        Datacenter dc = Datacenter.Instance;
        Assert.Equal("2", dc.m_storyid);
        Assert.Equal(new[] { 2, 5, 8 }, dc.PlayerGroups);
        Assert.Equal(new[] { 2, 5, 8 }, dc.Groups.Where(g => g.m_isplayer).Select(g => g.m_id).OrderBy(i => i));
        Assert.False(dc.m_storycfg.m_life_dead);
        Assert.Equal(StoryDifficult.HARD, dc.m_storycfg.m_difficult);
    }

    [Fact]
    public void RandomModeMakesTheFirstGroupThePlayerEvenAfterTheCustomGroupToggle()
    {
        Game.Start();
        CustomHero("張三");
        Play("click m_touch2start", "click m_btn_newgame", "click m_btn_story", "click m_tg_cusGroupEn", "click SelectStory/m_btn_back");
        Play("click m_btn_newgame", "click m_btn_player");
        Assert.Equal("gamemode", Game.Scene);
        Datacenter.Instance.m_storycfg.m_zoc = true;   // as a loaded game left it
        Play("click m_btn_random");
        Assert.Equal("storycfg", Game.Scene);
        Play("click StoryCfg/m_btn_ok");
        Assert.Equal("l1map", Game.Scene);
        Assert.True(Datacenter.Instance.m_storycfg.m_zoc);
        Assert.Equal("2", Datacenter.Instance.m_storyid);
        Assert.Equal(new[] { 1 }, Datacenter.Instance.Groups.Where(g => g.m_isplayer).Select(g => g.m_id));
        Assert.Null(Datacenter.Instance.GetDataGroup(1000));
    }

    [Fact]
    public void CustomGroupToggleIsRefusedWithoutACustomHero()
    {
        Game.Start();
        Play("click m_touch2start", "click m_btn_newgame", "click m_btn_story", "click m_tg_cusGroupEn");
        Assert.Contains("Canvas/SelectStory/m_tg_cusGroupEn [toggle off]", Host.Screen());
        Assert.Equal("沒有自定武將", UnityEngine.Object.FindObjectOfType<SelectStory>().m_uisysinfo.m_text.text);
        Play("click SelectStory/m_btn_ok");
        Assert.Equal("selectgroup", Game.Scene);
    }

    [Fact]
    public void CustomGroupPathStartsWithTheCustomRulerCityAndHeroes()
    {
        Game.Start();
        DataHero a = CustomHero("張三"), b = CustomHero("李四");
        Play("click m_touch2start", "click m_btn_newgame", "click m_btn_story", "click m_btn_story[1]", "click m_tg_cusGroupEn", "click SelectStory/m_btn_ok");
        Assert.Equal("CustomGroupCfg", Game.Scene);
        Play("set m_dp_master 1", "set m_dp_city 3", "click m_btn_heros");
        Play("set m_uilistv2/m_slider_h 10", "click m_uilistv2/m_titles[5]"); // sorted by 技能2, which no row holds
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_titles[5]/Text: 技能2"));
        Assert.DoesNotContain(Player.Errors, e => e.Contains("Exception"));
        Play("click m_ui_cells[0]", "click m_uilistv2/m_ok");
        Assert.Contains("Canvas/CusGroupCfg/m_btn_heros/Text: 1員", Host.Screen());
        Play("click CusGroupCfg/m_btn_ok");
        Assert.Equal("selectgroup", Game.Scene);
        Play("click m_grid/1000", "click SelectGroup/m_btn_ok", "click StoryCfg/m_btn_ok");
        Assert.Equal("l1map", Game.Scene);
        DataGroup cus = Datacenter.Instance.GetDataGroup(1000);
        Assert.True(cus.m_isplayer);
        Assert.Equal(b.m_id, cus.m_masterid);
        DataCity city = Datacenter.Instance.GetDataCity(Datacenter.Instance.m_storycfg.m_start_city);
        Assert.Equal("弘農", city.m_name);
        Assert.Equal(1000, city.m_groupid);
        Assert.Equal(new[] { b.m_id }, Datacenter.Instance.m_storycfg.m_cusheroid);
        Assert.Null(Datacenter.Instance.GetDataHero(a.m_id));
    }
}
