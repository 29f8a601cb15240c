// The host's scene table: for each scene the code loads, the objects its scripts need, and the
// handlers the scene wires to its buttons. Each group of scenes is built in its own file.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildScene(string name)
    {
        m_scripts.Clear();
        m_scripts.AddRange(Player.Roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)).Where(c => c.GetType().Assembly == GameAssembly));
        Transform canvas = Make("Canvas", null, typeof(Canvas), typeof(CanvasScaler)).transform;
        switch (name)
        {
            case "prestart":
                Scripts("SoundManager", null, typeof(SoundManager));
                Scripts("ReleaseVersion", null, typeof(ReleaseVersion));
                PreStart pre = Scripts("PreStart", canvas, typeof(PreStart)).GetComponent<PreStart>();
                Wire(pre.m_touch2start, pre, "OnTouchScreen");
                break;
            case "startscene":
                StartScene title = Scripts("StartScene", canvas, typeof(StartScene)).GetComponent<StartScene>();
                // The news panel holds its close button and is shown by its button (by itself on a
                // phone); the feedback panel holds its form.
                title.m_btn_close_news.transform.SetParent(title.m_image_news.transform, false);
                title.m_image_news.gameObject.SetActive(false);
                foreach (Component c in new Component[] { title.m_if_email, title.m_if_descript, title.m_tg_send_save, title.m_dp_save_idx, title.m_btn_submit, title.m_btn_close_feedback })
                    c.transform.SetParent(title.m_panel_feedback.transform, false);
                break;
            case "gamemode": BuildGameMode(canvas); break;
            case "selectstory": BuildSelectStory(canvas); break;
            case "storycfg": BuildStoryCfg(canvas); break;
            case "selectgroup": BuildSelectGroup(canvas); break;
            case "CustomGroupCfg": BuildCustomGroupCfg(canvas); break;
            case "loadgame": BuildLoadGame(canvas); break;
            case "newhero": BuildNewHero(canvas); break;
            case "l1map": BuildL1Map(canvas); break;
            case "l2map": BuildL2Map(canvas); break;
            case "multiplayerSimp": BuildMultiplayerSimp(canvas); break;
            case "multiplayl2": BuildMultiplayL2(canvas); break;
            case "multiplayer": BuildMultiPlayer(canvas); break;
            case "l1test": BuildL1Test(canvas); break;
            case "l2test": BuildL2Test(canvas); break;
            default: Debug.LogError("no scene " + name); break;
        }
    }

    /// <summary>The strategy map as l1_ui_map looks for it: a ScrollRect holding the map, the map
    /// holding one object per city, named by its id in id order, with l1_ui_city and a Button.</summary>
    public l1_ui_map MapView(Transform parent)
    {
        ScrollRect sr = (ScrollRect)Control(Make("m_scroll_map", parent), typeof(ScrollRect));
        GameObject map = Make("map", sr.content, typeof(Image));
        ((RectTransform)map.transform).sizeDelta = new Vector2(2000, 1200);
        for (int id = 1; id <= CityCount; id++)
        {
            GameObject city = Make(id.ToString(), map.transform, typeof(Image), typeof(Button), typeof(l1_ui_city));
            city.transform.localPosition = new Vector3((id - 1) % 8 * 240 - 840, (id - 1) / 8 * 190 - 475, 0);
        }
        AddScripts(map, typeof(l1_ui_map));
        Wire(Control(map, typeof(Button)), map.GetComponent<l1_ui_map>(), "OnMapClickedInternal");
        return map.GetComponent<l1_ui_map>();
    }
    public const int CityCount = 47;
}
