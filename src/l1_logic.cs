 /*
  * Runs the strategic map scene as a coroutine state machine over the game data held in the
  * Datacenter singleton. SendEvent stops every coroutine on this component, stores an event, and
  * starts FsmRun, which picks the next phase: init, month start with the win check, event, AI,
  * player operation and next month. Most phases end by calling SendEvent themselves; the player
  * phase instead ends in CmdIdle and waits for the next event to come from elsewhere. The static
  * m_interrupt tells FsmInit whether the scene was entered fresh, after a load, or after a battle.
  * Battle results are resolved by ProcBattleResult through a shared ProcBattleData: deaths,
  * prisoners, occupation, succession and governors. Month end runs the calendar, seasonal, tax,
  * tech, alliance, death, city and grain-upkeep steps in a fixed order.
  */
 using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class l1_logic : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and returned by Instance; the most recent Awake overwrites it.
	/// </summary>
	private static l1_logic m_inst;
	
	/// <summary>
	/// Panel references assigned in the Unity inspector; CloseDynUI calls Close on these panels, so
	/// an unassigned one throws when the UI is reset.
	/// </summary>
	public l1_ui_groupinfo m_ui_info;
	public l1_ui_map m_l1_map;
	public l1_ui_cityinfo m_l1_cityinfo;
	public l1_ui_heroinfo m_l1_heroinfo;
	
	public ui_confirm m_ui_confirm;
	public ui_msgbox m_ui_msgbox;
	public ui_yesno m_yesno;
	public l1_ui_tips m_tips;
	public ui_talk m_talkbox;
	public ui_prebattle m_prebattle;
	public l1_ui_calc m_ui_calc;
	
	public ui_dynmenu m_dynmenu;
	public ui_sysinfo m_uisysinfo;
	public ui_proczhanfu m_proczhanfu;
	
	public ui_dengyong m_uidengyong;
	public ui_listv2 m_uilistv2;
	public ui_event m_uievent;
	public ui_season m_uiseson;
	
	public ui_dev m_uidev;
	public ui_simwar m_uisimwar;
	public ui_jiemeng m_uijiemeng;
	
	public GameObject m_ui_l1_cmd;
	public ui_WJjingong m_wjjingong;
	public l2_ui_zhenxing m_uizhenxing;
	public ui_maimai m_uimaimai;
	public ui_setting m_uisetting;
	public ui_itemctrl m_uiitemctrl;
	public ui_item m_uiitem;
	public ui_personal m_uipersonal;
	
	/// <summary>
	/// Events given to SendEvent. INIT goes to FsmInit; AI_OK, BATTLE_END_PLAYER, NEXT_PLAYER and
	/// SAVELOAD_END go to FsmOperation; BATTLE_END_AI and EVENT_OK go to FsmAIOperation;
	/// MONTHSTART_OK goes to FsmEvent; NEW_ENTER and NEXTMONTH go to FsmMonthStart; OPERATION_OK
	/// goes to FsmNextMonth. NONE and SHOWRESULT_OK have no case in FsmRun and start nothing.
	/// </summary>
	public enum FSM_EVENT
	{
		NONE,
		INIT,
		BATTLE_END_AI,
		BATTLE_END_PLAYER,
		SAVELOAD_END,
		NEW_ENTER,
			
		SHOWRESULT_OK,
		MONTHSTART_OK,
		EVENT_OK,
		AI_OK,
		OPERATION_OK,
		NEXT_PLAYER,
		NEXTMONTH,
	};
	
	/// <summary>
	/// Gates the Log helper; Debug.Log calls made directly are not affected.
	/// </summary>
	private bool m_log = true;
	private l1_cmd m_l1_cmd;
	/// <summary>
	/// Group whose turn is running, or null between turns; FsmInit and FsmOperation always copy it
	/// into m_l1_cmd.m_mygroup so both components agree.
	/// </summary>
	public DataGroup m_mygroup;
	/// <summary>
	/// Last city selected on the map; its shake highlight is switched off when another city is
	/// picked or the UI is closed.
	/// </summary>
	public DataCity m_lastcity;
	/// <summary>
	/// Static, so it survives a scene reload; FsmInit branches on it, and FsmOperation resets it to
	/// NONE once a turn has been set up.
	/// </summary>
	public static L1_INTERRUPT m_interrupt;
	public static int m_interrupt_ai_group;
	/// <summary>
	/// AI component on the same GameObject, fetched in Awake.
	/// </summary>
	private l1_ai m_ai;
	
	public l1_logic () {}
	
	public static l1_logic Instance {
		get {
			return m_inst;
		}
	}
	
	
	/// <summary>
	/// Both l1_ai and l1_cmd must sit on this GameObject; later phases call them without null
	/// checks.
	/// </summary>
	void Awake ()
	{
		
		m_inst = this;
		Application.targetFrameRate = 30;
		m_ai = GetComponent<l1_ai> ();
		m_l1_cmd = GetComponent<l1_cmd> ();
	}

	/// <summary>
	/// Cities get normalized map positions before commands are initialised, and only then is the
	/// state machine started with INIT.
	/// </summary>
	void Start ()
	{
		UpdateCityVposNormalize ();
		m_l1_cmd.InitCmd ();
		SendEvent (FSM_EVENT.INIT);
	}
	
	/// <summary>
	/// Each case clears fe before waiting on its phase, so a stored event is consumed only once. A
	/// phase that calls SendEvent stops this run along with everything else and starts a fresh one.
	/// </summary>
	IEnumerator FsmRun ()
	{
		switch (fe) {
		case FSM_EVENT.INIT:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmInit ());
			break;
		case FSM_EVENT.AI_OK:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmOperation ());
			break;
		case FSM_EVENT.BATTLE_END_AI:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmAIOperation ());
			break;
		case FSM_EVENT.BATTLE_END_PLAYER:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmOperation ());
			break;
		case FSM_EVENT.EVENT_OK:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmAIOperation ());
			break;
		case FSM_EVENT.MONTHSTART_OK:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmEvent ());
			break;
		case FSM_EVENT.NEW_ENTER:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmMonthStart ());
			break;
		
		case FSM_EVENT.OPERATION_OK:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmNextMonth ());
			break;
		
		case FSM_EVENT.NEXT_PLAYER:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmOperation ());
			break;
		
		case FSM_EVENT.SAVELOAD_END:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmOperation ());
			break;
		
		case FSM_EVENT.NEXTMONTH:
			fe = FSM_EVENT.NONE;
			yield return StartCoroutine (FsmMonthStart ());
			break;
		}
		
		yield return 5;
	}

	/// <summary>
	/// Resets turn state and the HUD, then chooses the entry path from m_interrupt.
	/// </summary>
	IEnumerator FsmInit ()
	{
        UpdateBGBySeason();
		
		// Clearing the turn group keeps UpdateMetaGroup from refreshing the info panel for a group
		// from before the scene load.
		m_mygroup = null;
		m_l1_cmd.m_mygroup = null;
		
		m_l1_map.Scrollable = false;
		CloseDynUI ();
		
		m_ui_info.SetTime (Datacenter.Instance.Year, Datacenter.Instance.Month);
		m_ui_info.SetGroupInfo (null);
		
		m_ui_info.SetCmdNum (0, 0);
		UpdateMetaGroup ();
		Debug.Log ("L1: enter with :" + m_interrupt.ToString ());



        ui_gametip.ShowATip(TIP_SCENE.L1);

		// One-second pause before any ad or battle handling, so the tip shown above stays on
		// screen.
		yield return new WaitForSeconds(1f);
		
		// On the load path with SaveLoad.m_isSave false, an ad is shown; if one is ready, a notice
		// is shown for one second first.
		if(m_interrupt == L1_INTERRUPT.SAVELOAD)
		{
			if(SaveLoad.m_isSave == false)
			{
				if(AdsManager.Instance.isReady())
				{
					m_uisysinfo.ShowSysInfo("廣告之後,馬上回來...", 1);
					yield return new WaitForSeconds(1f);
				}
				AdsManager.Instance.Show();
			}
			// Editor-only consistency check on the loaded data.
			if(Application.isEditor)
			{
				Datacenter.Instance.DbgDataCheck();
			}
		}
		
		Debug.Log(m_interrupt.ToString());
		// SAVELOAD resumes the saved player turn. BATTLE_AI resolves the battle and then continues
		// the AI phase. BATTLE_PLAYER resolves the battle and resumes the player's turn. Any other
		// value starts a new month.
		if (m_interrupt == L1_INTERRUPT.SAVELOAD) {
			SendEvent(FSM_EVENT.SAVELOAD_END);
		} else if (m_interrupt == L1_INTERRUPT.BATTLE_AI) {
			yield return StartCoroutine (ProcBattleResult ());

            if (Application.isEditor)
            {
                Datacenter.Instance.DbgDataCheck();
            }

			SendEvent (FSM_EVENT.BATTLE_END_AI);
		} else if (m_interrupt == L1_INTERRUPT.BATTLE_PLAYER) {
			yield return StartCoroutine (ProcBattleResult ());

            if (Application.isEditor)
            {
                Datacenter.Instance.DbgDataCheck();
            }

			SendEvent (FSM_EVENT.BATTLE_END_PLAYER);
		} else {
			SendEvent (FSM_EVENT.NEW_ENTER);
		}
		yield return 1;
	}
	
	/// <summary>
	/// CheckWin runs first and may load the start scene; otherwise the month moves on to the event
	/// phase.
	/// </summary>
	public IEnumerator FsmMonthStart ()
	{
        ui_gametip.ShowATip(TIP_SCENE.L1);

		m_l1_map.Scrollable = false;
		yield return StartCoroutine (CheckWin ());
		SendEvent (FSM_EVENT.MONTHSTART_OK);
	}
	
	/// <summary>
	/// Waits one frame, locks scrolling and passes straight on to the AI phase.
	/// </summary>
	public IEnumerator FsmEvent ()
	{
		yield return 1;
		m_l1_map.Scrollable = false;
		SendEvent (FSM_EVENT.EVENT_OK);
	}
	
	/// <summary>
	/// Runs the full AI pass, then sets m_players_turn so the next FsmOperation rebuilds the player
	/// queue.
	/// </summary>
	public IEnumerator FsmAIOperation ()
	{
		m_l1_map.Scrollable = false;
		yield return StartCoroutine (m_ai.DoAI ());
        m_players_turn = true;

		SendEvent (FSM_EVENT.AI_OK);
	}
	
	/// <summary>
	/// Hands the turn to one player group. On a fresh entry it takes the next id from PlayerQue and
	/// gives the group a full command count. After a player battle or a load it resumes the current
	/// PlayerGroup. The phase ends in CmdIdle rather than SendEvent.
	/// </summary>
	public IEnumerator FsmOperation ()
	{
		yield return 1;
		m_l1_map.Scrollable = true;
		
		// switch group first
		m_interrupt_ai_group = 0;
		
		m_mygroup = null;
		m_l1_cmd.m_mygroup = null;
		
		// NONE starts a new turn; BATTLE_PLAYER and SAVELOAD resume one; any other value, such as
		// BATTLE_AI, exits without starting a turn.
		if (m_interrupt == L1_INTERRUPT.NONE) {
			Datacenter.Instance.PlayerGroup = 0;

            // The queue is rebuilt once per round, right after the AI phase, from live player
            // groups in Groups order. With player groups 3 and 5 alive, it becomes [3, 5], and
            // this call takes 3.
            if (m_players_turn)
            {
                Datacenter.Instance.PlayerQue = new List<int>();
                foreach (DataGroup cgroup in Datacenter.Instance.Groups)
                {
                    if (cgroup.m_isdead == false && cgroup.m_isplayer == true)
                    {
                        Datacenter.Instance.PlayerQue.Add(cgroup.m_id);
                    }
                }

                m_players_turn = false;
            }

            // An empty queue ends the round and moves to month end.
            if(Datacenter.Instance.PlayerQue.Count == 0)
            {
                SendEvent(FSM_EVENT.OPERATION_OK);
                yield break;
            }

            Datacenter.Instance.PlayerGroup = Datacenter.Instance.PlayerQue[0];
            Datacenter.Instance.PlayerQue.RemoveAt(0);

			m_mygroup = Datacenter.Instance.GetDataGroup (Datacenter.Instance.PlayerGroup);

			// An id with no group is skipped by re-entering through NEXT_PLAYER. Because
			// m_players_turn is already false, the queue is not rebuilt.
			if(m_mygroup == null)
			{
				SendEvent(FSM_EVENT.NEXT_PLAYER);
				yield break;
			}
            
			m_l1_cmd.m_mygroup = m_mygroup;
			
			// A fresh turn sets both the remaining and the maximum command count to the CalcCmdNum
			// value.
			m_mygroup.m_cmdnum = Datacenter.Instance.CalcCmdNum (m_mygroup);
			m_mygroup.m_cmdnum_max = m_mygroup.m_cmdnum;
		} else if (m_interrupt == L1_INTERRUPT.BATTLE_PLAYER || m_interrupt == L1_INTERRUPT.SAVELOAD) {
			m_mygroup = Datacenter.Instance.GetDataGroup (Datacenter.Instance.PlayerGroup);
			m_l1_cmd.m_mygroup = m_mygroup;
			// Only the maximum is recomputed, so commands already spent before the battle or save
			// are not refunded.
			m_mygroup.m_cmdnum_max = Datacenter.Instance.CalcCmdNum (m_mygroup);
		} else {
			yield break;
		}
		
		// show my group
		m_interrupt = L1_INTERRUPT.NONE;
		
		// m_metagroup is keyed by group id and must hold an entry for this group, which
		// UpdateMetaGroup provides.
		m_ui_info.SetGroupInfo (Datacenter.Instance.m_metagroup[m_mygroup.m_id]);
		m_ui_info.SetCmdNum (m_mygroup.m_cmdnum, m_mygroup.m_cmdnum_max);
		MoveCamToGroup (Datacenter.Instance.PlayerGroup);

		SoundManager.instance.PlayEF(EFFECT.PLAYER_TURN, 0f);	
		
		// Advice dialogs wait until the camera has finished scrolling to the group's master.
		while (m_l1_map.AutoScrolling) {
			yield return 1;
		}
		
		
		// handle market
		if(m_mygroup.m_marketmask == 0)
		{
			m_mygroup.m_marketmask = l1_helper.GenNewMarketMash(m_mygroup);
		}
		// Full adviser advice comes only in the first month of each quarter; the market notice and
		// development advice run every turn.
		if(Datacenter.Instance.Month == 1 || Datacenter.Instance.Month == 4 || Datacenter.Instance.Month == 7 || Datacenter.Instance.Month == 10)
		{
			yield return StartCoroutine(PlayerCanmouAdviseType1(m_mygroup));
		}
		
		yield return StartCoroutine(PlayerCanmouAdviseType2(m_mygroup));
		yield return StartCoroutine(m_l1_cmd.PlayerCanmouAdviseDev(m_mygroup));

		// Opens the command UI and leaves the turn waiting for player input.
		CmdIdle ();
		
	}
    /// <summary>
    /// Set after the AI phase and cleared once FsmOperation has built the player queue.
    /// </summary>
    bool m_players_turn;
	
	/// <summary>
	/// Month end: closes transient UI, advances the calendar through OnMonthIncreace, then returns
	/// to month start.
	/// </summary>
	public IEnumerator FsmNextMonth ()
	{
		yield return 1;
		m_l1_map.Scrollable = false;
		CloseDynUI ();

		yield return StartCoroutine (OnMonthIncreace());

		SendEvent (FSM_EVENT.NEXTMONTH);
	}
	
	/// <summary>
	/// Event waiting for FsmRun; SendEvent writes it and FsmRun resets it to NONE.
	/// </summary>
	private FSM_EVENT fe;

	/// <summary>
	/// StopAllCoroutines ends every coroutine started through this component, including message
	/// waits and nested l1_cmd or l1_ai coroutines started here, so only the new phase keeps
	/// running.
	/// </summary>
	public void SendEvent (FSM_EVENT fsmevent)
	{
		StopAllCoroutines ();
		fe = fsmevent;
		StartCoroutine (FsmRun ());
	}
	
	/// <summary>
	/// Advances one month and runs the periodic updates in order. Quarter starts (months 1, 4, 7,
	/// 10) get the season banner, disasters, riots, gold growth, hero upkeep and city population.
	/// Month 7 also adds grain. Every month then runs tech, alliance countdown, action reset,
	/// optional old-age deaths, city upkeep and group upkeep. Reputation and map colours are
	/// refreshed last.
	/// </summary>
	private IEnumerator OnMonthIncreace()
	{
		Datacenter.Instance.Month++;
		// Month 12 becomes 13 here, which wraps to month 1 of the next year.
		if (Datacenter.Instance.Month >= 13) {
			Datacenter.Instance.Month = 1;
			Datacenter.Instance.Year++;
		}
		
		UpdateBGBySeason();
		m_ui_info.SetTime (Datacenter.Instance.Year, Datacenter.Instance.Month);

        if (Datacenter.Instance.Month == 1 || Datacenter.Instance.Month == 4 || Datacenter.Instance.Month == 7 || Datacenter.Instance.Month == 10)
        {
            if (Datacenter.Instance.Month == 1)
            {
                yield return StartCoroutine(m_uiseson.Show(SEASON.SPRING));
                // The yearly step runs only in month 1, after the spring banner.
                yield return StartCoroutine(OnYearIncrease());
            }
            else if (Datacenter.Instance.Month == 4)
            {
                yield return StartCoroutine(m_uiseson.Show(SEASON.SUMMER));
            }
            else if (Datacenter.Instance.Month == 7)
            {
                yield return StartCoroutine(m_uiseson.Show(SEASON.AUTURM));
            }
            else if (Datacenter.Instance.Month == 10)
            {
                yield return StartCoroutine(m_uiseson.Show(SEASON.WINTER));
            }

            yield return StartCoroutine(UpdateZaihaiSeason());

            yield return StartCoroutine(UpdateBaodongSeason());

            Datacenter.Instance.GrowHuangjin();
            m_uisysinfo.ShowSysInfo("稅收已入庫", 2);

            yield return StartCoroutine(UpdateHeroMiscSeason());
            yield return StartCoroutine(UpdateSeasonCity());
            yield return new WaitForSeconds(2f);
        }

        if (Datacenter.Instance.Month == 7)
        {
            Datacenter.Instance.GrowBingliang();
            m_uisysinfo.ShowSysInfo("軍糧已入庫", 2);
            yield return new WaitForSeconds(2f);
        }

		yield return StartCoroutine (UpdateTechMonth ());
		yield return StartCoroutine (UpdateMonthJiemeng ());

        // Hero actions are reset after the tech and alliance steps but before deaths and city
        // upkeep.
        Datacenter.Instance.ResetAllHeroAct();

        // Old-age deaths run only when the story config enables them.
        if (Datacenter.Instance.m_storycfg.m_life_dead)
        {
            yield return StartCoroutine(UpdateMonthHeroDead());
        }
		
		yield return StartCoroutine (UpdateMonthCity ());
		yield return StartCoroutine (UpdateGroupMonth ());

        // Reputation and map data are recomputed after every change made this month.
        Datacenter.Instance.CalcAllShengwang();
		UpdateMetaGroup ();
	}

    /// <summary>
    /// With 80 of 100 rolls nothing happens this season. Otherwise each owned city has a 20 in 100
    /// chance of a disaster. A player city hit by one is shown on the map and loses commerce,
    /// farming and loyalty. A non-player city that is hit goes to continue, so it skips both the
    /// losses and the Zhishui reduction at the end of the loop.
    /// </summary>
    IEnumerator UpdateZaihaiSeason()
    {
        if (Random.Range(0, 100) < 80) // 20% some one happen
        {
            yield break;
        }

        List<DataCity> zhaihailist = new List<DataCity>();
        List<DataCity> citylist = Datacenter.Instance.GetCityByFilter(null);
        foreach (DataCity city in citylist)
        {
            if (city.m_groupid != 0 && Random.Range(0, 100) < 20) // 20% here
            {
                if (city.m_group != null && city.m_group.m_isplayer)
                {
                    m_l1_map.ScrollingToCity(city.m_id);
                    m_uisysinfo.ShowSysInfo(string.Format("{0}發生災害", city.ToColorStr()), 2);
                    yield return new WaitForSeconds(2f);
                }
                else
                {
                    zhaihailist.Add(city);
                    continue;
                }

                // Loss is ten percent of the maximum, scaled by Zhishui over 1.5 times ZhishuiMax,
                // and clamped so the value never goes below zero. For example, ShangyeMax 1000
                // with Zhishui half of ZhishuiMax gives 1000 × 0.1 × 0.5 / 1.5 = 33.
                int shangye_decrease = Mathf.Clamp((int)(city.ShangyeMax * 0.1f * (city.Zhishui) / (DataCity.ZhishuiMax * 1.5f)), 0, city.Shangye);
                city.Shangye -= shangye_decrease;

                int nongye_derease = Mathf.Clamp((int)(city.NongyeMax * 0.1f * (city.Zhishui) / (DataCity.ZhishuiMax * 1.5f)), 0, city.Nongye);
                city.Nongye -= nongye_derease;

                // Random.Range on ints excludes the upper bound, so the loss is from zero up to
                // one less than the difficulty value, and then clamped to current loyalty.
                int minzhong_decreate = Mathf.Clamp(Random.Range(0, (int)Datacenter.Instance.m_storycfg.m_difficult), 0, city.Minzhong);
                city.Minzhong -= minzhong_decreate;

                Debug.Log(string.Format("shangye-{0}, nongye-{1}, minzhong-{2}", shangye_decrease, nongye_derease, minzhong_decreate));
            }

            // Every city that reaches this line loses up to 5 Zhishui, never going below zero;
            // this includes unowned cities and owned cities that were not hit.
            city.Zhishui -= Mathf.Clamp(5, 0, city.Zhishui);
        }

        yield return 0;
    }

    /// <summary>
    /// An owned city with Minzhong below 35 riots with a percent chance of MinzhongMax minus
    /// Minzhong, so lower loyalty means a likelier riot.
    /// </summary>
    IEnumerator UpdateBaodongSeason()
    {
        List<DataCity> citylist = Datacenter.Instance.GetCityByFilter(null);
        foreach (DataCity city in citylist)
        {
            if (city.m_groupid != 0 && city.Minzhong < 35 && Random.Range(0, 100) < DataCity.MinzhongMax - city.Minzhong)
            {
                if (city.m_group != null && city.m_group.m_isplayer)
                {
                    m_l1_map.ScrollingToCity(city.m_id);
                    m_uisysinfo.ShowSysInfo(string.Format("{0}發生暴動", city.ToColorStr()), 2);
                    yield return new WaitForSeconds(2f);
                }

                // Only player cities take the riot losses: about ten percent off each stat, eight
                // percent off commerce, truncated to int. A stat of 9 therefore loses 0.
                if (city.m_group != null && city.m_group.m_isplayer)
                {
                    city.Minzhong -= Mathf.Clamp((int)(city.Minzhong * 0.1f), 0, city.Minzhong);
                    city.Shangye -= Mathf.Clamp((int)(city.Shangye * 0.08f), 0, city.Shangye);
                    city.Nongye -= Mathf.Clamp((int)(city.Nongye * 0.1f), 0, city.Nongye);
                    city.Zhishui -= Mathf.Clamp((int)(city.Zhishui * 0.1f), 0, city.Zhishui);
                    city.Chengfang -= Mathf.Clamp((int)(city.Chengfang * 0.1f), 0, city.Chengfang);
                    city.m_yubeishibing -= Mathf.Clamp((int)(city.m_yubeishibing * 0.1f), 0, city.m_yubeishibing);

                    List<DataHero> cityherolist = city.GetHeroByFilter(null);
                    foreach (DataHero hero in cityherolist)
                    {
                        // Every hero in the city loses ten percent of soldiers, morale and
                        // training, then takes the shared loyalty drop.
                        hero.m_shibing -= Mathf.Clamp((int)(hero.m_shibing * 0.1f), 0, hero.m_shibing);
                        hero.m_shiqi -= Mathf.Clamp((int)(hero.m_shiqi * 0.1f), 0, hero.m_shiqi);
                        hero.m_xunlian -= Mathf.Clamp((int)(hero.m_xunlian * 0.1f), 0, hero.m_xunlian);

                        Datacenter.Instance.ZhongDecCommon(hero);
                    }
                }
            }
        }
        
        yield return 0;
    }

    /// <summary>
    /// Heroes waiting to appear whose appearance year has come are given level-2 experience and a
    /// Yongming of WU × 10 plus 0 to 99, clamped. For example, WU 70 gives 700 to 799. With family
    /// relationships on and a parent id in 0 to 999, a hero whose parent is working joins the
    /// parent's city; otherwise the hero goes into the wilds.
    /// </summary>
    IEnumerator UpdateHeroGrow()
    {
        List<DataHero> herolist = Datacenter.Instance.GetHeroByFilter(new Datacenter.HeroFilter(
            delegate(DataHero hero) 
            {
                if (hero.m_state == HEROSTATE.DAIMING && hero.m_year_appear <= Datacenter.Instance.Year)
                {
                    return true;
                }

                return false;
            }));

        foreach (DataHero hero in herolist)
        {
            hero.m_skill_valid = 2;
            hero.m_exp = Datacenter.Instance.GetExpByLevel(hero.m_skill_valid, hero.m_grow);
            hero.m_exp = Mathf.Clamp(hero.m_exp, 0, DataHero.ExpMax);
            hero.m_yongming = hero.WU * 10 + Random.Range(0, 100);
            hero.m_yongming = Mathf.Clamp(hero.m_yongming, 0, DataHero.YongmingMax);

            DataHero followhero = null;
            if(hero.m_parentid < 1000 && hero.m_parentid >= 0 && Datacenter.Instance.m_storycfg.m_family_ralationship)
            {
                followhero = Datacenter.Instance.GetDataHero(hero.m_parentid);
            }

            if(followhero != null && followhero.isWork())
            {
                if(followhero.m_datagroup != null && followhero.m_datagroup.m_isplayer)
                {
                    string followjoinstr = string.Format("{0}跟隨{1}加入{2}軍", hero.ToColorStr(true), followhero.ToColorStr(true), followhero.m_datagroup.Master.ToColorStr(true));
                    m_ui_msgbox.Show(followjoinstr);
                    
                    // A player-group join shows a message box and waits for a click before the
                    // hero moves.
                    while (m_ui_msgbox.Clicked == false)
                    {
                        yield return 1;
                    }
                }

                Datacenter.Instance.HeroGoWork(hero, followhero.m_datacity);
                Log(hero.DebugName + "follow " + followhero.m_datacity.DebugName + " in herolist");
            }
            else
            {
                Datacenter.Instance.HeroGoXiaye(hero);
                Log(hero.DebugName + "grow " + hero.m_datacity.DebugName + " in wide list");
            }
        }

        yield return 0;
    }

    /// <summary>
    /// Player-group heroes lose 0 to 3 training and morale each season. Then, once more than six
    /// months have passed, each wandering hero who appeared at least a year ago has a 50 percent
    /// chance of moving to a random linked city.
    /// </summary>
    IEnumerator UpdateHeroMiscSeason()
    {
        List<DataHero> herolist = Datacenter.Instance.GetHeroByFilter(new Datacenter.HeroFilter(
            delegate(DataHero hero)
            {
                if(hero.isLive() && hero.m_datagroup != null && hero.m_datagroup.m_isplayer)
                {
                    return true;
                }

                return false;
            }));
        foreach (DataHero hero in herolist)
        {
            // The int overload of Random.Range excludes the upper bound, so each drop is 0 to 3.
            int xunlian_dec = Random.Range(0, 4);
            int shiqi_dec = Random.Range(0, 4);
            hero.m_xunlian -= Mathf.Clamp(xunlian_dec, 0, hero.m_xunlian);
            hero.m_shiqi -= Mathf.Clamp(shiqi_dec, 0, hero.m_shiqi);
        }

        herolist.Clear();
        herolist = Datacenter.Instance.GetHeroByFilter(new Datacenter.HeroFilter(
            delegate(DataHero hero)
            {
                if (hero.m_state == HEROSTATE.ZAIYE && (Datacenter.Instance.Year - hero.m_year_appear >= 1) && Datacenter.Instance.MonthGone > 6)
                {
                    return true;
                }

                return false;
            }));

        foreach (DataHero hero in herolist)
        {
            if(Random.Range(0.0f, 1.0f) < 0.5f)
            {
                List<DataCity> neighborlist = hero.m_datacity.GetCityLinkByFilter(null);

                int rnd = Random.Range(0, neighborlist.Count);
                DataCity destcity = neighborlist[rnd];
                Datacenter.Instance.HeroMove(hero, destcity);
            }
        }

        yield break;
    }

    /// <summary>
    /// A hero's lifespan is 40 + m_life_val × 5 years, plus 10 with either listed item. For
    /// example, birth year 150 and m_life_val 4 give 60, so the hero is a candidate from year 210
    /// onward. Each month a candidate dies on a roll of 1 to 49 out of 1 to 99.
    /// </summary>
    IEnumerator UpdateMonthHeroDead()
    {
        List<DataHero> herolist = Datacenter.Instance.GetHeroByFilter(new Datacenter.HeroFilter(
            delegate(DataHero hero)
            {
                if (hero.isLive())
                {
                    int life = 40 + hero.m_life_val * 5;
                    if (hero.HasItem(ITEM.IT_MAFEISHAN) || hero.HasItem(ITEM.IT_WUSHISHAN))
                    {
                        life += 10;
                    }

                    if (hero.m_birth + life <= Datacenter.Instance.Year)
                    {
                        return true;
                    }
                }

                return false;
            }));

        foreach (DataHero hero in herolist)
        {
            if (Random.Range(1, 100) < 50)
            {
                // City, master and governor flags are read before HeroDead, which changes the
                // hero's state.
                DataCity cur_city = hero.m_datacity;

                Log(hero.DebugName + " dead in " + Datacenter.Instance.Year);

                if (hero.m_groupid != 0)
                {
                    m_uisysinfo.ShowSysInfo(string.Format("{0}軍的{1}好像病逝了", hero.m_datagroup.m_master.ToColorStr(false), hero.ToColorStr(false)), 2);
                    yield return new WaitForSeconds(2f);

                    bool ismaster = hero.isMaster;
                    bool istaishou = hero.m_taishou;
                    DataGroup cur_group = hero.m_datagroup;

                    Datacenter.Instance.HeroDead(hero);

                    // An empty group is destroyed; a dead master needs a successor, or the group
                    // is destroyed; a dead governor needs a new one in the city he held.
                    if (cur_group.GetDataHeros().Count == 0)
                    {
                        yield return StartCoroutine(GroupDead(cur_group, hero));
                    }
                    else if (ismaster)
                    {
                        yield return StartCoroutine(SelectMaster(cur_group, hero));

                        if (cur_group.Master != null)
                        {
                            Datacenter.Instance.RefreshZhongByNewMaster(cur_group);
                        }
                        else
                        {
                            yield return StartCoroutine(GroupDead(cur_group, hero));
                        }
                    }
                    else if (istaishou)
                    {
                        yield return StartCoroutine(SelectTaishou(cur_city));
                    }
                }
                else
                {
                    Datacenter.Instance.HeroDead(hero);
                }
            }
        }

        yield return 0;
    }

	/// <summary>
	/// Clears each city's battle flag. Unowned cities decay by 0 to 2 per stat while above 30
	/// percent of the maximum. Owned cities charge their group grain for one month of soldiers,
	/// never going below zero.
	/// </summary>
	IEnumerator UpdateMonthCity ()
	{
		foreach (DataCity city in Datacenter.Instance.GetCityByFilter(null)) {
			city.m_hasbattle = false;
			if (city.m_groupid == 0) {
				// get empty shangyenongye
				if (city.Shangye > (int)(city.ShangyeMax * 0.3f)) {
					city.Shangye -= Random.Range (0, 3);
				}
				if (city.Nongye > (int)(city.NongyeMax * 0.3f)) {
					city.Nongye -= Random.Range (0, 3);
				}
				if (city.Zhishui > (int)(DataCity.ZhishuiMax * 0.3f)) {
					city.Zhishui -= Random.Range (0, 3);
				}
				if (city.Chengfang > (int)(DataCity.ChengfangMax * 0.3f)) {
					city.Chengfang -= Random.Range (0, 3);
				}
			} else {
				DataGroup curgroup = city.m_group;
				int shibing = city.GetShibing(true);
				int liangshineed = Datacenter.Instance.CalcBinliangNeedNormal(curgroup, shibing, 30);
				city.m_group.m_liang -= Mathf.Clamp(liangshineed, 0, city.m_group.m_liang);
				Debug.Log(city.m_name + " liang-" + liangshineed);
			}
		}
		yield return 0;
	}

	/// <summary>
	/// Counts down each alliance still active and announces its end when it reaches zero and both
	/// groups still exist. The relations list must not change while this loop is waiting on a
	/// message.
	/// </summary>
	IEnumerator UpdateMonthJiemeng()
	{
		foreach (GroupRelation grouprelation in Datacenter.Instance.Relations)
		{
			if(grouprelation.m_jiemeng_month > 0)
			{
				grouprelation.m_jiemeng_month--;
				if(grouprelation.m_jiemeng_month <= 0)
				{
					DataGroup groupa = Datacenter.Instance.GetDataGroup(grouprelation.m_groupA);
					DataGroup groupb = Datacenter.Instance.GetDataGroup(grouprelation.m_groupB);
					if(groupa != null && groupb != null)
					{
						string jm_str = string.Format("{0}與{1}結盟結束了", groupa.Master.ToColorStr(false), groupb.Master.ToColorStr(false));
						m_uisysinfo.ShowSysInfo(jm_str, 2);
						yield return new WaitForSeconds(2f);
					}
				}
			}
		}
		yield return 1;
	}

	/// <summary>
	/// Handles population by loyalty band. Below 40, a city over 5000 people whose roll beats its
	/// loyalty sends 1 percent of its people to the linked city with the highest loyalty above 80.
	/// From 40 to 90 nothing happens. Above 90, a roll under loyalty grows a city not at its cap by
	/// 2 percent.
	/// </summary>
	IEnumerator UpdateSeasonCity()
	{
		List<DataCity> renkou_add_citylist = new List<DataCity> ();
		foreach (DataCity city in Datacenter.Instance.GetCityByFilter(null)) 
		{
			
			if (city.Minzhong < 40) {
				if (city.m_renkou > 5000 && Random.Range(0, 100) > city.Minzhong) {
					List<DataCity> neigborcitys = city.GetCityLinkByFilter (new DataCity.CityLinkFilter (delegate(DataCity neighbor) {
						if (neighbor.Minzhong > 80) {
							return true;
						}
						return false;
					}));

					if (neigborcitys.Count != 0) {
						neigborcitys.Sort (delegate(DataCity x, DataCity y) {
							if (x.Minzhong > y.Minzhong) {
								return -1;
							} else if (x.Minzhong < y.Minzhong) {
								return 1;
							} else {
								return 0;
							}
						});

						// For example, 20000 people move 200, truncated to int.
						int renkou_move = (int)(city.m_renkou * 0.01f);
						city.m_renkou -= renkou_move;
						
						DataCity destcity = neigborcitys [0];
						destcity.m_renkou += renkou_move;
						
						// The move is announced only when it crosses between a player city and a
						// non-player or unowned city, in either direction.
						if ((city.m_group != null && city.m_group.m_isplayer && (destcity.m_group == null || (destcity.m_group != null &&
                              false == destcity.m_group.m_isplayer)))
                            || (city.m_group != null && false == city.m_group.m_isplayer && (destcity.m_group != null && true == destcity.m_group.m_isplayer))) 
						{							
							m_uisysinfo.ShowSysInfo(string.Format("{0}的{1}人口移動到{2}", city.ToColorStr(), renkou_move, neigborcitys[0].ToColorStr()), 2);
                            yield return new WaitForSeconds(1f);
						}
					}					
				}
			} else if (city.Minzhong >= 40 && city.Minzhong < 60) {
				// this interval remain the same
			} else if (city.Minzhong > 90 && Random.Range(0, 100) < city.Minzhong
                && false == city.isRenkouMax()) {
                int renkou_add = (int)(city.m_renkou * 0.02f);
                city.m_renkou += renkou_add;
                if (city.m_group != null && city.m_group.m_isplayer)
                {
                    renkou_add_citylist.Add(city);
                }
			}
		}
		
		// At most the first three names are listed: the loop breaks after the third, before its
		// comma. Five cities give "A,B,C".
		if(renkou_add_citylist.Count > 0)
		{
			string citynamelist = string.Empty;
			for(int i=0; i< renkou_add_citylist.Count; i++)
			{
				citynamelist += renkou_add_citylist[i].ToColorStr();
				if(i >= 2)
				{
					break;
				}
				citynamelist += ",";
			}
			m_uisysinfo.ShowSysInfo(string.Format("{0}的人口增加了", citynamelist), 2);
			yield return new WaitForSeconds(2f);
		}
	}

	/// <summary>
	/// Each month an active research adds one month of progress. When it reaches GetMonthNeed, the
	/// tech is added and the counter reset. Player groups get a sound and a three-second notice,
	/// and never start research here. A non-player group that is idle afterwards starts the first
	/// affordable tech in ItemList: a gold tech starts researching and costs gold, while a
	/// reputation tech is granted at once if the gold and a reputation above the need are present.
	/// At most one new tech starts per group per month.
	/// </summary>
	IEnumerator UpdateTechMonth()
	{
		foreach(DataGroup group in Datacenter.Instance.Groups)
		{
			if(group.m_isdead)
			{
				continue;
			}
			
			if(group.m_isplayer)
			{
				TECH_ITEM item = group.m_techdata.m_cur_research_item;
				if(item != TECH_ITEM.NONE)
				{
					group.m_techdata.m_used_month++;
					if(group.m_techdata.m_used_month >= TechData.GetMonthNeed(item))
					{
                        SoundManager.instance.PlayEF(EFFECT.SUCESS, 0f);
                    
						group.m_techdata.m_item_valid.Add(item);
						string techresearch_str = string.Format("{0}研發完成！", TechData.GetItemNameRichText(item));
						m_uisysinfo.ShowSysInfo(techresearch_str, 3);
						yield return new WaitForSeconds(3f);

						group.m_techdata.m_used_month = 0;
						group.m_techdata.m_cur_research_item = TECH_ITEM.NONE;
					}
				}
				continue;
			}
			
			if(group.m_techdata.m_cur_research_item != TECH_ITEM.NONE)
			{
				group.m_techdata.m_used_month++;
				if(group.m_techdata.m_used_month >= TechData.GetMonthNeed(group.m_techdata.m_cur_research_item))
				{
					Debug.Log(group.Master.DebugName + " finished research:" + TechData.GetItemName(group.m_techdata.m_cur_research_item));
					group.m_techdata.m_item_valid.Add(group.m_techdata.m_cur_research_item);

					group.m_techdata.m_used_month = 0;
					group.m_techdata.m_cur_research_item = TECH_ITEM.NONE;
				}				
			}
			
			if(group.m_techdata.m_cur_research_item == TECH_ITEM.NONE)
			{
				int month_gone = Datacenter.Instance.MonthGone;
				foreach(TECH_ITEM item in TechData.ItemList)
				{
					if(group.HasTech(item))
					{
						continue;
					}

					int jin_need = TechData.GetPriceNeed(item);
					TechData.NeedType type = TechData.GetNeedType(item);
					if(type == TechData.NeedType.GOLD)
					{
						if(group.m_jin >= jin_need)
						{
							Debug.Log(group.Master.DebugName + " start to research:" + TechData.GetItemName(item));
							group.m_techdata.m_cur_research_item = item;
							group.m_jin -= jin_need;
							break;
						}
					}
					else if(type == TechData.NeedType.SHENGWANG)
					{
						int shengwang_need = TechData.GetShengwangNeed(item);
						if(group.m_jin >= jin_need && group.Shengwang > shengwang_need)
						{
							Debug.Log(group.Master.DebugName + " start to research:" + TechData.GetItemName(item));
							group.m_techdata.m_item_valid.Add(item);
							group.m_jin -= jin_need;
							break;
						}
					}
				}
			}			
		}
	}

	/// <summary>
	/// Yearly step: new heroes appear, and every live player group gets a fresh market mask.
	/// </summary>
	IEnumerator OnYearIncrease ()
	{
		yield return StartCoroutine(UpdateHeroGrow());
		
		foreach(DataGroup group in Datacenter.Instance.Groups)
		{
			if(group.m_isdead)
			{
				continue;
			}

            if (group.m_isplayer)
            {
                group.m_marketmask = l1_helper.GenNewMarketMash(group);
            }
		}
	}

	/// <summary>
	/// Only groups with zero grain are affected. Difficulty sets the morale loss (2, 3 or 5) and
	/// the loyalty cap (2, 3 or 4). Each non-master hero loses 1 training, the morale loss, and a
	/// random loyalty drop below min(|like gap| / 10, cap). For example, like 80 against a master's
	/// 30 gives 5; under NORMAL's cap of 3 that means a drop of 0 to 2.
	/// </summary>
	IEnumerator UpdateGroupMonth ()
	{
		
		foreach (DataGroup group in Datacenter.Instance.Groups) {
			int shiqi_dec = 2;
			int zhong_dec_max = 2;
			if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.EASY) {
				zhong_dec_max = 2;
			} else if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL) {
				shiqi_dec = 3;
				zhong_dec_max = 3;
			} else if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.HARD) {
				shiqi_dec = 5;
				zhong_dec_max = 4;
			}
			if (group.m_liang == 0) {
				foreach (DataHero hero in group.GetDataHeros()) {
					if (hero.isMaster == false) {
						int link_dlt = Mathf.Abs (hero.m_like - hero.m_datagroup.Master.m_like) / 10;
						int zhong_dec = Random.Range (0, Mathf.Min (link_dlt, zhong_dec_max));
						hero.m_zhong = Mathf.Clamp (hero.m_zhong - zhong_dec, 0, DataHero.ZhongMax);
						
						hero.m_xunlian = Mathf.Clamp (hero.m_xunlian - 1, 0, DataHero.XunlianMax);
						hero.m_shiqi = Mathf.Clamp (hero.m_shiqi - shiqi_dec, 0, DataHero.ShiqiMax);
					}
				}
			}	
		}
		yield break;
	}
	
	/// <summary>
	/// Runs only for a player group with an adviser. City risk is updated first, then each helper's
	/// advice is collected when not null. An adviser with Zhi above 95 keeps two random pieces of
	/// advice, any other adviser keeps one, and each is shown in turn, waiting for a click.
	/// </summary>
	IEnumerator PlayerCanmouAdviseType1(DataGroup group)
	{
		if(group.m_isplayer == false) yield break;
		
		if(group.Canmou == null) yield break;
		
		foreach(DataCity city in group.GetCities())
		{
			l1_helper.UpdateRisk(city);
		}
		
		List<string[]> adv= new List<string[]>();
		
		string[] bingliang_short = l1_helper.PlayerCanmouBingliangShort(group);
		if(bingliang_short != null) adv.Add(bingliang_short);
		
		string[] my_hero_zhong_low = l1_helper.PlayerCanmouMyHeroZhongLow(group);
		if(my_hero_zhong_low != null) adv.Add (my_hero_zhong_low);
		
		string[] dengyong_hero = l1_helper.PlayerCanmouDengyongAdv(group);
		if(dengyong_hero != null) adv.Add(dengyong_hero);
		
		string[] jiemeng_adv = l1_helper.PlayerCanmouJiemengAdv(group);
		if(jiemeng_adv != null) adv.Add(jiemeng_adv);
		
		string[] attack_adv = l1_helper.PlayerCanmouAttackAdv(group);
		if(attack_adv != null) adv.Add(attack_adv);
		
		string[] xianren_adv = l1_helper.PlayerCanmouXianrenAdv(group);
		if(xianren_adv != null) adv.Add(xianren_adv);
		
		string[] item_adv = l1_helper.PlayerCanmouItemAdv(group);
		if(item_adv != null) adv.Add(item_adv);
		
		if(adv.Count == 0)
		{
			yield break;
		}
		
		if(group.Canmou.Zhi > 95)
		{
			while(adv.Count > 2)
			{
				adv.RemoveAt(Random.Range(0, adv.Count));
			}
		}
		else
		{
			// choice one
			while(adv.Count > 1)
			{
				adv.RemoveAt(Random.Range(0, adv.Count));
			}
		}
		
		foreach(string[] astr in adv)
		{
			// Only the first string of each advice array is shown.
			m_talkbox.Show(group.Canmou.m_id, astr[0], 0f, true);
			while(m_talkbox.Clicked == false){yield return 1;}
			yield return new WaitForSeconds(0.5f);
		}
		
	}
	
	/// <summary>
	/// Tells a player group with an adviser that the market is open this month, waiting for a
	/// click.
	/// </summary>
	IEnumerator PlayerCanmouAdviseType2(DataGroup group)
	{
		if(group.m_isplayer == false) yield break;
		
		if(group.Canmou == null) yield break;
		
		if(l1_helper.CanMarket(group))
		{
			m_talkbox.Show(group.Canmou.m_id, "本月可以交易", 0f, true);
			while(m_talkbox.Clicked == false){yield return 1;}
			yield return new WaitForSeconds(0.5f);
		}
	}
		
	/// <summary>
	/// A click always scrolls to the city; it selects the city and moves the shake highlight only
	/// while no command is in progress.
	/// </summary>
	private	void OnCityClicked (int cityid)
	{
		m_l1_map.ScrollingToCity (cityid);
		
		if (m_l1_cmd.InCmd == false) {
			SoundManager.instance.PlayEF (EFFECT.BTN, 0f);
			if (m_lastcity != null) {
				m_l1_map.SetCityShake (m_lastcity.m_id, false);
			}
			m_lastcity = Datacenter.Instance.GetDataCity(cityid);
			m_l1_cityinfo.Show (m_lastcity);
			m_l1_map.SetCityShake (m_lastcity.m_id, true);
		}
	}
	
	/// <summary>
	/// Clears the selection and menus unless a command is in progress; m_lastcity keeps its value.
	/// </summary>
	private void OnMapClicked ()
	{
		if (m_l1_cmd.InCmd == false) {
			if (m_lastcity != null) {
				m_l1_map.SetCityShake (m_lastcity.m_id, false);
			}
			m_l1_cityinfo.Show (null);
			m_dynmenu.Close ();
		}
	}

	/// <summary>
	/// Hides every transient panel. The confirm callbacks are cleared so the handlers of an earlier
	/// dialog cannot fire when it is reused.
	/// </summary>
	public void CloseDynUI ()
	{
		m_l1_cityinfo.Show (null);
		
		if (m_lastcity != null) {
			m_l1_map.SetCityShake (m_lastcity.m_id, false);
		}
		m_l1_heroinfo.Close ();
		m_ui_confirm.Close ();
        m_ui_confirm.OnBtnBackClicked = null;
        m_ui_confirm.OnBtnOkClicked = null;
		m_ui_msgbox.Close ();
		m_yesno.Close ();
		m_ui_calc.Close ();
		m_dynmenu.Close ();
		m_tips.SetText (string.Empty);
		m_talkbox.Close ();
		m_proczhanfu.Close ();
		m_prebattle.Close ();
		m_uidengyong.Close();
		m_uilistv2.Close();
		m_uievent.Close();
		
		m_ui_l1_cmd.gameObject.SetActive(false);
		m_uiseson.Close();
		m_uidev.Close();
		m_uijiemeng.Close();
		m_uizhenxing.Close();
		m_uimaimai.Close();
		m_uisetting.Close();
		m_uiitemctrl.Close();
		m_uiitem.Close();
		m_uipersonal.Close();
	}
	
	/// <summary>
	/// Resets the UI and points the map's click callbacks back at this component's selection
	/// handlers before showing the command bar.
	/// </summary>
	public void CmdIdle ()
	{
		
		CloseDynUI ();
		
		m_l1_map.OnCityClicked = this.OnCityClicked;
		m_l1_map.OnMapClicked = this.OnMapClicked;
		
		m_ui_l1_cmd.SetActive(true);
		m_tips.SetText ("請下達指令");
	}
	
	private void MoveCamToHero (int heroid)
	{
		DataHero hero = Datacenter.Instance.GetDataHero (heroid);
		if (hero == null) return;
		m_l1_map.ScrollingToCity (hero.m_city);
	}
	
	private void MoveCamToCity (int cityid)
	{
		m_l1_map.ScrollingToCity (cityid);
	}
	
	/// <summary>
	/// The group's master must exist, since its id is read without a null check.
	/// </summary>
	private void MoveCamToGroup (int groupid)
	{
		DataHero master = Datacenter.Instance.GetMasterByGroup (groupid);
		MoveCamToHero (master.m_id);
	}
	
	/// <summary>
	/// Rebuilds Datacenter's meta data, refreshes the info panel for the current group, then
	/// colours each city. Unowned cities are white with no name; owned cities get the group colour,
	/// the first character of the master's name and their soldier count.
	/// </summary>
	public void UpdateMetaGroup ()
	{
		Datacenter.Instance.UpdateMetaGroup ();
		
		
		if (m_mygroup != null) {
			m_ui_info.SetGroupInfo (Datacenter.Instance.m_metagroup [m_mygroup.m_id]);
		}
		
		foreach (DataCity data in Datacenter.Instance.GetCityByFilter(null)) {
			if (data.m_group == null) {
				m_l1_map.SetCityColor (data.m_id, Color.white);
				m_l1_map.SetCityMastername(data.m_id, string.Empty);
			} else {
				m_l1_map.SetCityColor (data.m_id, data.m_group.m_color32);
				// Substring(0, 1) needs a non-empty master name.
				m_l1_map.SetCityMastername(data.m_id, data.m_group.m_master.m_name_t.Substring(0, 1));
				m_l1_map.SetCityShibing(data.m_id, data.GetShibing(true));				
			}	
		}
	}
	
	/// <summary>
	/// Months 1–3, 4–6, 7–9 and 10–12 map to spring, summer, autumn and winter for both the map and
	/// the music; a month outside 1–12 changes nothing.
	/// </summary>
	private void UpdateBGBySeason ()
	{
		int month = Datacenter.Instance.Month;
		if (month >= 1 && month <= 3) {
			//spring
			m_l1_map.SetMapSeason (SEASON.SPRING);
			SoundManager.instance.PlayBG (BGM.SPRING);
		} else if (month >= 4 && month <= 6) {
			// summer
			m_l1_map.SetMapSeason (SEASON.SUMMER);
			SoundManager.instance.PlayBG (BGM.SUMMER);
		} else if (month >= 7 && month <= 9) {
			//autum
			m_l1_map.SetMapSeason (SEASON.AUTURM);
			SoundManager.instance.PlayBG (BGM.AUTURM);
		} else if (month >= 10 && month <= 12) {
			// winter
			m_l1_map.SetMapSeason (SEASON.WINTER);
			SoundManager.instance.PlayBG (BGM.WINTER);
		}
	}
	
	/// <summary>
	/// Each city caches its normalized map position from the map view.
	/// </summary>
	private void UpdateCityVposNormalize ()
	{
		List<DataCity> citylist = Datacenter.Instance.GetCityByFilter (null);
		foreach (DataCity city in citylist) {
			city.m_vpos_normalize = m_l1_map.GetCityVposNormalize (city.m_id);	
		}
	}
	
	private void Log (object t)
	{
		if (m_log) {
			Debug.Log (t);
		}
	}
	
	/// <summary>
	/// Starting the Datacenter coroutine through this component ties it to SendEvent's
	/// StopAllCoroutines.
	/// </summary>
	public IEnumerator AddExp(DataHero hero, int add)
	{
		yield return StartCoroutine(Datacenter.Instance.AddExp(hero, add, m_uisysinfo));
	}
	
	public void AddYongming(DataHero hero, int add)
	{
		Datacenter.Instance.AddYongming (hero, add);
	}
	
	/// <summary>
	/// Announces an alliance made or broken and waits for the message box to be clicked.
	/// </summary>
	public IEnumerator ShowJiemeng(DataGroup a, DataGroup b, bool active)
	{
		string jiemeng_str = string.Empty;
		if(active)
		{
			jiemeng_str = string.Format("{0}軍與{1}軍結盟了", a.Master.ToColorStr(true), b.Master.ToColorStr(true));
		}
		else
		{
			jiemeng_str = string.Format("{0}軍與{1}軍解除了盟約", a.Master.ToColorStr(true), b.Master.ToColorStr(true));
		}
		
		m_ui_msgbox.Show(jiemeng_str);
		while(m_ui_msgbox.Clicked == false){yield return 1;}
	}
	
	/// <summary>
	/// Announces a change in relations as a two-second banner.
	/// </summary>
	public IEnumerator ShowRelationChange(DataGroup a, DataGroup b, bool increase)
	{
		string relation_str = string.Empty;
		if(increase)
		{
			relation_str = string.Format("{0}軍與{1}軍的友好度提高了", a.Master.ToColorStr(true), b.Master.ToColorStr(true));
		}
		else
		{
			relation_str = string.Format("{0}軍與{1}軍的關系惡化了", a.Master.ToColorStr(true), b.Master.ToColorStr(true));
		}
		m_uisysinfo.ShowSysInfo(relation_str, 2);
		yield return new WaitForSeconds(2f);
	}
	
	/// <summary>
	/// Counts as a win when every live group has the same id as the first live one. It then shows
	/// the victory event and message, waits for a click, and loads the start scene.
	/// </summary>
	private IEnumerator CheckWin ()
	{
		bool win = true;
		DataGroup livegroup = null;
		foreach (DataGroup group in Datacenter.Instance.Groups) {
			if (group.m_isdead == false) {
				if (livegroup == null) {
					livegroup = group;
				}
				if (group.m_id != livegroup.m_id) {
					win = false;
				}
			}
		}
		
		if (win) {
			m_uievent.Show(EVENT_ID.PLAYER_WIN);
			string[] win_str = new string[]{
				string.Format("{0}大人擊敗了各路諸侯,于{1}年{2}月完成了統一大業!\n辛苦了！", livegroup.m_master.ToColorStr(true), Datacenter.Instance.Year, Datacenter.Instance.Month),
				"作者：示例作者 2016 \n author@example.com",
			};
			m_ui_msgbox.Show(win_str);

			while(m_ui_msgbox.Clicked == false)
			{
				yield return 1;
			}
			
			Misc.LoadScene("startscene", SceneTransStyle.FADE);
		}
	}
	
	/// <summary>
	/// Game over when no live player group remains: shows the message, waits for a click, then
	/// loads the start scene.
	/// </summary>
	private IEnumerator CheckDead() {
		bool dead = true;
		foreach (DataGroup group in Datacenter.Instance.Groups) {
			if (group.m_isplayer && group.m_isdead == false) {
				dead = false;
			}
		}
		
		if (dead) {
			string lose_str = "遊戲結束...";
			m_ui_msgbox.Show(lose_str);
			while(m_ui_msgbox.Clicked == false) {
				yield return 1;
			}
			Misc.LoadScene("startscene", SceneTransStyle.FADE);
		}
	}

    /// <summary>
    /// Adds every hero in the city not already in the losers' list as a captured army, so defenders
    /// who never fought become prisoners after an attacker win.
    /// </summary>
    private void CollectNoWarZhanfu(DataCity destcity, List<DataArmy> lose_grouplist)
    {
        foreach (DataHero hero in destcity.GetHeroByFilter(null))
        {
            bool isinlist = false;

            foreach (DataArmy army in lose_grouplist)
            {
                if (army.m_hero.m_id == hero.m_id)
                {
                    isinlist = true;
                    break;
                }
            }

            if (!isinlist)
            {
                DataArmy noisinlistarmy = new DataArmy(hero);
                noisinlistarmy.m_underarrest = true;

                lose_grouplist.Add(noisinlistarmy);
            }
        }
    }

    /// <summary>
    /// Carries battle results through ProcDead, ProcZhanfu, OnAttackWin and the succession steps of
    /// ProcBattleResult. The constructor creates the two working lists; the army lists come from
    /// the battle.
    /// </summary>
    public class ProcBattleData
    {
        public DataCity CurCity;
        public DataGroup WinGroup;
        public DataGroup LoseGroup;
        public DataHero MasterLose;
        public DataHero MasterWin;
        public DataHero DeadMasterLose;
        public DataHero DeadMasterWin;
        /// <summary>
        /// Cities that may need a new governor, added once each through RecoreNeedTaishou and
        /// handled at the end of ProcBattleResult.
        /// </summary>
        public List<DataCity> NeedSelectTaishou;
        public List<DataArmy> WinGroupList;
        public List<DataArmy> LoseGroupList;
        /// <summary>
        /// Captured heroes who defected; they join the winner at CurCity after occupation.
        /// </summary>
        public List<DataArmy> JoinList;

        public ProcBattleData()
        {
            CurCity = null;
            WinGroup = null;
            LoseGroup = null;
            DeadMasterWin = null;
            DeadMasterLose = null;
            LoseGroupList = null;

            NeedSelectTaishou = new List<DataCity>();
            JoinList = new List<DataArmy>();
        }
    }

    /// <summary>
    /// Decides every captured loser, with a captured master moved to the front so his fate is
    /// settled first. The winner's choice comes from the player UI or, outside test mode, from the
    /// AI. KILL removes the hero, notes a dead master and any governor post, and calls HeroDead.
    /// JOIN removes the hero, frees him from his group and queues him for joining. Any other
    /// outcome releases the hero, who stays in the list with lower loyalty.
    /// </summary>
    private IEnumerator ProcZhanfu(ProcBattleData pbd)
    {
        foreach (DataArmy tmp_army in pbd.LoseGroupList)
        {
            if (tmp_army.m_underarrest && tmp_army.m_hero.isMaster)
            {
                // Changing the list inside foreach is safe only because the break right after ends
                // the enumeration.
                pbd.LoseGroupList.Remove(tmp_army);
                pbd.LoseGroupList.Insert(0, tmp_army);
                break;
            }
        }

        for (int i = 0; i < pbd.LoseGroupList.Count; ++i)
        {
            DataArmy army = pbd.LoseGroupList[i];
            if (true == army.m_underarrest)
            {
                //投降
                if (true == pbd.WinGroup.m_isplayer)
                    yield return StartCoroutine(m_l1_cmd.PlayerProcZhanfu(pbd.WinGroup, army));
                else if (false == l1_test.TestMode)
                    m_ai.AIProcZhanfu(pbd.WinGroup, pbd.CurCity, army);

                if (army.m_zhanfustate == ZHANFU_STATE.KILL)
                {
                    m_uisysinfo.ShowSysInfo(string.Format("{0}被處斬", army.m_hero.ToColorStr(false)), 3);
                    yield return new WaitForSeconds(3f);

                    if (army.m_hero.isMaster)
                    {
                        if (pbd.DeadMasterLose != null)
                        {
                            Debug.LogError("multip master");
                        }

                        pbd.DeadMasterLose = army.m_hero;
                    }

                    // Stepping i back after RemoveAt keeps the next army from being skipped.
                    pbd.LoseGroupList.RemoveAt(i);
                    i--;

                    if (army.m_hero.m_taishou)
                    {
                        RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                    }

                    Datacenter.Instance.HeroDead(army.m_hero);
                }
                else if (army.m_zhanfustate == ZHANFU_STATE.JOIN)
                {
                    m_uisysinfo.ShowSysInfo(string.Format("{0}投奔了{1}軍", army.m_hero.ToColorStr(false), pbd.MasterWin.ToColorStr(false)), 3);
                    yield return new WaitForSeconds(3f);
                    if (army.m_hero.m_taishou)
                    {
                        RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                    }
                    pbd.LoseGroupList.RemoveAt(i);
                    i--;

                    Datacenter.Instance.HeroLeave(army.m_hero, true);
                    pbd.JoinList.Add(army);
                }
                else
                {
                    m_uisysinfo.ShowSysInfo(string.Format("{0}被釋放", army.m_hero.ToColorStr(false)), 2);
                    yield return new WaitForSeconds(1.5f);

                    army.m_underarrest = false;
                    Datacenter.Instance.ZhongDecCommon(army.m_hero);
                }
            }
        }
    }

    /// <summary>
    /// Strips the defended city of owner and governor. Losers still in it retreat to a linked city
    /// that the loser owns or that is unowned: a player chooses from a list, while the AI prefers
    /// its own city and then an empty one. If there is no such city they go home. The winner's
    /// armies then move in: a player picks which ones, the AI moves all of them.
    /// </summary>
    private IEnumerator OnAttackWin(ProcBattleData pbd)
    {
        pbd.CurCity.Taishou = null;
        pbd.CurCity.m_group = null;
        pbd.CurCity.m_groupid = 0;

        string cityoccuptstr = string.Format("{0}被{1}軍佔領", pbd.CurCity.ToColorStr(), pbd.MasterWin.ToColorStr(false));
        m_uisysinfo.ShowSysInfo(cityoccuptstr, 2);
        yield return new WaitForSeconds(2f);

        bool needselect_fallback = false;
        // Retreat is needed only if some losing hero is still in the city; those whose city is
        // elsewhere just go back.
        foreach (DataArmy losearmy in pbd.LoseGroupList)
        {
            if (losearmy.m_hero.m_city == pbd.CurCity.m_id)
            {
                needselect_fallback = true;
            }
        }

        DataCity FallbackCity = null;
        if (needselect_fallback)
        {
            List<DataCity> neighborcitys = pbd.CurCity.GetCityLinkByFilter(
                            new DataCity.CityLinkFilter(delegate(DataCity city)
                            {
                                if (city.m_groupid == 0 || city.m_groupid == pbd.LoseGroup.m_id)
                                {
                                    return true;
                                }
                                return false;
                            }));

            if (pbd.LoseGroup.m_isplayer)
            {
                if (neighborcitys.Count > 0)
                {
                    m_ui_msgbox.Show("請選擇撤離到哪裏?");
                    while (m_ui_msgbox.Clicked == false) yield return 1;

                    listv2_celllist cellcitylist = listv2_celllist.FromCitylist(neighborcitys);

                    m_uilistv2.Show(cellcitylist, 1, 1, true);

                    while (m_uilistv2.YesClicked == false) yield return 1;

                    // LastClicked indexes neighborcitys because the list was built from it in the
                    // same order.
                    FallbackCity = neighborcitys[m_uilistv2.LastClicked];
                }
            }
            else
            {
                foreach (DataCity city in neighborcitys)
                {
                    if (FallbackCity == null && city.m_groupid == pbd.LoseGroup.m_id)
                    {
                        FallbackCity = city;
                        break;
                    }
                }

                if (FallbackCity == null)
                {
                    foreach (DataCity city in neighborcitys)
                    {
                        if (city.m_groupid == 0)
                        {
                            FallbackCity = city;
                            break;
                        }
                    }
                }
            }
        }

        foreach (DataArmy losearmy in pbd.LoseGroupList)
        {
            if (losearmy.m_hero.m_city == pbd.CurCity.m_id)
            {
                if (FallbackCity != null)
                {
                    Datacenter.Instance.HeroMove(losearmy.m_hero, FallbackCity);
                    Debug.Log(losearmy.m_hero.m_name_t + "hero joined " + FallbackCity.m_name);

                    string chetuistr = string.Format("{0}撤退到{1}", losearmy.m_hero.ToColorStr(false), FallbackCity.ToColorStr());
                    m_uisysinfo.ShowSysInfo(chetuistr, 1);
                    yield return new WaitForSeconds(1f);
                }
                else
                {
                    Datacenter.Instance.HeroGoHome(losearmy.m_hero);
                    Debug.Log(losearmy.m_hero.m_name_t + "hero xiaye : " + losearmy.m_hero.DebugName);

                    string xiayestr = string.Format("{0}下野", losearmy.m_hero.ToColorStr(false));
                    m_uisysinfo.ShowSysInfo(xiayestr, 1);
                    yield return new WaitForSeconds(1f);
                }
            }
            else
            {
                Debug.Log(losearmy.m_hero.m_name_t + "hero backto " + losearmy.m_hero.m_datacity.m_name);
            }
        }

        yield return 1;

		// A loser left with no cities is marked dead and destroyed here, before the winner moves
		// in.
		if(pbd.LoseGroup.GetCities().Count == 0)
		{
            pbd.LoseGroup.m_isdead = true;
			yield return StartCoroutine (GroupDead (pbd.LoseGroup, pbd.MasterLose));
		}

        // The fallback city receives arriving heroes, so its governor is rechecked.
        if (FallbackCity != null)
        {
            RecoreNeedTaishou(pbd, FallbackCity);
        }

        if (pbd.WinGroup.m_isplayer)
        {
            string select_stay_str = string.Format("請選擇要駐紮在{0}軍隊", pbd.CurCity.ToColorStr());
            m_ui_msgbox.Show(select_stay_str);
            while (m_ui_msgbox.Clicked == false)
            {
                yield return 1;
            }

            m_tips.SetText(select_stay_str);
            List<DataHero> select_stay = new List<DataHero>();
            foreach (DataArmy army in pbd.WinGroupList)
            {
                select_stay.Add(army.m_hero);
            }

            // city multup select herolist
            m_uilistv2.Show(listv2_celllist.FromHerolist(select_stay), 1, select_stay.Count, true);

            while (m_uilistv2.YesClicked == false)
            {
                yield return 1;
            }

            if (m_uilistv2.NoClicked)
            {
                // do nothing
            }
            else if (m_uilistv2.YesClicked)
            {
                List<int> selectedcell = m_uilistv2.SelectedCell;
                foreach (int herostayidx in selectedcell)
                {
                    // A hero who leaves the city he governs leaves that post open, so his old city
                    // is recorded.
                    if (true == select_stay[herostayidx].m_taishou)
                    {
                        RecoreNeedTaishou(pbd, select_stay[herostayidx].m_datacity);
                    }

                    Datacenter.Instance.HeroMove(select_stay[herostayidx], pbd.CurCity);
                }
            }
        }
        else
        {
            foreach (DataArmy army in pbd.WinGroupList)
            {
                if (true == army.m_hero.m_taishou)
                {
                    RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                }

                Datacenter.Instance.HeroMove(army.m_hero, pbd.CurCity);
            }
        }

        // The occupied city always goes on the governor list.
        RecoreNeedTaishou(pbd, pbd.CurCity);
    }

    /// <summary>
    /// Keeps NeedSelectTaishou free of duplicates, so each city is handled once.
    /// </summary>
    private void RecoreNeedTaishou(ProcBattleData pbd, DataCity city)
    {
        if (false == pbd.NeedSelectTaishou.Contains(city))
        {
            pbd.NeedSelectTaishou.Add(city);
        }
    }

    /// <summary>
    /// procdead修改种族那边的列表，因为本身有循环
    /// 所有还是放在外面比较好
    /// </summary>
    private IEnumerator ProcDead(ProcBattleData pbd)
    {
        // Removes dead winners, noting a dead master and any city whose master or governor died,
        // then calls HeroDead. i steps back after each removal.
        for (int i = 0; i < pbd.WinGroupList.Count; ++i)
        {
            DataArmy army = pbd.WinGroupList[i];
            if (HEROSTATE.DEAD == army.m_hero.m_state)
            {
                if (army.m_hero.isMaster)
                {
                    RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                    pbd.DeadMasterWin = army.m_hero;
                }
                else if (army.m_hero.m_taishou)
                {
                    RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                }

                pbd.WinGroupList.RemoveAt(i);
                --i;

                Datacenter.Instance.HeroDead(army.m_hero);
            }
        }

        yield return 1;

        // The same pass for the losing side, one frame later, recording DeadMasterLose.
        for (int i = 0; i < pbd.LoseGroupList.Count; ++i)
        {
            DataArmy army = pbd.LoseGroupList[i];
			if (HEROSTATE.DEAD == army.m_hero.m_state)
            {
                if (army.m_hero.isMaster)
                {
                    RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                    pbd.DeadMasterLose = army.m_hero;
                }
                else if (army.m_hero.m_taishou)
                {
                    RecoreNeedTaishou(pbd, army.m_hero.m_datacity);
                }

                pbd.LoseGroupList.RemoveAt(i);
                --i;

                Datacenter.Instance.HeroDead(army.m_hero);
            }
        }
    }

    /// <summary>
    /// Resolves the stored battle. Side a wins when battle.m_win is true. The steps run in order:
    /// post-battle restores, banner, deaths, prisoners, occupation or retreat, defector joins,
    /// succession for any group left without a master, governors, then reputation and map refresh.
    /// Each step depends on the lists left by the previous one.
    /// </summary>
    public IEnumerator ProcBattleResult()
    {
        DataBattle battle = Datacenter.Instance.m_battle;
        ProcBattleData pbd = new ProcBattleData();
        pbd.CurCity = battle.m_defend_city;
        DataGroup groupa = Datacenter.Instance.GetDataGroup(battle.m_groupida);
        DataGroup groupb = Datacenter.Instance.GetDataGroup(battle.m_groupidb);

        if (true == battle.m_win)
        {
            pbd.WinGroup = groupa;
            pbd.WinGroupList = battle.m_groupa;
            pbd.LoseGroup = groupb;
            pbd.LoseGroupList = battle.m_groupb;
        }
        else
        {
            pbd.WinGroup = groupb;
            pbd.WinGroupList = battle.m_groupb;
            pbd.LoseGroup = groupa;
            pbd.LoseGroupList = battle.m_groupa;
        }

        pbd.MasterWin = pbd.WinGroup.m_master;
        pbd.MasterLose = pbd.LoseGroup.m_master;
        
        // Soldiers and resources are restored and city development cut before any hero is removed.
        l1_helper.OnBattleEndRestoreShangbing(battle);
        l1_helper.OnBattleEndRestoreResource(battle);
        l1_helper.OnBattleEndReduceCityDev(battle);

        if (battle.m_win)
        {
            string cityoccuptstr = string.Format("{0}軍勝利", groupa.m_master.ToColorStr(false));
            m_uisysinfo.ShowSysInfo(cityoccuptstr, 2);
            yield return new WaitForSeconds(2f);
        }
        else
        {
            string cityoccuptstr = string.Format("{0}軍敗北", groupa.m_master.ToColorStr(false));
            m_uisysinfo.ShowSysInfo(cityoccuptstr, 2);
            yield return new WaitForSeconds(2f);
        }

        yield return StartCoroutine(ProcDead(pbd));

		// calc capture in win vs empty city
		if(battle.m_win)
		{
	        // Only when side a won: defenders who did not fight are added as prisoners before
	        // their fates are decided.
	        CollectNoWarZhanfu(pbd.CurCity, pbd.LoseGroupList);
		}

        yield return StartCoroutine(ProcZhanfu(pbd));

        // occpy or just retreat
        if (battle.m_win)
        {
            yield return StartCoroutine(OnAttackWin(pbd));
        }
        else
        {
            // When side a lost, surviving free losers only get a retreat message naming their own
            // city; nobody is moved here.
            foreach (DataArmy losearmy in pbd.LoseGroupList)
            {
                if (false == losearmy.m_underarrest && losearmy.m_hero.m_state != HEROSTATE.DEAD)
                {
                    string chetuistr = string.Format("{0}撤退到{1}", losearmy.m_hero.ToColorStr(false), losearmy.m_hero.m_datacity.ToColorStr());
                    m_uisysinfo.ShowSysInfo(chetuistr, 1);
                    yield return new WaitForSeconds(1f);
                }
            }
        }

        /// there no dengyong cause that logic is too complaint
        foreach (DataArmy join_hero in pbd.JoinList)
        {
            Datacenter.Instance.HeroJoin(join_hero.m_hero, pbd.CurCity);
        }

		// A loser that still exists but lost its master either gets a successor or, with no heroes
		// left, is destroyed.
		if(false == pbd.LoseGroup.m_isdead && pbd.LoseGroup.m_master == null)
		{
			if(pbd.LoseGroup.GetDataHeros().Count > 0)
			{
				yield return StartCoroutine(SelectMaster(pbd.LoseGroup, pbd.MasterLose));
				Datacenter.Instance.RefreshZhongByNewMaster(pbd.LoseGroup);
			}
			else
			{
				yield return StartCoroutine(GroupDead(pbd.LoseGroup, pbd.MasterLose));
				pbd.LoseGroup = null;
			}
		}
		if(pbd.WinGroup.m_master == null)
		{
			if(pbd.WinGroup.GetDataHeros().Count > 0)
			{
				yield return StartCoroutine(SelectMaster(pbd.WinGroup, pbd.MasterWin));
				Datacenter.Instance.RefreshZhongByNewMaster(pbd.WinGroup);
			}
			else
			{
				yield return StartCoroutine(GroupDead(pbd.WinGroup, pbd.MasterWin));
				pbd.WinGroup = null;
			}
		}

        // Only recorded cities still lacking a governor are filled, since succession may already
        // have assigned some.
        if (pbd.NeedSelectTaishou.Count > 0)
        {
            foreach (DataCity city in pbd.NeedSelectTaishou)
            {
                if (city.Taishou == null)
                {
                    yield return StartCoroutine(SelectTaishou(city));
                }
            }
        }

        Datacenter.Instance.CalcAllShengwang();
        UpdateMetaGroup();
        
        yield return 1;
    }

    /// <summary>
    /// take occcupy empty city for example
    /// </summary>
	public IEnumerator ProcBattleOccputEmpty(DataGroup attacker, DataCity destcity, List<DataArmy> armylist)
	{
		// Each army moves into the empty city; cities left by governors plus the destination are
		// collected, and each gets a governor from the player UI or the AI.
		List<DataCity> needselectaishou = new List<DataCity>();
		
		foreach (DataArmy army in armylist)
		{
			if(army.m_hero.m_taishou)
			{
				needselectaishou.Add(army.m_hero.m_datacity);
			}
			Datacenter.Instance.HeroMove(army.m_hero, destcity);
		}
		needselectaishou.Add(destcity);
		
		string warstr = string.Format("{0}軍佔領了{1}", attacker.m_master.ToColorStr(false), destcity.ToColorStr());
		m_uisysinfo.ShowSysInfo(warstr, 2);
		yield return new WaitForSeconds(2f);		
		
		
		foreach(DataCity needtaishoucity in needselectaishou)
		{
			if(attacker.m_isplayer)
			{
				yield return StartCoroutine(SelectTaishou(needtaishoucity));
			}
			else
			{
				m_ai.AISelectNewTaishou(needtaishoucity);
			}
		}
	}
	
	/// <summary>
	/// Expects the group's master id to already be -1. A player group chooses the successor through
	/// l1_cmd, then fills every city without a governor. An AI group picks one, announces it, and
	/// re-picks governors for every city. If the AI picks no one, nothing more happens here.
	/// </summary>
	private IEnumerator SelectMaster(DataGroup group, DataHero lastMaster)
	{
		if(group.m_masterid != -1)
		{
			Debug.LogError("group.m_masterid must be -1");
		}
		
		if(group.m_isplayer)
		{
			yield return StartCoroutine(m_l1_cmd.PlayerSelectNewMaster(group));
			
			foreach(DataCity city in group.GetCities())
			{
				if(city.Taishou == null)
				{
					yield return StartCoroutine(SelectTaishou(city));
				}
			}
		}
		else
		{
			m_ai.AISelectNewMaster(group, lastMaster);
			if(group.m_master != null)
			{				
				string newzhunjustr = string.Format("{0}繼承了君主的位置", group.m_master.ToColorStr(false));
				m_uisysinfo.ShowSysInfo(newzhunjustr, 3);
				yield return new WaitForSeconds(3f);

				foreach(DataCity city in group.GetCities())
				{
					m_ai.AISelectNewTaishou(city);
				}
			}
		}
	}
	
	/// <summary>
	/// Choice order: no heroes leaves the post empty; a single hero takes it; the master takes it
	/// if present; otherwise a player group is prompted and chooses through l1_cmd, and any other
	/// group uses the AI.
	/// </summary>
	public IEnumerator SelectTaishou(DataCity needtaishoucity)
	{
		if (needtaishoucity.m_herolist.Keys.Count == 0) {
			Debug.Log (needtaishoucity.m_name + " empty:");
		} else if (needtaishoucity.m_herolist.Keys.Count == 1) {
			// auto select taishou as the only one
			needtaishoucity.Taishou = needtaishoucity.GetHeroByFilter (null) [0];
			Debug.Log (needtaishoucity.m_name + " auto select taishou:" + needtaishoucity.GetHeroByFilter (null) [0].m_name_t);
		} else if (needtaishoucity.m_herolist.ContainsKey (needtaishoucity.m_group.m_master.m_id)) {
			// auto select taishou as master
			needtaishoucity.Taishou = needtaishoucity.m_group.Master;
			Debug.Log (needtaishoucity.m_name + " auto select taishou:" + needtaishoucity.m_group.m_master.m_id);
		} else if (needtaishoucity.m_group != null && needtaishoucity.m_group.m_isplayer) {
			// select new taishou return value, wait for ui select confirm
			string select_taishou_str = string.Format("請任命{0}的太守", needtaishoucity.ToColorStr());
            
			m_tips.SetText (select_taishou_str);
			m_ui_msgbox.Show (select_taishou_str);
			while (m_ui_msgbox.Clicked == false) {
				yield return 1;
			}
			yield return StartCoroutine (m_l1_cmd.RenmingTaishouInternalCoroutine (needtaishoucity, true));
		} else {
			m_ai.AISelectNewTaishou (needtaishoucity);
		}
	}
	
	private IEnumerator GroupDead (DataGroup groupdead, DataHero dead_master)
	{
		// The meta entry is removed before the event, so later lookups of this group in
		// m_metagroup miss.
		Datacenter.Instance.m_metagroup.Remove (groupdead.m_id);
		
		string groupdeadstr = string.Format("{0}勢力滅亡...", dead_master.ToColorStr(false));
		yield return StartCoroutine (m_uievent.Show(EVENT_ID.GROUP_DEAD, groupdeadstr));
		// Heroes still serving it (a ruler who died with no one to succeed him) go free in their
		// cities, which become empty, before the group itself is removed.
		foreach (DataHero hero in groupdead.GetDataHeros ()) {
			Datacenter.Instance.HeroGoHome (hero);
		}
		Datacenter.Instance.GroupDead (groupdead);

		// Every group's destruction ends with the player game-over check.
		yield return StartCoroutine (CheckDead ());
	}
	
	/// <summary>
	/// Destroys every non-player group one by one through GroupDead, including the events and the
	/// game-over check.
	/// </summary>
	public void Test_AllGroupDead ()
	{
		StartCoroutine (Test_allgroupdead_con ());
	}
	
	private IEnumerator Test_allgroupdead_con ()
	{
		List<DataGroup> groups = Datacenter.Instance.Groups;
		foreach (DataGroup g in groups) {
			if (g.m_isplayer == false) {
				yield return StartCoroutine (GroupDead (g, g.Master));
			}
		}
	}
}
