// The host's scene table: the battle (l2map).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>The battle: l2_battle_logic + l2_ai (+ Refs) on the root, the map view built as
    /// l2_ui_map looks for it, the army sprites (l2_ui_perfabs), every panel bound from the fields
    /// and its buttons wired, the tip bar.</summary>
    void BuildL2Map(Transform canvas)
    {
        GameObject root = Make("l2map", canvas);
        l2_battle_logic logic = root.AddComponent<l2_battle_logic>();
        logic.m_l2uimap = BattleMapView(root.transform);
        logic.m_uilistv2 = ListV2(root.transform, "m_uilistv2");
        // The pointer and the attacker's base stand on the map (placed at Grid2Pos).
        logic.m_ui_pointer = Make("m_ui_pointer", logic.m_l2uimap.m_objroot, typeof(Image));
        logic.m_ui_attackerbase = Make("m_ui_attackerbase", logic.m_l2uimap.m_objroot, typeof(Image));
        logic.m_ui_attackerbase.SetActive(false);
        AddScripts(root, typeof(Refs), typeof(l2_battle_logic), typeof(l2_ai));
        OwnParts(typeof(ui_anim), typeof(ui_headimg), typeof(ui_image), typeof(ui_dynmenu));
        Scripts("l2_ui_perfabs", root.transform, typeof(l2_ui_perfabs));

        // The skill animations play on the map's effect layer; the battle waits for their end and
        // plays them again (l2_ui_map.cs:756-761).
        foreach (FieldInfo f in typeof(l2_battle_logic).GetFields().Where(f => f.Name.StartsWith("m_skill_")))
        {
            var part = (Component)f.GetValue(logic);
            part.transform.SetParent(logic.m_l2uimap.m_effectroot, false);
            if (part is ui_anim a) { Frames(a); a.m_auto_destroy = false; a.m_autoplay = false; }
            part.gameObject.SetActive(false);
        }
        // The army menu and the weather menu lay their cloned buttons out in a grid; the template
        // stays inactive (ui_dynmenu.cs:54-60).
        foreach (ui_dynmenu menu in new[] { logic.m_dynmenu_armymain, logic.m_dynmenu_subcmd })
        {
            Control(menu.gameObject, typeof(GridLayoutGroup));
            menu.m_btn_perfabs.image.sprite = BlankSprite("menu", 64, 24);
            menu.m_btn_perfabs.gameObject.SetActive(false);
        }

        // The system bar: end of turn and retreat.
        Wire(L1Button(logic.m_l2uisys.transform, "m_btn_turnend", "結束"), logic, "OnCmdTurnEnd");
        Wire(L1Button(logic.m_l2uisys.transform, "m_btn_fallback", "撤退"), logic, "OnCmdFallBack");
        // The info panel: its portrait opens the hero's details; the start banner's text has an
        // Outline (l2_ui_battleinfo.cs:216-218).
        l2_ui_battleinfo info = logic.m_l2uibattleinfo;
        Wire(Control(info.m_heroimage.gameObject, typeof(Button)), info, "OnClick");
        Control(Make("Text", info.m_uistartbattle.transform), typeof(Text)).gameObject.AddComponent<Outline>();
        logic.m_uihero_info.m_ui_personal.gameObject.SetActive(false);
        Control(logic.m_l2uiresult.gameObject, typeof(Image));
        Control(logic.m_hpchange.gameObject, typeof(Text));
        // The minimap closes on a click (UI_Minimap.cs:16-17).
        Control(logic.m_uiminimap.gameObject, typeof(Image));
        Control(logic.m_uiminimap.gameObject, typeof(Button));
        // The duel: tili bars run 0..100.
        logic.m_uipk.SliderHP1.maxValue = logic.m_uipk.SliderHP2.maxValue = 100;

        Scripts("ui_gametip", canvas, typeof(ui_gametip));
    }

    /// <summary>l2_ui_map on a ScrollRect whose content is the 21x21 map (24-unit cells from 4,4),
    /// holding the grid, object, army and effect layers; a click on the map calls OnClick.</summary>
    l2_ui_map BattleMapView(Transform parent)
    {
        ScrollRect sr = (ScrollRect)Control(Make("m_l2uimap", parent), typeof(ScrollRect));
        ((RectTransform)sr.transform).sizeDelta = new Vector2(480, 320);
        GameObject map = Make("m_map", sr.content, typeof(Image));
        ((RectTransform)map.transform).sizeDelta = new Vector2(512, 512);
        l2_ui_map view = sr.gameObject.AddComponent<l2_ui_map>();
        view.m_map = (RectTransform)map.transform;
        view.m_mapimage = map.GetComponent<Image>();
        view.m_gridroot = (RectTransform)Make("m_gridroot", map.transform).transform;
        view.m_objroot = (RectTransform)Make("m_objroot", map.transform).transform;
        view.m_armyroot = (RectTransform)Make("m_armyroot", map.transform).transform;
        view.m_effectroot = (RectTransform)Make("m_effectroot", map.transform).transform;
        view.m_weather = (ui_image)Control(Make("m_weather", sr.transform), typeof(ui_image));
        view.m_weather.gameObject.SetActive(false);
        AddScripts(sr.gameObject, typeof(l2_ui_map));
        Wire(Control(map, typeof(Button)), view, "OnClick");
        return view;
    }

    /// <summary>Frames for an animation the battle waits to end.</summary>
    static void Frames(ui_anim a)
    {
        a.m_frames = Enumerable.Range(0, 4).Select(i => BlankSprite(a.name, 24, 24)).ToArray();
        a.m_interval = 0.1f;
    }

    /// <summary>Gives each field of these part types its own object: the binder hands every field
    /// of a project script type the scene's one script of that type, right for the scene's panels,
    /// not for parts each panel holds (animations, portraits, menus).</summary>
    void OwnParts(params Type[] parts)
    {
        var seen = new HashSet<Component>();
        foreach (Component s in m_scripts.ToList())
            for (Type t = s.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(Serialized))
                    if (parts.Contains(f.FieldType) && f.GetValue(s) is Component c && !seen.Add(c))
                    {
                        Component own = Control(Make(f.Name, s.transform), f.FieldType);
                        m_scripts.Add(own);
                        Bind(own);
                        WirePanel(own);
                        seen.Add(own);
                        f.SetValue(s, own);
                    }
    }
}
