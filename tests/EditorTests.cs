/*
 * Exercises the custom hero editor reached from the title screen. Heroes are created through the
 * name field and OK, edited after picking a list cell, and deleted after a confirm. The list is
 * written to customhero.dat, so a fresh host can reload it. Cancelling a new hero asks first and
 * keeps nothing. A new game with the custom-hero option on puts a custom hero into the scenario,
 * with its ages turned into years relative to the game year.
 */
using System.IO;
using System.Linq;
using Xunit;

public class EditorTests : HostTest
{
    /// <summary>
    /// This is re-read on each access rather than cached, so checks made after a second boot see
    /// whatever Instance is at that moment.
    /// </summary>
    Datacenter D => Datacenter.Instance;

    void OpenEditorScene()
    {
        Game.Start();
        Game.Execute("click m_touch2start");
        Game.Execute("click m_btn_heroeditor");
    }

    /// <summary>
    /// Each call opens a blank form, fills in only the name and confirms, so every other field
    /// keeps the form's defaults.
    /// </summary>
    void NewHero(string name)
    {
        Game.Execute("click m_btn_newhero");
        Game.Execute("type m_input_name " + name);
        Game.Execute("click m_ui_heroeditor/m_btn_ok");
    }

    [Fact]
    public void CreateEditDeleteAndKeepTheList()
    {
        OpenEditorScene();
        NewHero("關甲");
        NewHero("張乙");
        Assert.Equal(new[] { "關甲", "張乙" }, D.m_custom_dataheros.Values.Select(h => h.m_name_t));
        Assert.True(File.Exists(Path.Combine(Data, "customhero.dat")));

        Game.Execute("click m_btn_edithero");
        Game.Execute("click m_ui_cells[1]");
        Game.Execute("click m_uilist/m_ok");
        Game.Execute("type m_input_name 趙丙");
        Game.Execute("set m_dropdown_city 34");
        Game.Execute("click m_btn_headchange");
        // The face picker is captured while it is open so that its SelectedFaceId can be compared
        // with the stored hero after the reload.
        ui_selectface faces = UnityEngine.Object.FindObjectOfType<ui_selectface>();
        Game.Execute("click m_image_faces[3]");
        Game.Execute("click m_ui_heroeditor/m_btn_ok");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_ui_cells[1]/m_texts[1]: 吳"));

        Game.Execute("click m_ui_cells[0]");
        Game.Execute("click m_uilist/m_ok");
        Game.Execute("click m_btn_delete");
        Assert.Contains(Host.Screen(), l => l.Contains("m_content: 確定要刪除") && l.Contains("關甲"));
        Game.Execute("click m_uiconfirm/m_ok");
        Game.Execute("click m_uilist/m_back");
        Game.Execute("click Newhero/m_btn_cancel");
        Assert.Equal("startscene", Game.Scene);

        // A second host on the same data folder loads from disk, so a single remaining hero shows
        // that both the edit and the deletion were saved.
        new Host().Start();
        DataHero kept = Assert.Single(D.m_custom_dataheros.Values);
        // The first hero created gets 5000 and the second 5001; the survivor keeps 5001 after 5000
        // is deleted, with the new name, city 34 and the picked face.
        Assert.Equal((5001, "趙丙", 34, faces.SelectedFaceId), (kept.m_id, kept.m_name_t, kept.m_city, kept.m_faceid));
    }

    [Fact]
    public void CancelAsksAndKeepsNothing()
    {
        OpenEditorScene();
        Game.Execute("click m_btn_newhero");
        Game.Execute("click m_ui_heroeditor/m_btn_cancel");
        Game.Execute("click m_uiconfirm/m_back");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_ui_heroeditor/m_btn_ok [button]"));
        Game.Execute("click m_ui_heroeditor/m_btn_cancel");
        Game.Execute("click m_uiconfirm/m_ok");
        Assert.Empty(D.m_custom_dataheros);
        Assert.DoesNotContain(Host.Screen(), l => l.Contains("m_ui_heroeditor/"));
    }

    [Fact]
    public void CustomHeroesJoinANewGameWhenTheStoryOptionIsOn()
    {
        OpenEditorScene();
        Game.Execute("click m_btn_newhero");
        Game.Execute("type m_input_age 30");
        Game.Execute("type m_input_appear 1");
        Game.Execute("click m_ui_heroeditor/m_btn_ok");
        Game.Execute("click Newhero/m_btn_cancel");
        foreach (string c in new[] { "m_btn_newgame", "m_btn_story", "m_btn_story[1]" })
            Game.Execute("click " + c);
        // Switching the group toggle on and then off shows that it writes straight into the story
        // config, while leaving it off for this game.
        Game.Execute("set m_tg_cusGroupEn on");
        Assert.True(D.m_storycfg.m_cusgroup_enable);
        Game.Execute("set m_tg_cusGroupEn off");
        Game.Execute("click SelectStory/m_btn_ok");
        Game.Execute("click m_grid/2");
        Game.Execute("click SelectGroup/m_btn_ok");
        Game.Execute("set m_tg_customheroen on");
        Game.Execute("click StoryCfg/m_btn_ok");
        Assert.Equal("l1map", Game.Scene);
        DataHero hero = D.GetDataHero(5000);
        // An age of 30 becomes a birth year 30 before the game year, and an appear value of 1
        // becomes the year after it, with the hero waiting to appear.
        Assert.Equal((D.Year - 30, D.Year + 1, HEROSTATE.DAIMING), (hero.m_birth, hero.m_year_appear, hero.m_state));
        Assert.InRange(hero.m_city, 1, Host.CityCount);
        Assert.Same(D.GetDataCity(hero.m_city), hero.m_datacity);
        // The editor's own record still holds the raw 30, so the conversion is applied only to the
        // hero placed in the game.
        Assert.Equal(30, D.m_custom_dataheros[5000].m_birth);
    }
}
