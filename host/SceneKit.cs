// The host's scene building: a scene holds script objects whose serialized fields are bound as the
// scene files would bind them. A field of a Component or GameObject type gets a child object named
// after the field holding that component, unless the scene already holds a script of that type, which
// the field then points at; arrays get the lengths the code needs; sprites and clips are blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class Host
{
    /// <summary>Array lengths the code relies on (shared/jobs.txt §3), by "Type.field".</summary>
    static readonly Dictionary<string, int> Lengths = new Dictionary<string, int>
    {
        ["SelectStory.m_btn_story"] = 4, ["SaveLoad.m_cells"] = 4,
        ["ui_heroeditor.m_text_skills"] = 6, ["ui_heroeditor.m_image_zhenxing"] = 12, ["ui_selectface.m_image_faces"] = 16,
        ["l1_ui_map.m_mainmap_season"] = 4, ["l1_ui_groupinfo.m_seasons"] = 4, ["l1_ui_groupinfo.m_cmdnum"] = 7,
        ["l1_ui_heroinfo.m_zhenxings"] = 12, ["l1_ui_heroinfo.m_skills"] = 6,
        ["ui_prebattle.m_heroname"] = 5, ["ui_prebattle.m_text_zhenxing"] = 5, ["ui_prebattle.m_shibing"] = 5, ["ui_prebattle.m_image_zhenxing"] = 5, ["ui_prebattle.m_btn_zhenxing"] = 5, ["ui_prebattle.m_zhenxing_sprites"] = 12,
        ["ui_season.m_bg_refs"] = 4, ["ui_season.m_seasontext_refs"] = 4, ["ui_event.m_eventsprites"] = 25,
        ["Refs.Mapimgs"] = 47, ["Refs.Items"] = 48,
        ["SoundManager.ui_common"] = 12, ["SoundManager.ui_bgm"] = 13, ["SoundManager.ui_bgm_2"] = 13, ["SoundManager.m_battle_effects"] = 15, ["SoundManager.m_pk_effects"] = 13,
        ["SoundManager.m_sc_effects"] = Enum.GetValues(typeof(STRATEGY_COMMON)).Length,
        ["l2_ui_perfabs.m_army_blue1_array"] = 49, ["l2_ui_perfabs.m_army_blue2_array"] = 49, ["l2_ui_perfabs.m_army_red1_array"] = 49, ["l2_ui_perfabs.m_army_red2_array"] = 49, ["l2_ui_perfabs.m_army_moved_array"] = 49,
        ["l2_ui_battleinfo.m_terriansprites"] = 9, ["l2_ui_battleinfo.m_weathersprites"] = 4, ["l2_ui_battleinfo.m_windsprites"] = 9,
        ["l2_ui_map.m_mapimg"] = 47, ["l2_ui_map.m_rainsprites"] = 8, ["l2_ui_map.m_heavyrainsprites"] = 8,
        ["ui_listv2.m_titles"] = ListColumns, ["ui_listv2_cell.m_texts"] = ListColumns,
        ["l2_ui_MP_info.weathers"] = 4, ["l2_ui_MP_info.winddirs"] = 9, ["ui_mp_detail.m_text_nickname"] = 4, ["ui_mp_detail.m_text_shibing"] = 4, ["ui_mp_detail.m_text_shangbing"] = 4, ["ui_mp_detail.m_text_status"] = 4,
        ["ui_mp_terrian.m_sprites_terrians"] = 9, ["ui_mp_armyinfo.m_text_skills"] = 6, ["MultiPlayer.m_text_players"] = 4,
    };

    static readonly Assembly GameAssembly = typeof(Datacenter).Assembly;
    readonly List<Component> m_scripts = new List<Component>();

    /// <summary>A new object with these components, under a parent or at the root.</summary>
    public static GameObject Make(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (Type t in components) Control(go, t);
        return go;
    }

    /// <summary>Adds a component; UI controls get the parts Unity's default controls have.</summary>
    static Component Control(GameObject go, Type t)
    {
        Component c = go.GetComponent(t) ?? go.AddComponent(t);
        switch (c)
        {
            case Button b:
                b.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
                if (go.GetComponentInChildren<Text>(true) == null) Make("Text", go.transform, typeof(Text));
                break;
            case Toggle tg:
                tg.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
                if (go.GetComponentInChildren<Text>(true) == null) Make("Label", go.transform, typeof(Text));
                break;
            case Dropdown d:
                d.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
                d.captionText = (Text)Make("Label", go.transform, typeof(Text)).GetComponent(typeof(Text));
                break;
            case InputField f:
                f.targetGraphic = go.GetComponent<Image>() ?? go.AddComponent<Image>();
                f.textComponent = (Text)Make("Text", go.transform, typeof(Text)).GetComponent(typeof(Text));
                break;
            case ScrollRect s:
                s.content = (RectTransform)Make("Content", go.transform).transform;
                break;
        }
        return c;
    }

    /// <summary>An object holding these scripts, their fields bound.</summary>
    public GameObject Scripts(string name, Transform parent, params Type[] types)
    {
        GameObject go = Make(name, parent);
        AddScripts(go, types);
        return go;
    }

    /// <summary>Adds scripts to an object and binds their fields.</summary>
    public void AddScripts(GameObject go, params Type[] types)
    {
        var added = types.Select(t => Control(go, t)).ToList();
        m_scripts.AddRange(added);
        foreach (Component c in added.Where(c => c.GetType().Assembly == GameAssembly)) { Bind(c); WirePanel(c); }
    }

    /// <summary>The handlers that the common dialogs wire to their own buttons wherever they are used.</summary>
    void WirePanel(Component c)
    {
        switch (c)
        {
            case ui_confirm x: Wire(x.m_ok, x, "OnBtnOkInternal"); Wire(x.m_back, x, "OnBtnBackInternal"); break;
            case ui_yesno x: Wire(x.m_btnyes, x, "OnYesClicked"); Wire(x.m_btnno, x, "OnNoClicked"); break;
            case ui_msgbox x: Wire(Control(x.gameObject, typeof(Button)), x, "OnClicked"); break;
            case ui_listv2 x: ListV2(x); break;
            // Every animation plays its frames on an Image of its own object (ui_anim.cs:37).
            case ui_anim x: Control(x.gameObject, typeof(Image)); break;
            case ui_talk x: Wire(Control(x.gameObject, typeof(Button)), x, "OnClick"); break;
            case l1_ui_heroinfo x:
                Wire(Control(x.gameObject, typeof(Button)), x, "OnClick");
                foreach (Image skill in x.m_skills) Make("Text", skill.transform, typeof(Text));
                break;
            case ui_personal x:
                // The biography text scrolls: its content sits in a ScrollRect (ui_personal.cs:95-96).
                ScrollRect scroll = (ScrollRect)Control(Make("scroll", x.transform), typeof(ScrollRect));
                x.m_rect_content.SetParent(scroll.transform, false);
                scroll.content = x.m_rect_content;
                break;
            case l2_ui_confirm x: Wire(x.m_btnOk, x, "OnOkClick"); Wire(x.m_btnCancel, x, "OnCancelClick"); break;
            case l2_ui_dir_select x: Wire(x.m_up, x, "OnUp"); Wire(x.m_down, x, "OnDown"); Wire(x.m_left, x, "OnLeft"); Wire(x.m_right, x, "OnRight"); break;
            case l2_ui_zhenxing x:
                // Each formation button carries the Outline that marks the chosen one (l2_ui_zhenxing.cs:96-108).
                foreach (FieldInfo f in typeof(l2_ui_zhenxing).GetFields().Where(f => f.FieldType == typeof(Button)))
                {
                    Button b = (Button)f.GetValue(x);
                    Control(b.gameObject, typeof(Outline));
                    Wire(b, x, "On" + f.Name.Substring(2) + "Clicked");
                }
                Wire(L1Button(x.transform, "m_btn_ok", "確定"), x, "OnOk");
                Wire(L1Button(x.transform, "m_btn_cancel", "取消"), x, "OnCancel");
                break;
        }
    }

    const int ListColumns = 8, ListRows = 10;

    /// <summary>The table panel (ui_listv2): a content area ListRows rows high and one row cell per
    /// row under the grid, each with ListColumns texts and an EventTrigger whose click calls
    /// OnCellClicked(row); OK, back, the two sliders and four arrow buttons wired to their handlers.</summary>
    void ListV2(ui_listv2 x)
    {
        Wire(x.m_ok, x, "OnBtnOkInternal"); Wire(x.m_back, x, "OnBtnBackInternal");
        Wire(x.m_slider_v, x, "OnSliderV_change"); Wire(x.m_slider_h, x, "OnSliderH_change");
        foreach (string arrow in new[] { "Up", "Down", "Left", "Right" })
            Wire(Make("m_btn_" + arrow.ToLower(), x.transform, typeof(Button)).GetComponent<Button>(), x, "OnBtn" + arrow);
        x.m_content.rectTransform.sizeDelta = new Vector2(800, ListRows * (16 + x.m_grid.spacing.y));
        x.m_ui_cells = new ui_listv2_cell[ListRows];
        for (int i = 0; i < ListRows; i++)
        {
            GameObject cell = Make("m_ui_cells[" + i + "]", x.m_grid.transform, typeof(Image));
            AddScripts(cell, typeof(ui_listv2_cell));
            var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            click.callback.AddPersistentListener(x, "OnCellClicked", i);
            cell.AddComponent<EventTrigger>().triggers.Add(click);
            x.m_ui_cells[i] = cell.GetComponent<ui_listv2_cell>();
        }
    }

    /// <summary>The scene's script of that type, if it holds one.</summary>
    public T Script<T>() where T : Component => (T)m_scripts.FirstOrDefault(c => c is T);

    /// <summary>A field the scene file sets (a [HideInInspector] one keeps its default).</summary>
    static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && f.GetCustomAttribute<HideInInspector>() == null;

    /// <summary>Binds a script's serialized fields that nothing has set yet.</summary>
    void Bind(Component script)
    {
        for (Type t = script.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(Serialized))
            {
                object v = f.GetValue(script);
                if (v != null && !(v is Array a && a.Length == 0)) continue;
                object bound = Value(f.FieldType, f.Name, t.Name + "." + f.Name, script.transform);
                if (bound != null) f.SetValue(script, bound);
            }
    }

    object Value(Type type, string name, string key, Transform holder, bool element = false)
    {
        if (type == typeof(string)) return "";
        if (type == typeof(GameObject)) return Make(name, holder);
        if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return Child(type, name, holder, !element);
        if (type == typeof(Sprite)) return BlankSprite(name, 1, 1);
        if (type == typeof(AudioClip)) return new AudioClip { name = name };
        if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = name };
        if (type.IsArray)
        {
            Lengths.TryGetValue(key, out int n);
            Array arr = Array.CreateInstance(type.GetElementType(), n);
            for (int i = 0; i < n; i++) arr.SetValue(Value(type.GetElementType(), name + "[" + i + "]", "", holder, true), i);
            return arr;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type))
        {
            object o = type.GetConstructor(System.Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            return o;
        }
        return null;
    }

    /// <summary>A child holding the component; a script field may share the scene's script of its
    /// type, an array element never does.</summary>
    Component Child(Type type, string name, Transform holder, bool shared)
    {
        bool script = type.Assembly == GameAssembly;
        if (script && shared)
        {
            Component existing = m_scripts.FirstOrDefault(type.IsInstanceOfType);
            if (existing != null) return existing;
        }
        GameObject go = Make(name, holder);
        Component c = Control(go, type);
        if (script)
        {
            m_scripts.Add(c);
            Bind(c);
            WirePanel(c);
        }
        return c;
    }

    /// <summary>Wires a scene button to a handler of a script, as the scene's onClick list would
    /// (once: wiring the same handler again changes nothing).</summary>
    public static void Wire(Component button, Component target, string method, params object[] args)
    {
        UnityEngine.Events.UnityEventBase e = button switch
        {
            Button b => b.onClick,
            Toggle t => t.onValueChanged,
            Slider s => s.onValueChanged,
            Dropdown d => d.onValueChanged,
            _ => throw new ArgumentException("cannot wire " + button)
        };
        if (!e.HasPersistentListener(target, method)) e.AddPersistentListener(target, method, args);
    }

    /// <summary>The field of a script, by name.</summary>
    public static T Field<T>(object script, string name) => (T)script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(script);
}
