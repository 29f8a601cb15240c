/*
 * Sets up a battle scene for testing in the editor when no ReleaseVersion object exists yet. Awake
 * makes sure the sound and ReleaseVersion objects are present, then TestBattle2_ai_attack loads
 * the game data through TestInit and places a DataBattle in Datacenter.Instance.m_battle together
 * with an l1_logic.m_interrupt value. The other Test methods build other battles in the same way.
 * OnGUI draws debug controls each frame: they move l2_battle_logic's m_debugarmy on the grid,
 * change the weather, set or clear fire at the last debug point, toggle Hunluan, start a duel and
 * overlay army ids from m_l2bmap's tiles.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// 編輯器測試程式碼
/// </summary>
public class l2_test : MonoBehaviour {
    /// <summary>
    /// Passed to GameDB.PrepareForFirstRunning in TestInit, so it has effect only while
    /// Datacenter.Instance is still null.
    /// </summary>
    public bool ForceInitDb;
    /// <summary>
    /// Its Tiles grid is read by the showarmyid overlay in OnGUI, which needs this field assigned
    /// and the grid at least 21 by 21.
    /// </summary>
    public l2_battle_map m_l2bmap;
    public l2_ui_map m_l2uimap;
    /// <summary>
    /// State of the showarmyid toggle; GUI.Toggle returns the new state on each OnGUI call and it
    /// is stored back here.
    /// </summary>
    private bool showarmyid;
    void Awake()
    {
        // If any GameObject named ReleaseVersion already exists, Awake returns at once and none of
        // the setup below runs, including the battle.
        var releaseVersionGO = GameObject.Find("ReleaseVersion");
        if (releaseVersionGO) {
          return;
        }
        // The prefab instance is renamed to sound, so that a later Awake finds it by that name and
        // does not load a second one.
        if (GameObject.Find("sound") == null) {
          GameObject sound_go = PerfabManager.Load("perfabs/common/sound");
          sound_go.name = "sound";
        }
        // ui_headimg reads ReleaseVersion.Instance; the marker is made as l1_test makes it.
        if (GameObject.FindObjectOfType<ReleaseVersion>() == null) {
          GameObject rv_go = new GameObject("ReleaseVersion");
          rv_go.AddComponent<ReleaseVersion>();
        }
        // Of the Test methods, only this one is called on start.
        TestBattle2_ai_attack();
    }

    /// <summary>
    /// Loads the data once: when Datacenter.Instance already exists nothing changes, so a second
    /// call cannot switch the story or the player group. The story id is kept as a string in
    /// Misc.m_story_idx, global data is retrieved before that story's data, and groupid becomes
    /// PlayerGroup.
    /// </summary>
    void TestInit(int storyid, int groupid)
    {
        if (Datacenter.Instance == null)
        {
            Misc.m_story_idx = storyid.ToString();
            GameDB.PrepareForFirstRunning(ForceInitDb);
            Datacenter.Initialize();
            Datacenter.Instance.RetrieveGlobal();
            Datacenter.Instance.Retrieve(Misc.m_story_idx, true);
            Datacenter.Instance.PlayerGroup = groupid;
            // The battle reads the player's side from the group's flag, as l1_test sets it.
            Datacenter.Instance.GetDataGroup(groupid).m_isplayer = true;
        }
    }
    void TestGridShow1()
    {
        List<GRIDXY> gridlist = new List<GRIDXY>();
        gridlist.Add(new GRIDXY(0, 0));
        gridlist.Add(new GRIDXY(1, 0));
        gridlist.Add(new GRIDXY(0, 1));
    }

    /// <summary>
    /// Builds an ATTACK battle on city 33 with m_remaintime 30. Heroes 1 and 50 from city 34, each
    /// with 20000 soldiers, attack, and hero 2 with m_taishou set defends alone. It sets
    /// PlayerGroup to the attacker's group and stores the battle, but it leaves
    /// l1_logic.m_interrupt unchanged.
    /// </summary>
    void TestBattleAI_defend()
    {
        if (Datacenter.Instance == null)
            TestInit(2, 2);

        DataBattle db = new DataBattle();
        db.m_battletype = BATTLETYPE.ATTACK;
        db.m_remaintime = 30;
        db.m_defend_city = Datacenter.Instance.GetDataCity(33);
        db.m_groupa = new List<DataArmy>();
        db.m_groupb = new List<DataArmy>();

        var ohero = Datacenter.Instance.GetDataHero(1);
        ohero.m_shibing = 20000;
        ohero.m_skills = new List<SKILL> { SKILL.TENGJIA, SKILL.BUZHEN, SKILL.LUANSHE, SKILL.SHOUSHI, SKILL.HUISHE };
        ohero.m_skill_valid = 5;
        ohero.m_city = 34;
        ohero.m_datacity = Datacenter.Instance.GetDataCity(34);
        var oarmy = new DataArmy(ohero);
        oarmy.m_attacker = true;
        db.m_groupa.Add(oarmy);
        oarmy.m_citytowar = Datacenter.Instance.GetDataCity(34);

        var zhuge = Datacenter.Instance.GetDataHero(50);
        zhuge.m_shibing = 20000;
        zhuge.m_skills = new List<SKILL> { SKILL.MIEHUO, SKILL.HUOJIAN, SKILL.YUANJIAN, SKILL.QISHE, SKILL.HUISHE };
        zhuge.m_skill_valid = 1;
        zhuge.m_city = 34;
        zhuge.m_datacity = Datacenter.Instance.GetDataCity(34);
        var zhugearmy = new DataArmy(zhuge);
        zhugearmy.m_attacker = true;
        db.m_groupa.Add(zhugearmy);
        zhugearmy.m_citytowar = Datacenter.Instance.GetDataCity(34);

        var hero2 = Datacenter.Instance.GetDataHero(2);
        hero2.Zhi_base = 100;
        hero2.m_skills = new List<SKILL> { SKILL.NEIHONG, SKILL.NEIHONG, SKILL.NEIHONG, SKILL.NEIHONG, SKILL.NEIHONG, SKILL.NEIHONG };
        hero2.m_skill_valid = 6;
        hero2.m_taishou = true;
        hero2.m_datacity = Datacenter.Instance.GetDataCity(33);
        hero2.m_city = 33;
        var harmy = new DataArmy(hero2);
        harmy.m_attacker = false;
        harmy.m_citytowar = Datacenter.Instance.GetDataCity(33);

        db.m_groupb.Add(harmy);

        for (int i = 0; i < 0; ++i)
        {
            var hero3 = Datacenter.Instance.GetDataHero(3 + i);
            hero3.m_shibing = 4000;
            hero3.m_taishou = false;
            var army3 = new DataArmy(hero3);
            army3.m_attacker = false;
            db.m_groupb.Add(army3);
        }

        // Both group ids are read from the heroes, so each side is whatever group hero 1 or hero 2
        // belongs to in the loaded story.
        db.m_groupida = ohero.m_groupid;
        db.m_groupidb = hero2.m_groupid;

        db.m_groupa_bingliang = 100000;
        db.m_groupb_bingliang = 100000;

        Datacenter.Instance.PlayerGroup = ohero.m_groupid;
        Datacenter.Instance.m_battle = db;
    }

    /// <summary>
    /// Builds an ATTACK battle in which one hero from city 11, on the player group's side A,
    /// attacks city 19 against one defender.
    /// </summary>
    void TestBattle2()
    {
        if (Datacenter.Instance == null)
            TestInit(2, 1);

        DataCity c = Datacenter.Instance.GetDataCity(19);
        DataCity c2 = Datacenter.Instance.GetDataCity(11);
        DataBattle db = new DataBattle();
        db.m_battletype = BATTLETYPE.ATTACK;
        db.m_defend_city = c;
        db.m_groupida = Datacenter.Instance.PlayerGroup;
        db.m_groupidb = c.m_groupid;
        db.m_groupa_bingliang = 10000;
        db.m_groupb_bingliang = 10000;

        int count = 0;
        // Takes the first hero in c2.m_herolist with more than 1000 soldiers, raises it to 20000
        // and stops, because count reaches 1 after that one army.
        foreach(var pair in c2.m_herolist)
        {
            if (pair.Value.m_shibing > 1000)
            {
                pair.Value.m_shibing = 20000;
                var temp = new DataArmy(pair.Value);
                temp.m_attacker = true;
                db.m_groupa.Add(temp);
                ++count;
                if (count >= 1)
                    break;
            }
        }

        // The defender is the first hero of city 19 with any soldiers; indexing args[0] requires
        // at least one such hero.
        var args = c.GetHeroByFilter((hero) => { if (hero.m_shibing > 0) return true; else return false; });
        var temp2 = new DataArmy(args[0]);
        temp2.m_attacker = false;
        db.m_groupb.Add(temp2);

        Datacenter.Instance.m_battle = db;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;
    }

    /// <summary>
    /// Builds city 6 against city 5 with 10000 bingliang per side. The battle type and the
    /// interrupt depend on whether city 6 belongs to PlayerGroup. For example, after TestInit(2, 8)
    /// with city 6 in group 8, the type is ATTACK and the interrupt BATTLE_PLAYER; otherwise they
    /// are DEFEND and BATTLE_AI.
    /// </summary>
    void TestBattle2_ai_attack()
    {
        if (Datacenter.Instance == null)
            TestInit(2, 8);

        DataCity c = Datacenter.Instance.GetDataCity(6);
        DataCity c2 = Datacenter.Instance.GetDataCity(5);
        DataBattle db = new DataBattle();
        if (c.m_groupid == Datacenter.Instance.PlayerGroup)
            db.m_battletype = BATTLETYPE.ATTACK;
        else
            db.m_battletype = BATTLETYPE.DEFEND;
        db.m_groupa_bingliang = 10000;
        db.m_groupb_bingliang = 10000;
        db.m_defend_city = c2;
        db.m_groupida = c.m_groupid;
        db.m_groupidb = c2.m_groupid;

        int count = 0;
        // Up to three heroes of city 6 with over 1000 soldiers join side A. Each is reset to 2000
        // soldiers and the SUGONG skill only, and its army gets m_shangbing 5000. Heroes with 1000
        // or fewer soldiers are skipped and not counted.
        foreach(var i in c.m_herolist)
        {
            if (i.Value.m_shibing > 1000)
            {
                i.Value.m_shibing = 2000;
                i.Value.m_yongming = 10000;
                i.Value.m_zhengbits = 65535;
                i.Value.m_skill_valid = 1;
                i.Value.m_skills = new List<SKILL>() { SKILL.SUGONG };
                var temp = new DataArmy(i.Value);
                temp.m_attacker = true;
                temp.m_shangbing = 5000;
                db.m_groupa.Add(temp);
                ++count;
                if (count >= 3)
                    break;
            }
        }
        // Replaces the valid tech items of city 5's group, so that ZHANCHE is its only one.
        var techdata = c2.m_group.m_techdata;
        techdata.m_item_valid = new List<TECH_ITEM> { TECH_ITEM.ZHANCHE };
      

        var herolist = c2.GetHeroByFilter((hero) => { if (hero.m_shibing > 0) return true; else return false; });
        // remain starts at 1, so the loop adds the first hero of city 5 that has soldiers and then
        // stops.
        int remain = 1;
        foreach (var h in herolist)
        {
            h.m_zhengbits = 65535;
            // These two writes need h.m_skills to hold at least two entries; the list is then
            // replaced by ZHANBU alone, and m_skill_valid ends at 1.
            h.m_skills[0] = SKILL.GUWU;
            h.m_skills[1] = SKILL.QISHE;
            h.m_skill_valid = 6;
            h.m_shibing = 5000;
            h.m_skill_valid = 1;
            h.m_skills = new List<SKILL> { SKILL.ZHANBU };
            h.m_qili = 1000;
            var temp2 = new DataArmy(h);
            temp2.m_attacker = false;
            db.m_groupb.Add(temp2);
            --remain;
            if (remain == 0)
                break;
        }

        Datacenter.Instance.m_battle = db;
        if (c.m_groupid == Datacenter.Instance.PlayerGroup)
            l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_PLAYER;
        else
            l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;
    }

    void OnDebugWeather(WEATHER w)
    {
        // SendMessage calls UpdateWeather by name on l2_battle_logic's GameObject, so the compiler
        // does not catch a rename of that method.
        l2_battle_logic.Instance.SendMessage("UpdateWeather", w);
    }

    void OnDebugGridUp()
    {
        // The position is cloned, changed and assigned back, so the new value reaches m_debugarmy
        // through the GridXY setter; the other three moves work the same way.
        GRIDXY xy = l2_battle_logic.Instance.m_debugarmy.GridXY.Clone();
        ++xy.y;
        l2_battle_logic.Instance.m_debugarmy.GridXY = xy;
    }

    void OnDebugGridDown()
    {
        GRIDXY xy = l2_battle_logic.Instance.m_debugarmy.GridXY.Clone();
        --xy.y;
        l2_battle_logic.Instance.m_debugarmy.GridXY = xy;
    }

    void OnDebugGridLeft()
    {
        GRIDXY xy = l2_battle_logic.Instance.m_debugarmy.GridXY.Clone();
        --xy.x;
        l2_battle_logic.Instance.m_debugarmy.GridXY = xy;
    }

    void OnDebugGridRight()
    {
        GRIDXY xy = l2_battle_logic.Instance.m_debugarmy.GridXY.Clone();
        ++xy.x;
        l2_battle_logic.Instance.m_debugarmy.GridXY = xy;
    }

    void OnDebugHunluan()
    {
        var army = l2_battle_logic.Instance.m_debugarmy;
        army.Hunluan = !army.Hunluan;
    }

    void OnDebugFire(bool f)
    {
        // Fire is set or cleared at whatever point was last stored in
        // l2_battle_logic.m_debug_last_point.
        l2_battle_map.Instance.SetFire(l2_battle_logic.Instance.m_debug_last_point, f);
    }

    void OnDebugPk()
    {
        // Uses the first army on each side, so both groups must be non-empty. Both heroes get
        // m_tili 100 before the duel.
        var hero1 = Datacenter.Instance.m_battle.m_groupa[0].m_hero;
        var hero2 = Datacenter.Instance.m_battle.m_groupb[0].m_hero;
        hero1.m_tili = 100;
        hero2.m_tili = 100;
        // The duel runs as a coroutine on this component, so it stops if this object is disabled.
        StartCoroutine(l2_battle_logic.Instance.m_uipk.DoPk(hero1, hero2));
    }

    void OnGUI()
    {
        // The buttons use fixed rects 24 pixels apart from the top left, for example up at y 24
        // and pk at y 120. The toggle sits at 144, and the fire and LUAN buttons sit at 180, 200
        // and 220.
        GUILayout.BeginVertical();
        if (GUI.Button(new Rect(0, 0, 48, 24), "fine"))
        {
            OnDebugWeather(WEATHER.FINE);
        }

        if (GUI.Button(new Rect(0, 24, 48, 24), "up"))
        {
            OnDebugGridUp();
        }

        if (GUI.Button(new Rect(0, 48, 48, 24), "down"))
        {
            OnDebugGridDown();
        }

        if (GUI.Button(new Rect(0, 72, 48, 24), "left"))
        {
            OnDebugGridLeft();
        }

        if (GUI.Button(new Rect(0, 96, 48, 24), "right"))
        {
            OnDebugGridRight();
        }

        if (GUI.Button(new Rect(0, 120, 48, 24), "pk"))
        {
            OnDebugPk();
        }

        showarmyid = GUI.Toggle(new Rect(0, 144, 120, 20), showarmyid, "showarmyid");
        if (showarmyid)
        {
            // Draws the m_armyid of each tile from 0 to 20 on both axes, at 15 pixels per column.
            // Rows are flipped, so row 0 is drawn at y 320 and row 20 at y 120.
            for(int x=0; x<21; ++x)
            {
                for (int y = 0; y < 21; ++y)
                {
                    GUI.Label(new Rect(x * 15, 320 - y * 10, 64, 48), m_l2bmap.Tiles[x, y].m_armyid.ToString());
                }
            }
        }

        // Also triggers on the F key, or the G key below, through Input.GetKeyDown, which is
        // checked on each OnGUI call.
        if (GUI.Button(new Rect(0, 180, 48, 24), "fireOn(F)") || Input.GetKeyDown(KeyCode.F))
        {
            OnDebugFire(true);
        }

        if (GUI.Button(new Rect(0, 200, 48, 24), "f off(G)") || Input.GetKeyDown(KeyCode.G))
        {
            OnDebugFire(false);
        }

        if (GUI.Button(new Rect(0, 220, 48, 24), "LUAN"))
        {
            OnDebugHunluan();
        }
        GUILayout.EndVertical();
    }
}
