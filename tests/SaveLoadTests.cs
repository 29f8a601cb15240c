/*
 * Saves and reloads games through the loadgame scene and checks that a fresh Host restores the
 * same Datacenter state. NewGame sets up scenario 2 with group 2 as player directly in Datacenter.
 * OpenFromMap sets SaveLoad's static flags and l1_logic.m_interrupt before loading the scene.
 * Snapshot flattens story, date, player queue, difficulty, groups, cities and relations into one
 * string, so a save and a later load can be compared with a single assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

public class SaveLoadTests : HostTest
{
    /// <summary>Scenario 2 with 劉備 (group 2) playing, as SelectGroup's OK and the map's first turn
    /// leave it.</summary>
    static Datacenter NewGame()
    {
        Datacenter d = Datacenter.Instance;
        // Loads story "2", then sets the player flag, PlayerGroup and an empty PlayerQue by hand.
        d.Retrieve("2", true);
        d.GetDataGroup(2).m_isplayer = true;
        d.PlayerGroup = 2;
        d.PlayerQue = new List<int>();
        return d;
    }

    /// <summary>loadgame as the map's 系統 menu opens it (l1_cmd.OnBtnSave / OnBtnLoad).</summary>
    void OpenFromMap(bool save)
    {
        // The static flags are set before LoadScene so that the scene finds them when it starts,
        // and Run(1) advances the game so the scene comes up.
        SaveLoad.m_isSave = save;
        SaveLoad.m_fromStart = false;
        l1_logic.m_interrupt = L1_INTERRUPT.SAVELOAD;
        UnityEngine.Player.LoadScene("loadgame");
        Game.Run(1);
    }

    /// <summary>
    /// Groups and cities are sorted by id and each city's hero keys are sorted too, so the string
    /// does not depend on collection order; relations keep their stored order.
    /// </summary>
    static string Snapshot(Datacenter d) =>
        $"{d.m_storyid} {d.Year}/{d.Month} p{d.PlayerGroup} q{string.Join(",", d.PlayerQue)} {d.m_storycfg.m_difficult} " +
        string.Join(" ", d.Groups.OrderBy(g => g.m_id).Select(g => $"g{g.m_id}:{g.m_jin}/{g.m_liang}/{g.m_isplayer}")) +
        string.Join(" ", d.GetCityByFilter(c => true).OrderBy(c => c.m_id).Select(c => $"c{c.m_id}:{c.m_groupid}:{c.m_nongye}:{string.Join(",", c.m_herolist.Keys.OrderBy(k => k))}")) +
        string.Join(" ", d.Relations.Select(r => $"r{r.m_groupA}-{r.m_groupB}:{r.m_hate}"));

    [Fact]
    public void SaveFromTheMapThenContinueFromTheTitleAfterARestart()
    {
        Game.Start();
        Datacenter d = NewGame();
        // Non-default queue, difficulty, gold and hate values make sure each one is actually
        // written and read back.
        d.PlayerQue = new List<int> { 8 };
        d.m_storycfg.m_difficult = StoryDifficult.HARD;
        d.GetDataGroup(2).m_jin = 1234;
        d.GetRelation(2, 8).m_hate = 77;
        string atSave = Snapshot(d);

        OpenFromMap(save: true);
        Assert.Contains("Canvas/SaveLoad/m_title: 保存檔案", Host.Screen());
        // Slot 1 is written as 2_save.dat, so cell index n maps to file n+1.
        Game.Execute("click m_cells[1]");
        Assert.Equal("l1map", Game.Scene);
        Assert.True(File.Exists(Path.Combine(Data, "2_save.dat")));

        // Gold changed after the save shows that the loaded game comes from the file, not from the
        // live object.
        d.GetDataGroup(2).m_jin = 1; // plays on, then quits
        // A second Host stands for a restart; slot 0 shows no date because nothing was saved
        // there.
        var again = new Host();
        again.Start();
        again.Execute("click m_touch2start");
        again.Execute("click m_btn_continuegame");
        List<string> screen = Host.Screen();
        Assert.Contains("Canvas/SaveLoad/m_cells[1]/m_mastername: 劉備", screen);
        Assert.Contains("Canvas/SaveLoad/m_cells[1]/m_years: 194年1月", screen);
        Assert.Contains("Canvas/SaveLoad/m_cells[1]/m_diff: 困難", screen);
        Assert.DoesNotContain(screen, l => l.StartsWith("Canvas/SaveLoad/m_cells[0]/m_years"));

        again.Execute("click m_cells[1]");
        Assert.Equal("l1map", again.Scene);
        // The whole snapshot must match, and Misc.m_story_idx must hold the loaded story.
        Assert.Equal(atSave, Snapshot(Datacenter.Instance));
        Assert.Equal("2", Misc.m_story_idx);
    }

    [Fact]
    public void FromTheMapAFilledSlotAsksFirstAndAnEmptyOneDoesNothing()
    {
        OpenMap();
        Datacenter d = Datacenter.Instance;
        OpenFromMap(save: true);
        // The first save fills slot 0 without asking; the second click on that slot asks before
        // overwriting, and Back keeps the save screen open.
        Game.Execute("click m_cells[0]");
        OpenFromMap(save: true);
        Game.Execute("click m_cells[0]");
        Assert.Contains("Canvas/SaveLoad/m_confirm/m_content: 確定要覆蓋當前存檔嗎?", Host.Screen());
        Game.Execute("click m_confirm/m_back");
        Assert.Equal("loadgame", Game.Scene);
        Game.Execute("click m_btn_back");
        Assert.Equal("l1map", Game.Scene);

        // The map's 系統 → 讀取 opens the slots to load (l1_cmd.OnBtnLoad).
        ToCommandBar();
        d.GetDataGroup(2).m_jin = 1;
        Game.Execute("click btn_sys");
        Game.Execute("click m_dynmenu/2");
        Assert.Contains("Canvas/SaveLoad/m_title: 讀取檔案", Host.Screen());
        // Slot 2 holds no save, so clicking it leaves the scene unchanged.
        Game.Execute("click m_cells[2]");
        Assert.Equal("loadgame", Game.Scene);
        Game.Execute("click m_cells[0]");
        Assert.Contains("Canvas/SaveLoad/m_confirm/m_content: 確定要放棄當前遊戲,讀取存檔嗎?", Host.Screen());
        // Gold is still 1 while the confirm waits, and only OK replaces it with the saved value.
        Assert.Equal(1, d.GetDataGroup(2).m_jin);
        Game.Execute("click m_confirm/m_ok");
        Assert.Equal("l1map", Game.Scene);
        Assert.NotEqual(1, d.GetDataGroup(2).m_jin);
    }

    [Fact]
    public void PlainTextSavesAndCustomHeroesAreUpgradedAtStart()
    {
        Game.Start();
        NewGame();
        Datacenter.Instance.Save(3);
        string dat = Path.Combine(Data, "3_save.dat");
        // Save writes UTF-8 JSON as base64; here it is decoded and written out again as a plain
        // .txt save.
        string json = Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(dat)));
        File.Delete(dat);
        File.WriteAllText(Path.Combine(Data, "3_save.txt"), json);
        // The save's first hero is cloned as a custom hero, with id 5000 and state 6 written as
        // strings.
        JsonNode hero = JsonNode.Parse(json)["heros"][0].DeepClone();
        hero["id"] = "5000";
        hero["state"] = "6";
        File.WriteAllText(Path.Combine(Data, "customhero.txt"), new JsonObject { ["heros"] = new JsonArray(hero) }.ToJsonString());

        var again = new Host();
        again.Start();
        // Start must turn each .txt into a .dat and leave exactly one file per pattern, since
        // Single throws otherwise.
        Assert.Equal(new[] { "3_save.dat", "customhero.dat" }, new[] { "3_save.*", "customhero.*" }.Select(p => Path.GetFileName(Directory.GetFiles(Data, p).Single())));
        Assert.True(Datacenter.Instance.m_custom_dataheros.ContainsKey(5000));
        again.Execute("click m_touch2start");
        again.Execute("click m_btn_continuegame");
        // Save 3 appears in cell 2, following the same rule that cell n maps to file n+1.
        Assert.Contains("Canvas/SaveLoad/m_cells[2]/m_mastername: 劉備", Host.Screen());
        again.Execute("click m_cells[2]");
        Assert.Equal("l1map", again.Scene);
        Assert.Equal(2, Datacenter.Instance.PlayerGroup);
    }
}
