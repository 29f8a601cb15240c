// The host's scene table: the multiplayer scenes (multiplayerSimp, multiplayl2) and the older room
// lobby that no scene change reaches, opened by name (multiplayer).
using UnityEngine;
using UnityEngine.UI;

public partial class Host
{
    void BuildMultiplayerSimp(Transform canvas)
    {
        MultiPlaySimp mp = Scripts("MultiPlaySimp", canvas, typeof(MultiPlaySimp)).GetComponent<MultiPlaySimp>();
        // The two "my game" cells (one a game the player may hold: MultiPlaySimp.cs:448).
        mp.m_mygame_cells = new mygame_cell[2];
        for (int i = 0; i < 2; i++)
            mp.m_mygame_cells[i] = Scripts("m_mygame_cells[" + i + "]", mp.transform, typeof(Button), typeof(mygame_cell)).GetComponent<mygame_cell>();
        // Game modes by index, as the server numbers them: 0 = 1v1, 1 = 2v2. The ip-mode dropdown
        // (shown only in the Mac editor) keeps no options, so a failed login never turns to its
        // fixed-address mode.
        mp.m_dp_gamemode.options.Add(new Dropdown.OptionData("1v1"));
        mp.m_dp_gamemode.options.Add(new Dropdown.OptionData("2v2"));
        mp.m_dp_gamemode.RefreshShownValue();
    }

    /// <summary>The multiplayer battle: MultiplayerL2 with the battle's map view (BattleScene.cs), its
    /// panels bound from the fields and their buttons wired; the sound object is the scene's.</summary>
    void BuildMultiplayL2(Transform canvas)
    {
        GameObject root = Make("MultiplayerL2", canvas);
        MultiplayerL2 l2 = root.AddComponent<MultiplayerL2>();
        l2.m_l2uimap = BattleMapView(root.transform);
        l2.m_l2pointer = (Image)Control(Make("m_l2pointer", l2.m_l2uimap.m_objroot), typeof(Image));
        AddScripts(root, typeof(MultiplayerL2));
        Scripts("l2_battle_map", root.transform, typeof(l2_battle_map));
        Scripts("l2_ui_perfabs", root.transform, typeof(l2_ui_perfabs));
        OwnParts(typeof(ui_anim), typeof(ui_headimg), typeof(ui_image));
        foreach (System.Reflection.FieldInfo f in typeof(MultiplayerL2).GetFields())
            if (f.GetValue(l2) is ui_anim a)
            {
                a.transform.SetParent(l2.m_l2uimap.m_effectroot, false);
                Frames(a);
                a.m_auto_destroy = false;
                a.m_autoplay = false;
                a.gameObject.SetActive(false);
            }
        // The menu lays its buttons out in a grid, copying a hidden template button (ui_dynmenu.cs:54-60).
        ui_dynmenu menu = l2.m_l2dynmenu1;
        Control(menu.gameObject, typeof(GridLayoutGroup));
        menu.m_btn_perfabs.image.sprite = BlankSprite("menu", 64, 24);
        menu.m_btn_perfabs.gameObject.SetActive(false);
        Control(l2.m_l2uihpchange.gameObject, typeof(Text));
        // The formation buttons carry the Outline that marks the chosen one (ui_mp_zhenxing.cs:123-138).
        foreach (Button b in l2.m_l2uiformat.GetComponentsInChildren<Button>(true))
            Control(b.gameObject, typeof(Outline));
    }

    /// <summary>The older room lobby (MultiPlayer, room_cell), opened only by name: its fields bound,
    /// Refs for the room's map image, the client object as MultiPlaySimp finds or loads it (the
    /// lobby logs in through it, at the prefab's address), labels on its two own buttons.</summary>
    void BuildMultiPlayer(Transform canvas)
    {
        if (Object.FindObjectOfType<Client>() == null) PerfabManager.Load("perfabs/multi/client");
        MultiPlayer mp = Scripts("MultiPlayer", canvas, typeof(Refs), typeof(MultiPlayer)).GetComponent<MultiPlayer>();
        mp.m_btn_create.GetComponentInChildren<Text>().text = "创建";
        mp.m_btn_back.GetComponentInChildren<Text>().text = "返回";
    }
}
