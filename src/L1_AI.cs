/*
 * Runs the turns of computer-controlled factions on the strategy map. DoAI walks a queue of living
 * non-player groups and spends each group's command points by repeatedly drawing a weighted random
 * task and running the matching routine. Task weights come from group.m_master.m_yexin, and a task
 * whose routine reports no progress is marked finished and removed after the round. The routines
 * move, recruit, train and pay heroes, develop cities and start attacks through Datacenter and
 * l1_helper, and they keep the command counter in m_l1_logic.m_ui_info up to date. An attack on a
 * player city sets l1_logic.m_interrupt and loads another scene; the static queue lets the next
 * DoAI call resume with the same faction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class l1_ai : MonoBehaviour
{
	/// <summary>
	/// Kinds of action a faction can draw each round; DoAI maps each value to one routine.
	/// </summary>
	private enum TASK : int
	{
		JUNSHI_BUSHU = 0,
		JUNSHI_FAZHAN = 1,
		RENCAI_FAZHAN = 2,
		CHENGSHI_FAZHAN = 3,
		QIANZHI_DIREN = 4,
		JINGONG = 5
	}

	/// <summary>
	/// One candidate action with its draw weight and its slice of 0..1 (actionrate_low to
	/// actionrate_high), which RefreshWeight fills in. Finished is set when the routine reports no
	/// progress, and DoAI then removes the task.
	/// </summary>
	private class AITask
	{
		public TASK Task;
		public float Weight;
		public float actionrate_low;
		public float actionrate_high;
		public bool Finished;
		/// <summary>
		/// Weights move with m_yexin in opposite directions. At m_yexin 10, JUNSHI_BUSHU gets 25000
		/// + 100000 = 125000, while CHENGSHI_FAZHAN gets 6000 + 10000 × 6 = 66000.
		/// </summary>
		public AITask (TASK task, DataGroup group)
		{
			Task = task;
			Weight = 0;
			Finished = false;
			switch (task) {
			case TASK.JUNSHI_BUSHU:
				Weight = 25000;
				Weight += (10000 * group.m_master.m_yexin);
				break;
			case TASK.JUNSHI_FAZHAN:
				Weight = 6000;
				Weight += (10000 * group.m_master.m_yexin);
				break;
			case TASK.RENCAI_FAZHAN:
				Weight = 6000;
				Weight += (10000 * (17 - group.m_master.m_yexin));
				break;
			case TASK.CHENGSHI_FAZHAN:
				Weight = 6000;
				Weight += (10000 * (16 - group.m_master.m_yexin));
				break;
			case TASK.QIANZHI_DIREN:
				Weight = 6000;
				Weight += (10000 * (group.m_master.m_yexin - 2));
				break;
			case TASK.JINGONG:
				Weight = 6000;
				Weight += (1000 * (group.m_master.m_yexin - 1));
				break;
			default:
				break;
			}
		}
		public override string ToString ()
		{
			return Task.ToString () + "," + Weight.ToString ();
		}
	}

	/// <summary>
	/// When false, AILog drops its messages; the direct Debug.Log calls still run.
	/// </summary>
	public bool m_ailog = true;
	private l1_logic m_l1_logic;
	private l1_cmd m_l1_cmd;
	/// <summary>
	/// Reset to 0 when DoAI resumes after a battle interrupt.
	/// </summary>
	public static int m_interrupt_ai_group = 0;
	/// <summary>
	/// Heroes taken from the player's faction by AIRencaiFazhan; ReportHeroJoin announces them and
	/// then clears the list.
	/// </summary>
	private List<DataHero> m_hero_go_other_group;
	/// <summary>
	/// Static so the queue survives between DoAI calls. After an attack hands control to the battle
	/// scene, the next call resumes with the faction still at the front instead of rebuilding the
	/// list.
	/// </summary>
	static private List<int> group_que;

	/// <summary>
	/// l1_logic and l1_cmd are fetched from the same GameObject, so both components must sit next
	/// to this one.
	/// </summary>
	private void Awake ()
	{
		m_l1_logic = GetComponent<l1_logic> ();
		m_l1_cmd = GetComponent<l1_cmd> ();
		m_hero_go_other_group = new List<DataHero> ();
	}

	/// <summary>
	/// Coroutine for a whole AI phase. With no interrupt it rebuilds the queue from Datacenter
	/// groups. With BATTLE_AI it keeps the queue and resumes at the faction whose attack started
	/// the battle. Any other interrupt value is logged and ends the phase. A faction leaves the
	/// front only after its command loop ends, so an attack that leaves the scene mid-loop leaves
	/// that faction at the front.
	/// </summary>
	public IEnumerator DoAI ()
	{
		if (group_que == null) {
			group_que = new List<int> ();
		}
		if (l1_logic.m_interrupt == L1_INTERRUPT.NONE) {
			group_que.Clear ();
			foreach (var group in Datacenter.Instance.Groups) {
				if (group.m_isdead == false && group.m_isplayer == false) {
					group_que.Add (group.m_id);
				}
			}
		} else if (l1_logic.m_interrupt == L1_INTERRUPT.BATTLE_AI) {
			m_interrupt_ai_group = 0;
		} else {
			Debug.LogError ("interrupt err:" + l1_logic.m_interrupt.ToString ());
			yield break;
		}
		// Groups can change between iterations, so each front entry is checked again before it
		// acts.
		while (group_que.Count > 0) {
			var group = Datacenter.Instance.GetDataGroup (group_que [0]);
			if (group == null) {
				group_que.RemoveAt (0);
				continue;
			}
			if (group.m_isplayer == true) {
				group_que.RemoveAt (0);
				continue;
			}
			if (group.m_isdead == true) {
				group_que.RemoveAt (0);
				continue;
			}
			// Meta data is refreshed first because the lookup below and later routines read
			// Datacenter.m_metagroup.
			m_l1_logic.UpdateMetaGroup ();
			MetaGroup mg = null;
			if (!Datacenter.Instance.m_metagroup.TryGetValue (group.m_id, out mg)) {
				Debug.LogError ("metagroups miss group:" + group.m_id.ToString ());
				group_que.RemoveAt (0);
				continue;
			}
			m_l1_logic.m_ui_info.SetGroupInfo (mg);
			m_l1_logic.m_tips.SetText (string.Format ("{0}軍戰略中...", group.m_master.ToColorStr (false)));
			
			// A resumed faction keeps the command count it had when its battle began; only a fresh
			// turn recalculates it. Clearing the interrupt here means any later attack this turn
			// starts from a normal state.
			if (l1_logic.m_interrupt == L1_INTERRUPT.NONE) {
				group.m_cmdnum = Datacenter.Instance.CalcCmdNum (group);
				group.m_cmdnum_max = group.m_cmdnum;
			} else {
				l1_logic.m_interrupt = L1_INTERRUPT.NONE;
			}
			m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
			AIAnalyze (group);

			List<AITask> tasklist = GetAITaskList (group);
			Debug.Log (string.Format ("{0} 军,野心={1},cmd={2}", group.m_master.DebugName, group.m_master.m_yexin, group.m_cmdnum));
			// max_loop_count caps the rounds at the starting command count. Rounds that spend no
			// command, such as a draw that hits no slice or a hero swap, therefore cannot loop
			// without end.
			int max_loop_count = group.m_cmdnum_max;
			while (group.m_cmdnum > 0 && tasklist.Count > 0 && max_loop_count-- > 0) {
				RefreshWeight (tasklist);
				// One draw per round. At m_yexin 10 the weights 125000, 106000, 76000, 66000,
				// 86000 and 15000 sum to 474000, so JUNSHI_BUSHU owns 0 to about 0.264 and JINGONG
				// the last 15000/474000 ≈ 0.032. The comparisons are strict, so a draw exactly on
				// a boundary runs nothing this round.
				float seek = UnityEngine.Random.Range (0f, 1f);
				bool finish = false;
				// Every task is visited, but only the one whose slice holds seek acts. A routine
				// that returns false marks its task finished and breaks out of the visit.
				foreach (var task in tasklist) {
					if (seek > task.actionrate_low && seek < task.actionrate_high) {
						if (task.Task == TASK.JUNSHI_BUSHU && task.Finished == false) {
							finish = AIJunshiBushu (group);
							if (finish == false) {
								task.Finished = true;
								break;
							}
							Datacenter.Instance.DbgDataCheck ();
						} else if (task.Task == TASK.JUNSHI_FAZHAN) {
							finish = AIJunshiFazhan (group);
							if (finish == false) {
								task.Finished = true;
								break;
							}
						} else if (task.Task == TASK.RENCAI_FAZHAN) {
							finish = AIRencaiFazhan (group);
							// Runs right after recruiting, so heroes taken from the player are
							// announced before the draw goes on.
							yield return StartCoroutine (ReportHeroJoin ());
							if (finish == false) {
								task.Finished = true;
								break;
							}
						} else if (task.Task == TASK.CHENGSHI_FAZHAN) {
							finish = AIChengshiFazhan (group);
							if (finish == false) {
								task.Finished = true;
								break;
							}
						} else if (task.Task == TASK.QIANZHI_DIREN) {
							finish = AIQianzhiDiren (group);
							if (finish == false) {
								task.Finished = true;
								break;
							}
						} else if (task.Task == TASK.JINGONG) {
							// JINGONG is tried once per faction turn: it is marked finished
							// whatever the attack outcome.
							yield return StartCoroutine (AIJinGong (group));
							task.Finished = true;
							Datacenter.Instance.DbgDataCheck ();
						}
					}	
					// Runs after each task visited, so any city left without a Taishou after
					// moves, joins or battles gets one before the next task.
					yield return StartCoroutine (CheckNeedTaishou ());
				}		
				// Yields a frame between rounds so the UI can update.
				yield return 1;
				// The index steps back after a removal so the element shifted into slot i is not
				// skipped.
				for (int i = 0; i < tasklist.Count; i++) {
					if (tasklist [i].Finished == true) {
						tasklist.RemoveAt (i);
						i--;
					}
				}
				// Risk is recomputed after the round because moves and recruitment change the
				// values that the next round's routines sort by.
				AIAnalyze (group);
			}
			group_que.RemoveAt (0);
			group.ShengwangBase = group.ShengwangBase;
			m_l1_logic.UpdateMetaGroup ();
			yield return 1;
		}
		// A battle interrupt whose faction no longer acts (dead, or no faction left in the queue)
		// ends here too, so the player turn that follows starts fresh.
		l1_logic.m_interrupt = L1_INTERRUPT.NONE;
	}

	void AILog (object t)
	{
		if (m_ailog == true) {
			Debug.Log (t);		
		}
	}

	/// <summary>
	/// Builds one task per TASK value in enum order; that order fixes the order of the slices in
	/// RefreshWeight.
	/// </summary>
	List<AITask> GetAITaskList (DataGroup group)
	{
		List<AITask> tasklist = new List<AITask> ();
		tasklist.Add (new AITask (TASK.JUNSHI_BUSHU, group));
		tasklist.Add (new AITask (TASK.JUNSHI_FAZHAN, group));
		tasklist.Add (new AITask (TASK.RENCAI_FAZHAN, group));
		tasklist.Add (new AITask (TASK.CHENGSHI_FAZHAN, group));
		tasklist.Add (new AITask (TASK.QIANZHI_DIREN, group));
		tasklist.Add (new AITask (TASK.JINGONG, group));
		RefreshWeight (tasklist);
		return tasklist;
	}


	/// <summary>
	/// Gives each unfinished task a slice of 0..1 in proportion to its weight, laid end to end in
	/// list order. The total counts only unfinished tasks. For example, weights 3 and 1 give the
	/// slices 0–0.75 and 0.75–1.
	/// </summary>
	void RefreshWeight (List<AITask> tasklist)
	{
		float weight = 0;
		foreach (var task in tasklist) {
			if (!task.Finished)
				weight += task.Weight;
		}
		float limit = 0;
		foreach (var task in tasklist) {
			if (!task.Finished) {
				task.actionrate_low = limit;
			}
			task.actionrate_high = task.actionrate_low + task.Weight / weight;
			limit = task.actionrate_high;
		}
	}

	/// <summary>
	/// Recomputes risk for each city of the group; the routines below sort by m_risk and m_riskrate
	/// and need these values current.
	/// </summary>
	void AIAnalyze (DataGroup group)
	{
		var group_columns = group.GetCities ();
		foreach (var column in group_columns) {
			l1_helper.UpdateRisk (column);
        }
	}

	/// <summary>
	/// Moves heroes toward dangerous cities. With two or more cities and a hero in a zero-risk
	/// city, it swaps the strongest such hero with the first hero in a risky city who is weaker by
	/// AICalaWP; the swap spends no command. With no heroes in safe cities, it moves one hero from
	/// the lowest-risk city to the highest-risk one for one command. It returns false when it does
	/// neither, which finishes the task.
	/// </summary>
	bool AIJunshiBushu (DataGroup group)
	{
		List<DataCity> list_city = group.GetCities ();
		if (list_city.Count < 2) {
			return false;
		}
		// Highest m_riskrate first, so list_city[0] is the most endangered city and the last entry
		// is the least endangered.
		list_city.Sort ((DataCity x, DataCity y) => {
			if (x.m_riskrate > y.m_riskrate)
				return -1;
			if (x.m_riskrate < y.m_riskrate)
				return 1;
			return 0;
		});

		List<DataHero> list_hero = group.GetDataHeros ();
		list_hero.Sort ((DataHero x, DataHero y) => {
			if (AICalaWP (x) > AICalaWP (y))
				return -1;
			if (AICalaWP (x) < AICalaWP (y))
				return 1;
			return 0;
		});

		List<DataHero> safecity_hero = new List<DataHero> ();
		List<DataHero> dangercity_hero = new List<DataHero> ();
		List<DataCity> safecity = new List<DataCity> ();
		// Heroes in danger are gathered in city order, so the swap loop checks heroes from the
		// highest-risk cities first.
		foreach (var city in list_city) {
			if (city.m_risk == 0) {
				safecity.Add (city);
				safecity_hero.AddRange (city.GetHeroByFilter (null));
			} else {
				dangercity_hero.AddRange (city.GetHeroByFilter (null));
			}	
		}

		if (safecity_hero.Count > 0) {
			//古之有法;武将从强到弱送入危险城区
			safecity_hero.Sort ((DataHero x, DataHero y) => {
				if (AICalaWP (x) > AICalaWP (y))
					return -1;
				if (AICalaWP (x) < AICalaWP (y))
					return 1;
				return 0;
			});
			for (int i = 0; i < dangercity_hero.Count; i++) {
				//如果武将强度高于最弱的将领则进行交换
				if (AICalaWP (safecity_hero [0]) > AICalaWP (dangercity_hero [i])) {
					// Both cities are captured before moving, so the weaker hero goes to the
					// stronger hero's former city however HeroMove updates m_datacity.
					var cityfrom = safecity_hero [0].m_datacity;
					var cityto = dangercity_hero [i].m_datacity;
					Datacenter.Instance.HeroMove (safecity_hero [0], cityto);
					Datacenter.Instance.HeroMove (dangercity_hero [i], cityfrom);
					AIAnalyze (group);
					// The Taishou is chosen again in both cities, since either may have lost its
					// previous one.
					AISelectNewTaishou (cityto);
					AISelectNewTaishou (cityfrom);
					return true;
				}
			}
		} else {
			//出动候备军
			var taishouoffcity = list_city [list_city.Count - 1];
			var dangercy = list_city [0];
			// Acts only when the worst city's m_riskrate is above 1 and the best city's is below
			// 1.
			if (dangercy.m_riskrate > 1f && taishouoffcity.m_riskrate < 1f) {
				// more is the best city's risk minus its soldiers; only heroes with fewer soldiers
				// than this who have not yet acted qualify. For example, risk 5000 and 3000
				// soldiers give more = 2000.
				int more = taishouoffcity.m_risk - taishouoffcity.GetShibing (false);
				list_hero = taishouoffcity.GetHeroByFilter ((DataHero hero) => {
					if (hero.m_shibing < more && hero.m_acted == false) {
						return true;
					}
					return false;
				});
				// At least two candidates are needed, so one qualifying hero stays behind. m_acted
				// keeps the moved hero out of later candidate lists.
				if (list_hero.Count > 1) {
					Datacenter.Instance.HeroMove (list_hero [0], dangercy);
					AILog (string.Format ("{0} move to {1}", list_hero [0].DebugName, dangercy.DebugName));
					AIAnalyze (group);
					list_hero [0].m_acted = true;
					group.m_cmdnum--;
					m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
					AISelectNewTaishou (taishouoffcity);
					AISelectNewTaishou (dangercy);
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Military upkeep in stages, each of which can end the call. First, grain is compared with
	/// CalcBinliangNeedNormal at argument 90. A shortfall is bought with gold, or spare gold is
	/// converted into grain; either returns true without spending a command. If grain is still
	/// short of the amount at argument 180, the method returns true and does nothing more.
	/// Otherwise it refills heroes in the most dangerous city and tops up one hero plus heroes in
	/// cities bordering the player. It spends a command when bcmd is set, then trains through
	/// AIJunshiDevlep.
	/// </summary>
	bool AIJunshiFazhan (DataGroup group)
	{
		bool bcmd = false;
		MetaGroup metagroup = Datacenter.Instance.m_metagroup [group.m_id];
		int neednormal = Datacenter.Instance.CalcBinliangNeedNormal (group, metagroup.m_shibing, 90);
		if (neednormal > group.m_liang) {
			int need = neednormal - group.m_liang; 
			// The gold cost is the shortfall divided by 7 with integer division: a shortfall of
			// 7000 costs 1000 gold, and one of 6 costs nothing.
			int jin2moneyliang = need / 7;
			//第一步如果局部够钱可以买 买
			if (jin2moneyliang <= group.m_jin) {
				group.m_liang += need;
				// The clamp keeps gold at or above zero; the check above already ensured the
				// purchase is affordable.
				group.m_jin = Mathf.Clamp (group.m_jin - jin2moneyliang, 0, group.m_jin);
				bcmd = true;
			}
		} else {
			//神兵天降
			//如果钱的等价兵粮多
			if ((group.m_jin > group.m_liang) &&
				group.m_liang < group.m_jin &&
				group.m_jin > 10000) {
				// Pools both stocks with gold counted 7 to 1 and leaves a third of the total value
				// in gold. For example, liang 1000 and jin 20000 give sum 141000, jin 141000 / 21
				// = 6714 and liang 141000 − 46998 = 94002.
				int sum = group.m_liang + group.m_jin * 7;
				group.m_jin = sum / 21;
				group.m_liang = sum - group.m_jin * 7; 
				bcmd = true;
			} 
		}
		if (bcmd == true) {
			return true;
		}

		metagroup = Datacenter.Instance.m_metagroup [group.m_id];
		neednormal = Datacenter.Instance.CalcBinliangNeedNormal (group, metagroup.m_shibing, 180);
		if (neednormal > group.m_liang) {
			return true;
		}
		//不计成本扩充武将
		//1）收编/恢复军队
		List<DataCity> list_city = group.GetCities ();
		list_city.Sort ((DataCity x, DataCity y) => {
			if (x.m_riskrate > y.m_riskrate)
				return -1;
			if (x.m_riskrate < y.m_riskrate)
				return 1;
			return 0;
		});
		//先搞危险城池
		var citydanger = list_city [0];
		// The threshold falls as m_yexin rises: 0 gives 1.0 and 15 gives 0.5, so a higher m_yexin
		// acts on lower risk.
		float dangerrate = 1f - 0.5f * (group.m_master.m_yexin / 15f);
		List<DataHero> list_h = null;

		if (citydanger.m_riskrate > dangerrate) {
			list_h = citydanger.GetHeroByFilter ((DataHero hero) => {
				if (hero.m_shibing < Datacenter.Instance.CalcMaxShibing (hero)) {
					return true;
				}
				return false;
			});
		}

		if (list_h != null && list_h.Count > 0) {
			// With more than 2000 gold, it pays 2000 gold and one command to run Mubing on the
			// hero in the city with the highest Mei plus m_yongming.
			if (group.m_jin > 2000) {
				//1-1 募兵
				DataHero stronghero = list_h [0];
				// The filter always returns false; GetHeroByFilter is used here only to visit
				// every hero in the city while stronghero keeps the best one.
				citydanger.GetHeroByFilter ((DataHero hero) => {
					if ((hero.Mei + hero.m_yongming) > (stronghero.Mei + stronghero.m_yongming)) {
						stronghero = hero;	
					}
					return false;
				});

				int mubing = l1_helper.Mubing (stronghero);
				Datacenter.Instance.AddExp (stronghero, 100);
				group.m_cmdnum--;
				group.m_jin -= 2000;
				m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
				AILog (string.Format ("{0} mubing {1}", stronghero.DebugName, mubing));

			} else {
				//1-2有概率恢复军队
				float gailv = (3f - group.m_master.m_kind) / 3f;
				gailv = gailv * 0.5f;
				if (UnityEngine.Random.Range (0f, 1f) < gailv) {
					DataHero stronghero;
					stronghero = list_h [0];
					citydanger.GetHeroByFilter ((DataHero hero) => {
						if (hero.WU > stronghero.WU) {
							stronghero = hero;	
						}
						return false;
					});
					int hui = l1_helper.Huibing (stronghero);
					Datacenter.Instance.AddExp (stronghero, 100);
					Datacenter.Instance.AddYongming (stronghero, 25);
					group.m_cmdnum--;
					m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
					AILog (string.Format ("{0} huibing {1}", stronghero.DebugName, hui));
				} else {
					//如果没有钱，但又要点兵，则出兵
					bcmd = true;
				}
				// In this branch bcmd ends up true whichever way the roll goes.
				bcmd = true;
			}
		}
		// Reserve soldiers of the dangerous city go to the strongest under-strength heroes first.
		// Each hero is filled up to CalcMaxShibing or until the reserve runs out; a hero 800 short
		// with 500 in reserve gets 500.
		while (list_h != null && list_h.Count > 0 && citydanger.m_yubeishibing > 0) {
			list_h.Sort ((DataHero x, DataHero y) => {
				if (AICalaWP (x) > AICalaWP (y))
					return -1;
				if (AICalaWP (x) < AICalaWP (y))
					return 1;
				return 0;
			});
			var hero = list_h [0];
			int need = Datacenter.Instance.CalcMaxShibing (hero) - hero.m_shibing;
			int jisuanjin = Mathf.Min (need, citydanger.m_yubeishibing);
			hero.m_shibing += jisuanjin;
			citydanger.m_yubeishibing -= jisuanjin;
			list_h.RemoveAt (0);
		}

		//针对武将增兵
		{
			// Among all working heroes of the group, the strongest one below its maximum gets 500
			// soldiers, clamped at CalcMaxShibing.
			list_h = Datacenter.Instance.GetHeroByFilter ((DataHero hero) => {
				if (hero.isWork () 
					&& hero.m_groupid == group.m_id 
					&& hero.m_shibing < Datacenter.Instance.CalcMaxShibing (hero)) {
					return true;
				}
				return false;
			});
			if (list_h != null && list_h.Count > 0) {
				list_h.Sort ((DataHero x, DataHero y) => {
					if (AICalaWP (x) > AICalaWP (y))
						return -1;
					if (AICalaWP (x) < AICalaWP (y))
						return 1;
					return 0;
				});
				list_h [0].m_shibing = Mathf.Clamp (list_h [0].m_shibing + 500, 0, Datacenter.Instance.CalcMaxShibing (list_h [0]));
			}
		}

		//2)针对边境城市 增加部分兵力
		{
			var cityall = group.GetCities ();
			foreach (var city in cityall) {
				// A city counts as frontier when any linked city belongs to a player faction;
				// linked cities with no group or the same group are filtered out first.
				var cities = city.GetCityLinkByFilter ((DataCity city2) => {
					return city2.m_group != null && city2.m_groupid != city.m_groupid;
				});

				bool frontier = false;
				foreach (var city2 in cities) {
					if (city2.m_group.m_isplayer == true) {
						frontier = true;
					}
				}
				if (frontier == true) {
					list_h = city.GetHeroByFilter (null);
					list_h.Sort ((DataHero x, DataHero y) => {
						if (AICalaWP (x) > AICalaWP (y))
							return -1;
						if (AICalaWP (x) < AICalaWP (y))
							return 1;
						return 0;
					});
					// Only the strongest under-strength hero in each frontier city is reinforced.
					// The bonus grows every 12 months: MonthGone 30 gives 1000 × (2 + 1) = 3000,
					// clamped at the hero's maximum.
					for (int i = 0; i < list_h.Count; i++) {
						var herox = list_h [i];
						int maxshibing = Datacenter.Instance.CalcMaxShibing (herox);
						if (herox.m_shibing < maxshibing) {
							herox.m_shibing = Mathf.Clamp (herox.m_shibing + 1000 * (Datacenter.Instance.MonthGone / 12 + 1), 0, maxshibing);
							break;
						}    
					}
				}
			}

			if (bcmd == true) {
				group.m_cmdnum--;
				m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
			}
		}

		AIJunshiDevlep (group);
		return bcmd;
	}

	/// <summary>
	/// Trains every hero of the group that has soldiers. m_xunlian rises by CalcXunlian and m_shiqi
	/// by half of that, each clamped so it cannot pass its maximum, and each hero gains 50
	/// experience.
	/// </summary>
	void AIJunshiDevlep (DataGroup group)
	{
		foreach (var hero in group.GetDataHeros()) {
			if (hero.m_shibing == 0) {
				continue;
			}
			int xunlianadd = Datacenter.Instance.CalcXunlian (hero, hero);
			int shiqiadd = xunlianadd / 2;
			hero.m_xunlian += Mathf.Clamp (xunlianadd, 0, DataHero.XunlianMax - hero.m_xunlian);
			hero.m_shiqi += Mathf.Clamp (shiqiadd, 0, DataHero.ShiqiMax - hero.m_shiqi);
			Datacenter.Instance.AddExp (hero, 50);
		}
	}

	/// <summary>
	/// Two independent parts. The first tries to win over one hero by way of a free hero of the
	/// group, costing 500 gold on success. The second raises m_zhong of the group's hero with the
	/// lowest m_zhong for 100 gold. One command is spent if either part ran; if neither ran, false
	/// is returned, which finishes the task.
	/// </summary>
	bool AIRencaiFazhan (DataGroup group)
	{
		bool redautoassign = false;

		m_hero_go_other_group.Clear ();
		{
			//发掘人才
			List<DataHero> list_herofree = Datacenter.Instance.GetHeroByFilter ((DataHero hero) => {
				if (hero.isFree () && hero.m_groupid == group.m_id) {	
					return true;
				}
				return false;
			});
			if (list_herofree.Count > 0 && group.m_jin >= 500) {
				var listworking = Datacenter.Instance.GetHeroByFilter ((DataHero hero) => {
					// Targets are working non-master heroes of other factions with m_zhong under
					// 80, plus ZAIYE heroes in cities this group owns.
					if ((hero.isWork () && !hero.isMaster && (hero.m_groupid != group.m_id && hero.m_zhong < 80))
						|| (hero.m_state == HEROSTATE.ZAIYE && hero.m_datacity.m_groupid == group.m_id)) {
						return true;
					}
					return false;
				});
				if (listworking.Count > 0) {
					DataHero old = null;
					DataHero hunt = null;
					int canji = 70;
					foreach (var heroold in list_herofree) {
						foreach (var heynew in listworking) {
							// Chooses the pair with the lowest PreCalcDengyong result, accepted
							// only at 70 or below. Because the test is <=, a later pair with an
							// equal result replaces an earlier one.
							int rs = Datacenter.Instance.PreCalcDengyong (heroold, heynew, 500);
							if (rs <= canji) {
								old = heroold;
								hunt = heynew;
								canji = rs;
							}	
						}
					}
					if (hunt != null && old != null) {
						// CalcDengyong decides the actual outcome; hate toward another AI faction
						// is added whether it succeeds or not.
						bool isdengyong = Datacenter.Instance.CalcDengyong (old, hunt, 500);
						if (isdengyong == true) {
							// Hate and the player check below read the target's current faction,
							// so they must come before HeroJoin changes it.
							if (hunt.m_groupid != 0 && hunt.m_datagroup.m_isplayer == false) {
								l1_helper.AddHate (old.m_groupid, hunt.m_groupid, 1);
							}
							// Working heroes change faction through HeroJoin; ZAIYE heroes are
							// employed through HeroGoWork in the recruiter's city.
							if (hunt.isWork ()) {
								if (hunt.m_datagroup.m_isplayer == true) {
									m_hero_go_other_group.Add (hunt);
								}
								Datacenter.Instance.HeroJoin (hunt, old.m_datacity);
							} else {
								Datacenter.Instance.HeroGoWork (hunt, old.m_datacity);
							}
							hunt.m_zhong = Datacenter.Instance.CalcNewZhong (hunt, group);
							if (hunt.m_datagroup.m_isplayer == true) {
								m_l1_logic.m_uisysinfo.ShowSysInfo (string.Format ("{0}好像投靠了{1}", hunt.ToColorStr (false), group.m_master.ToColorStr (false)), 2);
							}

							Datacenter.Instance.AddExp (old, 100);
							group.m_jin -= 500;
						} else {
							if (hunt.m_groupid != 0 && hunt.m_datagroup.m_isplayer == false) {
								l1_helper.AddHate (old.m_groupid, hunt.m_groupid, 1);
							}
							
							Datacenter.Instance.AddExp (old, 50);
						}
						AILog (string.Format ("{0} dengyong {1}, rs={2}", old.DebugName, hunt.DebugName, isdengyong));
						redautoassign = true;
					}
				}
			}		
		}

		//发掘武将
		{
			List<DataHero> listherogroup = Datacenter.Instance.GetHeroByFilter ((DataHero hero) => {
				if ((hero.m_groupid == group.m_id && hero.m_zhong < 95)) {
					return true;
				}
				return false;
			});
			if (listherogroup.Count > 0 && group.m_jin > 100) {
				// Ascending m_zhong, so herozhong is the lowest one under 95. Its growth is
				// clamped at DataHero.ZhongMax.
				listherogroup.Sort ((DataHero x, DataHero y) => {
					if (x.m_zhong < y.m_zhong)
						return -1;
					if (x.m_zhong > y.m_zhong)
						return 1;
					return 0;
				});
				var herozhong = listherogroup [0];
				AILog (string.Format ("{0}baojiang{1}", group.m_master.DebugName, herozhong.DebugName));
				int zhonggrow = Datacenter.Instance.CalcZhongGrow (herozhong, 100);
				herozhong.m_zhong += Mathf.Clamp (zhonggrow, 0, DataHero.ZhongMax - herozhong.m_zhong);
				group.m_jin -= 100;
				redautoassign = true;
			}
		}
		if (redautoassign == true) {
			group.m_cmdnum--;
			m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
			return true;
		}

		return false;
	}

	/// <summary>
	/// City step. With a chance set by m_kind (0.5 at 0, falling to 0 at 3), it runs Lueduo with
	/// the highest-WU hero of the highest-risk city. Otherwise it develops up to three cities,
	/// highest risk first, at 100 gold each, for one command. With nothing to develop it adds
	/// random ShengwangBase and costs either gold or grain, then returns false, which finishes the
	/// task.
	/// </summary>
	bool AIChengshiFazhan (DataGroup group)
	{
		List<DataCity> columnList = group.GetCities ();
		columnList.Sort ((DataCity x, DataCity y) => {
			if (x.m_riskrate > y.m_riskrate)
				return -1;
			if (x.m_riskrate < y.m_riskrate)
				return 1;
			return 0;
		});
		var city = columnList [0];
		float gailv = (3f - group.m_master.m_kind) / 3f;
		gailv *= 0.5f;
		if (UnityEngine.Random.Range (0f, 1f) < gailv) {
			//略夺
			DataHero stronghero = null;
			city.GetHeroByFilter ((DataHero hero) => {
				if (stronghero == null || stronghero.WU < hero.WU) {
					stronghero = hero;	
				}
				return false;
			});
			l1_helper.Lueduo (stronghero);
			group.m_cmdnum--;
			m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	

			return true;
		}

		// The count is the smallest of the city count, jin / 100 and 3; 250 gold and 5 cities give
		// 2.
		var kaifaylist = columnList.GetRange (0, Mathf.Min (columnList.Count, Mathf.Min ((int)(group.m_jin / 100), 3)));

		if (kaifaylist.Count > 0) {
			Kaifa_ai (kaifaylist);
			m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	

			var aistring = "kaifa :";
			foreach (var kaifacity in kaifaylist) {
				aistring += kaifacity.m_name + ",";
			}
			AILog (aistring);
			//点金
			group.m_cmdnum--;
			m_l1_logic.m_ui_info.SetCmdNum (group.m_cmdnum, group.m_cmdnum_max);	
			group.m_jin = Mathf.Clamp (group.m_jin - kaifaylist.Count * 100, 0, group.m_jin);
			return true;
		} else {
			switch (Datacenter.Instance.m_storycfg.m_difficult) {
			case StoryDifficult.EASY:
				{
					//没有点金,提升声望
					group.ShengwangBase += UnityEngine.Random.Range (1, 3);
					break;
				}
			case StoryDifficult.NORMAL:
				{
					group.ShengwangBase += UnityEngine.Random.Range (1, 4);
					break;
				}
			case StoryDifficult.HARD:
				{
					group.ShengwangBase += UnityEngine.Random.Range (1, 5);
					break;
				}
			}

			//消耗金或粮
			int devideorhide = UnityEngine.Random.Range (0, 2);
			if (devideorhide == 0) {
				group.m_jin = Mathf.Clamp (group.m_jin - 200, 0, group.m_jin);
			} else if (devideorhide == 1) {
				group.m_liang = Mathf.Clamp (group.m_liang - 2000, 0, group.m_liang);
			}
		}
		return false;
	}

	bool AIQianzhiDiren (DataGroup group)
	{
		AILog ("qianzhi diren");
		return false;
	}

	/// <summary>
	/// Attack decision. It gives up before month 6 and with fewer than four heroes. It then filters
	/// the neighbouring target cities by comparing forces, picks one, checks grain and hands off to
	/// AIProcAttack. The comparison uses a 15-day limit for the attacker and a 20-day limit for the
	/// defender.
	/// </summary>
	IEnumerator AIJinGong (DataGroup group)
	{
		AILog ("jingong");
		//6月以前不进攻
		if (Datacenter.Instance.MonthGone < 6) {
			yield break;
		}
		//小于4员将不进攻
		if (group.GetDataHeros ().Count < 4) {
			yield break;
		}

		List<DataCity> destcity_range = l1_helper.GetBestGeoNeighborCityToGet (group);
		if (destcity_range == null) {
			yield break;
		}
		for (int i = 0; i < destcity_range.Count; i++) {
			var destcity = destcity_range [i];
			if (destcity.m_hasbattle == true) {
				destcity_range.RemoveAt (i);
				i--;
				continue;
			}
			List<DataArmy> lista = AICalcHeroToWar (group, destcity, 15, 10);

			List<DataArmy> listb = null;
			int lista_shibing = l1_helper.CalcShibing (lista);
			int listb_shibing = 0;
			if (destcity.m_group != null) {
				listb = AICalcHeroToWar (destcity.m_group, destcity, 20, 10);
				if (listb != null) {
					listb_shibing = l1_helper.CalcShibing (listb);
				}
			}

			float rate = 1.0f;

			float alliesrate = 0f;
			// Only player-owned targets scale the defence by rate; alliesrate is the chance to
			// count help from third factions. On HARD, 10000 defenders × 0.7 = 7000, so an attack
			// with 7000 or more soldiers passes.
			if (destcity.m_group != null && destcity.m_group.m_isplayer == true) {
				switch (Datacenter.Instance.m_storycfg.m_difficult) {
				case StoryDifficult.EASY:
					{
						rate = 0.9f;
						alliesrate = 0.1f;
						break;
					}
				case StoryDifficult.NORMAL:
					{
						rate = 0.8f;
						alliesrate = 0.2f;
						break;
					}
				case StoryDifficult.HARD:
					{
						rate = 0.7f;
						alliesrate = 0.5f;
						break;
					}
				default:
					rate = 1.0f;
					break;
				}
			}

			bool allies_joinin = UnityEngine.Random.Range (0f, 1f) < alliesrate;
			//如果增援部队未出现，或者敌方玩家自愿不恳请增援
			//AI之间不考虑平衡
			if (Datacenter.Instance.MonthGone / 12 < 3 || allies_joinin == false) {
				if (listb_shibing * rate > lista_shibing) {
					destcity_range.RemoveAt (i);
					i--;
					continue;
				}
			} else {
				List<DataGroup> allies = AIGetAlliesToDest (group, destcity);
				if (allies == null || allies.Count == 0) {
					destcity_range.RemoveAt (i);
					i--;
					continue;
				}
				//增援方
				var alliesarmy = AICalcHeroToWarForAllies (allies [0], destcity, 10);
				int alliesshibing = l1_helper.CalcShibing (alliesarmy);
				if (listb_shibing * rate > lista_shibing + alliesshibing) {
					destcity_range.RemoveAt (i);
					i--;
					continue;
				}
			}
		}
		if (destcity_range.Count == 0)
			yield break;

		DataCity dest_city = null;
		// Candidates are tried in order. A city with m_groupid 0 is taken at once; an owned city
		// needs m_hate above 0 and a roll under attack_rate.
		foreach (var city in destcity_range) {
			if (city.m_groupid != 0) {
				GroupRelation dest_gr = Datacenter.Instance.GetRelation (city.m_groupid, group.m_id);
				// attack_rate is hate plus MonthGone × 2 / 12, capped by difficulty. For example,
				// hate 10 at month 36 gives 16, under the NORMAL cap of 35. Targets held by
				// another AI use a flat 15.
				int attack_rate = dest_gr.m_hate + Datacenter.Instance.MonthGone * 2 / 12;
				attack_rate = Mathf.Clamp (attack_rate, 0, 50);
				if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.EASY) {
					attack_rate = Mathf.Clamp (attack_rate, 0, 20);
				} else if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL) {
					attack_rate = Mathf.Clamp (attack_rate, 0, 35);
				} else if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.HARD) {
					attack_rate = Mathf.Clamp (attack_rate, 0, 50);
				}

				//AI之间以固定几率攻击
				if (city.m_group.m_isplayer == false) {
					attack_rate = 15;
				}
				// Random.Range(0, 100) gives 0–99, so attack_rate is the percent chance.
				if (dest_gr.m_hate > 0 && UnityEngine.Random.Range (0, 100) < attack_rate) {
					dest_city = city;
					break;
				}
			} else {
				dest_city = city;
				break;
			}
		}
		if (dest_city == null)
			yield break;

		// The grain check uses a separate army list with a 10-day limit; AIProcAttack computes its
		// own armies again.
		if (dest_city.m_groupid != 0) {
			DataBattle db = new DataBattle ();
			db.m_groupa = AICalcHeroToWar (group, dest_city, 10, 10);
			db.m_groupb = AICalcHeroToWar (dest_city.m_group, dest_city, 25, 10);

			int attacker_liang_need = l1_helper.CalcBingliangNeed (group, db.m_groupa, true);
			if (attacker_liang_need > group.m_liang) {
				yield break;
			}
		}
		yield return StartCoroutine (AIProcAttack (group, dest_city));
	}

	/// <summary>
	/// Test attack between the cities named by l1_testattack. It goes ahead only if the attacker
	/// has at least as many soldiers, lasts at least 15 days, and has soldiers × days no lower than
	/// the defender's. For example, 12000 soldiers for 15 days (180000) against 10000 for 20 days
	/// (200000) stops.
	/// </summary>
	public IEnumerator AITestAttack ()
	{
		var source_city = Datacenter.Instance.GetDataCity (l1_testattack.Instace.source_city);
		var dest_city = Datacenter.Instance.GetDataCity (l1_testattack.Instace.dest_city);
		DataBattle db = new DataBattle ();
		db.m_groupa = l1_helper.CalcHeroCanWar (source_city.m_group, dest_city, 25, false);
		db.m_groupb = l1_helper.CalcHeroCanWar (dest_city.m_group, dest_city, 25, false);

		int attacker_shibing = db.GetShibing (true, true, true, false);
		int defender_shibing = db.GetShibing (false, true, true, false);
		if (attacker_shibing < defender_shibing) {
			yield break;
		}

		int attacker_liang_need = l1_helper.CalcBingliangNeed (source_city.m_group, db.m_groupa, true);
		int defender_liang_need = l1_helper.CalcBingliangNeed (dest_city.m_group, db.m_groupb, false);
		int attacker_support_days = Datacenter.Instance.CalcBingliangToDays (attacker_shibing, attacker_liang_need, true);
		int defender_support_days = Datacenter.Instance.CalcBingliangToDays (defender_shibing, defender_liang_need, false);
		if (attacker_support_days < 15 || attacker_shibing * attacker_support_days < defender_shibing * defender_support_days) {
			yield break;
		}
		yield return StartCoroutine (AIProcAttack (source_city.m_group, dest_city));
		Datacenter.Instance.DbgDataCheck ();
	}

	/// <summary>
	/// Chooses the next master among YIBAN heroes of the group. Heroes whose m_parentid is
	/// oldmaster come first, ranked by highest Mei. Otherwise the hero whose m_like is closest to
	/// oldmaster's is chosen, the first found on a tie. A master still set only logs an error, and
	/// with no candidates Master becomes null.
	/// </summary>
	public void AISelectNewMaster (DataGroup group, DataHero oldmaster)
	{
		if (group.m_master != null || group.m_masterid != -1) {
			Debug.LogError ("master must be null here");
		}
		List<DataHero> listsun = new List<DataHero> ();
		DataHero mostlike = null;
		int mostlikedelta = 0;
		var listhero = Datacenter.Instance.GetHeroByFilter ((DataHero hero) => {
			if (hero.m_groupid == group.m_id && hero.m_state == HEROSTATE.YIBAN) {
				return true;
			}
			return false;
		});
		foreach (var hero in listhero) {
			if (hero.m_parentid == oldmaster.m_id) {
				listsun.Add (hero);
			}
			int like = Mathf.Abs (hero.m_like - oldmaster.m_like);
			if (mostlike == null || like < mostlikedelta) {
				mostlike = hero;
				mostlikedelta = like;
			}
		}
		if (listsun.Count > 0) {
			//选择武将能力的继案人
			listsun.Sort ((DataHero x, DataHero y) => {
				if (x.Mei > y.Mei)
					return -1;
				if (x.Mei < y.Mei)
					return 1;
				return 0;
			});
			group.Master = listsun [0];
		} else {
			//选择与城主最像的人继位
			group.Master = mostlike;
		} 
	}

	/// <summary>
	/// The group master becomes Taishou if present in the city; otherwise the hero with the highest
	/// m_zhong does. An empty city keeps its current value.
	/// </summary>
	public void AISelectNewTaishou (DataCity city)
	{
		DataHero assingnnew = null;
		var listall = city.GetHeroByFilter (null);
		if (listall.Count == 0) {
			return;
		}
		if (listall.Contains (city.m_group.m_master)) {
			//1 AI 有主公
			assingnnew = city.m_group.m_master;
		} else {
			//2 AI 选最忠的武将
			listall.Sort ((DataHero x, DataHero y) => {
				if (x.m_zhong > y.m_zhong)
					return -1;
				if (x.m_zhong < y.m_zhong)
					return 1;
				return 0;
			});
			assingnnew = listall [0];
		}
		city.Taishou = assingnnew;
	}

	/// <summary>
	/// Decides what happens to a captured hero held by an AI faction. A non-master hero joins if
	/// CalcDengyong succeeds with the AI master. Otherwise all items pass to the AI master, and the
	/// hero is killed with chance (3 − m_kind)² / 10 or else released; m_kind 1 gives 4 / 10 = 0.4.
	/// </summary>
	public void AIProcZhanfu (DataGroup AIgroup, DataCity curcity, DataArmy darmy)
	{
		if (!darmy.m_hero.isMaster && Datacenter.Instance.CalcDengyong (AIgroup.m_master, darmy.m_hero, 100)) {
			darmy.m_zhanfustate = ZHANFU_STATE.JOIN;
		} else {
			// The items are copied first so RemoveItem does not change m_items while it is being
			// enumerated.
			List<ITEM> itemlist = new List<ITEM> ();
			foreach (var item in darmy.m_hero.m_items) {
				itemlist.Add (item);
			}
			foreach (var item in itemlist) {
				darmy.m_hero.RemoveItem (item);
				AIgroup.Master.AddItem (item);
			}
			float seek = (3.0f - AIgroup.m_master.m_kind);
			seek = seek * seek / 10;
			if (UnityEngine.Random.Range (0f, 1f) < seek) {
				darmy.m_hero.m_state = HEROSTATE.DEAD;
				darmy.m_zhanfustate = ZHANFU_STATE.KILL;
			} else {
				darmy.m_zhanfustate = ZHANFU_STATE.RELEASE;
			}
		}
	}

	/// <summary>
	/// Carries out one attack on dest. A city with m_groupid 0 is occupied with at most two heroes.
	/// Otherwise the attack animation plays and a new DataBattle becomes Datacenter.m_battle. A
	/// player defender gets the pre-battle screen and then the battle scene is loaded; an AI
	/// defender fights through SimWar, followed by ProcBattleResult.
	/// </summary>
	IEnumerator AIProcAttack (DataGroup group, DataCity dest)
	{
		int max_hero = 10;
		if (dest.m_groupid == 0)
			max_hero = 2;
		else
			max_hero = 10;
		yield return 0;
		List<DataArmy> armylist_a = AICalcHeroToWar (group, dest, 10, max_hero);
		if (armylist_a == null || armylist_a.Count == 0) {
			yield break;
		}

		// Set before any waiting so that AIJinGong drops this city from later target lists.
		dest.m_hasbattle = true;
		DataGroup attack_group = group;

		m_l1_logic.m_l1_map.ScrollingToCity (dest.m_id);
		while (m_l1_logic.m_l1_map.AutoScrolling) {
			yield return 1;
		}

		if (dest.m_groupid == 0) {
			//空城进入
			yield return StartCoroutine (m_l1_logic.ProcBattleOccputEmpty (group, dest, armylist_a));
			yield break;
		} else {
			m_l1_logic.m_l1_map.PlayArmyAttack (armylist_a [0].m_citytowar, dest, true);
			while (m_l1_logic.m_l1_map.PlayArmyAttackCompleted == false) {
				yield return 1;
			}
		}

		DataBattle db = new DataBattle ();
		Datacenter.Instance.m_battle = db;
		db.m_groupida = group.m_id;
		db.m_groupidb = dest.m_groupid;
		db.m_defend_city = dest;
		db.m_groupa = armylist_a;
		db.m_groupa_bingliang = l1_helper.CalcBingliangNeed (group, db.m_groupa, true);
		// Grain taken with the army is capped at what the group holds and then removed from its
		// stock.
		db.m_groupa_bingliang = Mathf.Min (db.m_groupa_bingliang, group.m_liang);
		group.m_liang = Mathf.Clamp (group.m_liang - db.m_groupa_bingliang, 0, group.m_liang);
		List<DataArmy> armylist_b = null;
		// For a player defender this list only feeds the forfeit check below; the battle's
		// defender list is filled later from the pre-battle screen.
		if (dest.m_group.m_isplayer == true) {
			armylist_b = l1_helper.CalcHeroCanWar (dest.m_group, dest, 25, false);
		} else {
			armylist_b = AICalcHeroToWar (dest.m_group, dest, 25, max_hero);
			db.m_groupb = armylist_b;
			db.m_groupidb = dest.m_groupid;
		} 
		int daya = l1_helper.FindFirstInDays2War (armylist_a);
		int dayb = l1_helper.FindFirstInDays2War (armylist_b);
		// The defence is forfeited when the city has no soldiers, no defender can be sent, or the
		// attackers' earliest arrival day is lower than the defenders'. The city's heroes become
		// armies under arrest, and the attacker wins without a fight.
		if (dest.GetShibing (false) == 0 ||
			armylist_b == null ||
			armylist_b.Count == 0 ||
			daya < dayb) {
			if (dest.m_group.m_isplayer) {
				string giveupstr = string.Format ("{0}沒有足夠的士兵参戰,只能放棄城池.", dest.m_name);
				m_l1_logic.m_ui_msgbox.Show (giveupstr);
				while (!m_l1_logic.m_ui_msgbox.Clicked) {
					yield return 1;
				}
			}


			db.m_groupb = l1_helper.CityHero2DArmy (dest);
			foreach (var darmy in db.m_groupb) {
				darmy.m_underarrest = true;
			}
			db.m_win = true;
			yield return StartCoroutine (m_l1_logic.ProcBattleResult ());
			yield break;
		}
		if (dest.m_group.m_isplayer == true) {
			db.m_groupb = new List<DataArmy> ();
			//预战斗
			db.m_battletype = BATTLETYPE.DEFEND;
			string warstr = string.Format ("{0}軍向{1}發動進攻", attack_group.m_master.ToColorStr (false), dest.ToColorStr ());
			m_l1_logic.m_uisysinfo.ShowSysInfo (warstr, 2);
			yield return new WaitForSeconds (2f);
			//攻击方是否自动求援
			{
				var precalcarmy = AICalcHeroToWar (dest.m_group, dest, 20, 10);
				int precalcshibing = l1_helper.CalcShibing (precalcarmy);
				int attackershibing_1 = l1_helper.CalcShibing (db.m_groupa);
				// The attacker asks for help when its soldiers fall below the defenders' estimate
				// times delta. On NORMAL, 10000 defenders × 1.2 = 12000, so 11000 attackers ask,
				// and the top-ranked candidate from AIGetAlliesToDest joins.
				float delta = 1.0f;
				switch (Datacenter.Instance.m_storycfg.m_difficult) {
				case StoryDifficult.EASY:
					{
						delta = 0.8f;
						break;
					}
				case StoryDifficult.NORMAL:
					{
						delta = 1.2f;
						break;
					}
				case StoryDifficult.HARD:
					{
						delta = 1.5f;
						break;
					}
				default:
					delta = 1.2f;
					break;
				}
				if (attackershibing_1 < precalcshibing * delta) {
					List<DataGroup> allygroups = AIGetAlliesToDest (group, dest);
					//恳请求援
					if (allygroups != null && allygroups.Count > 0) {
						var attaker_assit = AICalcHeroToWarForAllies (allygroups [0], dest, 10);
						db.m_groupida_allies = allygroups [0].m_id;
						db.m_groupa_allies = attaker_assit;
					}
				}
			}

			m_l1_logic.m_uisysinfo.ShowSysInfo ("請大人選擇武將出戰", 2);
			yield return new WaitForSeconds (2f);
			m_l1_logic.m_prebattle.Show (db, dest.m_group);
			// Waits for confirmation and serves the hero-selection and ally-request buttons in the
			// meantime.
			while (!m_l1_logic.m_prebattle.YesClicked) {
				if (m_l1_logic.m_prebattle.SelectHero == true) {
					m_l1_logic.m_prebattle.SelectHero = false;
					yield return StartCoroutine (m_l1_cmd.SelectHero4War (dest.m_group, armylist_b, armylist_a, dest));
				}
				if (m_l1_logic.m_prebattle.DefenderAllies == true) {
					m_l1_logic.m_prebattle.DefenderAllies = false;
					yield return StartCoroutine (m_l1_cmd.PlayerRequestAllies (db, dest.m_group));
					m_l1_logic.m_prebattle.RefreshUI ();
				}
				yield return 1;
			}
			// When the player's side got allies, the agreed gold and grain move from the defender
			// to the ally faction; the defender's stocks are clamped at zero.
			if (db.m_groupidb_allies > 0 && db.m_groupb_allies.Count > 0) {
				dest.m_group.m_jin = Mathf.Clamp (dest.m_group.m_jin - db.m_alliesb_need_gold, 0, dest.m_group.m_jin);
				dest.m_group.m_liang = Mathf.Clamp (dest.m_group.m_liang - db.m_alliesb_need_liang, 0, dest.m_group.m_liang);
				var alliesgroup = Datacenter.Instance.GetDataGroup (db.m_groupidb_allies);
				alliesgroup.m_jin += db.m_alliesb_need_gold;
				alliesgroup.m_liang += db.m_alliesb_need_liang;
			}
			dest.m_group.m_liang -= Mathf.Clamp (db.m_groupb_bingliang, 0, dest.m_group.m_liang);
			l1_helper.AddHate (db.m_groupida, db.m_groupidb, 20);
			db.RecordInitData ();
			// Setting BATTLE_AI before the scene load makes the next DoAI call resume the queue
			// instead of rebuilding it.
			l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_AI;
			Application.targetFrameRate = 60;
			SoundManager.instance.SetBGMVolume (0, 2);
			Misc.LoadScene ("l2map", SceneTransStyle.MASIC);
			//game will transfer to l2 auto battle scene; again
			//in awake function we start ai battle procedure 
			while (true) {
				yield return 1;
			}
		} else {

			db.m_battletype = BATTLETYPE.ATTACK;
			// The AI defender's grain is capped at its stock; a defender with no army loses at
			// once.
			db.m_groupb_bingliang = l1_helper.CalcBingliangNeed (dest.m_group, db.m_groupb, false);
			db.m_groupb_bingliang = Mathf.Min (db.m_groupb_bingliang, dest.m_group.m_liang);

			if (db.m_groupb == null || db.m_groupb.Count == 0) {
				db.m_win = true;
				yield return StartCoroutine (m_l1_logic.ProcBattleResult ());
				yield break;
			}
			dest.m_group.m_liang -= db.m_groupb_bingliang;
			l1_helper.AddHate (db.m_groupida, db.m_groupidb, 5);
			db.RecordInitData ();

			yield return StartCoroutine (m_l1_logic.m_uisimwar.SimWar (db));
			yield return StartCoroutine (m_l1_logic.ProcBattleResult ());
		}
		yield return 0;
	}


	/// <summary>
	/// Ranks the armies that can reach destcity within max_delay_days by soldiers discounted for
	/// travel time, then by AICalaWP, and keeps the first max_hero. For example, 3000 soldiers 6
	/// days away score 3000 × 24 / 30 = 2400.
	/// </summary>
	public List<DataArmy> AICalcHeroToWar (DataGroup group, DataCity destcity, int max_delay_days = 15, int max_hero = 10)
	{
		List<DataArmy> list = l1_helper.CalcHeroCanWar (group, destcity, max_delay_days, false);
		if (list.Count > 1) {
			list.Sort ((DataArmy x, DataArmy y) => {
				int wpx = x.m_hero.m_shibing * (30 - x.m_daystowar) / 30;
				int wpy = y.m_hero.m_shibing * (30 - y.m_daystowar) / 30;
				if (wpx > wpy)
					return -1;
				if (wpx < wpy)
					return 1;
				if (AICalaWP (x.m_hero) > AICalaWP (y.m_hero))
					return -1;
				if (AICalaWP (x.m_hero) < AICalaWP (y.m_hero))
					return 1;
				return 0;
			});
		}
		return list.GetRange (0, Mathf.Min (list.Count, max_hero));
	}

	/// <summary>
	/// Same ranking for a helping faction, with a fixed 5-day limit and true passed to
	/// CalcHeroCanWar.
	/// </summary>
	public List<DataArmy> AICalcHeroToWarForAllies (DataGroup group, DataCity destcity, int max_hero = 10)
	{
		int max_delay_days = 5;
		List<DataArmy> list = l1_helper.CalcHeroCanWar (group, destcity, max_delay_days, true);
		if (list.Count > 1) {
			list.Sort ((DataArmy x, DataArmy y) => {
				int wpx = x.m_hero.m_shibing * (30 - x.m_daystowar) / 30;
				int wpy = y.m_hero.m_shibing * (30 - y.m_daystowar) / 30;
				if (wpx > wpy)
					return -1;
				if (wpx < wpy)
					return 1;
				if (AICalaWP (x.m_hero) > AICalaWP (y.m_hero))
					return -1;
				if (AICalaWP (x.m_hero) < AICalaWP (y.m_hero))
					return 1;
				return 0;
			});
		}
		return list.GetRange (0, Mathf.Min (list.Count, max_hero));
	}

	/// <summary>
	/// Collects the factions owning cities linked to destcity that are neither the attacker nor the
	/// defender and not allied with the defender. A faction that borders through several cities is
	/// listed once per city. On EASY and NORMAL the one with the lowest m_hate toward the attacker
	/// comes first; on other settings the one that can send the most soldiers comes first.
	/// </summary>
	private List<DataGroup> AIGetAlliesToDest (DataGroup group, DataCity destcity)
	{
		if (destcity.m_group == null) {
			Debug.LogError ("err:destcity group = null");
			return null;
		}
		List<DataCity> list = destcity.GetCityLinkByFilter (null);
		List<DataGroup> listallies = new List<DataGroup> ();

		//获取该城的所有的周边城，能出动的将领
		foreach (var city in list) {
			if (city.m_group != null
				&& city.m_group.m_id != group.m_id
				&& city.m_group.m_id != destcity.m_group.m_id) {
				if (l1_helper.isAllies (city.m_group, destcity.m_group))
					continue;
				listallies.Add (city.m_group);
			}
		} 
		//对增援势力进行排序
		listallies.Sort ((DataGroup x, DataGroup y) => {
			if (Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.EASY ||
				Datacenter.Instance.m_storycfg.m_difficult == StoryDifficult.NORMAL) {
				var gr_groupA = Datacenter.Instance.GetRelation (x.m_id, group.m_id);
				var gr_groupB = Datacenter.Instance.GetRelation (y.m_id, group.m_id);
				return gr_groupA.m_hate.CompareTo (gr_groupB.m_hate);
			} else {
				var calclist_groupx = AICalcHeroToWarForAllies (x, destcity, 10);
				var calclist_groupy = AICalcHeroToWarForAllies (y, destcity, 10);
				int groupxshi = l1_helper.CalcShibing (calclist_groupx);
				int groupyshi = l1_helper.CalcShibing (calclist_groupy);
				return -groupxshi.CompareTo (groupyshi);
			}

		});
		return listallies;
	}

	/// <summary>
	/// Strength score used in every sort here: WU² + Zhi². For example, WU 80 and Zhi 60 give 6400
	/// + 3600 = 10000.
	/// </summary>
	int AICalaWP (DataHero hero)
	{
		return (int)Mathf.Pow (hero.WU, 2) + (int)Mathf.Pow (hero.Zhi, 2);
	}

	/// <summary>
	/// Develops each city that has heroes. CalcBestCityDev assigns a hero to each of four fields.
	/// Each assigned hero raises its field by its growth times DiffCoe, clamped at that field's
	/// maximum, and gains 50 experience.
	/// </summary>
	void Kaifa_ai (List<DataCity> citylist)
	{
		foreach (var city in citylist) {
			var cityheros = city.GetHeroByFilter (null);
			if (cityheros.Count == 0) {
				continue;
			}
			CityDev dev = l1_helper.CalcBestCityDev (city);
			city.DevShangye = dev.m_shangye;
			city.DevNongye = dev.m_nongye;
			city.DevFangzai = dev.m_fangzhai;
			city.DevChengfang = dev.m_chengfang;
			int shangyegrow = 0;
			if (city.DevShangye != null) {
				shangyegrow = (int)(Datacenter.Instance.CalcShangyeGrow (city.DevShangye) * Datacenter.Instance.DiffCoe);
				shangyegrow = Mathf.Clamp (shangyegrow, 0, city.ShangyeMax - city.Shangye);
				city.Shangye += shangyegrow;
				Datacenter.Instance.AddExp (city.DevShangye, 50);
			}

			int nongyegrow = 0;
			if (city.DevNongye != null) {
				nongyegrow = (int)(Datacenter.Instance.CalcNongyeGrow (city.DevNongye) * Datacenter.Instance.DiffCoe);
				nongyegrow = Mathf.Clamp (nongyegrow, 0, city.NongyeMax - city.Nongye);
				city.Nongye += nongyegrow;
				Datacenter.Instance.AddExp (city.DevNongye, 50);
			}

			int zishuigrow = 0;
			if (city.DevFangzai != null) {
				zishuigrow = (int)(Datacenter.Instance.CalcZhishuiGrow (city.DevFangzai) * Datacenter.Instance.DiffCoe);
				zishuigrow = Mathf.Clamp (zishuigrow, 0, DataCity.ZhishuiMax - city.Zhishui);
				city.Zhishui += zishuigrow;
				Datacenter.Instance.AddExp (city.DevFangzai, 50);
			}

			int cffriv = 0;
			if (city.DevChengfang != null) {
				cffriv = (int)(Datacenter.Instance.CalcChengfangGrow (city.DevChengfang) * Datacenter.Instance.DiffCoe);
				cffriv = Mathf.Clamp (cffriv, 0, DataCity.ChengfangMax - city.Chengfang);
				city.Chengfang += cffriv;
				Datacenter.Instance.AddExp (city.DevChengfang, 50);
			}
		}
	}

	/// <summary>
	/// Finds every owned city without a Taishou. Player cities wait on the selection UI; AI cities
	/// choose at once.
	/// </summary>
	IEnumerator CheckNeedTaishou ()
	{
		var crops = Datacenter.Instance.GetCityByFilter ((DataCity city) => {
			if (city.m_groupid != 0 && city.Taishou == null)
				return true;
			return false;
		});
		foreach (var city in crops) {
			if (city.m_group.m_isplayer == true) {
				yield return StartCoroutine (m_l1_logic.SelectTaishou (city));
			} else {
				AISelectNewTaishou (city);	
			}
		}
	}

	/// <summary>
	/// Shows one message per hero recorded by AIRencaiFazhan and waits for a click and then one
	/// second for each, after which the list is cleared.
	/// </summary>
	IEnumerator ReportHeroJoin ()
	{
		foreach(var hero in m_hero_go_other_group){
			string herojion_str = string.Format ("{0}投奔了{1}軍", hero.ToColorStr (true), hero.m_datagroup.Master.ToColorStr (true));
			m_l1_logic.m_ui_msgbox.Show (herojion_str);
			while (!m_l1_logic.m_ui_msgbox.Clicked) {
				yield return 1;
			}
			yield return new WaitForSeconds (1f);
		}
		m_hero_go_other_group.Clear ();
	}
}
