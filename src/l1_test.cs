/*
 * Sets up a test scene that loads game data directly and stages one battle for the battle logic to
 * pick up. Awake sets the static TestMode flag first, then returns early if an object named
 * "ReleaseVersion" already exists. Otherwise it makes sure the "sound" prefab and a ReleaseVersion
 * component are present, then runs TestAIAttackFail. Each Test method calls TestInit, builds a
 * DataBattle from the heroes of two cities by id, stores it in Datacenter.Instance.m_battle, sets
 * l1_logic.m_interrupt and presets m_win. Only the method called from Awake runs; the rest are
 * alternative scenarios.
 */
using UnityEngine;
using System.Collections.Generic;

public class l1_test : MonoBehaviour {

	/// <summary>
	/// Set in Awake before the "ReleaseVersion" check, so it is true even when that early return is
	/// taken.
	/// </summary>
	public static bool TestMode = false;

	/// <summary>
	/// Passed to GameDB.PrepareForFirstRunning during the one-time data load.
	/// </summary>
	public bool ForceInitDb;
	void Awake()
	{
		// Static, so the flag stays set after this object is gone.
		TestMode = true;

        if (GameObject.Find("ReleaseVersion"))
        {
            return;
        }
		if (GameObject.Find("sound") == null)
		{
			GameObject gtmp = PerfabManager.Load("perfabs/common/sound");
			gtmp.name = "sound";
		}
        // Searched by component type rather than by name, unlike the early-return check above.
        if (GameObject.FindObjectOfType<ReleaseVersion>() == null)
        {
            GameObject gtmp = new GameObject("ReleaseVersion");
            gtmp.AddComponent<ReleaseVersion>();
        }

        TestAIAttackFail();
	}

    /// <summary>
    /// Loads data only when no Datacenter exists yet, so a second call with other ids changes
    /// neither the story nor the player group.
    /// </summary>
    void TestInit(int storyid, int groupid)
    {
		if(Datacenter.Instance == null)
		{
	        // Stored first because Retrieve reads Misc.m_story_idx; storyid 2 becomes "2".
	        Misc.m_story_idx = storyid.ToString();
	        GameDB.PrepareForFirstRunning(ForceInitDb);
	        
			Datacenter.Initialize();
			Datacenter.Instance.RetrieveGlobal();
			Datacenter.Instance.Retrieve(Misc.m_story_idx, true);
			
	        // Flags the matching group as the player's; other groups' flags are left as loaded.
	        foreach(DataGroup group in Datacenter.Instance.Groups)
	        {
	            if(group.m_id == groupid)
	            {
	                group.m_isplayer = true;
	            }
	        }
		}
    }

    void TestNormally()
    {
        TestInit(2, 1);
    }

    void TestPathFind1()
    {
        TestInit(2, 1);

        DataCity dstcity = Datacenter.Instance.GetDataCity(10);
        DataCity curcity = Datacenter.Instance.GetDataCity(5);

        // A non-null result is logged city by city in path order; a null result logs nothing.
        List<DataCity> way = l1_helper.CityPathCalc(curcity, dstcity);

        if(way != null)
        {
            Debug.Log("findway sucess");
            foreach(DataCity city in way)
            {
                Debug.Log(city.m_name);
            }
        }
        
    }

    /// <summary>
    /// City 5's group attacks city 6 with player group 2 as side b; the battle type is DEFEND and
    /// it is handed to the AI with m_win false.
    /// </summary>
    void TestAIAttackFail()
    {
        int groupid = 2;
        TestInit(2, groupid);

        DataCity srccity = Datacenter.Instance.GetDataCity(5);
        DataCity dstcity = Datacenter.Instance.GetDataCity(6);

        DataBattle battle = new DataBattle();
        battle.m_battletype = BATTLETYPE.DEFEND;
        battle.m_defend_city = dstcity;
        battle.m_groupida = srccity.m_groupid;
        battle.m_groupidb = groupid;

        int count = 0;
        // Takes only heroes with more than 1000 soldiers. Once 7 are taken the loop keeps going
        // but adds no more. Each chosen hero is raised to 20000 soldiers and flagged under arrest.
        foreach(DataHero hero in srccity.m_herolist.Values)
        {
            if(hero.m_shibing > 1000 && count < 7)
            {
                hero.m_shibing = 20000;
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                army.m_underarrest = true;
                battle.m_groupa.Add(army);
                count++;
            }
        }

        // Expects at least one hero with soldiers in the defending city; the first one found
        // becomes the lone defender.
        List<DataHero> herolist_salve = dstcity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        // The defender is cut to 1 soldier, so the defending side is far outmatched by the
        // 20000-soldier attackers.
        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        // Both the stored battle and the interrupt value must be set, since the battle is picked
        // up through Datacenter.Instance.m_battle.
        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// City 6 attacks city 2 and m_defend_city is city 2. Every hero in city 6 with any soldiers
    /// joins at 20000, uncapped and not under arrest.
    /// </summary>
    void TestAttackFail_1()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(6);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                hero.m_shibing = 20000;
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// Same as TestAttackFail_1, but each attacking army is also flagged under arrest.
    /// </summary>
    void TestAttackFail_2()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(6);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                hero.m_shibing = 20000;
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
                army.m_underarrest = true;
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// Attacker soldier counts stay as loaded. Every attacker is flagged under arrest and its
    /// hero's state is set to DEAD through army.m_hero.
    /// </summary>
    void TestAttackFail_3()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(6);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
                army.m_underarrest = true;
                // This writes to the hero record reached through the army, not to a field of the
                // army.
                army.m_hero.m_state = HEROSTATE.DEAD;
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// City 5 attacks city 2. Only armies whose hero has m_taishou set are arrested and marked
    /// dead; the rest fight as loaded.
    /// </summary>
    void TestAttackFail_4()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(5);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
                if(army.m_hero.m_taishou)
                {
                    army.m_underarrest = true;
                    army.m_hero.m_state = HEROSTATE.DEAD;
                }
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// City 10 attacks city 2. Only the hero with id 251, if present with soldiers, is arrested and
    /// marked dead.
    /// </summary>
    void TestAttackFail_5()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(10);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
                if(army.m_hero.m_id == 251)
                {
                    army.m_underarrest = true;
                    army.m_hero.m_state = HEROSTATE.DEAD;
                }
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// City 11 attacks city 2. The army whose hero matches the Canmou of city 11's group is
    /// arrested with ZHANFU_STATE.KILL; no hero state is changed.
    /// </summary>
    void TestAttackFail_6()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(11);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
                if(dstcity.m_group.Canmou == army.m_hero)
                {
                    army.m_underarrest = true;
                    army.m_zhanfustate = ZHANFU_STATE.KILL;
                }
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// City 5 attacks city 2. City 5's Taishou is arrested with ZHANFU_STATE.JOIN; the other
    /// attackers are unchanged.
    /// </summary>
    void TestAttackFail_7()
    {
        TestInit(1, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(2);
        DataCity dstcity = Datacenter.Instance.GetDataCity(5);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        battle.m_groupida = dstcity.m_groupid;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 0)
            {
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
                if(dstcity.Taishou == army.m_hero)
                {
                    army.m_underarrest = true;
                    army.m_zhanfustate = ZHANFU_STATE.JOIN;
                }
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;

        battle.m_win = false;
    }

    /// <summary>
    /// Player group 2 attacks city 9 with city 6's heroes, using the same 1000-soldier filter and
    /// cap of 7 as TestAIAttackFail. The battle goes to the player interrupt with m_win preset to
    /// true.
    /// </summary>
    void TestAttackWin_nowayout()
    {
        TestInit(2, 2);

        DataCity srccity = Datacenter.Instance.GetDataCity(9);
        DataCity dstcity = Datacenter.Instance.GetDataCity(6);

        DataBattle battle = new DataBattle();
        
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = srccity;
        // Side a is the player group here, not city 6's owner.
        battle.m_groupida = Datacenter.Instance.PlayerGroup;
        battle.m_groupidb = srccity.m_groupid;

        int count = 0;
        foreach(DataHero hero in dstcity.m_herolist.Values)
        {
            if(hero.m_shibing > 1000 && count < 7)
            {
                hero.m_shibing = 20000;
                DataArmy army = new DataArmy(hero);
                army.m_attacker = true;
                battle.m_groupa.Add(army);
                count++;
            }
        }

        List<DataHero> herolist_salve = srccity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) => {
            if(hero.m_shibing > 0)
                return true;
            return false;
        }));

        herolist_salve[0].m_shibing = 1;

        DataArmy army1 = new DataArmy(herolist_salve[0]);
        army1.m_attacker = false;

        battle.m_groupb.Add(army1);

        Datacenter.Instance.m_battle = battle;
        l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_PLAYER;

        battle.m_win = true;
    }
}
