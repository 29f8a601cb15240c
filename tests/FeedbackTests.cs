/*
 * Tests the title screen's feedback form against a local HTTP server that stores each report as a
 * JSON file in a temporary folder. The module initializer starts that server and points http_proxy
 * at it before any request is made. Reports are found again by an e-mail address that is unique to
 * each test instance. Submit clicks through the confirm and polls the status text until it leaves
 * the sending message. The tests cover a plain report, an attached save, refused forms, a declined
 * confirm and a stopped server.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityEngine;
using WebStandIn;
using Xunit;

/// <summary>The web stand-in for the whole test run, on a free loopback port, set as the http proxy
/// before the first web request of the process (HttpClient reads the setting once).</summary>
static class Web
{
    /// <summary>
    /// The GUID keeps each run's reports in their own folder, and the ProcessExit handler deletes
    /// that folder.
    /// </summary>
    public static readonly string Reports = Path.Combine(Path.GetTempPath(), "sanguo-feedback-" + Guid.NewGuid().ToString("N"));
    public static readonly WebServer Server = new WebServer(Reports);

    /// <summary>
    /// ModuleInitializer runs this once when the assembly loads, before any test constructs a host.
    /// </summary>
    [ModuleInitializer]
    internal static void Start()
    {
        Server.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Port);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (Directory.Exists(Reports)) Directory.Delete(Reports, true); };
    }

    /// <summary>The stored report sent from this e-mail address, or null.</summary>
    public static JsonElement? Report(string email) => !Directory.Exists(Reports) ? null : Directory.GetFiles(Reports, "*.json")
        .Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement).Cast<JsonElement?>()
        .FirstOrDefault(r => r.Value.GetProperty("email").GetString() == email);
}

static class Play
{
    /// <summary>Clicks each control in turn, running the game first until it shows (the AI may move first).</summary>
    public static void Clicks(this Host game, params string[] paths)
    {
        foreach (string c in paths)
        {
            // Up to 60 one-second runs are allowed for the control to appear on screen with its
            // button tag; after that the click is sent anyway.
            for (int i = 0; i < 60 && !Host.Screen().Any(l => l.Contains(c + " [button]")); i++) game.Run(1);
            game.Execute("click " + c);
        }
    }
}

public class FeedbackTests : HostTest
{
    /// <summary>
    /// A fresh address for each test instance lets Web.Report pick out this test's report from the
    /// others in the shared folder.
    /// </summary>
    readonly string m_email = "t" + Guid.NewGuid().ToString("N") + "@mail.example.com";

    StartScene Title()
    {
        Game.Start();
        Game.Execute("click m_touch2start");
        Game.Execute("click m_btn_show_feedback");
        Game.Execute("type m_if_email " + m_email);
        return UnityEngine.Object.FindObjectOfType<StartScene>();
    }

    /// <summary>Confirms the submit and runs until the game has the server's answer.</summary>
    string Submit(StartScene s)
    {
        Game.Execute("click m_btn_submit");
        Assert.Equal("確定提交嗎？", s.m_uiconfirm.m_content.text);
        Game.Execute("click m_ok");
        // Polls in steps of a tenth of a second while the sending text is still up, and gives up
        // after 20 seconds of wall-clock time; whatever text is showing then is returned.
        for (var t = DateTime.Now; s.m_ui_sysinfo.m_text.text == "正在提交數據..." && DateTime.Now - t < TimeSpan.FromSeconds(20);) Game.Run(0.1f);
        return s.m_ui_sysinfo.m_text.text;
    }

    [Fact]
    public void FeedbackArrivesAtTheServer()
    {
        StartScene s = Title();
        Assert.Equal("提交成功!感謝您的反饋。", Submit(s));
        JsonElement report = Web.Report(m_email).Value;
        Assert.Equal("1)問題描述:\n2)如何操作:", report.GetProperty("des").GetString());
        Assert.Equal(ReleaseVersion.GetDotVersion(), report.GetProperty("appver").GetString());
        // With no save attached, the report's save property is JSON null rather than missing.
        Assert.Equal(JsonValueKind.Null, report.GetProperty("save").ValueKind);
    }

    [Fact]
    public void TheChosenEntrysSaveIsSent()
    {
        Game.Start();
        // A random-mode game saved in slot 2 only, then back to the title.
        Game.Clicks("m_touch2start", "m_btn_newgame", "m_btn_random", "m_btn_ok", "btn_sys", "m_dynmenu/3", "m_cells[1]", "btn_sys", "m_dynmenu/5", "m_ui_confirm/m_ok");
        Assert.Equal("startscene", Game.Scene);
        Game.Execute("click m_btn_show_feedback");
        Game.Execute("type m_if_email " + m_email);
        Game.Execute("click m_tg_send_save");
        // Dropdown index 0 means no save; index 1 is the only real entry, because slot 2 is the
        // only slot written.
        Game.Execute("set m_dp_save_idx 1");
        Assert.Contains(Host.Screen(), l => l.EndsWith("m_dp_save_idx [dropdown 1: 无 | 存檔2]"));
        Assert.Equal("提交成功!感謝您的反饋。", Submit(UnityEngine.Object.FindObjectOfType<StartScene>()));
        string save = Web.Report(m_email).Value.GetProperty("save").GetString();
        Assert.NotNull(save);
        // The save field names a file beside the JSON reports, and its UTF-8 text must equal what
        // GameDB reads back from slot 2.
        Assert.Equal(GameDB.ReadDB(GameDB.GetSave(2)), File.ReadAllText(Path.Combine(Web.Reports, save), Encoding.UTF8));
    }

    [Fact]
    public void IncompleteFormsRefusedAndFailuresShown()
    {
        StartScene s = Title();
        Game.Execute("type m_if_email not-an-address");
        Game.Execute("click m_btn_submit");
        Assert.Equal("請填寫“聯系email“和”詳細說明“。", s.m_ui_sysinfo.m_text.text);
        Assert.False(s.m_uiconfirm.gameObject.activeSelf);

        Game.Execute("type m_if_email " + m_email);
        // Typing with no text clears the description, so the form is refused again, this time with
        // a valid address.
        Game.Execute("type m_if_descript");
        Game.Execute("click m_btn_submit");
        Assert.Equal("請填寫“聯系email“和”詳細說明“。", s.m_ui_sysinfo.m_text.text);
        Assert.False(s.m_uiconfirm.gameObject.activeSelf);

        Game.Execute("type m_if_descript 存檔讀不出");
        Game.Execute("click m_btn_submit");
        // Backing out of the confirm sends nothing: five seconds of play later there is still no
        // report for this address.
        Game.Execute("click m_back");
        Game.Run(5);
        Assert.Null(Web.Report(m_email));

        // Stopping the server makes the request fail and the network error text appear. The
        // finally block restarts the server because every test in the run shares it.
        Web.Server.Stop();
        try { Assert.Equal("網絡異常...", Submit(s)); }
        finally { Web.Server.Start(); }
        Assert.Null(Web.Report(m_email));
    }
}
