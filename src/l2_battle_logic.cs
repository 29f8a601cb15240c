/*
 * Runs one siege battle scene: it loads the battle from Datacenter, spawns a view for each army,
 * places them on the map and then loops through turns and days until an end condition loads the
 * "l1map" scene. Control moves through coroutines: Init, then ShowArmyInField with placement, then
 * a turn that goes either to WaitingPlayerOrder, which hooks clicks into menus and commands, or to
 * l2_ai.AITurn. Every finished player command ends in CmdEnd, which starts CheckAndUpdateTurn
 * again. State shared across all steps includes m_army keyed by hero id, the four side lists,
 * m_curgroup with m_turn_que, and m_cmd. Most waits poll flags on UI components such as Clicked,
 * Completed and OnGridClicked. StopAllCoroutines is used to drop the previous flow whenever a new
 * turn begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class l2_battle_logic : MonoBehaviour
{
	/// <summary>
	/// Filter used by GetArmyInRange; sides are compared through isAttacker. ALIAS keeps armies on
	/// the source's side, ENEMY keeps armies on the other side, and ALL keeps both.
	/// </summary>
	private enum ARMY_FILTER
	{
		ALIAS = 0,
		ENEMY = 1,
		ALL = 2
	}

	/// <summary>
	/// Action signature for OnCmdWithAttackTarget and OnCmdWithRangeTarget when the action needs
	/// only the acting army and reads its targets from that army's cached lists.
	/// </summary>
	private delegate IEnumerator func_source(l2_ui_army a);

	/// <summary>
	/// Action signature for commands that resolve a clicked grid to a single target army.
	/// </summary>
	private delegate IEnumerator func_source_dest(l2_ui_army a, l2_ui_army b);

	/// <summary>
	/// Action signature for commands that act on a clicked grid whether or not an army stands
	/// there, as DoHuoji does.
	/// </summary>
	private delegate IEnumerator func_source_xy(l2_ui_army a, GRIDXY xy);

	/// <summary>
	/// Set by SetAttackerBase only when the attacking group is the player. While it stays Invalid,
	/// CheckAndUpdateTurn skips the check for a defender standing on the base.
	/// </summary>
	public GRIDXY m_attackerbase_pos = GRIDXY.Invalid;

	private static l2_battle_logic m_instance;

	private DataBattle m_battle;

	/// <summary>
	/// Main attacking armies. InitArmy sends an army here when darmy.Attacker is set and m_assis is
	/// not.
	/// </summary>
	public List<l2_ui_army> m_army_groupa;

	/// <summary>
	/// Main defending armies. ShowArmyInField reads element 0, so at least one defender must be
	/// spawned by InitArmy() before the intro finishes.
	/// </summary>
	public List<l2_ui_army> m_army_groupb;

	/// <summary>
	/// Attacking allied armies; Init marks their data with m_assis so that InitArmy routes them
	/// here.
	/// </summary>
	public List<l2_ui_army> m_army_groupa_allies;

	public List<l2_ui_army> m_army_groupb_allies;

	/// <summary>
	/// Every spawned army keyed by hero id. GetArmy resolves map cells through it, and
	/// DoLeaveInternal removes entries when an army withdraws.
	/// </summary>
	public Dictionary<int, l2_ui_army> m_army;

	private DataGroup m_groupa;

	private DataGroup m_groupb;

	/// <summary>
	/// Group whose turn is running. It is popped from the front of m_turn_que and compared by id to
	/// choose player or AI control.
	/// </summary>
	private DataGroup m_curgroup;

	private DataGroup m_groupa_allies;

	private DataGroup m_groupb_allies;

	public l2_ui_battleinfo m_l2uibattleinfo;

	public l2_battle_map m_l2bmap;

	public l2_ui_map m_l2uimap;

	public l2_ui_confirm m_l2bconfirm;

	public l2_ui_armymenu m_armymenu;

	public ui_msgbox m_msgbox;

	public l2_ui_battleresult m_l2uiresult;

	public l2_ui_hpchange m_hpchange;

	public ui_confirm m_confirmbox;

	public GameObject m_l2uisys;

	public ui_listv2 m_uilistv2;

	public ui_dynmenu m_dynmenu_armymain;

	public ui_dynmenu m_dynmenu_subcmd;

	public l2_ui_zhenxing m_uizhenxing;

	public l2_ui_dir_select m_uidir_select;

	public l1_ui_heroinfo m_uihero_info;

	public ui_talk m_uitalk;

	public ui_sysinfo m_uisysinfo;

	public ui_pk m_uipk;

	public ui_minimap m_uiminimap;

	public GameObject m_ui_pointer;

	public Text m_text_tips;

	public GameObject m_ui_attackerbase;

	public ui_anim m_skill_critcal;

	public ui_anim m_skill_luoshi;

	public ui_anim m_skill_shuiji;

	public ui_anim m_skill_huifu;

	public ui_anim m_skill_tengjia;

	public ui_anim m_skill_tengjia_fire;

	public ui_anim m_skill_guwu;

	public ui_image m_skill_yaoshu;

	public ui_image m_skill_huanshu;

	public ui_anim m_skill_fubing;

	public ui_anim m_skill_shuishen;

	public ui_anim m_skill_fanji;

	public ui_anim m_skill_tuji;

	public ui_anim m_skill_leiji;

	/// <summary>
	/// Click hooks. UnHookAll clears all three. WaitingPlayerOrder sets OnArmyClicked, and
	/// StartArmyMenu sets OnMapClicked.
	/// </summary>
	public Action<l2_ui_army> OnArmyClicked;

	public Action OnMapClicked;

	public Action<GRIDXY> OnAttackIndClicked;

	/// <summary>
	/// Command in progress. It is NONE when idle, and OnSelectSourceArmy opens a menu only while it
	/// is NONE.
	/// </summary>
	private L2ARMYCMD m_cmd;

	/// <summary>
	/// Position saved in OnCmdYidongInternal before a move. CmdCancel and the back button in
	/// direction select restore it.
	/// </summary>
	private GRIDXY m_prev_gridxy;

	private DIR m_prev_dir;

	/// <summary>
	/// Cache from city id to the deploy grids that GetRangeByL1City returned. SetArmyPositionInit
	/// fills it; SetAttackerBase reads it to offer base locations next to where attackers arrived.
	/// </summary>
	private Dictionary<int, List<GRIDXY>> m_citypoint = new Dictionary<int, List<GRIDXY>>();

	[HideInInspector]
	public l2_ui_army m_debugarmy;

	private l2_ai m_ai;

	/// <summary>
	/// Groups still to act today. CollectQue refills it in the order defender, defender allies,
	/// attacker, attacker allies; the front entry is removed into m_curgroup.
	/// </summary>
	private List<DataGroup> m_turn_que;

	private int m_checkturn_num;

	private bool MapClicked;

	public GRIDXY m_debug_last_point;

	public static l2_battle_logic Instance => m_instance;

	/// <summary>
	/// Counter of nested turn checks. Each write logs the new depth, and WaitingPlayerOrder resets
	/// it to zero.
	/// </summary>
	private int CheckNum
	{
		get
		{
			return m_checkturn_num;
		}
		set
		{
			m_checkturn_num = value;
			Debug.Log("check turn deep:" + m_checkturn_num);
		}
	}

	/// <summary>
	/// Write-only switch that turns map scrolling on for the player's turn and off otherwise.
	/// </summary>
	private bool PlayerTurn
	{
		set
		{
			if (value)
			{
				m_l2uimap.Scrollable(b: true);
			}
			else
			{
				m_l2uimap.Scrollable(b: false);
			}
		}
	}

	/// <summary>
	/// Awake runs before Start, so the map view is initialised and the queue exists before Start
	/// hooks grid clicks and launches Init.
	/// </summary>
	private void Awake()
	{
		m_ai = GetComponent<l2_ai>();
		Application.targetFrameRate = 60;
		m_instance = this;
		m_l2uimap.Initialize();
		m_turn_que = new List<DataGroup>();
	}

	/// <summary>
	/// Multi-touch stays off except during the player's order phase. WaitingPlayerOrder turns it on
	/// and CmdEnd turns it off, so the minimap gesture in Update only works then.
	/// </summary>
	private void Start()
	{
		Input.multiTouchEnabled = false;
		m_l2uimap.OnGridClick = OnMapClick;
		StartCoroutine(Init(Datacenter.Instance.m_battle));
	}

	/// <summary>
	/// A second finger or a held right mouse button opens the minimap. This happens only while
	/// multi-touch is enabled and the minimap is not already open.
	/// </summary>
	private void Update()
	{
		if (Input.multiTouchEnabled && (Input.touchCount > 1 || Input.GetMouseButton(1)) && !m_uiminimap.gameObject.activeSelf)
		{
			m_uiminimap.Show(m_battle.m_defend_city.m_id, m_army);
		}
	}

	/// <summary>
	/// Builds the whole battle state and resets every panel before the intro. ClearAll has an empty
	/// body.
	/// </summary>
	private IEnumerator Init(DataBattle battle)
	{
		ClearAll();
		m_battle = battle;
		m_battle.m_remaintime = 30;
		int daya = l1_helper.FindFirstInDays2War(m_battle.m_groupa);
		int dayb = l1_helper.FindFirstInDays2War(m_battle.m_groupb);
		// Remaining days start at 30 minus the later side's first arrival. For example, if
		// FindFirstInDays2War returns 3 for side a and 5 for side b, the battle starts with 30 - 5
		// = 25 days left.
		m_battle.m_remaintime = 30 - Mathf.Max(daya, dayb);
		m_groupa = Datacenter.Instance.GetDataGroup(m_battle.m_groupida);
		m_groupb = Datacenter.Instance.GetDataGroup(m_battle.m_groupidb);
		// An allied group is loaded only when it has both a non-zero id and at least one army.
		// Otherwise m_groupa_allies stays null, and CollectQue and the turn banner skip it.
		if (m_battle.m_groupida_allies != 0 && m_battle.m_groupa_allies.Count > 0)
		{
			m_groupa_allies = Datacenter.Instance.GetDataGroup(m_battle.m_groupida_allies);
			foreach (DataArmy army in m_battle.m_groupa_allies)
			{
				army.m_assis = true;
			}
		}
		if (m_battle.m_groupidb_allies != 0 && m_battle.m_groupb_allies.Count > 0)
		{
			m_groupb_allies = Datacenter.Instance.GetDataGroup(m_battle.m_groupidb_allies);
			foreach (DataArmy army in m_battle.m_groupb_allies)
			{
				army.m_assis = true;
			}
		}
		// The map must be loaded before InitArmy and SetDefenderArmyPosition, because placement
		// reads the defend point list from it.
		l2_battle_map.Instance.LoadMap(m_battle.m_defend_city.m_id);
		m_l2uimap.SetMapId(m_battle.m_defend_city.m_id);
		InitArmy();
		SetDefenderArmyPosition();
		m_l2uibattleinfo.ShowTitleInfo(battle);
		// Clears hooks, indicators and every dialog so the scene starts with no command pending.
		UnHookAll();
		m_cmd = L2ARMYCMD.NONE;
		ShowAttackInd(null);
		CloseRangeInd();
		m_dynmenu_armymain.Close();
		m_msgbox.Close();
		m_l2bconfirm.Close();
		m_l2uiresult.Close();
		m_hpchange.Close();
		m_confirmbox.Close();
		m_l2uisys.gameObject.SetActive(value: false);
		m_uilistv2.Close();
		m_uizhenxing.Close();
		m_uidir_select.Close();
		m_uipk.Close();
		m_uisysinfo.CloseSysInfo();
		m_uitalk.Close();
		m_uiminimap.Close();
		m_l2uibattleinfo.ShowArmyInfo(null);
		m_l2uibattleinfo.ShowDaysRemain(m_battle.m_remaintime);
		UpdateWeather();
		UpdateShibingInfo();
		ui_gametip.ShowATip(TIP_SCENE.L2);
		m_text_tips.text = string.Empty;
		// The 2 second pause lets the scene and tip settle. Then the intro coroutine runs to
		// completion before any turn starts.
		yield return new WaitForSeconds(2f);
		yield return StartCoroutine(ShowArmyInField());
	}

	/// <summary>
	/// Plays the opening: a banner, reveal of the defenders, placement of arriving armies, the
	/// attacker base choice, and finally the first turn.
	/// </summary>
	private IEnumerator ShowArmyInField()
	{
		SoundManager.instance.SetBGMVolume(1f, 1f);
		// Scrolling is disabled when the attacker is the player, because defenders act first. The
		// music track also depends on which side is the player.
		if (m_groupa.m_isplayer)
		{
			PlayerTurn = false;
			SoundManager.instance.PlayBG(BGM.BATTLE_1);
		}
		else
		{
			PlayerTurn = true;
			SoundManager.instance.PlayBG(BGM.BATTLE_2);
		}
		string title = m_battle.m_defend_city.m_name + " 之戰";
		m_l2uibattleinfo.ShowStartBattle(title);
		yield return new WaitForSeconds(3f);
		m_l2uibattleinfo.CloseStartBattle();
		// Defenders were already placed by SetDefenderArmyPosition but left hidden. Each one is
		// shown only after the camera finishes auto-scrolling to it.
		foreach (l2_ui_army army in m_army_groupb)
		{
			m_l2uibattleinfo.ShowArmyInfo(army);
			SetPointer(army.GridXY);
			string armyinfo = army.m_dataarmy.m_hero.ToColorStr() + "抵達戰場";
			m_uisysinfo.ShowSysInfo(armyinfo);
			m_l2uimap.ScrollingToArmy(army);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(0.5f);
			army.gameObject.SetActive(value: true);
			yield return new WaitForSeconds(0.5f);
		}
		// Armies whose travel has finished by this day are placed next. Then the attacker base is
		// chosen, which only does something for a player attacker.
		yield return StartCoroutine(SetArmyPositionInit(m_battle.m_remaintime));
		yield return StartCoroutine(SetAttackerBase());
		yield return new WaitForSeconds(2f);
		// CollectQue puts m_groupb first, so the defending group always takes the opening turn.
		CollectQue();
		m_curgroup = m_turn_que[0];
		m_turn_que.RemoveAt(0);
		DataHero master = m_army_groupb[0].m_dataarmy.m_hero.m_datagroup.m_master;
		string groupstartstr = $"守備側戰術";
		m_uisysinfo.ShowSysInfo(groupstartstr, 2);
		if (m_curgroup.m_isplayer)
		{
			string playerturnstart = $"請{master.ToColorStr()}大人下達作戰命令";
			m_uisysinfo.ShowSysInfo(playerturnstart);
			yield return new WaitForSeconds(1f);
			// turned is true so that WaitingPlayerOrder focuses the camera on the first defender
			// able to act.
			WaitingPlayerOrder(m_curgroup, turned: true);
		}
		else
		{
			WaitingAiOrder(m_curgroup);
		}
	}

	/// <summary>
	/// Creates only the armies present on day one: defenders already at the defended city, plus
	/// defending allies with no travel days left. Every other army is created later by
	/// SetArmyPositionInit as it arrives.
	/// </summary>
	private void InitArmy()
	{
		m_army_groupa = new List<l2_ui_army>();
		m_army_groupb = new List<l2_ui_army>();
		m_army_groupa_allies = new List<l2_ui_army>();
		m_army_groupb_allies = new List<l2_ui_army>();
		m_army = new Dictionary<int, l2_ui_army>();
		foreach (DataArmy data in m_battle.m_groupb)
		{
			if (data.m_daystowar == 0 && data.m_citytowar == m_battle.m_defend_city)
			{
				InitArmy(data);
			}
		}
		foreach (DataArmy allydata in m_battle.m_groupb_allies)
		{
			// Defending allies with zero travel days are created now but are placed by
			// SetArmyPositionInit, which skips armies already placed in m_army.
			if (allydata.m_daystowar == 0)
			{
				InitArmy(allydata);
			}
		}
	}

	/// <summary>
	/// Spawns one army view, resets its hero to full tili and to maximum qili, and files it into
	/// exactly one of the four side lists by Attacker and m_assis. Dictionary.Add throws on a
	/// repeated hero id, so callers check m_army before creating an army. The view starts hidden
	/// and is shown only once it has been placed.
	/// </summary>
	private l2_ui_army InitArmy(DataArmy darmy)
	{
		darmy.m_hero.m_tili = 100;
		darmy.m_hero.m_qili = Datacenter.Instance.CalcMaxQili(darmy.m_hero);
		GameObject go = PerfabManager.Load("perfabs/l2/l2_ui_army");
		go.transform.SetParent(m_l2uimap.m_armyroot, worldPositionStays: false);
		l2_ui_army l2army = go.GetComponent<l2_ui_army>();
		l2army.InitWith(darmy);
		if (darmy.Attacker)
		{
			if (darmy.m_assis)
			{
				m_army_groupa_allies.Add(l2army);
			}
			else
			{
				m_army_groupa.Add(l2army);
			}
		}
		else if (darmy.m_assis)
		{
			m_army_groupb_allies.Add(l2army);
		}
		else
		{
			m_army_groupb.Add(l2army);
		}
		m_army.Add(l2army.m_dataarmy.m_hero.m_id, l2army);
		l2army.gameObject.SetActive(value: false);
		l2army.OnClickEvent = OnArmyClick;
		return l2army;
	}

	/// <summary>
	/// Lets a player attacker pick the base location from the deploy grids of the cities its living
	/// armies came from. Army images stop catching raycasts during the pick so a click on an army
	/// cannot swallow the grid click.
	/// </summary>
	private IEnumerator SetAttackerBase()
	{
		if (!m_groupa.m_isplayer)
		{
			yield break;
		}
		List<int> citylist = new List<int>();
		foreach (l2_ui_army value in m_army.Values)
		{
			if (!value.Dead && value.Group.m_id == m_groupa.m_id && !citylist.Contains(value.m_dataarmy.m_citytowar.m_id))
			{
				citylist.Add(value.m_dataarmy.m_citytowar.m_id);
			}
			value.GetComponent<Image>().raycastTarget = false;
		}
		List<GRIDXY> poslist = new List<GRIDXY>();
		foreach (int cityid in citylist)
		{
			if (m_citypoint.ContainsKey(cityid))
			{
				poslist.AddRange(m_citypoint[cityid]);
			}
		}
		string str = $"请配置{m_groupa.Master.ToColorStr(inbox: true)}军的大寨";
		m_msgbox.Show(str);
		while (!m_msgbox.Clicked)
		{
			yield return 1;
		}
		ShowRangeInd(poslist);
		// The first candidate grid is used as the scroll target, so at least one attacker city
		// must already be cached in m_citypoint by SetArmyPositionInit.
		m_l2uimap.ScrollingToGrid(poslist[0]);
		while (!m_l2uimap.OnGridClicked)
		{
			yield return 1;
		}
		m_ui_attackerbase.SetActive(value: true);
		m_ui_attackerbase.transform.localPosition = m_l2uimap.Grid2Pos(m_l2uimap.SelectedGridXY);
		SetPointer(m_l2uimap.SelectedGridXY);
		CloseRangeInd();
		foreach (l2_ui_army value2 in m_army.Values)
		{
			value2.GetComponent<Image>().raycastTarget = true;
		}
		// Stored last. From here on, CheckAndUpdateTurn ends the battle when a defender stands on
		// this grid.
		m_attackerbase_pos = m_l2uimap.SelectedGridXY;
	}

	/// <summary>
	/// Asks the player to place one arriving army. Only free grids are highlighted, and the army
	/// appears on the grid that was clicked.
	/// </summary>
	private IEnumerator SetPlayerArmyPos(l2_ui_army l2army, List<GRIDXY> grids)
	{
		string str = $"请配置{l2army.ToColorStr(inuibox: true)}军的出场地点";
		m_msgbox.Show(str);
		while (!m_msgbox.Clicked)
		{
			yield return 1;
		}
		List<GRIDXY> allowdplace = grids.FindAll((GRIDXY grid) => m_l2bmap.IsFree(grid));
		ShowRangeInd(allowdplace);
		// Scrolling goes to the first free grid, so the list must contain at least one free grid.
		m_l2uimap.ScrollingToGrid(allowdplace[0]);
		while (!m_l2uimap.OnGridClicked)
		{
			yield return 1;
		}
		l2army.GridXY = m_l2uimap.SelectedGridXY;
		l2army.gameObject.SetActive(value: true);
		SetPointer(m_l2uimap.SelectedGridXY);
		CloseRangeInd();
	}

	private void ClearAll()
	{
	}

	/// <summary>
	/// Remembers the clicked army in m_debugarmy, then forwards the click to whatever handler is
	/// hooked.
	/// </summary>
	public void OnArmyClick(l2_ui_army l2army)
	{
		m_debugarmy = l2army;
		if (OnArmyClicked != null)
		{
			OnArmyClicked(l2army);
		}
	}

	/// <summary>
	/// Hooked to grid clicks in Start. It always moves the pointer and shows terrain info, then
	/// calls OnMapClicked if a handler is set.
	/// </summary>
	public void OnMapClick(GRIDXY gridxc)
	{
		SoundManager.instance.PlayEF(EFFECT.BTN);
		m_l2uibattleinfo.ShowArmyInfo(null);
		m_l2uibattleinfo.ShowTerrian(gridxc);
		SetPointer(gridxc);
		if (OnMapClicked != null)
		{
			OnMapClicked();
		}
	}

	public void OnAttackIndClick(GRIDXY grid)
	{
		if (OnAttackIndClicked != null)
		{
			OnAttackIndClicked(grid);
		}
	}

	/// <summary>
	/// Places every army whose arrival day has come and that is not yet on the field. An army
	/// arrives once 30 - m_daystowar &gt;= days_remain. For example, with 25 days left an army with
	/// 5 travel days arrives (25 &gt;= 25) and one with 6 does not (24 &lt; 25). Armies that are
	/// dead, have left, or are already in m_army are skipped; the exception is defending allies
	/// that InitArmy() created but kept hidden.
	/// </summary>
	private IEnumerator SetArmyPositionInit(int days_remain)
	{
		List<DataArmy> total_army = new List<DataArmy>();
		total_army.AddRange(m_battle.m_groupb);
		total_army.AddRange(m_battle.m_groupa);
		total_army.AddRange(m_battle.m_groupa_allies);
		total_army.AddRange(m_battle.m_groupb_allies);
		foreach (DataArmy darmy in total_army)
		{
			// Only a hidden army in the defending allies list counts as pre-created. Such an army
			// reuses its existing view, because creating it again would repeat its key in m_army.
			bool precreated = m_army.ContainsKey(darmy.m_hero.m_id) && !m_army[darmy.m_hero.m_id].gameObject.activeSelf && m_army_groupb_allies.Contains(m_army[darmy.m_hero.m_id]);
			if (30 - darmy.m_daystowar >= days_remain && (!m_army.ContainsKey(darmy.m_hero.m_id) || precreated) && !darmy.m_dead && !darmy.m_leave)
			{
				l2_ui_army army = precreated ? m_army[darmy.m_hero.m_id] : InitArmy(darmy);
				List<GRIDXY> xylist = null;
				// Deploy grids for a city are fetched once and cached, and only when the map
				// returns a non-empty list.
				if (m_citypoint.ContainsKey(army.m_dataarmy.m_citytowar.m_id))
				{
					xylist = m_citypoint[army.m_dataarmy.m_citytowar.m_id];
				}
				else
				{
					xylist = l2_battle_map.Instance.GetRangeByL1City(army.m_dataarmy.m_citytowar.m_id);
					if (xylist != null && xylist.Count > 0)
					{
						m_citypoint.Add(army.m_dataarmy.m_citytowar.m_id, xylist);
					}
				}
				// Player armies choose their own spot. Other armies take the first free grid in
				// city order and are revealed with the same scroll-and-pause sequence as the
				// intro.
				if (army.Group.m_isplayer)
				{
					yield return StartCoroutine(SetPlayerArmyPos(army, xylist));
					continue;
				}
				foreach (GRIDXY xy in xylist)
				{
					if (l2_battle_map.Instance.IsFree(xy))
					{
						army.GridXY = xy;
						m_l2uibattleinfo.ShowArmyInfo(army);
						SetPointer(army.GridXY);
						string armyinfo = army.m_dataarmy.m_hero.ToColorStr() + " 抵達戰場";
						m_uisysinfo.ShowSysInfo(armyinfo);
						m_l2uimap.ScrollingToArmy(army);
						while (m_l2uimap.m_bAutoScrolling)
						{
							yield return 1;
						}
						yield return new WaitForSeconds(0.5f);
						army.gameObject.SetActive(value: true);
						yield return new WaitForSeconds(0.5f);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Gives the i-th defender that is already at the defended city the i-th defend point, and
	/// records that point's id as its AI_Point.
	/// </summary>
	private void SetDefenderArmyPosition()
	{
		List<GRIDXY> defendgridlist = m_l2bmap.GetDefendPointList();
		int idx = 0;
		foreach (l2_ui_army item in m_army_groupb)
		{
			if (item.m_dataarmy.m_citytowar == m_battle.m_defend_city)
			{
				item.GridXY = defendgridlist[idx];
				item.AI_Point = m_l2bmap.GetPointId(defendgridlist[idx]);
				idx++;
			}
		}
	}

	/// <summary>
	/// Rebuilds the day's order: defender, defender allies if present, attacker, attacker allies if
	/// present.
	/// </summary>
	private void CollectQue()
	{
		m_turn_que.Clear();
		m_turn_que.Add(m_groupb);
		if (m_groupb_allies != null)
		{
			m_turn_que.Add(m_groupb_allies);
		}
		m_turn_que.Add(m_groupa);
		if (m_groupa_allies != null)
		{
			m_turn_que.Add(m_groupa_allies);
		}
	}

	/// <summary>
	/// Runs after every command, AI turn or day change. It first tests end conditions; if the
	/// battle continues, it advances the turn or the day and hands control to the player or to the
	/// AI.
	/// </summary>
	public IEnumerator CheckAndUpdateTurn()
	{
		bool a_alive = false;
		foreach (l2_ui_army item in m_army_groupa)
		{
			if (!item.Dead)
			{
				a_alive = true;
				break;
			}
		}
		bool b_alive = false;
		foreach (l2_ui_army item2 in m_army_groupb)
		{
			if (!item2.Dead)
			{
				b_alive = true;
				break;
			}
		}
		bool alloccupt = true;
		// All main city tiles must be occupied for alloccupt to stay true. A single free tile
		// clears it.
		foreach (GRIDXY item3 in m_l2bmap.GetMainL2CityList())
		{
			L2Tiled l2Tile = m_l2bmap.GetL2Tile(item3);
			if (!l2Tile.m_occput)
			{
				alloccupt = false;
			}
		}
		bool attackerbase_occupt = false;
		if (!m_attackerbase_pos.Equals(GRIDXY.Invalid))
		{
			l2_ui_army defenderarmy = GetArmy(m_attackerbase_pos);
			if (defenderarmy != null && !defenderarmy.isAttacker)
			{
				attackerbase_occupt = true;
			}
		}
		// The result branches below are tested in a fixed priority: one side wiped out, then time,
		// then all cities taken, then attacker grain, then defender grain, then base captured.
		if (m_battle.m_remaintime == 0 || !a_alive || !b_alive || alloccupt || attackerbase_occupt || m_battle.m_groupa_bingliang == 0 || m_battle.m_groupb_bingliang == 0)
		{
			bool playersucee = false;
			if (!a_alive && b_alive)
			{
				m_battle.m_win = false;
				// playersucee is true when the winning side is the player's. For example, when the
				// attacker is wiped out and the attacker is the player, it is false.
				playersucee = ((!m_groupa.m_isplayer) ? true : false);
			}
			else if (a_alive && !b_alive)
			{
				m_battle.m_win = true;
				playersucee = ((!m_groupa.m_isplayer) ? false : true);
			}
			else if (m_battle.m_remaintime == 0)
			{
				m_battle.m_win = false;
				playersucee = ((!m_groupa.m_isplayer) ? true : false);
				m_uisysinfo.ShowSysInfo(string.Format("{0}軍30日內沒有攻下城池", m_groupa.m_master.ToColorStr()), 3);
				yield return new WaitForSeconds(3f);
			}
			else if (alloccupt)
			{
				m_battle.m_win = true;
				playersucee = ((!m_groupa.m_isplayer) ? false : true);
				m_uisysinfo.ShowSysInfo(string.Format("{0}軍佔據了所有城池,佔領{1}", m_groupa.m_master.ToColorStr(), m_battle.m_defend_city.ToColorStr()), 3);
				yield return new WaitForSeconds(3f);
			}
			else if (m_battle.m_groupa_bingliang == 0)
			{
				m_battle.m_win = false;
				playersucee = ((!m_groupa.m_isplayer) ? true : false);
				m_uisysinfo.ShowSysInfo(string.Format("{0}軍兵糧耗盡,只能退出{1}", m_groupa.m_master.ToColorStr(), m_battle.m_defend_city.ToColorStr()), 3);
				yield return new WaitForSeconds(3f);
			}
			else if (m_battle.m_groupb_bingliang == 0)
			{
				m_battle.m_win = true;
				playersucee = ((!m_groupa.m_isplayer) ? false : true);
				m_uisysinfo.ShowSysInfo(string.Format("{0}軍兵糧耗盡,只能班師回營", m_groupb.m_master.ToColorStr()), 3);
				yield return new WaitForSeconds(3f);
			}
			else if (attackerbase_occupt)
			{
				m_battle.m_win = false;
				playersucee = ((!m_groupa.m_isplayer) ? true : false);
				m_uisysinfo.ShowSysInfo($"{m_groupa.m_master.ToColorStr()}軍的营寨被{m_groupb.Master.ToColorStr()}占領", 3);
				yield return new WaitForSeconds(3f);
			}
			DataHero attackmaster = Datacenter.Instance.GetMasterByGroup(m_battle.m_groupida);
			string rs_content = string.Empty;
			rs_content = ((!m_battle.m_win) ? ($"{attackmaster.ToColorStr(inbox: true)}軍失敗！") : ($"{attackmaster.ToColorStr(inbox: true)}軍勝利！"));
			m_msgbox.Show(rs_content);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			m_l2uiresult.Show(playersucee);
			while (!m_l2uiresult.Completed)
			{
				yield return 1;
			}
			// Wounded soldiers rejoin their armies before control returns to the world map.
			foreach (l2_ui_army value in m_army.Values)
			{
				value.Shibing += value.Shangbing;
				value.Shangbing = 0;
			}
			yield return new WaitForSeconds(1f);
			SoundManager.instance.SetBGMVolume(0f, 2f);
			CheckNum--;
			Misc.LoadScene("l1map", SceneTransStyle.MASIC);
			// The loop keeps this coroutine alive until the scene unloads, so nothing after it can
			// run.
			while (true)
			{
				yield return 1;
			}
		}
		bool turned = false;
		bool curgroup_end = IsGroupTurnEnd(m_curgroup);
		// A group is finished when IsGroupTurnEnd reports no army left to act. If the queue is
		// also empty, every group has acted and a new day starts.
		if (curgroup_end)
		{
			if (m_turn_que.Count == 0)
			{
				// All four lists have their Acted, Buzhen and Moved flags cleared before the day
				// passes. OnOneDay then refills the queue and sets m_curgroup.
				RestoreGroupMoveFlag(m_army_groupa);
				RestoreGroupMoveFlag(m_army_groupb);
				RestoreGroupMoveFlag(m_army_groupa_allies);
				RestoreGroupMoveFlag(m_army_groupb_allies);
				yield return StartCoroutine(OnOneDay());
				yield return new WaitForSeconds(1f);
			}
			else
			{
				turned = true;
				// The finished group's armies lose their gray look before the next group in the
				// queue takes over.
				RetriveGroupGrayFlag(Getl2armylist(m_curgroup));
				m_curgroup = m_turn_que[0];
				m_turn_que.RemoveAt(0);
			}
		}
		if (turned)
		{
			string groupstartstr = string.Empty;
			if (m_curgroup.m_id == m_groupa.m_id)
			{
				groupstartstr = "攻擊側戰術";
			}
			else if (m_curgroup.m_id == m_groupb.m_id)
			{
				groupstartstr = "守備側戰術";
			}
			else if (m_groupa_allies != null && m_groupa_allies.m_id == m_curgroup.m_id)
			{
				groupstartstr = "攻擊側援軍戰術";
			}
			else if (m_groupb_allies != null && m_groupb_allies.m_id == m_curgroup.m_id)
			{
				groupstartstr = "守備側援軍戰術";
			}
			m_uisysinfo.ShowSysInfo(groupstartstr, 2);
			yield return new WaitForSeconds(2f);
		}
		// If the current group still has armies able to act, the same side keeps its turn without
		// a banner.
		if (m_curgroup.m_isplayer)
		{
			string playerturnstart = $"請{m_curgroup.Master.ToColorStr()}大人下達作戰命令";
			m_uisysinfo.ShowSysInfo(playerturnstart);
			WaitingPlayerOrder(m_curgroup, turned);
		}
		else
		{
			WaitingAiOrder(m_curgroup);
		}
		CheckNum--;
	}

	/// <summary>
	/// Advances one day: weather and fire change, every living army gets terrain healing, fire
	/// damage, a recovery roll and item effects, grain is consumed, the queue is rebuilt and new
	/// arrivals are placed.
	/// </summary>
	private IEnumerator OnOneDay()
	{
		m_battle.m_remaintime--;
		m_l2uibattleinfo.ShowDaysRemain(m_battle.m_remaintime);
		UpdateWeather();
		UpdateFire();
		// The day number shown is 31 minus the days left; for example, 29 days left shows day 2.
		m_uisysinfo.ShowSysInfo($"第{31 - m_battle.m_remaintime}日", 2);
		yield return new WaitForSeconds(2f);
		bool recheck_turn = false;
		foreach (l2_ui_army item in m_army.Values)
		{
			if (item.Dead)
			{
				continue;
			}
			L2Terrian tr = m_l2bmap.GetTerrian(item.GridXY);
			// Armies standing on CHENG or GUAN terrain, or on the attacker base, heal wounded
			// soldiers and gain 2 tili (capped at 100) and 2 qili (capped at the hero's maximum).
			if (tr == L2Terrian.CHENG || tr == L2Terrian.GUAN || l2_helper.OnAttackerBase(item))
			{
				if (item.Shangbing > 0)
				{
					m_l2uimap.ScrollingToArmy(item);
					while (m_l2uimap.m_bAutoScrolling)
					{
						yield return 1;
					}
					yield return new WaitForSeconds(1f);
					int rrv = l2_helper.CalcUpdateHuifuShangbing(item);
					m_hpchange.Show(item, rrv, HC_TYPE.HP);
					while (!m_hpchange.Completed)
					{
						yield return 1;
					}
				}
				item.m_dataarmy.m_hero.m_tili = Mathf.Clamp(item.m_dataarmy.m_hero.m_tili + 2, 0, 100);
				item.m_dataarmy.m_hero.m_qili = Mathf.Clamp(item.m_dataarmy.m_hero.m_qili + 2, 0, Datacenter.Instance.CalcMaxQili(item.m_dataarmy.m_hero));
			}
			// Armies on a burning cell take fire damage. An army reduced to zero is marked dead,
			// and the turn is checked again at the end of the day.
			if (m_l2bmap.GetFire(item.GridXY))
			{
				int damage = l2_helper.CalcUpdateHuoDamage(item);
				m_hpchange.Show(item, -damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				if (item.Shibing == 0)
				{
					item.Dead = true;
					recheck_turn = true;
				}
			}
			// An army with Hunluan set always recovers if it has CHENZHUO, and otherwise gets a
			// CalcRetrieveFromSkillCommon roll. Either way it is marked Acted, so it does nothing
			// on the day it recovers.
			if (item.Hunluan)
			{
				bool hunluan_huifu = false;
				if (item.isSkill(SKILL.CHENZHUO))
				{
					hunluan_huifu = true;
				}
				else if (l2_helper.CalcRetrieveFromSkillCommon(item))
				{
					hunluan_huifu = true;
				}
				if (hunluan_huifu)
				{
					m_l2uimap.ScrollingToArmy(item);
					yield return new WaitForSeconds(0.1f);
					item.Hunluan = false;
					string hunluanstr = $"{item.m_dataarmy.m_hero.ToColorStr()}軍從從混亂中恢復";
					m_uisysinfo.ShowSysInfo(hunluanstr);
					yield return new WaitForSeconds(1.5f);
				}
				else
				{
					m_l2uimap.ScrollingToArmy(item);
					yield return new WaitForSeconds(1f);
				}
				item.Acted = true;
			}
			// Either of the two listed items grants 10 extra tili per day, capped at 100.
			if (item.m_dataarmy.m_hero.HasItem(ITEM.BK_QINGNANGSHU) || item.m_dataarmy.m_hero.HasItem(ITEM.BK_TAIPINGQINGLINGDAO))
			{
				item.m_dataarmy.m_hero.m_tili = Mathf.Clamp(item.m_dataarmy.m_hero.m_tili + 10, 0, 100);
			}
			UpdateShibingInfo();
		}
		int groupa_shibin = m_battle.GetShibing(attacker: true, first: true, second: false, allies: true);
		// The attacker's need is always computed with attacker: true and the defender's with
		// false, whoever the player is.
		int groupaneed = Datacenter.Instance.CalcBinliangNeed(groupa_shibin, 1, attacker: true);
		// Consumption is clamped to the grain left, so grain stops at zero rather than going
		// negative. For example, 300 left with a need of 500 subtracts 300, and a stock of zero
		// ends the battle at the next check.
		m_battle.m_groupa_bingliang -= Mathf.Clamp(groupaneed, 0, m_battle.m_groupa_bingliang);
		int groupb_shibin = m_battle.GetShibing(attacker: false, first: true, second: false, allies: true);
		int groupbneed = Datacenter.Instance.CalcBinliangNeed(groupb_shibin, 1, false);
		m_battle.m_groupb_bingliang -= Mathf.Clamp(groupbneed, 0, m_battle.m_groupb_bingliang);
		UpdateShibingInfo();
		// The queue is refilled here, so the caller's new day starts again with the defender's
		// turn.
		CollectQue();
		m_curgroup = m_turn_que[0];
		m_turn_que.RemoveAt(0);
		yield return StartCoroutine(SetArmyPositionInit(m_battle.m_remaintime));
		// When fire killed an army, all running coroutines are stopped and a fresh
		// CheckAndUpdateTurn runs instead, so a wipe-out caused by fire is detected right away.
		if (recheck_turn)
		{
			CheckNum = 0;
			StopAllCoroutines();
			yield return StartCoroutine(CheckAndUpdateTurn());
		}
	}

	/// <summary>
	/// A side's turn is over once no army is alive, not Acted, not Hunluan and not Leave at the
	/// same time. An empty list counts as over.
	/// </summary>
	private bool IsGroupTurnEnd(List<l2_ui_army> group)
	{
		foreach (l2_ui_army item in group)
		{
			if (!item.Dead && !item.Acted && !item.Hunluan && !item.Leave)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A group that matches none of the four lists returns null from Getl2armylist and is treated
	/// as finished.
	/// </summary>
	private bool IsGroupTurnEnd(DataGroup group)
	{
		List<l2_ui_army> list = Getl2armylist(group);
		if (list != null)
		{
			return IsGroupTurnEnd(list);
		}
		return true;
	}

	/// <summary>
	/// Matches by reference against the four groups loaded in Init. An unknown group is logged and
	/// gets null.
	/// </summary>
	private List<l2_ui_army> Getl2armylist(DataGroup group)
	{
		if (group == m_groupa)
		{
			return m_army_groupa;
		}
		if (group == m_groupb)
		{
			return m_army_groupb;
		}
		if (group == m_groupa_allies)
		{
			return m_army_groupa_allies;
		}
		if (group == m_groupb_allies)
		{
			return m_army_groupb_allies;
		}
		Debug.LogError("is group turn end err:" + group.m_id);
		return null;
	}

	/// <summary>
	/// Daily reset. It clears Acted, Buzhen (so a BUZHEN formation change can be used again) and
	/// Moved.
	/// </summary>
	private void RestoreGroupMoveFlag(List<l2_ui_army> group)
	{
		foreach (l2_ui_army item in group)
		{
			item.Acted = false;
			item.Buzhen = false;
			item.Moved = false;
		}
	}

	private void RetriveGroupGrayFlag(List<l2_ui_army> group)
	{
		foreach (l2_ui_army item in group)
		{
			item.Gray = false;
		}
	}

	/// <summary>
	/// Dispatches a chosen menu command. Hooks, the confirm bar, the system panel and the main menu
	/// are all cleared first so that clicks during the command cannot open another menu.
	/// </summary>
	private IEnumerator OnMenu(l2_ui_army army, L2ARMYCMD cmd)
	{
		SoundManager.instance.PlayEF(EFFECT.BTN);
		m_cmd = cmd;
		UnHookAll();
		m_l2bconfirm.Close();
		m_l2uisys.gameObject.SetActive(value: false);
		m_dynmenu_armymain.Close();
		switch (cmd)
		{
		case L2ARMYCMD.YIDONG:
			yield return StartCoroutine(OnCmdYidongInternal(army));
			break;
		case L2ARMYCMD.ZHENXING:
			yield return StartCoroutine(CmdZhenxingInternal(army));
			break;
		case L2ARMYCMD.FANGXIANG:
			yield return StartCoroutine(OnCmdFangxiangInternal(army));
			break;
		case L2ARMYCMD.TONGCHANG:
			yield return StartCoroutine(OnCmdTongchang(army));
			break;
		case L2ARMYCMD.YIJI:
			yield return StartCoroutine(OnCmdYiji(army));
			break;
		case L2ARMYCMD.GONGSHI:
			yield return StartCoroutine(OnCmdGongjian(army));
			break;
		case L2ARMYCMD.YIQI:
			yield return StartCoroutine(OnCmdYiqi(army));
			break;
		case L2ARMYCMD.TUJI:
			yield return StartCoroutine(OnCmdTuji(army));
			break;
		case L2ARMYCMD.HUOJIAN:
			yield return StartCoroutine(OnCmdHuoshi(army));
			break;
		case L2ARMYCMD.HUOJI:
			yield return StartCoroutine(OnCmdHuoji(army));
			break;
		case L2ARMYCMD.FUBING:
			yield return StartCoroutine(OnCmdFubing(army));
			break;
		case L2ARMYCMD.HUNLUAN:
			yield return StartCoroutine(OnCmdHunluan(army));
			break;
		case L2ARMYCMD.NEIHONG:
			yield return StartCoroutine(OnCmdNeihong(army));
			break;
		case L2ARMYCMD.SHOUSHI:
			yield return StartCoroutine(OnCmdShoushi(army));
			break;
		case L2ARMYCMD.MIEHUO:
			yield return StartCoroutine(OnCmdMiehuo(army));
			break;
		case L2ARMYCMD.QIYU:
			yield return StartCoroutine(OnCmdQiyu(army));
			break;
		case L2ARMYCMD.TIANBIAN:
			yield return StartCoroutine(OnCmdTianbian(army));
			break;
		case L2ARMYCMD.GUWU:
			yield return StartCoroutine(OnCmdGuwu(army));
			break;
		case L2ARMYCMD.JILI:
			yield return StartCoroutine(OnCmdJili(army));
			break;
		case L2ARMYCMD.LUOSHI:
			yield return StartCoroutine(OnCmdLuoshi(army));
			break;
		case L2ARMYCMD.LUOSHA:
			yield return StartCoroutine(OnCmdLuosha(army));
			break;
		case L2ARMYCMD.SHUIJI:
			yield return StartCoroutine(OnCmdShuiji(army));
			break;
		case L2ARMYCMD.ZHANBU:
			yield return StartCoroutine(OnCmdZhanbu(army));
			break;
		case L2ARMYCMD.YAOSHU:
			yield return StartCoroutine(OnCmdYaoshu(army));
			break;
		case L2ARMYCMD.HUANSHU:
			yield return StartCoroutine(OnCmdHuanshu(army));
			break;
		case L2ARMYCMD.ZHILIAO:
			yield return StartCoroutine(OnCmdZhiliao(army));
			break;
		case L2ARMYCMD.XIANSHU:
			yield return StartCoroutine(OnCmdXianshu(army));
			break;
		case L2ARMYCMD.SUGONG:
			yield return StartCoroutine(OnCmdSugong(army));
			break;
		case L2ARMYCMD.LUANSHE:
			yield return StartCoroutine(OnCmdLuanshe(army));
			break;
		case L2ARMYCMD.FENFA:
			yield return StartCoroutine(OnCmdFenfa(army));
			break;
		}
	}

	/// <summary>
	/// Shared exit of every command path. It resets UI and hooks, refreshes soldier totals, turns
	/// multi-touch off and starts CheckAndUpdateTurn, which decides who acts next.
	/// </summary>
	private void CmdEnd()
	{
		UnHookAll();
		m_cmd = L2ARMYCMD.NONE;
		ShowAttackInd(null);
		CloseRangeInd();
		m_dynmenu_armymain.Close();
		m_msgbox.Close();
		m_l2bconfirm.Close();
		m_text_tips.text = string.Empty;
		UpdateShibingInfo();
		Input.multiTouchEnabled = false;
		StartCoroutine(CheckAndUpdateTurn());
	}

	/// <summary>
	/// Backs out of a command without spending the army's action. An army that already moved is put
	/// back on the grid saved before the move, and the current group returns to waiting for orders.
	/// </summary>
	private void CmdCancel(l2_ui_army l2army)
	{
		m_cmd = L2ARMYCMD.NONE;
		ShowAttackInd(null);
		CloseRangeInd();
		m_dynmenu_armymain.Close();
		m_text_tips.text = string.Empty;
		m_msgbox.Close();
		m_l2bconfirm.Close();
		if (l2army.Moved && m_prev_gridxy != null)
		{
			l2army.GridXY = m_prev_gridxy.Clone();
			l2army.Moved = false;
			SetPointer(l2army.GridXY);
		}
		WaitingPlayerOrder(m_curgroup);
	}

	/// <summary>
	/// Enters the player's order phase. StopAllCoroutines drops any leftover waiting coroutine, and
	/// army clicks go to OnSelectSourceArmy.
	/// </summary>
	private void WaitingPlayerOrder(DataGroup group, bool turned = false)
	{
		CheckNum = 0;
		m_cmd = L2ARMYCMD.NONE;
		StopAllCoroutines();
		PlayerTurn = true;
		m_l2uimap.Scrollable(b: true);
		OnArmyClicked = OnSelectSourceArmy;
		// At the start of a new turn the camera focuses on the first army that is alive and not
		// Acted. If there is none, the turn check runs again right away instead of waiting for
		// input.
		if (turned)
		{
			l2_ui_army firstarmy = null;
			List<l2_ui_army> l2armylist = Getl2armylist(group);
			firstarmy = l2armylist.Find((l2_ui_army obj) => !obj.Dead && !obj.Acted);
			if (firstarmy == null)
			{
				StopAllCoroutines();
				CheckNum = 0;
				StartCoroutine(CheckAndUpdateTurn());
				return;
			}
			m_l2uimap.ScrollingToArmy(firstarmy);
			m_l2uibattleinfo.ShowArmyInfo(firstarmy);
			SetPointer(firstarmy.GridXY);
		}
		m_l2uisys.gameObject.SetActive(value: true);
		Input.multiTouchEnabled = true;
	}

	/// <summary>
	/// Stops any running flow and hands the group's army list to l2_ai.AITurn. The player's system
	/// panel is hidden meanwhile.
	/// </summary>
	private void WaitingAiOrder(DataGroup group)
	{
		m_cmd = L2ARMYCMD.NONE;
		StopAllCoroutines();
		PlayerTurn = false;
		m_l2uisys.gameObject.SetActive(value: false);
		StartCoroutine(m_ai.AITurn(Getl2armylist(group)));
	}

	/// <summary>
	/// Clicking any army shows its info. The menu opens only when no command is running, the army
	/// belongs to the current group, and it is neither Acted nor Hunluan. Clicking another group's
	/// army closes the menu.
	/// </summary>
	private void OnSelectSourceArmy(l2_ui_army l2army)
	{
		SoundManager.instance.PlayEF(EFFECT.BTN);
		m_l2uibattleinfo.ShowArmyInfo(l2army);
		SetPointer(l2army.GridXY);
		if (m_cmd == L2ARMYCMD.NONE && m_curgroup.m_id == l2army.m_dataarmy.m_hero.m_groupid)
		{
			if (!l2army.Acted && !l2army.Hunluan)
			{
				m_l2uimap.ScrollingToArmy(l2army);
				StartCoroutine(StartArmyMenu(l2army));
			}
		}
		else if (m_cmd == L2ARMYCMD.NONE && m_curgroup.m_id != l2army.m_dataarmy.m_hero.m_groupid)
		{
			m_dynmenu_armymain.Close();
		}
	}

	/// <summary>
	/// Shows the army's menu and waits for a button or for the map-click flag. Army clicks are
	/// unhooked while the menu is up.
	/// </summary>
	private IEnumerator StartArmyMenu(l2_ui_army l2army)
	{
		OnArmyClicked = null;
		m_dynmenu_armymain.Show(GetMenuV2(l2army).ToArray());
		Instance.OnMapClicked = OnMapClickCancelMainmenu;
		while (!m_dynmenu_armymain.Clicked && !MapClicked)
		{
			yield return 1;
		}
		if (MapClicked)
		{
			MapClicked = false;
			m_dynmenu_armymain.Close();
		}
		else if (m_dynmenu_armymain.Clicked && m_dynmenu_armymain.LastBtnId > 0)
		{
			// LastBtnId is 1-based and indexes m_mainmenu, which GetMenuV2 built in the same order
			// as the labels. For example, button 1 in the before-move menu is m_mainmenu[0], which
			// is YIDONG.
			StartCoroutine(OnMenu(l2army, l2army.m_mainmenu[m_dynmenu_armymain.LastBtnId - 1]));
		}
	}

	/// <summary>
	/// A map click while the main menu is open closes it and returns to a fresh order phase.
	/// </summary>
	private void OnMapClickCancelMainmenu()
	{
		MapClicked = false;
		m_dynmenu_armymain.Close();
		WaitingPlayerOrder(m_curgroup);
	}

	private void OnCmdYidong(l2_ui_army army)
	{
		StartCoroutine(OnCmdYidongInternal(army));
	}

	/// <summary>
	/// Move command. It shows the reachable range, moves along a path, then either offers the
	/// post-move menu or asks for a facing direction. The army ends as Acted only after a direction
	/// is picked, or through the command run from the post-move menu.
	/// </summary>
	private IEnumerator OnCmdYidongInternal(l2_ui_army source)
	{
		List<GRIDXY> range = GetMoveRange(source);
		m_l2uimap.ShowRange(range);
		// Position and direction are saved before the move so the back button and CmdCancel can
		// put them back.
		m_prev_gridxy = source.GridXY.Clone();
		m_prev_dir = source.Dir;
		m_l2bconfirm.Open(false, true, null);
		while (!m_l2uimap.OnGridClicked && !m_l2bconfirm.OnBackClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			m_l2bconfirm.Close();
			m_l2uimap.CloseRange();
			// Backing out before choosing a grid ends through CmdEnd without marking the army
			// Acted, so it can still be ordered.
			CmdEnd();
			yield break;
		}
		if (m_l2uimap.OnGridClicked)
		{
			SoundManager.instance.PlayEF(EFFECT.BTN);
		}
		SetPointer(m_l2uimap.SelectedGridXY);
		m_l2uimap.CloseRange();
		yield return StartCoroutine(DoMoveInternal(source, m_l2uimap.SelectedGridXY));
		m_l2uibattleinfo.ShowArmyInfo(source);
		bool showdir = false;
		// beforemove: false builds the restricted follow-up menu. If it is empty, only a direction
		// choice remains.
		string[] menu = GetMenuV2(source, beforemove: false).ToArray();
		if (menu.Length > 0)
		{
			m_dynmenu_armymain.Show(menu);
			m_l2bconfirm.Open(false, true, null);
			while (!m_l2bconfirm.OnBackClicked && !m_dynmenu_armymain.Clicked)
			{
				yield return 1;
			}
			if (m_l2bconfirm.OnBackClicked)
			{
				m_dynmenu_armymain.Close();
				showdir = true;
			}
			else if (m_dynmenu_armymain.Clicked)
			{
				// Moved is set before the follow-up command so that CmdCancel inside that command
				// can return the army to its start. Occupation and the ZHAO trap are resolved
				// first, and a trapped army loses the command.
				source.Moved = true;
				yield return StartCoroutine(DoOccuptCity(source));
				yield return StartCoroutine(TrapZhao(source));
				if (source.Hunluan)
				{
					source.Acted = true;
					CmdEnd();
				}
				else
				{
					yield return StartCoroutine(OnMenu(source, source.m_mainmenu[m_dynmenu_armymain.LastBtnId - 1]));
				}
			}
		}
		else
		{
			showdir = true;
		}
		if (!showdir)
		{
			yield break;
		}
		m_l2bconfirm.Open(false, true, null);
		m_uidir_select.Open(source.transform.position);
		m_l2uimap.Scrollable(b: false);
		while (!m_l2bconfirm.OnBackClicked && !m_uidir_select.OnDirSelected)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			m_l2bconfirm.Close();
			m_l2uimap.CloseRange();
			m_uidir_select.Close();
			// Backing out of direction select undoes the move and the facing and clears Moved. The
			// army stays free to act.
			source.GridXY = m_prev_gridxy;
			source.Dir = m_prev_dir;
			m_l2uibattleinfo.ShowArmyInfo(source);
			source.Moved = false;
			CmdEnd();
		}
		else if (m_uidir_select.OnDirSelected)
		{
			m_l2bconfirm.Close();
			m_l2uimap.CloseRange();
			m_uidir_select.Close();
			source.Dir = m_uidir_select.SelectedDir;
			m_l2uibattleinfo.ShowArmyInfo(source);
			source.Acted = true;
			yield return StartCoroutine(DoOccuptCity(source));
			yield return StartCoroutine(TrapZhao(source));
			CmdEnd();
		}
	}

	/// <summary>
	/// Wraps the grid-based overload by collecting each target army's grid.
	/// </summary>
	private IEnumerator OnCmdWithAttackTarget(l2_ui_army source, List<l2_ui_army> dests, func_source_dest action)
	{
		List<GRIDXY> destgrids = new List<GRIDXY>();
		foreach (l2_ui_army dest in dests)
		{
			destgrids.Add(dest.GridXY);
		}
		yield return StartCoroutine(OnCmdWithAttackTarget(source, destgrids, action));
	}

	/// <summary>
	/// Waits for a click on one highlighted target or the back button. The clicked grid is resolved
	/// to an army before the action runs, and the source is marked Acted only after the action
	/// completes.
	/// </summary>
	private IEnumerator OnCmdWithAttackTarget(l2_ui_army source, List<GRIDXY> grids, func_source_dest action)
	{
		ShowTargetInd(grids);
		m_l2bconfirm.Open(false, true, null);
		while (!m_l2bconfirm.OnBackClicked && !m_l2uimap.AttackIndClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			CmdCancel(source);
		}
		else if (m_l2uimap.AttackIndClicked)
		{
			m_l2uimap.CloseAttackInd();
			l2_ui_army dest = GetArmy(m_l2uimap.AttackIndGrid);
			yield return StartCoroutine(action(source, dest));
			source.Acted = true;
			CmdEnd();
		}
	}

	/// <summary>
	/// Grid variant. The action receives the clicked grid itself, because the cell may be empty.
	/// </summary>
	private IEnumerator OnCmdWithAttackTarget(l2_ui_army source, List<GRIDXY> grids, func_source_xy action)
	{
		ShowTargetInd(grids);
		m_l2bconfirm.Open(false, true, null);
		while (!m_l2bconfirm.OnBackClicked && !m_l2uimap.AttackIndClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			CmdCancel(source);
		}
		else if (m_l2uimap.AttackIndClicked)
		{
			m_l2uimap.CloseAttackInd();
			yield return StartCoroutine(action(source, m_l2uimap.AttackIndGrid));
			source.Acted = true;
			CmdEnd();
		}
	}

	/// <summary>
	/// The click only confirms; the action reads its targets from the source army's cached lists.
	/// </summary>
	private IEnumerator OnCmdWithAttackTarget(l2_ui_army source, List<GRIDXY> grids, func_source action)
	{
		ShowTargetInd(grids);
		m_l2bconfirm.Open(false, true, null);
		while (!m_l2bconfirm.OnBackClicked && !m_l2uimap.AttackIndClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			CmdCancel(source);
		}
		else if (m_l2uimap.AttackIndClicked)
		{
			m_l2uimap.CloseAttackInd();
			yield return StartCoroutine(action(source));
			source.Acted = true;
			CmdEnd();
		}
	}

	/// <summary>
	/// Area variant. The affected grids are highlighted and the player confirms with OK instead of
	/// picking a single target.
	/// </summary>
	private IEnumerator OnCmdWithRangeTarget(l2_ui_army source, List<GRIDXY> grids, func_source action)
	{
		ShowRangeInd(grids);
		m_l2bconfirm.Open(true, true, null);
		while (!m_l2bconfirm.OnBackClicked && !m_l2bconfirm.OnOkClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			CmdCancel(source);
		}
		else if (m_l2bconfirm.OnOkClicked)
		{
			CloseRangeInd();
			yield return StartCoroutine(action(source));
			source.Acted = true;
			CmdEnd();
		}
	}

	private IEnumerator OnCmdWithRangeTarget(l2_ui_army source, List<l2_ui_army> dests, func_source action)
	{
		List<GRIDXY> destgrids = new List<GRIDXY>();
		foreach (l2_ui_army dest in dests)
		{
			destgrids.Add(dest.GridXY);
		}
		yield return StartCoroutine(OnCmdWithRangeTarget(source, destgrids, action));
	}

	/// <summary>
	/// Confirm-only variant for commands with no target, such as weather changes.
	/// </summary>
	private IEnumerator OnCmdWithoutTarget(l2_ui_army source, func_source action)
	{
		m_l2bconfirm.Open(true, true, null);
		while (!m_l2bconfirm.OnBackClicked && !m_l2bconfirm.OnOkClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			CmdCancel(source);
		}
		else if (m_l2bconfirm.OnOkClicked)
		{
			m_l2uimap.CloseAttackInd();
			yield return StartCoroutine(action(source));
			source.Acted = true;
			CmdEnd();
		}
	}

	/// <summary>
	/// Target lists such as m_tongchang are filled by GetMenuV2 when the menu is built, so these
	/// commands act on targets computed for the menu the player just used.
	/// </summary>
	private IEnumerator OnCmdTongchang(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_tongchang, DoAttackNormalConroute));
	}

	private IEnumerator OnCmdYiji(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_tongchang, DoYiji));
	}

	private IEnumerator OnCmdTuji(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_tuji, DoAttackTujiInternal));
	}

	private IEnumerator OnCmdGongjian(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_gongshi, DoAttackGongshiInternal));
	}

	private IEnumerator OnCmdYiqi(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_yiqi, DoYiqiInternal));
	}

	private IEnumerator OnCmdHuoshi(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_huoshi, DoAttackHuoshiInternal));
	}

	private IEnumerator OnCmdHuoji(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_huoji, DoHuoji));
	}

	/// <summary>
	/// The tip shows cost over current qili. The cost itself is deducted inside the matching Do
	/// method.
	/// </summary>
	private IEnumerator OnCmdFubing(l2_ui_army army)
	{
		m_text_tips.text = "伏兵：消耗氣力30/" + army.Qili;
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_fubing, DoFubing));
	}

	private IEnumerator OnCmdHunluan(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_hunluan, DoHunluan));
	}

	private IEnumerator OnCmdNeihong(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_neihong, DoNeihong));
	}

	private IEnumerator OnCmdShoushi(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithRangeTarget(army, army.m_shoushi, DoShoushi));
	}

	private IEnumerator OnCmdMiehuo(l2_ui_army army)
	{
		yield return StartCoroutine(OnCmdWithRangeTarget(army, army.m_miehuo, DoMiehuo));
	}

	private IEnumerator OnCmdQiyu(l2_ui_army army)
	{
		m_text_tips.text = "祈雨：消耗氣力20/" + army.Qili;
		yield return StartCoroutine(OnCmdWithoutTarget(army, DoQiyu));
	}

	private IEnumerator OnCmdTianbian(l2_ui_army army)
	{
		m_text_tips.text = "天變：消耗氣力30/" + army.Qili;
		yield return StartCoroutine(OnCmdWithoutTarget(army, DoTianbian));
	}

	private IEnumerator OnCmdGuwu(l2_ui_army army)
	{
		// Targets are allies within 1 grid, with the source itself included.
		List<l2_ui_army> destlist = GetArmyInRange(army, 1, ARMY_FILTER.ALIAS, includeMyself: true);
		if (destlist == null)
		{
			CmdCancel(army);
		}
		else
		{
			m_text_tips.text = "鼓舞：消耗氣力25/" + army.Qili;
			yield return StartCoroutine(OnCmdWithRangeTarget(army, destlist, DoGuwu));
		}
	}

	/// <summary>
	/// Every living non-enemy army is highlighted, but DoJili applies the effect only to the
	/// source's main side list.
	/// </summary>
	private IEnumerator OnCmdJili(l2_ui_army army)
	{
		List<l2_ui_army> destlist = new List<l2_ui_army>();
		foreach (l2_ui_army value in m_army.Values)
		{
			if (!value.Dead && !value.IsEnemyOf(army))
			{
				destlist.Add(value);
			}
		}
		m_text_tips.text = "激勵：消耗氣力60/" + army.Qili;
		yield return StartCoroutine(OnCmdWithRangeTarget(army, destlist, DoJili));
	}

	private IEnumerator OnCmdLuoshi(l2_ui_army army)
	{
		m_text_tips.text = "落石：消耗氣力30/" + army.Qili;
		yield return StartCoroutine(OnCmdWithAttackTarget(army, army.m_luoshi, DoLuoshi));
	}

	private IEnumerator OnCmdLuosha(l2_ui_army army)
	{
		m_text_tips.text = "落沙：消耗氣力50/" + army.Qili;
		yield return StartCoroutine(OnCmdWithRangeTarget(army, army.m_luosha, DoLuosha));
	}

	private IEnumerator OnCmdShuiji(l2_ui_army army)
	{
		m_text_tips.text = "水計：消耗氣力50/" + army.Qili;
		yield return StartCoroutine(OnCmdWithRangeTarget(army, army.m_shuiji, DoShuiji));
	}

	private IEnumerator OnCmdZhanbu(l2_ui_army army)
	{
		m_text_tips.text = "占卜：消耗氣力50/" + army.Qili;
		yield return StartCoroutine(OnCmdWithoutTarget(army, DoZhanbu));
	}

	private IEnumerator OnCmdYaoshu(l2_ui_army army)
	{
		m_text_tips.text = "妖術：消耗氣力60/" + army.Qili;
		yield return StartCoroutine(OnCmdWithRangeTarget(army, army.m_yaoshu, DoYaoshu));
	}

	private IEnumerator OnCmdHuanshu(l2_ui_army army)
	{
		m_text_tips.text = "幻術：消耗氣力60/" + army.Qili;
		yield return StartCoroutine(OnCmdWithRangeTarget(army, army.m_huanshu, DoHuanshu));
	}

	private IEnumerator OnCmdZhiliao(l2_ui_army army)
	{
		List<l2_ui_army> destlist = GetArmyInRange(army, 1, ARMY_FILTER.ALIAS, includeMyself: true);
		if (destlist == null)
		{
			CmdCancel(army);
		}
		else
		{
			m_text_tips.text = "治療：消耗氣力35/" + army.Qili;
			yield return StartCoroutine(OnCmdWithRangeTarget(army, destlist, DoZhiliao));
		}
	}

	private IEnumerator OnCmdXianshu(l2_ui_army army)
	{
		List<l2_ui_army> destlist = new List<l2_ui_army>();
		foreach (l2_ui_army value in m_army.Values)
		{
			if (!value.Dead && !value.IsEnemyOf(army))
			{
				destlist.Add(value);
			}
		}
		m_text_tips.text = "仙術：消耗氣力50/" + army.Qili;
		yield return StartCoroutine(OnCmdWithRangeTarget(army, destlist, DoXianshu));
	}

	/// <summary>
	/// Quick-move command. Unlike the other commands it does not mark the army Acted, so the army
	/// keeps its action and moves with 10 extra points.
	/// </summary>
	private IEnumerator OnCmdSugong(l2_ui_army army)
	{
		m_text_tips.text = "速攻：消耗氣力25/" + army.Qili;
		m_l2bconfirm.Open(true, true, null);
		while (!m_l2bconfirm.OnBackClicked && !m_l2bconfirm.OnOkClicked)
		{
			yield return 1;
		}
		if (m_l2bconfirm.OnBackClicked)
		{
			CmdCancel(army);
			yield break;
		}
		if (m_l2bconfirm.OnOkClicked)
		{
			m_l2uimap.CloseAttackInd();
			yield return StartCoroutine(DoSugong(army));
		}
		CmdEnd();
	}

	private IEnumerator OnCmdLuanshe(l2_ui_army army)
	{
		m_text_tips.text = "亂射：消耗氣力50/" + army.Qili;
		// Yielding the nested iterator directly also waits for it to finish, just like the
		// StartCoroutine form used elsewhere.
		yield return OnCmdWithRangeTarget(army, army.m_luanshe, DoLuanshe);
	}

	private IEnumerator OnCmdFenfa(l2_ui_army army)
	{
		m_text_tips.text = "奮發：消耗氣力30/" + army.Qili;
		yield return OnCmdWithRangeTarget(army, army.m_fenfa, DoFenfa);
	}

	private void ShowTargetInd(List<l2_ui_army> list)
	{
		List<GRIDXY> list2 = new List<GRIDXY>();
		foreach (l2_ui_army item in list)
		{
			list2.Add(item.GridXY);
		}
		ShowAttackInd(list2);
	}

	private void ShowTargetInd(List<GRIDXY> list)
	{
		ShowAttackInd(list);
	}

	private void ShowRangeInd(List<l2_ui_army> list)
	{
		List<GRIDXY> list2 = new List<GRIDXY>();
		foreach (l2_ui_army item in list)
		{
			list2.Add(item.GridXY);
		}
		ShowRangeInd(list2);
	}

	private void ShowRangeInd(List<GRIDXY> list)
	{
		m_l2uimap.ShowRange(list);
	}

	private void CloseRangeInd()
	{
		m_l2uimap.CloseRange();
	}

	/// <summary>
	/// Formation change. Without BUZHEN it uses up the army's action. With BUZHEN it sets Buzhen
	/// and uses up the action only if the army has already moved, so the army can change formation
	/// and then still move.
	/// </summary>
	private IEnumerator CmdZhenxingInternal(l2_ui_army army)
	{
		m_uizhenxing.Open(army.m_dataarmy.m_hero);
		while (!m_uizhenxing.OnOkClicked && !m_uizhenxing.OnCancelClicked)
		{
			yield return 1;
		}
		if (m_uizhenxing.OnOkClicked)
		{
			army.Zhenxing = m_uizhenxing.ZhenxingSelected;
			yield return new WaitForSeconds(1f);
			if (!army.isSkill(SKILL.BUZHEN))
			{
				army.Acted = true;
			}
			else
			{
				army.Buzhen = true;
				m_uitalk.Show(army.ArmyId, "改變陣型,準備戰鬥！");
				while (!m_uitalk.Clicked)
				{
					yield return 1;
				}
				if (army.Moved)
				{
					army.Acted = true;
				}
			}
		}
		else if (m_uizhenxing.OnCancelClicked && army.Moved)
		{
			army.Acted = true;
		}
		CmdEnd();
	}

	/// <summary>
	/// Direction change waits only for a direction and does not mark the army Acted.
	/// </summary>
	private IEnumerator OnCmdFangxiangInternal(l2_ui_army army)
	{
		m_uidir_select.Open(army.transform.position);
		while (!m_uidir_select.OnDirSelected)
		{
			yield return 1;
		}
		army.Dir = m_uidir_select.SelectedDir;
		CmdEnd();
	}

	public void OnCmdTurnEnd()
	{
		UnHookAll();
		m_l2uisys.gameObject.SetActive(value: false);
		StartCoroutine(CmdTurnEndCoroute());
	}

	/// <summary>
	/// On yes, every army in the current side's main list is marked Acted and the turn check then
	/// moves on. The list is m_army_groupb when the current group is side b's id, and m_army_groupa
	/// otherwise.
	/// </summary>
	private IEnumerator CmdTurnEndCoroute()
	{
		m_confirmbox.Show("確定結束本回合嗎?");
		m_dynmenu_armymain.Close();
		while (!m_confirmbox.YesClicked && !m_confirmbox.NoClicked)
		{
			yield return 1;
		}
		if (m_confirmbox.YesClicked)
		{
			List<l2_ui_army> l2armylist = m_army_groupa;
			if (m_curgroup.m_id == m_battle.m_groupidb)
			{
				l2armylist = m_army_groupb;
			}
			foreach (l2_ui_army item in l2armylist)
			{
				item.Acted = true;
			}
			CmdEnd();
		}
		else if (m_confirmbox.NoClicked)
		{
			m_confirmbox.Close();
			m_l2uisys.gameObject.SetActive(value: true);
			OnArmyClicked = OnSelectSourceArmy;
		}
	}

	public void OnCmdFallBack()
	{
		UnHookAll();
		StartCoroutine(CmdFallBack());
	}

	/// <summary>
	/// Retreat. It offers the current side's armies that are alive, not under arrest, not Hunluan
	/// and not Acted. If any chosen hero lives in the defended city, the player also picks a
	/// destination city.
	/// </summary>
	private IEnumerator CmdFallBack()
	{
		m_l2uisys.gameObject.SetActive(value: false);
		m_dynmenu_armymain.Close();
		List<l2_ui_army> alivehero = new List<l2_ui_army>();
		List<l2_ui_army> player_group = m_army_groupa;
		if (m_curgroup.m_id == m_battle.m_groupidb)
		{
			player_group = m_army_groupb;
		}
		// A neighbouring city qualifies when it belongs to the current group or has group id 0.
		// With no such city the retreat is refused.
		List<DataCity> neighborcity = m_battle.m_defend_city.GetCityLinkByFilter((DataCity city) => (city.m_groupid != m_curgroup.m_id && city.m_groupid != 0) ? false : true);
		if (neighborcity == null || neighborcity.Count == 0)
		{
			m_uisysinfo.ShowSysInfo("沒有可以撤退的城市", 2);
			yield return new WaitForSeconds(2f);
			CmdEnd();
			yield break;
		}
		foreach (l2_ui_army l2army in player_group)
		{
			if (!l2army.Dead && !l2army.m_dataarmy.m_underarrest && !l2army.Hunluan && !l2army.Acted)
			{
				alivehero.Add(l2army);
			}
		}
		listv2_celllist celllist = listv2_celllist.FromL2Armylist(alivehero);
		m_uilistv2.Show(celllist, 1, celllist.m_celllist.Count);
		while (!m_uilistv2.NoClicked && !m_uilistv2.YesClicked)
		{
			yield return 1;
		}
		if (m_uilistv2.NoClicked)
		{
			CmdEnd();
			yield break;
		}
		bool needselectcity = false;
		List<l2_ui_army> leavelist = new List<l2_ui_army>();
		foreach (int idx in m_uilistv2.SelectedCell)
		{
			// SelectedCell holds indexes into alivehero, in the order of the list shown to the
			// player.
			leavelist.Add(alivehero[idx]);
			if (alivehero[idx].m_dataarmy.m_hero.m_city == m_battle.m_defend_city.m_id)
			{
				needselectcity = true;
			}
		}
		if (needselectcity)
		{
			listv2_celllist cellcitylist = listv2_celllist.FromCitylist(neighborcity);
			m_uilistv2.Show(cellcitylist, 1, 1);
			while (!m_uilistv2.NoClicked && !m_uilistv2.YesClicked)
			{
				yield return 1;
			}
			if (m_uilistv2.NoClicked)
			{
				CmdEnd();
				yield break;
			}
			bool cur_reselect_taishou = false;
			// Heroes based in the defended city are moved to the chosen city, and a new governor
			// is chosen there. If a governor left, the defended city picks a new one when heroes
			// remain in it.
			DataCity fallbackcity = neighborcity[m_uilistv2.LastClicked];
			foreach (l2_ui_army army in leavelist)
			{
				if (army.m_dataarmy.m_hero.m_city == m_battle.m_defend_city.m_id)
				{
					if (army.m_dataarmy.m_hero.m_taishou)
					{
						cur_reselect_taishou = true;
					}
					Datacenter.Instance.HeroMove(army.m_dataarmy.m_hero, fallbackcity);
					l2_helper.AutoSelectTaishou(fallbackcity);
				}
			}
			if (cur_reselect_taishou && m_battle.m_defend_city.m_herolist.Count > 0)
			{
				l2_helper.AutoSelectTaishou(m_battle.m_defend_city);
			}
		}
		if (leavelist.Count != 0)
		{
			yield return StartCoroutine(DoLeaveInternal(leavelist));
		}
		CmdEnd();
	}

	private void UnHookAll()
	{
		OnArmyClicked = null;
		OnMapClicked = null;
		OnAttackIndClicked = null;
	}

	/// <summary>
	/// Move points come from the formation's Jidong for the army's group, plus 10 while Sugong is
	/// active. The callback passed to the map returns true for cells that have an opposing army in
	/// a four-way neighbour, and only when the story config enables m_zoc. For example, probing
	/// (5,5) with an enemy at (6,5) returns true.
	/// </summary>
	public List<GRIDXY> GetMoveRange(l2_ui_army l2army_source)
	{
		ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(l2army_source.m_dataarmy.m_hero.m_zhenxing);
		ZhenxingTypeDetail ztd = Datacenter.Instance.GetZhenxingTypeDetail(zi.m_type);
		int left_xy = zi.Jidong(l2army_source.Group);
		if (l2army_source.Sugong)
		{
			left_xy += 10;
		}
		return l2_battle_map.Instance.GetMoveRange(l2army_source.GridXY, left_xy, ztd, delegate(int x, int y)
		{
			if (!Datacenter.Instance.m_storycfg.m_zoc)
			{
				return false;
			}
			// One GRIDXY is reused for all four neighbour probes by rewriting its x and y.
			GRIDXY checkxy = new GRIDXY(x, y);
			checkxy.x = x + 1;
			l2_ui_army army = GetArmy(checkxy);
			if (army != null && army.isAttacker != l2army_source.isAttacker)
			{
				return true;
			}
			checkxy.x = x - 1;
			l2_ui_army army2 = GetArmy(checkxy);
			if (army2 != null && army2.isAttacker != l2army_source.isAttacker)
			{
				return true;
			}
			checkxy.x = x;
			checkxy.y = y + 1;
			l2_ui_army army3 = GetArmy(checkxy);
			if (army3 != null && army3.isAttacker != l2army_source.isAttacker)
			{
				return true;
			}
			checkxy.x = x;
			checkxy.y = y - 1;
			l2_ui_army army4 = GetArmy(checkxy);
			if (army4 != null && army4.isAttacker != l2army_source.isAttacker)
			{
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Coroutine form of GetMoveRange. The reachable grids reach the caller through OnCompleted
	/// once the map's coroutine finishes.
	/// </summary>
	public IEnumerator GetMoveRangeV2(l2_ui_army l2army_source, Action<List<GRIDXY>> OnCompleted)
	{
		ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(l2army_source.m_dataarmy.m_hero.m_zhenxing);
		ZhenxingTypeDetail ztd = Datacenter.Instance.GetZhenxingTypeDetail(zi.m_type);
		int left_xy = zi.Jidong(l2army_source.Group);
		if (l2army_source.Sugong)
		{
			left_xy += 10;
		}
		yield return StartCoroutine(l2_battle_map.Instance.GetMoveRange(l2army_source.GridXY, left_xy, ztd, delegate(int x, int y)
		{
			if (!Datacenter.Instance.m_storycfg.m_zoc)
			{
				return false;
			}
			List<l2_ui_army> enemylist = GetArmyInRange(l2army_source, 1, ARMY_FILTER.ENEMY);
			if (enemylist != null && enemylist.Count > 0)
			{
				return true;
			}
			return false;
		}, OnCompleted));
	}

	/// <summary>
	/// A null or empty list closes the indicators instead of showing an empty set.
	/// </summary>
	private void ShowAttackInd(List<GRIDXY> list)
	{
		if (list != null && list.Count != 0)
		{
			m_l2uimap.ShowAttackInd(list);
		}
		else
		{
			m_l2uimap.CloseAttackInd();
		}
	}

	/// <summary>
	/// Keeps a copy of the last pointer grid in m_debug_last_point and moves the pointer sprite to
	/// that grid.
	/// </summary>
	public void SetPointer(GRIDXY xy)
	{
		m_debug_last_point = xy.Clone();
		m_ui_pointer.transform.localPosition = m_l2uimap.Grid2Pos(xy);
	}

	/// <summary>
	/// With no forced weather, the rain chance moves from 0.5 to 0.2 as the defended city's
	/// normalized vertical position goes from 0 to 1. For example, 0.5 gives 0.35. Rain is split
	/// evenly between heavy and normal; otherwise cloud and fine are equally likely. Wind is always
	/// re-rolled.
	/// </summary>
	private void UpdateWeather(WEATHER wth = WEATHER.NONE)
	{
		if (wth == WEATHER.NONE)
		{
			float rainrate = Mathf.Lerp(0.5f, 0.2f, m_battle.m_defend_city.m_vpos_normalize);
			if (UnityEngine.Random.Range(0f, 1f) < rainrate)
			{
				if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
				{
					m_battle.m_weather = WEATHER.HEAVYRAIN;
				}
				else
				{
					m_battle.m_weather = WEATHER.RAIN;
				}
			}
			else if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
			{
				m_battle.m_weather = WEATHER.CLOUD;
			}
			else
			{
				m_battle.m_weather = WEATHER.FINE;
			}
		}
		else
		{
			m_battle.m_weather = wth;
		}
		// Random.Range with integers excludes the upper bound, so wind values run from 0 to 8.
		// UpdateFire does not spread fire when the value is 0.
		m_battle.m_wind_dir = (WIND_DIR)UnityEngine.Random.Range(0, 9);
		m_l2uibattleinfo.UpdateWeatherInfo(m_battle.m_weather, m_battle.m_wind_dir);
		m_l2uimap.UpdateWeather(m_battle.m_weather);
	}

	/// <summary>
	/// Rain only puts fires out: 0.6 for RAIN, 0.8 for HEAVYRAIN. Fine weather spreads fire with
	/// 0.9 and closes it with 0.2; any other weather uses 0.4 and 0.3. Spreading happens before
	/// closing and only when there is wind.
	/// </summary>
	private void UpdateFire()
	{
		if (m_battle.m_weather == WEATHER.RAIN || m_battle.m_weather == WEATHER.HEAVYRAIN)
		{
			float closeprob2 = 0f;
			closeprob2 = ((m_battle.m_weather == WEATHER.RAIN) ? 0.6f : 0.8f);
			m_l2bmap.RandomFireClosed(closeprob2);
			return;
		}
		float closeprob = 0f;
		float runningprob = 0f;
		if (m_battle.m_weather == WEATHER.FINE)
		{
			closeprob = 0.2f;
			runningprob = 0.9f;
		}
		else
		{
			closeprob = 0.3f;
			runningprob = 0.4f;
		}
		if (m_battle.m_wind_dir != 0)
		{
			m_l2bmap.RandomFireRunning(m_battle.m_wind_dir, runningprob);
		}
		m_l2bmap.RandomFireClosed(closeprob);
	}

	public void UpdateShibingInfo()
	{
		// Shows fighting soldiers per side and whether armies are still to arrive, along with grain.
		int groupafightshibing = m_battle.GetShibing(attacker: true, first: true, second: false, allies: true);
		int groupaslcbingnum = m_battle.GetShibing(attacker: true, first: false, second: true, allies: true);
		m_l2uibattleinfo.SetShibingInfo(attacker: true, groupafightshibing, groupaslcbingnum != 0, m_battle.m_groupa_bingliang);
		int groupbfightshibing = m_battle.GetShibing(attacker: false, first: true, second: false, allies: true);
		int groupbslcbingnum = m_battle.GetShibing(attacker: false, first: false, second: true, allies: true);
		m_l2uibattleinfo.SetShibingInfo(attacker: false, groupbfightshibing, groupbslcbingnum != 0, m_battle.m_groupb_bingliang);
	}

	/// <summary>
	/// Collects armies whose ids the map reports within range of the source. The source is skipped
	/// unless includeMyself is set, and includeMyself also adds the source when the map did not
	/// list it. The ENEMY filter cannot include the source, because it shares the source's side.
	/// </summary>
	private List<l2_ui_army> GetArmyInRange(l2_ui_army l2army_source, int range, ARMY_FILTER filter = ARMY_FILTER.ALL, bool includeMyself = false)
	{
		List<l2_ui_army> list = new List<l2_ui_army>();
		List<int> armyIdInRange = l2_battle_map.Instance.GetArmyIdInRange(l2army_source.GridXY, range);
		foreach (int item in armyIdInRange)
		{
			l2_ui_army rangearmy = m_army[item];
			if (filter == ARMY_FILTER.ALIAS)
			{
				if (rangearmy.isAttacker == l2army_source.isAttacker)
				{
					if (!includeMyself && l2army_source.ArmyId == item)
					{
						continue;
					}
					list.Add(rangearmy);
				}
			}
			else if (filter == ARMY_FILTER.ENEMY)
			{
				if (rangearmy.isAttacker != l2army_source.isAttacker)
				{
					list.Add(rangearmy);
				}
			}
			else
			{
				if (!includeMyself && l2army_source.ArmyId == item)
				{
					continue;
				}
				list.Add(rangearmy);
			}
		}
		if (includeMyself && !list.Contains(l2army_source))
		{
			list.Add(l2army_source);
		}
		return list;
	}

	/// <summary>
	/// Resolves a defeated army in three steps. The hero may die, depending on the WU_PK gap; a
	/// living hero may be captured when the two armies are adjacent or share a cell; and the winner
	/// may learn the loser's formation. The winner always gets experience.
	/// </summary>
	private IEnumerator DoKill(l2_ui_army source, l2_ui_army dest, float catch_rate = 0.5f)
	{
		string deadcontent = $"{dest.ToColorStr(inuibox: true)}軍被{source.ToColorStr(inuibox: true)}軍擊敗!";
		m_msgbox.Show(deadcontent);
		while (!m_msgbox.Clicked)
		{
			yield return 1;
		}
		bool source_has_hourse = l2_helper.hasHourse(source.m_dataarmy.m_hero);
		bool dest_has_hourse = l2_helper.hasHourse(dest.m_dataarmy.m_hero);
		int dlt_x = Mathf.Abs(source.GridXY.x - dest.GridXY.x);
		int dlt_y = Mathf.Abs(source.GridXY.y - dest.GridXY.y);
		bool beside = (dlt_x == 1 && dlt_y == 0) || (dlt_x == 0 && dlt_y == 1) || (dlt_x == 0 && dlt_y == 0);
		if (Datacenter.Instance.m_storycfg.m_battle_dead && !dest.m_dataarmy.m_hero.Dead())
		{
			float dead_rate = 0f;
			// Death chance by WU_PK gap: over 30 gives 0.2, over 20 gives 0.1, and over 10 or over
			// 5 give 0.05 or 0.01, but only when the winner's WU_PK is at least 100. For example,
			// 105 against 98 (gap 7) gives 0.01.
			if (source.m_dataarmy.m_hero.WU_PK - dest.m_dataarmy.m_hero.WU_PK > 30)
			{
				dead_rate = 0.2f;
			}
			else if (source.m_dataarmy.m_hero.WU_PK - dest.m_dataarmy.m_hero.WU_PK > 20)
			{
				dead_rate = 0.1f;
			}
			else if (source.m_dataarmy.m_hero.WU_PK - dest.m_dataarmy.m_hero.WU_PK > 10 && source.m_dataarmy.m_hero.WU_PK >= 100)
			{
				dead_rate = 0.05f;
			}
			else if (source.m_dataarmy.m_hero.WU_PK - dest.m_dataarmy.m_hero.WU_PK > 5 && source.m_dataarmy.m_hero.WU_PK >= 100)
			{
				dead_rate = 0.01f;
			}
			if (dead_rate > 0f && UnityEngine.Random.Range(0f, 1f) < dead_rate)
			{
				dest.m_dataarmy.m_hero.m_state = HEROSTATE.DEAD;
				string deadkill = $"{dest.ToColorStr(inuibox: true)}战死";
				m_msgbox.Show(deadkill);
				while (!m_msgbox.Clicked)
				{
					yield return 1;
				}
			}
		}
		if (!dest.m_dataarmy.m_hero.Dead() && catch_rate > 0f)
		{
			// Capture starts from catch_rate, gets +0.2 when only the winner has a horse and -0.4
			// when only the loser has one, and is clamped to 0..1. For example, 0.5 with only the
			// loser mounted gives 0.1. Passing 0 skips capture entirely.
			if (source_has_hourse && dest_has_hourse)
			{
			}
			else if (source_has_hourse && !dest_has_hourse)
			{
				catch_rate = Mathf.Clamp(catch_rate + 0.2f, 0f, 1f);
			}
			else if (!source_has_hourse && dest_has_hourse)
			{
				catch_rate = Mathf.Clamp(catch_rate - 0.4f, 0f, 1f);
			}
			if (beside && catch_rate > 0f && UnityEngine.Random.Range(0f, 1f) < catch_rate)
			{
				dest.m_dataarmy.m_underarrest = true;
				if (source.IsEnemyOf(dest))
				{
					m_uisysinfo.ShowSysInfo($"{dest.m_dataarmy.m_hero.ToColorStr()}被{source.m_dataarmy.m_hero.ToColorStr()}抓住", 2);
					yield return new WaitForSeconds(2f);
					l2_helper.AddYongming(source, 100);
				}
			}
			else if (source.IsEnemyOf(dest))
			{
				l2_helper.AddYongming(source, 50);
			}
		}
		// The formation is learned with a chance of m_grow percent, and only if the winner does
		// not already have it.
		if (dest.Zhenxing != 0 && !source.m_dataarmy.m_hero.CheckZhenxingAvalid(dest.Zhenxing) && UnityEngine.Random.Range(0, 100) < source.m_dataarmy.m_hero.m_grow)
		{
			source.m_dataarmy.m_hero.SetZhenxingAvalid(dest.Zhenxing);
			m_uisysinfo.ShowSysInfo($"{source.ToColorStr()}學會了<color=#A00000ff>{Datacenter.Instance.GetZhenxingString(dest.Zhenxing)}</color>陣", 2);
			SoundManager.instance.PlayEF(EFFECT.SUCESS);
			yield return new WaitForSeconds(2f);
		}
		// Experience is 150 + 150 * m_grow / 10 in integer maths. For example, m_grow 7 gives 150
		// + 105 = 255.
		yield return StartCoroutine(AddExp(source, 150 + 150 * source.m_dataarmy.m_hero.m_grow / 10));
	}

	/// <summary>
	/// Builds the command menu, storing commands in m_mainmenu and returning labels at the same
	/// indexes; StartArmyMenu depends on this. As side effects it refreshes the army's cached
	/// target lists, which the command coroutines later use. beforemove selects the full menu;
	/// otherwise it builds the follow-up menu after a move.
	/// </summary>
	public List<string> GetMenuV2(l2_ui_army army, bool beforemove = true)
	{
		List<L2ARMYCMD> list = new List<L2ARMYCMD>();
		List<string> list2 = new List<string>();
		army.m_mainmenu = null;
		army.m_tongchang = null;
		army.m_tuji = null;
		army.m_gongshi = null;
		army.m_huoshi = null;
		army.m_yiqi = null;
		army.m_huoji = null;
		army.m_fubing = null;
		army.m_hunluan = null;
		army.m_neihong = null;
		army.m_luoshi = null;
		army.m_luosha = null;
		army.m_shuiji = null;
		army.m_yaoshu = null;
		army.m_huanshu = null;
		army.m_luanshe = null;
		army.m_fenfa = null;
		army.m_shoushi = null;
		if (beforemove)
		{
			list.Add(L2ARMYCMD.YIDONG);
			list2.Add("移動");
			if (!army.Hunluan)
			{
				// Both branches add ZHENXING; only the label changes for armies with BUZHEN.
				if (army.isSkill(SKILL.BUZHEN))
				{
					list.Add(L2ARMYCMD.ZHENXING);
					list2.Add("佈陣");
				}
				else
				{
					list.Add(L2ARMYCMD.ZHENXING);
					list2.Add("陣型");
				}
				list.Add(L2ARMYCMD.FANGXIANG);
				list2.Add("方向");
			}
			army.m_tongchang = CheckTongchang(army);
			if (army.m_tongchang != null && army.m_tongchang.Count > 0)
			{
				list.Add(L2ARMYCMD.TONGCHANG);
				list2.Add("攻擊");
				list.Add(L2ARMYCMD.YIJI);
				list2.Add("一騎");
			}
			if (!army.Hunluan)
			{
				army.m_yiqi = CheckYiqi(army);
				if (army.m_yiqi != null && army.m_yiqi.Count > 0)
				{
					list.Add(L2ARMYCMD.YIQI);
					list2.Add("一齊");
				}
				army.m_gongshi = CheckGongshi(army);
				if (army.m_gongshi != null && army.m_gongshi.Count > 0)
				{
					list.Add(L2ARMYCMD.GONGSHI);
					list2.Add("弓矢");
				}
				army.m_huoshi = CheckHuoshi(army);
				if (army.m_huoshi != null && army.m_huoshi.Count > 0)
				{
					list.Add(L2ARMYCMD.HUOJIAN);
					list2.Add("火矢");
				}
				army.m_tuji = CheckTuji(army);
				if (army.m_tuji != null && army.m_tuji.Count > 0)
				{
					list.Add(L2ARMYCMD.TUJI);
					list2.Add("突擊");
				}
				army.m_huoji = CheckHuoji(army);
				if (army.m_huoji != null && army.m_huoji.Count > 0)
				{
					list.Add(L2ARMYCMD.HUOJI);
					list2.Add("火計");
				}
				army.m_fubing = CheckFubing(army);
				if (army.m_fubing != null && army.m_fubing.Count > 0)
				{
					list.Add(L2ARMYCMD.FUBING);
					list2.Add("伏兵");
				}
				army.m_hunluan = CheckHunluan(army);
				if (army.m_hunluan != null && army.m_hunluan.Count > 0)
				{
					list.Add(L2ARMYCMD.HUNLUAN);
					list2.Add("混亂");
				}
				army.m_neihong = CheckNeihong(army);
				if (army.m_neihong != null && army.m_neihong.Count > 0)
				{
					list.Add(L2ARMYCMD.NEIHONG);
					list2.Add("內訌");
				}
				army.m_shoushi = CheckShoushi(army);
				if (army.m_shoushi != null && army.m_shoushi.Count > 0)
				{
					list.Add(L2ARMYCMD.SHOUSHI);
					list2.Add("收拾");
				}
				army.m_miehuo = CheckMiehuo(army);
				if (army.m_miehuo != null && army.m_miehuo.Count > 0)
				{
					list.Add(L2ARMYCMD.MIEHUO);
					list2.Add("滅火");
				}
				// The qili thresholds here match the amounts the matching Do methods deduct, so a
				// listed skill can always be paid for in full.
				if (army.isSkill(SKILL.QIYU) && m_battle.m_weather != WEATHER.HEAVYRAIN && m_battle.m_weather != WEATHER.RAIN && army.Qili >= 20)
				{
					list.Add(L2ARMYCMD.QIYU);
					list2.Add("祈雨");
				}
				if (army.isSkill(SKILL.TIANBIAN) && army.Qili >= 30)
				{
					list.Add(L2ARMYCMD.TIANBIAN);
					list2.Add("天變");
				}
				if (army.isSkill(SKILL.GUWU) && army.Qili >= 25)
				{
					list.Add(L2ARMYCMD.GUWU);
					list2.Add("鼓舞");
				}
				if (army.isSkill(SKILL.JILI) && army.Qili >= 60)
				{
					list.Add(L2ARMYCMD.JILI);
					list2.Add("激勵");
				}
				army.m_luoshi = CheckLuoshi(army);
				if (army.m_luoshi != null && army.m_luoshi.Count > 0)
				{
					list.Add(L2ARMYCMD.LUOSHI);
					list2.Add("落石");
				}
				army.m_luosha = CheckLuosha(army);
				if (army.m_luosha != null && army.m_luosha.Count > 0)
				{
					list.Add(L2ARMYCMD.LUOSHA);
					list2.Add("落沙");
				}
				army.m_shuiji = CheckShuiji(army);
				if (army.m_shuiji != null && army.m_shuiji.Count > 0)
				{
					list.Add(L2ARMYCMD.SHUIJI);
					list2.Add("水計");
				}
				if (army.isSkill(SKILL.ZHANBU) && army.Qili >= 50)
				{
					list.Add(L2ARMYCMD.ZHANBU);
					list2.Add("占卜");
				}
				army.m_yaoshu = CheckYaoshu(army);
				if (army.m_yaoshu != null && army.m_yaoshu.Count > 0)
				{
					list.Add(L2ARMYCMD.YAOSHU);
					list2.Add("妖術");
				}
				army.m_huanshu = CheckHuanshu(army);
				if (army.m_huanshu != null && army.m_huanshu.Count > 0)
				{
					list.Add(L2ARMYCMD.HUANSHU);
					list2.Add("幻術");
				}
				if (army.isSkill(SKILL.ZHILIAO) && army.Qili >= 35)
				{
					list.Add(L2ARMYCMD.ZHILIAO);
					list2.Add("治療");
				}
				if (army.isSkill(SKILL.XIANSHU) && army.Qili >= 50)
				{
					list.Add(L2ARMYCMD.XIANSHU);
					list2.Add("仙術");
				}
				if (!army.Sugong && army.isSkill(SKILL.SUGONG) && army.Qili >= 25)
				{
					list.Add(L2ARMYCMD.SUGONG);
					list2.Add("速攻");
				}
				army.m_luanshe = CheckLuanshe(army);
				if (army.m_luanshe != null && army.m_luanshe.Count > 0)
				{
					list.Add(L2ARMYCMD.LUANSHE);
					list2.Add("亂射");
				}
				army.m_fenfa = CheckFenfa(army);
				if (army.m_fenfa != null && army.m_fenfa.Count > 0)
				{
					list.Add(L2ARMYCMD.FENFA);
					list2.Add("奮發");
				}
			}
		}
		else
		{
			// After a move, only one BUZHEN formation change is offered, and only until Buzhen is
			// set. Arrows need QISHE, and normal attack and TUJI stay available.
			if (!army.Hunluan && army.isSkill(SKILL.BUZHEN) && !army.Buzhen)
			{
				list.Add(L2ARMYCMD.ZHENXING);
				list2.Add("佈陣");
			}
			army.m_tongchang = CheckTongchang(army);
			if (army.m_tongchang != null && army.m_tongchang.Count > 0)
			{
				list.Add(L2ARMYCMD.TONGCHANG);
				list2.Add("攻擊");
				list.Add(L2ARMYCMD.YIJI);
				list2.Add("一騎");
			}
			if (!army.Hunluan)
			{
				if (army.isSkill(SKILL.QISHE))
				{
					army.m_gongshi = CheckGongshi(army);
					if (army.m_gongshi != null && army.m_gongshi.Count > 0)
					{
						list.Add(L2ARMYCMD.GONGSHI);
						list2.Add("弓矢");
					}
					army.m_huoshi = CheckHuoshi(army);
					if (army.m_huoshi != null && army.m_huoshi.Count > 0)
					{
						list.Add(L2ARMYCMD.HUOJIAN);
						list2.Add("火矢");
					}
				}
				army.m_tuji = CheckTuji(army);
				if (army.m_tuji != null && army.m_tuji.Count > 0)
				{
					list.Add(L2ARMYCMD.TUJI);
					list2.Add("突擊");
				}
			}
		}
		army.m_mainmenu = list;
		return list2;
	}

	/// <summary>
	/// Adjacent enemies, or null when there are none. Menu code treats null and empty the same way.
	/// </summary>
	private List<l2_ui_army> CheckTongchang(l2_ui_army army)
	{
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Needs the HEYI formation or the BK_WUZI item. An adjacent enemy qualifies when more than one
	/// army hostile to it stands next to it, meaning the source plus at least one other, because
	/// DoYiqiInternal sends all of them in.
	/// </summary>
	private List<l2_ui_army> CheckYiqi(l2_ui_army army)
	{
		if (army.Zhenxing != ZHENXING.HEYI && !army.m_dataarmy.m_hero.HasItem(ITEM.BK_WUZI))
		{
			return null;
		}
		List<l2_ui_army> list = new List<l2_ui_army>();
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			foreach (l2_ui_army item in armyInRange)
			{
				List<l2_ui_army> surrounding = GetArmyInRange(item, 1, ARMY_FILTER.ENEMY);
				if (surrounding.Count > 1)
				{
					list.Add(item);
				}
			}
			if (list.Count > 0)
			{
				return list;
			}
		}
		return null;
	}

	/// <summary>
	/// Range comes from CalcShecheng. When the source is a defender, enemies with TENGJIA are
	/// dropped. The i-- keeps the index in place after each RemoveAt.
	/// </summary>
	private List<l2_ui_army> CheckGongshi(l2_ui_army army)
	{
		int range = l2_helper.CalcShecheng(army);
		List<l2_ui_army> armyInRange = GetArmyInRange(army, range, ARMY_FILTER.ENEMY);
		if (!army.isAttacker)
		{
			for (int i = 0; i < armyInRange.Count; i++)
			{
				if (armyInRange[i].isSkill(SKILL.TENGJIA))
				{
					armyInRange.RemoveAt(i);
					i--;
				}
			}
		}
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Fire arrows need FINE or CLOUD weather and the HUOJIAN skill. The comparator returns -1 when
	/// only x has TENGJIA, so TENGJIA armies sort to the front.
	/// </summary>
	private List<l2_ui_army> CheckHuoshi(l2_ui_army army)
	{
		if (m_battle.m_weather != WEATHER.FINE && m_battle.m_weather != WEATHER.CLOUD)
		{
			return null;
		}
		if (!army.isSkill(SKILL.HUOJIAN))
		{
			return null;
		}
		int range = l2_helper.CalcShecheng(army);
		List<l2_ui_army> armyInRange = GetArmyInRange(army, range, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			armyInRange.Sort(delegate(l2_ui_army x, l2_ui_army y)
			{
				if (!x.isSkill(SKILL.TENGJIA) && y.isSkill(SKILL.TENGJIA))
				{
					return 1;
				}
				return (x.isSkill(SKILL.TENGJIA) && !y.isSkill(SKILL.TENGJIA)) ? (-1) : 0;
			});
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Only FENGSHI and YULIN formations can charge, and only at adjacent enemies.
	/// </summary>
	private List<l2_ui_army> CheckTuji(l2_ui_army army)
	{
		if (army.Zhenxing != ZHENXING.FENGSHI && army.Zhenxing != ZHENXING.YULIN)
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Candidate cells are the four neighbours that are not ZHAO or SHUI and not already burning.
	/// They are grids and may be empty.
	/// </summary>
	private List<GRIDXY> CheckHuoji(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.HUOJI))
		{
			return null;
		}
		if (m_battle.m_weather == WEATHER.HEAVYRAIN || m_battle.m_weather == WEATHER.RAIN)
		{
			return null;
		}
		List<GRIDXY> list = new List<GRIDXY>();
		list.Add(new GRIDXY(army.GridXY.x + 1, army.GridXY.y));
		list.Add(new GRIDXY(army.GridXY.x - 1, army.GridXY.y));
		list.Add(new GRIDXY(army.GridXY.x, army.GridXY.y + 1));
		list.Add(new GRIDXY(army.GridXY.x, army.GridXY.y - 1));
		List<GRIDXY> list2 = new List<GRIDXY>();
		foreach (GRIDXY item in list)
		{
			L2Terrian terrian = m_l2bmap.GetTerrian(item);
			bool fire = m_l2bmap.GetFire(item);
			if (terrian != L2Terrian.ZHAO && terrian != L2Terrian.SHUI && !fire)
			{
				list2.Add(item);
			}
		}
		if (list2.Count > 0)
		{
			return list2;
		}
		return null;
	}

	/// <summary>
	/// Costs 30 qili and reaches enemies within 4 grids that stand on SEN terrain.
	/// </summary>
	private List<l2_ui_army> CheckFubing(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.FUBING))
		{
			return null;
		}
		if (army.Qili < 30)
		{
			return null;
		}
		List<l2_ui_army> list = new List<l2_ui_army>();
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 4, ARMY_FILTER.ENEMY);
		foreach (l2_ui_army item in armyInRange)
		{
			L2Terrian terrian = m_l2bmap.GetTerrian(item.GridXY);
			if (terrian == L2Terrian.SEN)
			{
				list.Add(item);
			}
		}
		if (list.Count > 0)
		{
			return list;
		}
		return null;
	}

	/// <summary>
	/// Adjacent enemies that do not already have Hunluan set.
	/// </summary>
	private List<l2_ui_army> CheckHunluan(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.HUNLUAN))
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		List<l2_ui_army> list = new List<l2_ui_army>();
		foreach (l2_ui_army item in armyInRange)
		{
			if (!item.Hunluan)
			{
				list.Add(item);
			}
		}
		if (list.Count > 0)
		{
			return list;
		}
		return null;
	}

	/// <summary>
	/// An adjacent enemy qualifies only when it has an ally of its own next to it, because
	/// DoNeihong makes it attack that ally.
	/// </summary>
	private List<l2_ui_army> CheckNeihong(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.NEIHONG))
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		if (armyInRange.Count < 0)
		{
			return null;
		}
		List<l2_ui_army> list = new List<l2_ui_army>();
		foreach (l2_ui_army item in armyInRange)
		{
			List<l2_ui_army> allies = GetArmyInRange(item, 1, ARMY_FILTER.ALIAS);
			if (allies.Count > 0)
			{
				list.Add(item);
			}
		}
		if (list.Count > 0)
		{
			return list;
		}
		return null;
	}

	/// <summary>
	/// Adjacent allies that currently have Hunluan set; the loop removes the others, stepping back
	/// one index after each removal.
	/// </summary>
	private List<l2_ui_army> CheckShoushi(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.SHOUSHI))
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ALIAS);
		if (armyInRange != null && armyInRange.Count > 0)
		{
			for (int i = 0; i < armyInRange.Count; i++)
			{
				if (!armyInRange[i].Hunluan)
				{
					armyInRange.RemoveAt(i);
					i--;
				}
			}
			if (armyInRange.Count > 0)
			{
				return armyInRange;
			}
		}
		return null;
	}

	/// <summary>
	/// Burning cells among the army's own cell and its four neighbours. Needs MIEHUO and 30 qili.
	/// </summary>
	public List<GRIDXY> CheckMiehuo(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.MIEHUO))
		{
			return null;
		}
		if (army.Qili < 30)
		{
			return null;
		}
		List<GRIDXY> list = new List<GRIDXY>();
		list.Add(new GRIDXY(army.GridXY.x + 1, army.GridXY.y));
		list.Add(new GRIDXY(army.GridXY.x - 1, army.GridXY.y));
		list.Add(new GRIDXY(army.GridXY.x, army.GridXY.y + 1));
		list.Add(new GRIDXY(army.GridXY.x, army.GridXY.y - 1));
		list.Add(army.GridXY.Clone());
		List<GRIDXY> list2 = new List<GRIDXY>();
		foreach (GRIDXY item in list)
		{
			bool fire = m_l2bmap.GetFire(item);
			if (fire)
			{
				list2.Add(item);
			}
		}
		if (list2.Count > 0)
		{
			return list2;
		}
		return null;
	}

	/// <summary>
	/// Works only while the source stands on CHENG or GUAN, against adjacent enemies.
	/// </summary>
	private List<l2_ui_army> CheckLuoshi(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.LUOSHI))
		{
			return null;
		}
		if (army.Qili < 30)
		{
			return null;
		}
		L2Terrian terrian = m_l2bmap.GetTerrian(army.GridXY);
		if (terrian != L2Terrian.CHENG && terrian != L2Terrian.GUAN)
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Enemies within 4 grids on SHAN terrain; costs 50 qili.
	/// </summary>
	private List<l2_ui_army> CheckLuosha(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.LUOSHA))
		{
			return null;
		}
		if (army.Qili < 50)
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 4, ARMY_FILTER.ENEMY);
		List<l2_ui_army> list = new List<l2_ui_army>();
		foreach (l2_ui_army item in armyInRange)
		{
			L2Terrian terrian = m_l2bmap.GetTerrian(item.GridXY);
			if (terrian == L2Terrian.SHAN)
			{
				list.Add(item);
			}
		}
		if (list.Count > 0)
		{
			return list;
		}
		return null;
	}

	/// <summary>
	/// Enemies within 4 grids on SHUI terrain. An attacking source adds them all. A defending
	/// source adds them only when it lacks SHUISHEN itself.
	/// </summary>
	private List<l2_ui_army> CheckShuiji(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.SHUIJI))
		{
			return null;
		}
		if (army.Qili < 50)
		{
			return null;
		}
		List<l2_ui_army> list = new List<l2_ui_army>();
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 4, ARMY_FILTER.ENEMY);
		foreach (l2_ui_army item in armyInRange)
		{
			L2Terrian terrian = m_l2bmap.GetTerrian(item.GridXY);
			if (terrian == L2Terrian.SHUI)
			{
				if (army.isAttacker)
				{
					list.Add(item);
				}
				else if (!army.isSkill(SKILL.SHUISHEN))
				{
					list.Add(item);
				}
			}
		}
		if (list.Count > 0)
		{
			return list;
		}
		return null;
	}

	/// <summary>
	/// Any enemy within 3 grids; the 60 qili matches DoYaoshu.
	/// </summary>
	private List<l2_ui_army> CheckYaoshu(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.YAOSHU))
		{
			return null;
		}
		if (army.Qili < 60)
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 3, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Any enemy within 4 grids; the 60 qili matches DoHuanshu.
	/// </summary>
	private List<l2_ui_army> CheckHuanshu(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.HUANSHU))
		{
			return null;
		}
		if (army.Qili < 60)
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 4, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Any enemy within the source's bow range; costs 50 qili.
	/// </summary>
	private List<l2_ui_army> CheckLuanshe(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.LUANSHE))
		{
			return null;
		}
		if (army.Qili < 50)
		{
			return null;
		}
		int range = l2_helper.CalcShecheng(army);
		List<l2_ui_army> armyInRange = GetArmyInRange(army, range, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 0)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Offered only when at least two enemies are adjacent.
	/// </summary>
	private List<l2_ui_army> CheckFenfa(l2_ui_army army)
	{
		if (!army.isSkill(SKILL.FENFA))
		{
			return null;
		}
		if (army.Qili < 35)
		{
			return null;
		}
		List<l2_ui_army> armyInRange = GetArmyInRange(army, 1, ARMY_FILTER.ENEMY);
		if (armyInRange.Count > 1)
		{
			return armyInRange;
		}
		return null;
	}

	/// <summary>
	/// Moves along the path that FindWay builds for the formation's terrain detail. Any move ends
	/// an active Sugong.
	/// </summary>
	private IEnumerator DoMoveInternal(l2_ui_army source, GRIDXY xy)
	{
		ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(source.Zhenxing);
		ZhenxingTypeDetail ztd = Datacenter.Instance.GetZhenxingTypeDetail(zi.m_type);
		List<GRIDXY> path = m_l2bmap.FindWay(source.GridXY, xy, ztd);
		SoundManager.instance.PlayBEF(BATTLE_EFFECT.MOVE);
		yield return StartCoroutine(m_l2uimap.PlayMove(source, path));
		if (source.Sugong)
		{
			source.Sugong = false;
		}
	}

	/// <summary>
	/// AI move. It cuts the path from the end until its last grid lies inside the army's move
	/// range, then plays the move, resolves occupation and the ZHAO trap, and marks the army Acted.
	/// For example, a 6-step path whose first 4 grids are in range loses its last 2. idx stops at
	/// 0, so the start grid is never removed.
	/// </summary>
	public IEnumerator DoAIMoveInternal(l2_ui_army source, GRIDXY xy)
	{
		if (source.GridXY.Equals(xy))
		{
			yield break;
		}
		ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(source.Zhenxing);
		ZhenxingTypeDetail ztd = Datacenter.Instance.GetZhenxingTypeDetail(zi.m_type);
		List<GRIDXY> path = m_l2bmap.FindWay(source.GridXY, xy, ztd);
		if (path == null || path.Count == 0)
		{
			Debug.LogWarning(source.Name + "cant reach " + xy);
		}
		if (path == null)
		{
			yield break;
		}
		SoundManager.instance.PlayBEF(BATTLE_EFFECT.MOVE);
		List<GRIDXY> range = GetMoveRange(source);
		int idx = path.Count - 1;
		while (idx > 0)
		{
			GRIDXY check = path[idx];
			bool found = false;
			foreach (GRIDXY item in range)
			{
				if (item.x == check.x && item.y == check.y)
				{
					found = true;
					break;
				}
			}
			if (found)
			{
				break;
			}
			path.RemoveAt(path.Count - 1);
			idx--;
		}
		if (path.Count > 0)
		{
			SetPointer(path[path.Count - 1]);
			yield return StartCoroutine(m_l2uimap.PlayMove(source, path));
			m_l2uimap.ScrollingToArmy(source);
			yield return StartCoroutine(DoOccuptCity(source));
			yield return StartCoroutine(TrapZhao(source));
			source.Acted = true;
		}
	}

	/// <summary>
	/// Normal attack with follow-ups. The source gets 4 experience and 2 Yongming, and nearby
	/// allies may join through AssistAttack, but only if both armies survived.
	/// </summary>
	private IEnumerator DoAttackNormalConroute(l2_ui_army source, l2_ui_army dest)
	{
		yield return StartCoroutine(DoAttackNormalAtom(source, dest));
		if (!source.Dead && !dest.Dead)
		{
			yield return StartCoroutine(AddExp(source, 4));
			l2_helper.AddYongming(source, 2);
			yield return StartCoroutine(AssistAttack(source, dest));
		}
	}

	/// <summary>
	/// One exchange of blows. The target loses soldiers first; if it survives, it strikes back.
	/// Each hit is clamped to the receiver's current Shibing, so it never drops below zero. A zero
	/// Shibing sets Dead and runs DoKill with the winner as source.
	/// </summary>
	public IEnumerator DoAttackNormalAtom(l2_ui_army source, l2_ui_army dest, bool assist = false)
	{
		m_l2bmap.SetArmyFaceTo(source, dest);
		m_l2uimap.PlayAttackNormal(source, dest, null);
		while (!m_l2uimap.m_PlayCompleted)
		{
			yield return 1;
		}
		bool critical = CriticalAttack(source.m_dataarmy.m_hero);
		if (critical)
		{
			m_l2uimap.PlaySkill(m_skill_critcal, dest.GridXY);
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.CRITICAL);
			while (!m_skill_critcal.Completed)
			{
				yield return 1;
			}
		}
		int dest_damage = l2_helper.CalcAttackNormal(source, dest);
		if (assist)
		{
			// Assist hits are halved and clamped to 100..500 before any critical multiplier. For
			// example, a raw 1500 becomes 750 and then 500; with a critical it then becomes 750.
			dest_damage = (int)Mathf.Clamp((float)dest_damage * 0.5f, 100f, 500f);
		}
		if (critical)
		{
			dest_damage = (int)((float)dest_damage * 1.5f);
		}
		dest_damage = Mathf.Clamp(dest_damage, 0, dest.Shibing);
		dest.Shibing -= dest_damage;
		l2_helper.CalcUpdateShangbing(dest, dest_damage);
		m_hpchange.Show(dest, -dest_damage, HC_TYPE.HP);
		yield return new WaitForSeconds(2f);
		if (dest.Shibing == 0)
		{
			dest.Dead = true;
			yield return StartCoroutine(DoKill(source, dest));
		}
		else
		{
			int source_damage = l2_helper.CalcAttackNormal(dest, source);
			if (assist)
			{
				// Counterattacks against an assisting army deal 30 percent, clamped to 100..500.
				// For example, a raw 300 gives 90, which becomes 100.
				source_damage = (int)Mathf.Clamp((float)source_damage * 0.3f, 100f, 500f);
			}
			source_damage = Mathf.Clamp(source_damage, 0, source.Shibing);
			source.Shibing -= source_damage;
			m_hpchange.Show(source, -source_damage, HC_TYPE.HP);
			yield return new WaitForSeconds(2f);
			if (source.Shibing == 0)
			{
				source.Dead = true;
				yield return StartCoroutine(DoKill(dest, source));
			}
		}
	}

	/// <summary>
	/// Duel. The target may decline, depending on CalcYiji. Otherwise m_uipk plays the duel, and
	/// the hero whose tili reaches 0 loses. The outcome from CalcPKRs can kill or capture the
	/// loser. DoKill runs with catch rate 0 so it does not roll a second capture, and the losing
	/// army is then marked dead.
	/// </summary>
	private IEnumerator DoYiji(l2_ui_army source, l2_ui_army dest)
	{
		m_uitalk.Show(source.ArmyId, "鼠輩！敢與本大爺大战三百回合吗？");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		if (l2_helper.CalcYiji(source, dest))
		{
			yield return StartCoroutine(m_uipk.DoPk(source.m_dataarmy.m_hero, dest.m_dataarmy.m_hero));
			l2_ui_army army_win = null;
			l2_ui_army army_lose = null;
			if (source.m_dataarmy.m_hero.m_tili <= 0)
			{
				army_win = dest;
				army_lose = source;
			}
			else if (dest.m_dataarmy.m_hero.m_tili <= 0)
			{
				army_win = source;
				army_lose = dest;
				l2_helper.AddYongming(source, 100);
			}
			if (army_win != null && army_lose != null)
			{
				l2_helper.PK_RESULT pkrs = l2_helper.CalcPKRs(army_win.m_dataarmy.m_hero, army_lose.m_dataarmy.m_hero);
				Debug.Log(pkrs);
				if (pkrs == l2_helper.PK_RESULT.KILL)
				{
					army_lose.m_dataarmy.m_hero.m_state = HEROSTATE.DEAD;
					m_uisysinfo.ShowSysInfo($"{army_win.ToColorStr()}斬殺了{army_lose.ToColorStr()}", 2);
					yield return new WaitForSeconds(2f);
				}
				else if (pkrs == l2_helper.PK_RESULT.UNDERREST)
				{
					army_lose.m_dataarmy.m_underarrest = true;
				}
				yield return StartCoroutine(DoKill(army_win, army_lose, 0f));
				army_lose.Dead = true;
			}
		}
		else
		{
			m_uitalk.Show(dest.ArmyId, "剛吃過飯,不挑!");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
		}
		source.Acted = true;
	}

	/// <summary>
	/// Joint attack. Every army hostile to the target and adjacent to it attacks in turn, the
	/// source first. The others strike with assist scaling, armies with Hunluan set sit out, and
	/// the loop stops once the target is dead.
	/// </summary>
	private IEnumerator DoYiqiInternal(l2_ui_army source, l2_ui_army dest)
	{
		m_uitalk.Show(source.ArmyId, "快！圍殲敵人！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		List<l2_ui_army> aliaslist = GetArmyInRange(dest, 1, ARMY_FILTER.ENEMY);
		aliaslist.Remove(source);
		aliaslist.Insert(0, source);
		foreach (l2_ui_army item in aliaslist)
		{
			if (!item.Hunluan)
			{
				yield return StartCoroutine(DoAttackNormalAtom(item, dest, item.ArmyId != source.ArmyId));
				if (dest.Dead)
				{
					break;
				}
				if (!item.Dead)
				{
					yield return StartCoroutine(AddExp(item, 4));
					l2_helper.AddYongming(item, 2);
				}
			}
		}
	}

	/// <summary>
	/// Charge of up to 3 rounds. Each round the target takes damage and then the source does. The
	/// charge stops when either side reaches zero or a roll falls below tuji_rate. Damage totals
	/// are shown at the end. When the target is destroyed, the source moves into its cell and
	/// occupation and the ZHAO trap apply there.
	/// </summary>
	public IEnumerator DoAttackTujiInternal(l2_ui_army source, l2_ui_army dest)
	{
		m_l2bmap.SetArmyFaceTo(source, dest);
		int count = 0;
		int dest_damage_total = 0;
		int source_damage_total = 0;
		while (count < 3)
		{
			source.gameObject.SetActive(value: false);
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_TUJI);
			m_l2uimap.PlaySkill(m_skill_tuji, dest.GridXY);
			while (!m_skill_tuji.Completed)
			{
				yield return 1;
			}
			source.gameObject.SetActive(value: true);
			count++;
			int dest_damage = l2_helper.CalcAttackNormal(source, dest);
			dest_damage = Mathf.Clamp(dest_damage, 0, dest.Shibing);
			dest.Shibing -= dest_damage;
			dest_damage_total += dest_damage;
			l2_helper.CalcUpdateShangbing(dest, dest_damage);
			if (dest.Shibing == 0)
			{
				break;
			}
			int source_damage = l2_helper.CalcAttackNormal(dest, source);
			source_damage = Mathf.Clamp(source_damage, 0, source.Shibing);
			source.Shibing -= source_damage;
			source_damage_total += source_damage;
			l2_helper.CalcUpdateShangbing(source, source_damage);
			if (source.Shibing == 0)
			{
				break;
			}
			// tuji_rate = exp * 0.4 / 60000 + m_yongmeng * 0.4 / 7. For example, exp 30000 and
			// m_yongmeng 3 give 0.2 + 0.171 = 0.371, so a higher value makes an early stop more
			// likely.
			float tuji_rate = (float)source.m_dataarmy.m_hero.m_exp * 0.4f / 60000f + (float)source.m_dataarmy.m_hero.m_yongmeng * 0.4f / 7f;
			float tujix = UnityEngine.Random.Range(0f, 1f);
			if (tujix < tuji_rate)
			{
				break;
			}
			yield return new WaitForSeconds(0.4f);
		}
		if (dest.Shibing == 0)
		{
			// The target's grid is copied before it is marked dead, then used as the source's new
			// position.
			GRIDXY destxy = dest.GridXY.Clone();
			dest.Dead = true;
			source.GridXY = destxy;
			m_hpchange.Show(source, -source_damage_total, HC_TYPE.HP);
			yield return new WaitForSeconds(2f);
			yield return StartCoroutine(DoKill(source, dest));
			yield return StartCoroutine(DoOccuptCity(source));
			yield return StartCoroutine(TrapZhao(source));
		}
		else if (source.Shibing == 0)
		{
			source.Dead = true;
			m_hpchange.Show(dest, -dest_damage_total, HC_TYPE.HP);
			yield return new WaitForSeconds(2f);
			yield return StartCoroutine(DoKill(dest, source));
		}
		else
		{
			m_hpchange.Show(dest, -dest_damage_total, HC_TYPE.HP);
			yield return new WaitForSeconds(2f);
			m_hpchange.Show(source, -source_damage_total, HC_TYPE.HP);
			yield return new WaitForSeconds(2f);
			yield return StartCoroutine(AddExp(source, 6));
			l2_helper.AddYongming(source, 3);
			yield return StartCoroutine(AssistAttack(source, dest));
		}
	}

	private IEnumerator DoAttackGongshiInternal(l2_ui_army source, l2_ui_army dest)
	{
		yield return StartCoroutine(DoAttackGongshiInternal(source, dest, fire: false));
	}

	private IEnumerator DoAttackHuoshiInternal(l2_ui_army source, l2_ui_army dest)
	{
		yield return StartCoroutine(DoAttackGongshiInternal(source, dest, fire: true));
	}

	/// <summary>
	/// Arrow attack. For fire, CalcHuoshi rolls whether the arrows actually burn. A surviving
	/// target with HUISHE shoots back if the source lies within its own bow or fire range, and fire
	/// is used when the source lies in both ranges.
	/// </summary>
	public IEnumerator DoAttackGongshiInternal(l2_ui_army source, l2_ui_army dest, bool fire)
	{
		bool source_huoshi = fire;
		if (fire)
		{
			source_huoshi = l2_helper.CalcHuoshi(source.m_dataarmy.m_hero);
		}
		yield return StartCoroutine(DoAttackGongshiInternalAtom(source, dest, source_huoshi));
		if (!dest.Dead)
		{
			yield return StartCoroutine(AddExp(source, 2));
			l2_helper.AddYongming(source, 1);
		}
		if (!dest.Dead && dest.isSkill(SKILL.HUISHE) && dest.IsEnemyOf(source))
		{
			// GetMenuV2 recomputes the target's cached bow and fire lists to test range. As a side
			// effect it also overwrites the target's m_mainmenu and other cached lists.
			GetMenuV2(dest);
			bool huishe_inrange = false;
			bool huishe_fire = false;
			if (dest.m_gongshi != null && dest.m_gongshi.Contains(source))
			{
				huishe_inrange = true;
				huishe_fire = false;
			}
			if (dest.m_huoshi != null && dest.m_huoshi.Contains(source))
			{
				huishe_inrange = true;
				huishe_fire = true;
			}
			if (huishe_inrange)
			{
				m_uitalk.Show(dest.ArmyId, "將士們,用弓箭回敬敵人！");
				while (!m_uitalk.Clicked)
				{
					yield return 1;
				}
				if (huishe_fire)
				{
					huishe_fire = l2_helper.CalcHuoshi(dest.m_dataarmy.m_hero);
				}
				yield return StartCoroutine(DoAttackGongshiInternalAtom(dest, source, huishe_fire));
				if (!source.Dead)
				{
					yield return StartCoroutine(AddExp(dest, 2));
					l2_helper.AddYongming(dest, 1);
				}
			}
		}
		if (!dest.Dead)
		{
			yield return StartCoroutine(AssistAttack(source, dest));
		}
	}

	/// <summary>
	/// One volley. Plain arrows against TENGJIA play the block effect and deal no damage. Otherwise
	/// the damage is CalcGongshi, times 1.5 for a critical, times 1.5 for fire, and times a further
	/// 1.5 for fire against TENGJIA. For example, 1000 with fire on TENGJIA gives 1500 and then
	/// 2250.
	/// </summary>
	private IEnumerator DoAttackGongshiInternalAtom(l2_ui_army source, l2_ui_army dest, bool fire)
	{
		m_l2bmap.SetArmyFaceTo(source, dest);
		m_l2uimap.PlayAttackGongshi(source, dest, fire, null);
		while (!m_l2uimap.m_PlayCompleted)
		{
			yield return 1;
		}
		if (!fire)
		{
			if (dest.isSkill(SKILL.TENGJIA))
			{
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.TENGJIA_DEFEND);
				m_l2uimap.PlaySkill(m_skill_tengjia, dest.GridXY);
				while (!m_skill_tengjia.Completed)
				{
					yield return 1;
				}
				yield return new WaitForSeconds(1f);
				yield break;
			}
		}
		else if (dest.isSkill(SKILL.TENGJIA))
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.FIRE);
			m_l2uimap.PlaySkill(m_skill_tengjia_fire, dest.GridXY);
			while (!m_skill_tengjia_fire.Completed)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(1f);
		}
		bool critical = CriticalAttack(source.m_dataarmy.m_hero);
		if (critical)
		{
			m_l2uimap.PlaySkill(m_skill_critcal, dest.GridXY);
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.CRITICAL);
			while (!m_skill_critcal.Completed)
			{
				yield return 1;
			}
		}
		int dest_damage = l2_helper.CalcGongshi(source, dest);
		if (critical)
		{
			dest_damage = (int)((float)dest_damage * 1.5f);
		}
		if (fire)
		{
			dest_damage = (int)((float)dest_damage * 1.5f);
			if (dest.isSkill(SKILL.TENGJIA))
			{
				dest_damage = (int)((float)dest_damage * 1.5f);
			}
		}
		dest_damage = Mathf.Clamp(dest_damage, 0, dest.Shibing);
		dest.Shibing -= dest_damage;
		l2_helper.CalcUpdateShangbing(dest, dest_damage);
		m_hpchange.Show(dest, -dest_damage, HC_TYPE.HP);
		while (!m_hpchange.Completed)
		{
			yield return 1;
		}
		yield return new WaitForSeconds(1f);
		// Fire arrows then try to set the cell alight. TENGJIA always ignites, while other targets
		// need a CalcHuoji roll. Burn damage follows before the death check.
		if (fire)
		{
			bool sucess = false;
			sucess = ((!dest.isSkill(SKILL.TENGJIA)) ? l2_helper.CalcHuoji(source, dest.GridXY) : true);
			if (sucess)
			{
				m_l2bmap.SetFire(dest.GridXY, fire: true);
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.FIRE);
				yield return new WaitForSeconds(1f);
				int huo_damage = l2_helper.CalcUpdateHuoDamage(dest);
				m_hpchange.Show(dest, -huo_damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				yield return new WaitForSeconds(1f);
			}
		}
		if (dest.Shibing == 0)
		{
			dest.Dead = true;
			yield return StartCoroutine(DoKill(source, dest));
		}
	}

	/// <summary>
	/// Removes each army in turn. It sets Leave, deletes the army from the main a/b lists, from
	/// m_army and from the battle's data lists, and destroys its view. The passed list is emptied
	/// as it is processed.
	/// </summary>
	public IEnumerator DoLeaveInternal(List<l2_ui_army> leavelist)
	{
		while (leavelist.Count > 0)
		{
			l2_ui_army army = leavelist[0];
			SetPointer(army.GridXY);
			m_l2uimap.ScrollingToArmy(army);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			m_uisysinfo.ShowSysInfo($"{army.ToColorStr()}軍撤離戰場", 2);
			yield return new WaitForSeconds(1.5f);
			army.Leave = true;
			yield return new WaitForSeconds(1f);
			leavelist.RemoveAt(0);
			if (m_army_groupa.Contains(army))
			{
				m_army_groupa.Remove(army);
			}
			if (m_army_groupb.Contains(army))
			{
				m_army_groupb.Remove(army);
			}
			m_army.Remove(army.m_dataarmy.m_hero.m_id);
			if (m_battle.m_groupa.Contains(army.m_dataarmy))
			{
				m_battle.m_groupa.Remove(army.m_dataarmy);
			}
			if (m_battle.m_groupb.Contains(army.m_dataarmy))
			{
				m_battle.m_groupb.Remove(army.m_dataarmy);
			}
			UnityEngine.Object.Destroy(army.gameObject);
			yield return 1;
		}
	}

	/// <summary>
	/// Fire attack on a grid. If an army stands there and has FANJI, the roles swap and the
	/// source's own cell is the one set alight. Experience goes only to the original source. An
	/// empty cell is simply set alight on a successful roll.
	/// </summary>
	public IEnumerator DoHuoji(l2_ui_army source, GRIDXY xy)
	{
		int armyid = m_l2bmap.GetArmy(xy);
		l2_ui_army dest = null;
		if (armyid != -1)
		{
			dest = m_army[armyid];
		}
		if (dest != null)
		{
			l2_ui_army act_source = source;
			l2_ui_army act_dest = dest;
			m_uitalk.Show(source.ArmyId, "点火！");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			bool isfanji = false;
			if (dest.isSkill(SKILL.FANJI))
			{
				m_l2uimap.PlaySkill(m_skill_fanji, dest.GridXY);
				while (!m_skill_fanji.Completed)
				{
					yield return 1;
				}
				act_source = dest;
				act_dest = source;
				isfanji = true;
			}
			if (l2_helper.CalcHuoji(act_source, act_dest.GridXY))
			{
				if (isfanji)
				{
					m_uitalk.Show(act_source.ArmyId, "雕蟲小技");
					while (!m_uitalk.Clicked)
					{
						yield return 1;
					}
					m_uitalk.Show(act_dest.ArmyId, "怎麽會這樣?");
					while (!m_uitalk.Clicked)
					{
						yield return 1;
					}
				}
				else
				{
					m_uitalk.Show(act_source.ArmyId, "哈哈！燒的越大越好！");
					while (!m_uitalk.Clicked)
					{
						yield return 1;
					}
				}
				m_l2bmap.SetFire(act_dest.GridXY, fire: true);
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.FIRE);
				yield return new WaitForSeconds(1f);
				int damage = l2_helper.CalcUpdateHuoDamage(act_dest);
				m_hpchange.Show(act_dest, -damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				if (act_source == source)
				{
					yield return StartCoroutine(AddExp(act_source, 100));
				}
				if (act_dest.Shibing == 0)
				{
					act_dest.Dead = true;
					yield return StartCoroutine(DoKill(act_source, act_dest));
				}
			}
			else
			{
				m_uitalk.Show(source.ArmyId, "糟糕,火藥受潮了...");
				while (!m_uitalk.Clicked)
				{
					yield return 1;
				}
			}
			yield break;
		}
		if (l2_helper.CalcHuoji(source, xy))
		{
			m_l2bmap.SetFire(xy, fire: true);
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.FIRE);
			yield return new WaitForSeconds(1f);
			m_uitalk.Show(source.ArmyId, "哈哈！燒的越大越好！");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
		}
		else
		{
			m_uitalk.Show(source.ArmyId, "糟糕,火藥受潮了...");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
		}
	}

	/// <summary>
	/// Ambush. The 30 qili is spent before the roll, so a failure still costs it. A burning target
	/// cell always succeeds. The hit uses CalcUpdateSkillCommonDamage with attack 2500 and rate
	/// 0.5, and a target that survives gets Hunluan and Acted set.
	/// </summary>
	public IEnumerator DoFubing(l2_ui_army source, l2_ui_army dest)
	{
		source.Qili -= Mathf.Clamp(30, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "在樹林中伏擊敵人!");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		if (l2_helper.CalcSkillCommon(source, dest) || m_l2bmap.GetFire(dest.GridXY))
		{
			m_skill_fubing.Play();
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_TUJI);
			m_skill_fubing.transform.localPosition = dest.transform.localPosition;
			while (!m_skill_fubing.Completed)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(0.5f);
			int fubing_atk = 2500;
			float fubing_rate = 0.5f;
			int damage = l2_helper.CalcUpdateSkillCommonDamage(dest, fubing_atk, fubing_rate);
			m_hpchange.Show(dest, -damage, HC_TYPE.HP);
			while (!m_hpchange.Completed)
			{
				yield return 1;
			}
			yield return StartCoroutine(AddExp(source, 150));
			if (dest.Shibing == 0)
			{
				dest.Dead = true;
				yield return StartCoroutine(DoKill(source, dest));
			}
			else
			{
				string hunluanstr = $"{dest.ToColorStr()}軍混亂中";
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.BAD_DOWN);
				dest.Hunluan = true;
				dest.Acted = true;
				m_uisysinfo.ShowSysInfo(hunluanstr);
				yield return new WaitForSeconds(1f);
			}
		}
		else
		{
			m_uitalk.Show(source.ArmyId, "竟然失敗了...", 0f);
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			yield return StartCoroutine(AddExp(source, 50));
		}
	}

	/// <summary>
	/// A target with FANJI reverses the skill onto the caster. Success is certain on a burning
	/// cell, impossible against CHENZHUO, and otherwise decided by CalcSkillCommon. Experience is
	/// awarded only when the roles were not swapped.
	/// </summary>
	public IEnumerator DoHunluan(l2_ui_army source, l2_ui_army dest)
	{
		l2_ui_army new_source = source;
		l2_ui_army new_dest = dest;
		m_uitalk.Show(source.ArmyId, "讓敵人亂成一團！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		if (dest.isSkill(SKILL.FANJI))
		{
			m_l2uimap.PlaySkill(m_skill_fanji, dest.GridXY);
			while (!m_skill_fanji.Completed)
			{
				yield return 1;
			}
			new_source = dest;
			new_dest = source;
		}
		bool sucess = false;
		if (m_l2bmap.GetFire(new_dest.GridXY))
		{
			sucess = true;
		}
		else if (new_dest.isSkill(SKILL.CHENZHUO))
		{
			sucess = false;
		}
		else
		{
			sucess = l2_helper.CalcSkillCommon(new_source, new_dest);
		}
		if (sucess)
		{
			m_uitalk.Show(new_source.ArmyId, "哈哈！敵軍大亂！");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.BAD_DOWN);
			new_dest.Hunluan = true;
			new_dest.Acted = true;
			if (new_source == source)
			{
				yield return StartCoroutine(AddExp(source, 150));
			}
		}
		else
		{
			m_uitalk.Show(new_source.ArmyId, "竟然失敗了...");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			if (new_source == source)
			{
				yield return StartCoroutine(AddExp(source, 25));
			}
		}
	}

	/// <summary>
	/// FANJI reverses the skill only when the caster has an ally next to it, because the reversed
	/// effect needs someone for the caster to attack. On success, new_dest attacks the first
	/// adjacent ally found, and both sides then lose 10 Shiqi if they survive.
	/// </summary>
	public IEnumerator DoNeihong(l2_ui_army source, l2_ui_army dest)
	{
		l2_ui_army new_source = source;
		l2_ui_army new_dest = dest;
		m_uitalk.Show(new_source.ArmyId, "讓他們自相殘殺！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		bool fanji = dest.isSkill(SKILL.FANJI);
		if (fanji)
		{
			m_l2uimap.PlaySkill(m_skill_fanji, dest.GridXY);
			while (!m_skill_fanji.Completed)
			{
				yield return 1;
			}
			List<l2_ui_army> sourcelist = GetArmyInRange(source, 1, ARMY_FILTER.ALIAS);
			if (sourcelist != null && sourcelist.Count > 0)
			{
				new_source = dest;
				new_dest = source;
			}
		}
		bool success = false;
		if (dest.isSkill(SKILL.CHENZHUO))
		{
			success = false;
		}
		else
		{
			success = l2_helper.CalcSkillCommon(new_source, dest);
		}
		if (success)
		{
			List<l2_ui_army> armylist = GetArmyInRange(new_dest, 1, ARMY_FILTER.ALIAS);
			if (armylist != null && armylist.Count > 0)
			{
				l2_ui_army destdestarmy = armylist[0];
				yield return StartCoroutine(DoAttackNormalAtom(new_dest, destdestarmy));
				if (!new_dest.Dead)
				{
					l2_helper.AddShiqi(new_dest, -10);
				}
				if (!destdestarmy.Dead)
				{
					l2_helper.AddShiqi(destdestarmy, -10);
				}
				if (new_source == source)
				{
					yield return StartCoroutine(AddExp(source, 200));
				}
			}
			yield break;
		}
		m_uitalk.Show(new_dest.ArmyId, "雕蟲小技！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		if (new_source == source)
		{
			yield return StartCoroutine(AddExp(source, 50));
		}
	}

	/// <summary>
	/// Clears Hunluan on each adjacent ally that has it, and gives 100 experience per army cleared.
	/// Acted is not touched.
	/// </summary>
	public IEnumerator DoShoushi(l2_ui_army source)
	{
		m_uitalk.Show(source.ArmyId, "大家保持冷靜！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		List<l2_ui_army> destlist = GetArmyInRange(source, 1, ARMY_FILTER.ALIAS);
		if (destlist != null && destlist.Count > 0)
		{
			foreach (l2_ui_army destarmy in destlist)
			{
				if (!destarmy.Hunluan)
				{
					continue;
				}
				SetPointer(destarmy.GridXY);
				m_l2uimap.ScrollingToArmy(destarmy);
				while (m_l2uimap.m_bAutoScrolling)
				{
					yield return 1;
				}
				destarmy.Hunluan = false;
				yield return StartCoroutine(AddExp(source, 100));
				yield return new WaitForSeconds(2f);
			}
		}
	}

	/// <summary>
	/// Puts out every cell in the m_miehuo list cached by GetMenuV2 that is still burning.
	/// Experience is awarded once if any fire was put out.
	/// </summary>
	public IEnumerator DoMiehuo(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(30, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "快滅火！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		bool hasfire = false;
		foreach (GRIDXY xy in source.m_miehuo)
		{
			if (m_l2bmap.GetFire(xy))
			{
				SetPointer(xy);
				m_l2bmap.SetFire(xy, fire: false);
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.MIEHUO);
				hasfire = true;
				yield return new WaitForSeconds(2f);
			}
		}
		if (hasfire)
		{
			yield return StartCoroutine(AddExp(source, 150));
		}
	}

	/// <summary>
	/// On success, the new weather is an int of 3 or 4 (the upper bound of Random.Range is
	/// exclusive) cast to WEATHER. UpdateFire then applies that weather to the fires at once.
	/// </summary>
	private IEnumerator DoQiyu(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(20, 0, source.Qili);
		if (l2_helper.CalcSkillCommon(source))
		{
			WEATHER wth = (WEATHER)UnityEngine.Random.Range(3, 5);
			UpdateWeather(wth);
			UpdateFire();
			yield return StartCoroutine(AddExp(source, 150));
			m_uitalk.Show(source.ArmyId, "總算下雨了!");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
		}
		else
		{
			yield return StartCoroutine(AddExp(source, 25));
			m_uitalk.Show(source.ArmyId, "天氣沒有任何變化.");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
		}
	}

	/// <summary>
	/// The qili is spent before the player picks. Buttons 1 to 4 map to FINE, CLOUD, RAIN and
	/// HEAVYRAIN, and the weather changes only if CalcSkillCommon succeeds.
	/// </summary>
	private IEnumerator DoTianbian(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(30, 0, source.Qili);
		string[] cmds = new string[4]
		{
			"晴",
			"陰",
			"雨",
			"大雨"
		};
		m_dynmenu_subcmd.Show(cmds);
		while (!m_dynmenu_subcmd.Clicked)
		{
			yield return 1;
		}
		WEATHER wth = WEATHER.FINE;
		if (m_dynmenu_subcmd.LastBtnId == 1)
		{
			wth = WEATHER.FINE;
		}
		else if (m_dynmenu_subcmd.LastBtnId == 2)
		{
			wth = WEATHER.CLOUD;
		}
		else if (m_dynmenu_subcmd.LastBtnId == 3)
		{
			wth = WEATHER.RAIN;
		}
		else if (m_dynmenu_subcmd.LastBtnId == 4)
		{
			wth = WEATHER.HEAVYRAIN;
		}
		if (l2_helper.CalcSkillCommon(source))
		{
			UpdateWeather(wth);
			UpdateFire();
			yield return StartCoroutine(AddExp(source, 200));
		}
		else
		{
			yield return StartCoroutine(AddExp(source, 50));
		}
	}

	/// <summary>
	/// Adds 15 Shiqi to the caster and each adjacent ally that does not have Hunluan set.
	/// </summary>
	private IEnumerator DoGuwu(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(25, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "大家振作起來!");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		List<l2_ui_army> destlist = GetArmyInRange(source, 1, ARMY_FILTER.ALIAS, includeMyself: true);
		if (destlist == null)
		{
			destlist = new List<l2_ui_army>();
		}
		foreach (l2_ui_army destarmy in destlist)
		{
			if (destarmy.Hunluan)
			{
				continue;
			}
			l2_helper.AddShiqi(destarmy, 15);
			m_l2uimap.ScrollingToArmy(destarmy);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHIQI_UP);
			m_l2uimap.PlaySkill(m_skill_guwu, destarmy.GridXY);
			while (!m_skill_guwu.Completed)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(0.5f);
		}
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(AddExp(source, 150));
	}

	/// <summary>
	/// Adds 20 Shiqi to every living army without Hunluan in the caster's main side list. Allied
	/// lists are not included.
	/// </summary>
	private IEnumerator DoJili(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(60, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "全軍振作起來!");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		List<l2_ui_army> list = null;
		list = ((!source.isAttacker) ? m_army_groupb : m_army_groupa);
		foreach (l2_ui_army destarmy in list)
		{
			if (destarmy.Dead || destarmy.Hunluan)
			{
				continue;
			}
			l2_helper.AddShiqi(destarmy, 20);
			m_l2uimap.ScrollingToArmy(destarmy);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHIQI_UP);
			m_l2uimap.PlaySkill(m_skill_guwu, destarmy.GridXY);
			while (!m_skill_guwu.Completed)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(0.2f);
		}
		yield return StartCoroutine(AddExp(source, 200));
	}

	/// <summary>
	/// No success roll: the hit always lands, with attack 2500 and rate 0.5. The 200 experience is
	/// awarded even when the target dies.
	/// </summary>
	public IEnumerator DoLuoshi(l2_ui_army source, l2_ui_army dest)
	{
		source.Qili -= Mathf.Clamp(30, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "快點扔石頭！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		m_l2uimap.PlaySkill(m_skill_luoshi, dest.GridXY);
		SoundManager.instance.PlayBEF(BATTLE_EFFECT.LUOSHI);
		while (!m_skill_luoshi.Completed)
		{
			yield return 1;
		}
		yield return new WaitForSeconds(1f);
		int luoshi_atk = 2500;
		float luoshi_rate = 0.5f;
		int damage = l2_helper.CalcUpdateSkillCommonDamage(dest, luoshi_atk, luoshi_rate);
		m_hpchange.Show(dest, -damage, HC_TYPE.HP);
		while (!m_hpchange.Completed)
		{
			yield return 1;
		}
		if (dest.Shibing == 0)
		{
			dest.Dead = true;
			yield return StartCoroutine(DoKill(source, dest));
		}
		yield return StartCoroutine(AddExp(source, 200));
	}

	/// <summary>
	/// Rolls separately for each cached target. Targets whose formation type is SHANQIU take attack
	/// 1500 at rate 0.3; all others take 3000 at 0.6.
	/// </summary>
	public IEnumerator DoLuosha(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(50, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "用砂石把敵人埋了！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		foreach (l2_ui_army destarmy in source.m_luosha)
		{
			m_l2uimap.ScrollingToArmy(destarmy);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			if (l2_helper.CalcSkillCommon(source, destarmy))
			{
				m_l2uimap.PlaySkill(m_skill_luoshi, destarmy.GridXY);
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.LUOSHI);
				while (!m_skill_luoshi.Completed)
				{
					yield return 1;
				}
				yield return new WaitForSeconds(1f);
				ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(destarmy.Zhenxing);
				int luosha_atk = 1500;
				float luosha_rate = 0.3f;
				if (zi.m_type != ZHENXING_TYPE.SHANQIU)
				{
					luosha_atk = 3000;
					luosha_rate = 0.6f;
				}
				int damage = l2_helper.CalcUpdateSkillCommonDamage(destarmy, luosha_atk, luosha_rate);
				m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				if (destarmy.Shibing == 0)
				{
					destarmy.Dead = true;
					yield return StartCoroutine(DoKill(source, destarmy));
				}
				yield return StartCoroutine(AddExp(source, 100));
			}
			else
			{
				m_uitalk.Show(destarmy.ArmyId, "雕蟲小技！");
				while (!m_uitalk.Clicked)
				{
					yield return 1;
				}
			}
		}
	}

	public IEnumerator DoShuiji(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(50, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "讓敵人葬送在這江中");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		// Flood strength depends on weather: HEAVYRAIN keeps 3000, RAIN gives 2700, CLOUD 2400 and
		// FINE 2100. A SHUIZHEN target halves it again, so FINE gives 1050.
		float shuiji_atk = 3000f;
		if (m_battle.m_weather == WEATHER.HEAVYRAIN)
		{
		}
		else if (m_battle.m_weather == WEATHER.RAIN)
		{
			shuiji_atk *= 0.9f;
		}
		else if (m_battle.m_weather == WEATHER.CLOUD)
		{
			shuiji_atk *= 0.8f;
		}
		else if (m_battle.m_weather == WEATHER.FINE)
		{
			shuiji_atk *= 0.7f;
		}
		yield return new WaitForSeconds(1f);
		foreach (l2_ui_army destarmy in source.m_shuiji)
		{
			bool sucess = false;
			// Targets with SHUISHEN are never hit, and they show their own effect and line
			// instead.
			sucess = ((!destarmy.isSkill(SKILL.SHUISHEN)) ? l2_helper.CalcSkillCommon(source, destarmy) : false);
			if (sucess)
			{
				SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHUIJI);
				m_l2uimap.PlaySkill(m_skill_shuiji, destarmy.GridXY);
				while (!m_skill_shuiji.Completed)
				{
					yield return 1;
				}
				yield return new WaitForSeconds(1f);
				float dest_atk = shuiji_atk;
				if (destarmy.Zhenxing == ZHENXING.SHUIZHEN)
				{
					dest_atk /= 2f;
				}
				int damage = l2_helper.CalcUpdateSkillCommonDamage(destarmy, (int)dest_atk, 0f);
				m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				if (destarmy.Shibing == 0)
				{
					destarmy.Dead = true;
					yield return StartCoroutine(DoKill(source, destarmy));
				}
				yield return StartCoroutine(AddExp(source, 150));
			}
			else if (destarmy.isSkill(SKILL.SHUISHEN))
			{
				m_l2uimap.PlaySkill(m_skill_shuishen, destarmy.GridXY);
				while (!m_skill_shuishen.Completed)
				{
					yield return 1;
				}
				m_uitalk.Show(destarmy.ArmyId, "在水上跟我闘,你還嫩了點！");
				while (!m_uitalk.Clicked)
				{
					yield return 1;
				}
			}
			else
			{
				m_uitalk.Show(destarmy.ArmyId, "雕蟲小技！");
				while (!m_uitalk.Clicked)
				{
					yield return 1;
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Picks a random living army on either side, the caster included, then draws an outcome from a
	/// list where repeated entries act as weights. For example, a target on land in fine weather,
	/// not the caster, with both base stats under 99, wounded and not in rain, gets 10+5+1+1+10+9 =
	/// 36 entries, so outcome 1 has a chance of 10/36.
	/// </summary>
	public IEnumerator DoZhanbu(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(50, 0, source.Qili);
		List<l2_ui_army> l2armylist = new List<l2_ui_army>();
		foreach (l2_ui_army value in m_army.Values)
		{
			if (!value.Dead && !value.Leave)
			{
				l2armylist.Add(value);
			}
		}
		if (l2armylist.Count == 0)
		{
			Debug.LogError("armylist err");
			yield break;
		}
		int idx = UnityEngine.Random.Range(0, l2armylist.Count);
		l2_ui_army destarmy = l2armylist[idx];
		if (destarmy == null)
		{
			m_msgbox.Show("什麽也沒發生...");
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			yield break;
		}
		List<int> zblist = new List<int>();
		if (m_l2bmap.GetTerrian(destarmy.GridXY) != L2Terrian.SHUI && (m_battle.m_weather == WEATHER.CLOUD || m_battle.m_weather == WEATHER.FINE))
		{
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
			zblist.Add(1);
		}
		// Outcome 2 makes the army leave the field, so it is only possible for a target other than
		// the caster.
		if (destarmy.ArmyId != source.ArmyId)
		{
			zblist.Add(2);
			zblist.Add(2);
			zblist.Add(2);
			zblist.Add(2);
			zblist.Add(2);
		}
		if (destarmy.m_dataarmy.m_hero.WU_base < 99)
		{
			zblist.Add(3);
		}
		if (destarmy.m_dataarmy.m_hero.Zhi_base < 99)
		{
			zblist.Add(4);
		}
		if (destarmy.Shangbing > 0)
		{
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
			zblist.Add(5);
		}
		if (m_battle.m_weather == WEATHER.RAIN || m_battle.m_weather == WEATHER.HEAVYRAIN)
		{
			zblist.Add(6);
			zblist.Add(6);
			zblist.Add(6);
		}
		if (m_l2bmap.GetTerrian(destarmy.GridXY) == L2Terrian.SHUI && destarmy.isSkill(SKILL.SHUISHEN))
		{
			zblist.Add(7);
			zblist.Add(7);
			zblist.Add(7);
			zblist.Add(7);
			zblist.Add(7);
			zblist.Add(7);
			zblist.Add(7);
		}
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		zblist.Add(8);
		int zb_idx = UnityEngine.Random.Range(0, zblist.Count);
		int selected_idx = zblist[zb_idx];
		m_l2uimap.ScrollingToArmy(destarmy);
		while (m_l2uimap.m_bAutoScrolling)
		{
			yield return 1;
		}
		// Outcome 1 sets the target's cell on fire and applies burn damage. Deaths from outcomes
		// 1, 6 and 7 set Dead without going through DoKill.
		if (selected_idx == 1)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.FIRE);
			m_l2bmap.SetFire(destarmy.GridXY, fire: true);
			m_uitalk.Show(destarmy.ArmyId, "失火了,快去取水...", 0f);
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(1f);
			int damage = l2_helper.CalcUpdateHuoDamage(destarmy);
			m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
			while (!m_hpchange.Completed)
			{
				yield return 1;
			}
			if (destarmy.Shibing == 0)
			{
				destarmy.Dead = true;
			}
		}
		else if (selected_idx == 2)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.BAD_DOWN);
			string leavestr = $"{destarmy.ToColorStr(inuibox: true)}突發重病,撤兵修養。";
			m_msgbox.Show(leavestr);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			List<l2_ui_army> leavelist = new List<l2_ui_army>();
			leavelist.Add(destarmy);
			yield return StartCoroutine(DoLeaveInternal(leavelist));
		}
		else if (selected_idx == 3)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
			string leavestr = $"{destarmy.ToColorStr(inuibox: true)}偶遇世外高人指點，武力增加{1}.";
			m_msgbox.Show(leavestr);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			destarmy.m_dataarmy.m_hero.WU_base++;
		}
		else if (selected_idx == 4)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
			string leavestr = $"{destarmy.ToColorStr(inuibox: true)}偶遇世外高人指點，智力增加{1}.";
			m_msgbox.Show(leavestr);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			destarmy.m_dataarmy.m_hero.Zhi_base++;
		}
		else if (selected_idx == 5)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
			string leavestr = $"{destarmy.ToColorStr(inuibox: true)}偶遇神醫，{destarmy.Shangbing}傷兵全部恢復健康.";
			m_msgbox.Show(leavestr);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			destarmy.Shibing += destarmy.Shangbing;
			m_hpchange.Show(destarmy, destarmy.Shangbing, HC_TYPE.HP);
			while (!m_hpchange.Completed)
			{
				yield return 1;
			}
			destarmy.Shangbing = 0;
		}
		else if (selected_idx == 6)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.LEIJI);
			m_l2uimap.PlaySkill(m_skill_leiji, destarmy.GridXY);
			while (!m_skill_leiji.Completed)
			{
				yield return 1;
			}
			int leiji_atk = 3000;
			int damage = l2_helper.CalcUpdateSkillCommonDamage(destarmy, leiji_atk, 0f);
			m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
			while (!m_hpchange.Completed)
			{
				yield return 1;
			}
			string leijistr = $"{destarmy.ToColorStr(inuibox: true)}被霹靂擊中.";
			m_msgbox.Show(leijistr);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			if (destarmy.Shibing == 0)
			{
				destarmy.Dead = true;
			}
		}
		else if (selected_idx == 7)
		{
			int shuishen_atk = 2000;
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.SHUIJI);
			m_l2uimap.PlaySkill(m_skill_shuiji, destarmy.GridXY);
			while (!m_skill_shuiji.Completed)
			{
				yield return 1;
			}
			yield return new WaitForSeconds(1f);
			string leijistr = $"{destarmy.ToColorStr(inuibox: true)}被巨浪掀翻...";
			m_msgbox.Show(leijistr);
			while (!m_msgbox.Clicked)
			{
				yield return 1;
			}
			if (destarmy.Zhenxing == ZHENXING.SHUIZHEN)
			{
				shuishen_atk /= 2;
			}
			int damage = l2_helper.CalcUpdateSkillCommonDamage(destarmy, shuishen_atk, 0f);
			m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
			while (!m_hpchange.Completed)
			{
				yield return 1;
			}
			if (destarmy.Shibing == 0)
			{
				destarmy.Dead = true;
			}
		}
		else if (selected_idx == 8)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
			// The gold is a random int from 0 up to, but not including, the sum of WU, Zhi, Zheng
			// and Mei. It goes to the target's group.
			int gold_add = UnityEngine.Random.Range(0, destarmy.m_dataarmy.m_hero.WU + destarmy.m_dataarmy.m_hero.Zhi + destarmy.m_dataarmy.m_hero.Zheng + destarmy.m_dataarmy.m_hero.Mei);
			m_uitalk.Show(destarmy.ArmyId, $"運氣不錯，拾到{gold_add}金!", 0f);
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			destarmy.Group.m_jin += gold_add;
		}
		// Experience is withheld if the caster itself died from the outcome.
		if (!source.Dead)
		{
			yield return StartCoroutine(AddExp(source, 150));
		}
	}

	/// <summary>
	/// Shows a full-screen image for 3 seconds, then rolls for each cached target. A hit deals
	/// attack 2600 and lowers Shiqi and Xunlian each by a random 10 to 19.
	/// </summary>
	public IEnumerator DoYaoshu(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(60, 0, source.Qili);
		int yaoshu_atk = 2600;
		SoundManager.instance.PlayBEF(BATTLE_EFFECT.YAOSHU);
		m_skill_yaoshu.gameObject.SetActive(value: true);
		yield return new WaitForSeconds(3f);
		m_skill_yaoshu.gameObject.SetActive(value: false);
		foreach (l2_ui_army destarmy in source.m_yaoshu)
		{
			m_l2uimap.ScrollingToArmy(destarmy);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			if (l2_helper.CalcSkillCommon(source, destarmy))
			{
				int damage = l2_helper.CalcUpdateSkillCommonDamage(destarmy, yaoshu_atk, 0f);
				m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				l2_helper.AddShiqi(destarmy, -UnityEngine.Random.Range(10, 20));
				l2_helper.AddXunlian(destarmy, -UnityEngine.Random.Range(10, 20));
				if (destarmy.Shibing == 0)
				{
					destarmy.Dead = true;
					yield return StartCoroutine(DoKill(source, destarmy));
				}
				m_uisysinfo.ShowSysInfo($"{destarmy.ToColorStr()}軍的<士氣>和<訓練度>下降");
				yield return new WaitForSeconds(1f);
				yield return StartCoroutine(AddExp(source, 150));
			}
			else
			{
				m_uisysinfo.ShowSysInfo($"{destarmy.ToColorStr()}並沒有中計");
				yield return new WaitForSeconds(1f);
			}
		}
	}

	/// <summary>
	/// Like DoYaoshu, but a hit deals 3000, lowers only Shiqi, and sets Hunluan and Acted on the
	/// target.
	/// </summary>
	public IEnumerator DoHuanshu(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(60, 0, source.Qili);
		int huanshu_atk = 3000;
		SoundManager.instance.PlayBEF(BATTLE_EFFECT.YAOSHU);
		m_skill_huanshu.gameObject.SetActive(value: true);
		yield return new WaitForSeconds(3f);
		m_skill_huanshu.gameObject.SetActive(value: false);
		foreach (l2_ui_army destarmy in source.m_huanshu)
		{
			if (l2_helper.CalcSkillCommon(source, destarmy))
			{
				m_l2uimap.ScrollingToArmy(destarmy);
				while (m_l2uimap.m_bAutoScrolling)
				{
					yield return 1;
				}
				int damage = l2_helper.CalcUpdateSkillCommonDamage(destarmy, huanshu_atk, 0f);
				m_hpchange.Show(destarmy, -damage, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				l2_helper.AddShiqi(destarmy, -UnityEngine.Random.Range(10, 20));
				if (destarmy.Shibing == 0)
				{
					destarmy.Dead = true;
					yield return StartCoroutine(DoKill(source, destarmy));
				}
				destarmy.Hunluan = true;
				destarmy.Acted = true;
				m_uisysinfo.ShowSysInfo($"{destarmy.ToColorStr()}軍的<士氣>下降並且<混亂>");
				yield return new WaitForSeconds(1f);
				yield return StartCoroutine(AddExp(source, 150));
			}
			else
			{
				m_uisysinfo.ShowSysInfo($"{destarmy.ToColorStr()}並沒有中計");
				yield return new WaitForSeconds(1f);
			}
		}
	}

	/// <summary>
	/// Returns all wounded soldiers to duty for the caster and each adjacent ally.
	/// </summary>
	public IEnumerator DoZhiliao(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(35, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "快治療傷員！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		List<l2_ui_army> destlist = GetArmyInRange(source, 1, ARMY_FILTER.ALIAS, includeMyself: true);
		if (destlist == null)
		{
			destlist = new List<l2_ui_army>();
		}
		foreach (l2_ui_army destarmy in destlist)
		{
			m_l2uimap.ScrollingToArmy(destarmy);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			m_l2uimap.PlaySkill(m_skill_huifu, destarmy.GridXY);
			while (!m_skill_huifu.Completed)
			{
				yield return 1;
			}
			if (destarmy.Shangbing > 0)
			{
				destarmy.Shibing += destarmy.Shangbing;
				m_hpchange.Show(destarmy, destarmy.Shangbing, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				destarmy.Shangbing = 0;
			}
			m_uisysinfo.ShowSysInfo($"{destarmy.ToColorStr()}軍的<傷兵>全部恢復", 2);
			m_l2uibattleinfo.ShowArmyInfo(destarmy);
			SetPointer(destarmy.GridXY);
			yield return new WaitForSeconds(2f);
		}
		yield return StartCoroutine(AddExp(source, 150));
	}

	/// <summary>
	/// Heals every army in the caster's main side list that has not died or left, with 100
	/// experience for each army that had wounded.
	/// </summary>
	public IEnumerator DoXianshu(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(50, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "全軍快治療傷員！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		List<l2_ui_army> list = null;
		list = ((!source.isAttacker) ? m_army_groupb : m_army_groupa);
		foreach (l2_ui_army destarmy in list)
		{
			if (destarmy.Dead || destarmy.Leave)
			{
				continue;
			}
			m_l2uimap.ScrollingToArmy(destarmy);
			while (m_l2uimap.m_bAutoScrolling)
			{
				yield return 1;
			}
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.RECOVER);
			m_l2uimap.PlaySkill(m_skill_huifu, destarmy.GridXY);
			while (!m_skill_huifu.Completed)
			{
				yield return 1;
			}
			if (destarmy.Shangbing > 0)
			{
				destarmy.Shibing += destarmy.Shangbing;
				m_hpchange.Show(destarmy, destarmy.Shangbing, HC_TYPE.HP);
				while (!m_hpchange.Completed)
				{
					yield return 1;
				}
				destarmy.Shangbing = 0;
				yield return StartCoroutine(AddExp(source, 100));
			}
			m_uisysinfo.ShowSysInfo($"{destarmy.ToColorStr()}軍的<傷兵>全部恢復");
			m_l2uibattleinfo.ShowArmyInfo(destarmy);
			SetPointer(destarmy.GridXY);
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Sets Sugong, which GetMoveRange turns into 10 extra move points until the next
	/// DoMoveInternal clears it.
	/// </summary>
	public IEnumerator DoSugong(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(25, 0, source.Qili);
		m_uitalk.Show(source.m_dataarmy.m_hero.m_id, "兄弟們,加速前進！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		source.Sugong = true;
	}

	public IEnumerator DoLuanshe(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(50, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "向所有敵人射擊！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		// When fewer than 4 enemies are targeted, a random ally within bow range is appended to
		// the cached list and gets shot as well.
		if (source.m_luanshe.Count < 4)
		{
			int shecheng = l2_helper.CalcShecheng(source);
			List<l2_ui_army> aliaslist = GetArmyInRange(source, shecheng, ARMY_FILTER.ALIAS);
			if (aliaslist != null && aliaslist.Count > 0)
			{
				int randidx = UnityEngine.Random.Range(0, aliaslist.Count);
				source.m_luanshe.Add(aliaslist[randidx]);
			}
		}
		bool fired = false;
		// Fire is attempted only if GetMenuV2 found fire-arrow targets. Each target re-rolls
		// CalcHuoshi while fire is still on, so after one failed roll the rest get plain arrows.
		// The volley stops if the caster dies, for example to a HUISHE return volley.
		if (source.m_huoshi != null && source.m_huoshi.Count > 0)
		{
			fired = true;
		}
		foreach (l2_ui_army dest in source.m_luanshe)
		{
			if (fired)
			{
				fired = l2_helper.CalcHuoshi(source.m_dataarmy.m_hero);
			}
			if (fired)
			{
				yield return StartCoroutine(DoAttackHuoshiInternal(source, dest));
			}
			else
			{
				yield return StartCoroutine(DoAttackGongshiInternal(source, dest));
			}
			if (source.Dead)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Strikes each cached adjacent enemy in turn with a normal exchange, and stops as soon as the
	/// caster dies.
	/// </summary>
	public IEnumerator DoFenfa(l2_ui_army source)
	{
		source.Qili -= Mathf.Clamp(30, 0, source.Qili);
		m_uitalk.Show(source.ArmyId, "兄弟們,給我殺！");
		while (!m_uitalk.Clicked)
		{
			yield return 1;
		}
		foreach (l2_ui_army dest in source.m_fenfa)
		{
			yield return StartCoroutine(DoAttackNormalAtom(source, dest));
			if (!source.Dead)
			{
				continue;
			}
			break;
		}
	}

	/// <summary>
	/// Resolves what standing on a tile means. A defender on the attacker base announces it, and
	/// the next CheckAndUpdateTurn ends the battle from that. An attacker on a free CHENG tile
	/// raises the flag and gains 50 Yongming. A defender on a flagged CHENG tile clears the flag.
	/// </summary>
	private IEnumerator DoOccuptCity(l2_ui_army source)
	{
		yield return 1;
		bool atattackbase = l2_helper.OnAttackerBase(source);
		if (atattackbase && !source.isAttacker)
		{
			m_uitalk.Show(source.ArmyId, "我已攻下敵軍的營寨!", 3f);
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			yield break;
		}
		L2Tiled tile = m_l2bmap.GetL2Tile(source.GridXY);
		if (tile.m_terrian != L2Terrian.CHENG)
		{
			yield break;
		}
		if (source.isAttacker && !tile.m_occput)
		{
			m_l2bmap.SetFlag(source.GridXY, enbale: true);
			m_uitalk.Show(source.ArmyId, "我已經攻下城池,我们胜券在握!", 3f);
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
			l2_helper.AddYongming(source, 50);
			// When Minzhong is over 85, an army of over 2000 has a 50 percent chance to lose 500
			// to 999 soldiers, so it keeps at least 1001.
			if (m_battle.m_defend_city.Minzhong > 85 && UnityEngine.Random.Range(0, 100) < 50 && source.Shibing > 2000)
			{
				m_uisysinfo.ShowSysInfo($"城中百姓對{source.ToColorStr()}軍的到來感到非常不滿", 2);
				yield return new WaitForSeconds(2f);
				m_l2uimap.PlaySkill(m_skill_fubing, source.GridXY);
				while (!m_skill_fubing.Completed)
				{
					yield return 1;
				}
				int shibing_dec = UnityEngine.Random.Range(500, 1000);
				source.Shibing -= shibing_dec;
				m_hpchange.Show(source, -shibing_dec, HC_TYPE.HP);
			}
		}
		else if (!source.isAttacker && tile.m_occput)
		{
			m_l2bmap.SetFlag(source.GridXY, enbale: false);
		}
		yield return 1;
	}

	/// <summary>
	/// Only an army that does not have Hunluan set, is not in SHUIZHEN and stands on ZHAO can be
	/// trapped. The trap sets Hunluan and Acted.
	/// </summary>
	private IEnumerator TrapZhao(l2_ui_army army)
	{
		yield return 0;
		if (army.Hunluan)
		{
			yield break;
		}
		if (army.Zhenxing == ZHENXING.SHUIZHEN)
		{
			yield break;
		}
		L2Terrian tr = m_l2bmap.GetTerrian(army.GridXY);
		if (tr != L2Terrian.ZHAO)
		{
			yield break;
		}
		// trap_rate = 0.8 - 0.4 * Xunlian / 100. For example, Xunlian 50 gives 0.6 and Xunlian 100
		// gives 0.4.
		float trap_rate = 0.8f - 0.4f * (float)army.Xunlian / 100f;
		if (UnityEngine.Random.Range(0f, 1f) < trap_rate)
		{
			SoundManager.instance.PlayBEF(BATTLE_EFFECT.BAD_DOWN);
			army.Hunluan = true;
			army.Acted = true;
			m_uitalk.Show(army.ArmyId, "糟糕,又陷入這該死的沼澤...");
			while (!m_uitalk.Clicked)
			{
				yield return 1;
			}
		}
	}

	/// <summary>
	/// Armies hostile to the target and adjacent to it may join in. Each needs at least 1000
	/// Shibing, must not be dead or have Hunluan set, and must have an m_like within 20 of the
	/// attacker's. The chance is 25 minus the like gap in percent, plus 5 if the attacker is the
	/// master; for example, a gap of 8 with a master attacker gives 22. The experience and Yongming
	/// go to the original attacker.
	/// </summary>
	public IEnumerator AssistAttack(l2_ui_army source, l2_ui_army dest)
	{
		string[] assist_str = new string[4]
		{
			"兄弟們一起上！",
			"正好我也在此！",
			"合擊敵人！",
			"殺他個措手不及！"
		};
		List<l2_ui_army> aliaslist = GetArmyInRange(dest, 1, ARMY_FILTER.ENEMY);
		for (int i = 0; i < aliaslist.Count; i++)
		{
			l2_ui_army assistarmy = aliaslist[i];
			if (assistarmy.ArmyId == source.ArmyId || assistarmy.Shibing < 1000 || assistarmy.Dead || assistarmy.Hunluan)
			{
				continue;
			}
			int dltlike = Mathf.Abs(source.m_dataarmy.m_hero.m_like - assistarmy.m_dataarmy.m_hero.m_like);
			if (dltlike <= 20)
			{
				float rate = 20 - dltlike + 5;
				if (source.m_dataarmy.m_hero.isMaster)
				{
					rate += 5f;
				}
				if (UnityEngine.Random.Range(0, 100) < rate)
				{
					m_uitalk.Show(assistarmy.ArmyId, assist_str[UnityEngine.Random.Range(0, assist_str.Length)]);
					while (!m_uitalk.Clicked)
					{
						yield return 1;
					}
					yield return StartCoroutine(DoAttackNormalAtom(assistarmy, dest, assist: true));
					if (dest.Dead)
					{
						break;
					}
					yield return StartCoroutine(AddExp(source, 2));
					l2_helper.AddYongming(source, 1);
				}
			}
		}
	}

	/// <summary>
	/// Forwards to Datacenter, which reports level-ups through the system info panel.
	/// </summary>
	public IEnumerator AddExp(DataHero hero, int exp)
	{
		yield return StartCoroutine(Datacenter.Instance.AddExp(hero, exp, m_uisysinfo));
	}

	public IEnumerator AddExp(l2_ui_army army, int exp)
	{
		yield return StartCoroutine(Datacenter.Instance.AddExp(army.m_dataarmy.m_hero, exp, m_uisysinfo));
	}

	/// <summary>
	/// The map returns -1 for an empty cell; that and ids missing from m_army both give null.
	/// </summary>
	public l2_ui_army GetArmy(int id)
	{
		if (id != -1 && m_army.ContainsKey(id))
		{
			return m_army[id];
		}
		return null;
	}

	public l2_ui_army GetArmy(GRIDXY xy)
	{
		int id = m_l2bmap.GetArmy(xy);
		return GetArmy(id);
	}

	/// <summary>
	/// Only heroes with WU above 90 can land a critical. The chance is m_yongming * 0.5 / 10000;
	/// for example, 4000 gives 0.2.
	/// </summary>
	private bool CriticalAttack(DataHero hero)
	{
		if (hero.WU > 90)
		{
			float rate = (float)hero.m_yongming * 0.5f / 10000f;
			if (UnityEngine.Random.Range(0f, 1f) < rate)
			{
				return true;
			}
		}
		return false;
	}
}
