// The host's scene table: the strategy map (l1map).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>The strategy map: the map view first (fields of type l1_ui_map point at it), then the
    /// root object with l1_logic, l1_cmd, l1_ai and Refs, whose panel fields are bound to panels under
    /// it; the command bar's buttons and every panel's scene-wired handlers; the tip bar.</summary>
    void BuildL1Map(Transform canvas)
    {
        l1_ui_map map = MapView(canvas);
        GameObject root = Scripts("l1map", canvas, typeof(Refs), typeof(l1_logic), typeof(l1_cmd), typeof(l1_ai));
        OwnParts(typeof(ui_anim), typeof(ui_headimg));
        l1_logic logic = root.GetComponent<l1_logic>();
        l1_cmd cmd = root.GetComponent<l1_cmd>();

        // The march and attack animations move between city positions on the map; the march loops
        // until the tween ends, the attack plays one pass and reports Completed (l1_ui_map.cs:384-423).
        foreach (ui_anim a in new[] { map.m_army_move, map.m_hero_move, map.m_army_attack })
        {
            a.m_frames = new[] { BlankSprite(a.name, 32, 32), BlankSprite(a.name, 32, 32) };
            a.m_interval = 0.1f;
            a.m_animtype = a == map.m_army_attack ? ui_anim.ANIMTYPE.COUNTS : ui_anim.ANIMTYPE.LOOP;
            a.m_autoplay = false;
            a.m_auto_destroy = false;
            a.gameObject.SetActive(false);
        }

        // The command bar (shown by CmdIdle, hidden by CloseDynUI); the test-attack button is the
        // debug one, live only with an l1_testattack in the scene (L1_AI.cs:946).
        Transform bar = logic.m_ui_l1_cmd.transform;
        foreach (var (name, label, method) in new[] {
            ("btn_herolist", "武將", "OnBtnHeroList"), ("btn_neizheng", "內政", "OnBtnNeizheng"), ("btn_renshi", "人事", "OnBtnRenshi"),
            ("btn_waijiao", "外交", "OnBtnWaijiao"), ("btn_junshi", "軍事", "OnBtnJunshi"), ("btn_qingbao", "情報", "OnBtnQingbao"),
            ("btn_sys", "系統", "OnBtnSys"), ("btn_testattack", "測試", "OnBtnTestAttack") })
        {
            Button b = L1Button(bar, name, label);
            Wire(b, cmd, method);
            if (method == "OnBtnTestAttack") b.gameObject.SetActive(false);
        }
        logic.m_ui_l1_cmd.SetActive(false);

        // The pop-up menu lays its cloned buttons out in a grid; the template stays inactive.
        Control(logic.m_dynmenu.gameObject, typeof(GridLayoutGroup));
        logic.m_dynmenu.m_btn_perfabs.image.sprite = BlankSprite("menu", 96, 32);
        logic.m_dynmenu.m_btn_perfabs.gameObject.SetActive(false);


        ui_prebattle pre = logic.m_prebattle;
        Wire(pre.m_selecthero, pre, "OnBtnSelectHero");
        Wire(pre.m_btnok, pre, "OnBtnOk");
        Wire(pre.m_btnback, pre, "OnBtnBack");
        Wire(pre.m_slider, pre, "OnSliderChange");
        Wire(L1Button(pre.transform, "btn_up", "▲"), pre, "OnBtnUp");
        Wire(L1Button(pre.transform, "btn_down", "▼"), pre, "OnBtnDown");

        l1_ui_calc calc = logic.m_ui_calc;
        Wire(calc.m_slider, calc, "OnSliderChange");
        Wire(calc.m_ok, calc, "OnBtnOk");
        Wire(calc.m_cancel, calc, "OnBtnBack");
        Wire(calc.m_btnmax, calc, "OnBtn", "max");
        Wire(calc.m_btnmin, calc, "OnBtn", "min");
        foreach (string key in new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "100", "back", "clear" })
            Wire(L1Button(calc.transform, "btn_" + key, key), calc, "OnBtn", key);

        ui_dev dev = logic.m_uidev;
        Wire(dev.m_btn_shangye_hero, dev, "OnShangyeClicked");
        Wire(dev.m_btn_nongye_hero, dev, "OnNongyeClicked");
        Wire(dev.m_btn_fangzhai_hero, dev, "OnFangzhaiClicked");
        Wire(dev.m_btn_chengfang_hero, dev, "OnChengfangClicked");
        Wire(L1Button(dev.transform, "btn_auto", "自動"), dev, "onAutoClicked");
        Wire(L1Button(dev.transform, "btn_ok", "確定"), dev, "OnOkClicked");
        Wire(L1Button(dev.transform, "btn_back", "返回"), dev, "OnBackClicked");

        ui_dengyong dengyong = logic.m_uidengyong;
        Wire(dengyong.m_ok, dengyong, "OnBtnOkInternal");
        Wire(dengyong.m_back, dengyong, "OnBtnBackInternal");
        Wire(dengyong.m_change, dengyong, "OnBtnChangeInternal");


        // Panels the scripts show themselves and the scene keeps hidden until then (the rest are
        // closed by CloseDynUI when the map starts).
        foreach (Component panel in new Component[] { logic.m_uisysinfo, logic.m_uisimwar, logic.m_wjjingong })
            panel.gameObject.SetActive(false);

        Scripts("ui_gametip", canvas, typeof(ui_gametip));
    }

    /// <summary>A scene button with a label.</summary>
    static Button L1Button(Transform parent, string name, string label)
    {
        Button b = (Button)Control(Make(name, parent), typeof(Button));
        b.GetComponentInChildren<Text>(true).text = label;
        return b;
    }

    static Sprite BlankSprite(string name, int w, int h) => Sprite.Create(new Texture2D(w, h) { name = name }, new Rect(0, 0, w, h), Vector2.zero);
}
