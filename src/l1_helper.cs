/*
 * Static game-rule helpers over city, hero and group data. They cover a hop-count path search
 * between linked cities, the number changes made by hero actions and diplomacy, queries for
 * neighbouring cities, army assembly with travel days taken from path lengths, battle-end
 * settlement, and advisor messages. The path search keeps its open and closed lists in static
 * fields, and FindWay clears them at the start of every call. Most other methods read or write
 * shared state through Datacenter.Instance. Each advisor method returns either a one-string array
 * or null.
 */
using UnityEngine;
using System.Collections.Generic;

public static class l1_helper {

	/// <summary>
	/// Frontier of the path search. Close_List holds the points already expanded. Both are matched
	/// by city m_id, not by reference.
	/// </summary>
	static private List<Point> Open_List;
	static private List<Point> Close_List;
	
	/// <summary>
	/// Search node. G counts hops from the start, and father links back toward the start so the
	/// path can be rebuilt.
	/// </summary>
	private class Point {

		public DataCity City;
		public int G;
		public int H;
		public Point father;
		
		public Point(DataCity city) {
			City = city;
		}
		public Point(DataCity city, int G0, int H0, Point F) {
			City = city;
			G = G0;
			H = H0;
			father = F;
		}
 
	}
	
	/// <summary>
	/// Linear scan for the lowest G+H. On ties the earliest point in list order wins. Returns null
	/// when the list is empty.
	/// </summary>
	static Point GetMinFFromOpenList() {
		Point result = null;
	    foreach(Point p in Open_List) {
	        if (result == null || (result.G + result.H) > (p.G + p.H)) {
	            result = p;
	        }
	    }
	    return result;
	}

	static bool IsInCloseList(DataCity city) {
	    foreach (Point p in Close_List) {
	        if (p.City.m_id == city.m_id)
	            return true;
	    }
	    return false;
	}

	static Point GetPointFromCloseList(DataCity city) {
		foreach (Point p in Close_List) {
			if (p.City.m_id == city.m_id)
				return p;
		}
		return null;
	}

	static bool IsInOpenList(DataCity city) {
	    foreach (Point p in Open_List) {
	        if (p.City.m_id == city.m_id)
	            return true;
	    }
	    return false;
	}

    static Point GetPointFromOpenList(DataCity city) {
		foreach (Point p in Open_List) {
	        if (p.City.m_id == city.m_id)
	            return p;
		}
	    return null;
	}
	
	/// <summary>
	/// Hop cost. The root has no father and gets 0. Every other point gets its father's G plus 1.
	/// </summary>
	static int GetG(Point p) {
	    if (p.father == null)
	        return 0;
	    else
	        return p.father.G + 1;
	}

	/// <summary>
	/// Constant heuristic, the same for every point and target. Ordering by G+H is therefore
	/// ordering by G, so nodes are expanded level by level in hop count.
	/// </summary>
	static int GetH(Point p, Point pb) {
		return 1;
	}

	/// <summary>
	/// Expands p0 into its linked cities. Only cities of p0's own group, or the target city, are
	/// admitted. Because expansion starts from the start city, the path stays inside the start
	/// city's group until the last step.
	/// </summary>
	static void CheckP4(Point p0, Point pa, Point pb) {
        // These temporary points only carry cities for the lookups below. New points for the open
        // list are built separately.
        List<Point> points = new List<Point>();
        List<DataCity> cities = p0.City.GetCityLinkByFilter(delegate(DataCity city) {
			if (city.m_groupid == p0.City.m_groupid 
				 || city == pb.City) {
				return true;
			}
			return false;
		});
        foreach (DataCity city in cities) {
            points.Add(new Point(city));
        }

        foreach (Point point in points) {
            if (IsInCloseList(point.City))
                continue;
            // Already queued, so the point is re-parented only when going through p0 costs fewer
            // hops.
            if (IsInOpenList(point.City)) {
                Point p = GetPointFromOpenList(point.City);
                int G1 = p0.G + 1;
                if (G1 < p.G) {
                    // Remove then Add moves the point to the end of the open list, which changes
                    // its tie-break position in GetMinFFromOpenList.
                    Open_List.Remove(p);
                    p.father = p0;
                    p.G = G1;
                    Open_List.Add(p);
                }
            }else {
                Point t = new Point(point.City);
                t.father = p0;
                t.G = GetG(t);
                t.H = GetH(t, pb);
                Open_List.Add(t);
            }
        }
	}
	
	/// <summary>
	/// Returns the cities after start up to and including end, or null when end can't be reached.
	/// Example: with A-B-C linked and all in one group, searching A to C gives open [A]. Expanding
	/// A adds B with G1, expanding B adds C with G2, and the loop stops. The chain C, B, A is
	/// reversed to A, B, C and A is dropped, leaving [B, C].
	/// </summary>
	private static List<DataCity> FindWay(DataCity start, DataCity end) {
		if (Close_List == null)
			Close_List = new List<Point>();
		else
			Close_List.Clear();
		if (Open_List == null)
			Open_List = new List<Point>();
		else
			Open_List.Clear();

		Point pa = new Point(start);
        Point pb = new Point(end);

        // A fresh point for start, separate from pa. This one becomes the root whose father is
        // null.
        Open_List.Add(new Point(start));
        // Stops as soon as the target is queued, not when it is expanded. With uniform hop costs
        // its first G is already the smallest. If start equals end the loop never runs, and the
        // result is an empty list.
        while (!IsInOpenList(pb.City)) {
			if (Open_List.Count == 0)
				break;
            Point p0 = GetMinFFromOpenList();
            if (p0 == null)
                return null;
            Open_List.Remove(p0);
            Close_List.Add(p0);
            CheckP4(p0, pa, pb);
        }			
		List<DataCity> reslist = new List<DataCity>();		
		Point p = GetPointFromOpenList(pb.City);
		if (p == null)
			return null;
		while (p != null) {
			reslist.Insert(0, p.City);
			p = p.father;
		}
		// Reference comparison with the start city removes the root, so the list begins at the
		// first step.
		if (reslist.Count > 0 && reslist[0] == start) {
			reslist.RemoveAt(0);
		}
		return reslist;
	}

	/// <summary>
	/// The player's group pays 5 Minzhong and 5 ShengwangBase, any other group pays 1. The clamp
	/// stops either value going below zero. The amount is then capped at a tenth of m_renkou
	/// (integer division) and moved from m_renkou to m_yubeishibing. Example: m_renkou 1234 and
	/// CalcHuibing 200 gives 123.
	/// </summary>
	public static int Huibing(DataHero hero) {
		int dec_minzhong = 1;
		int dec_shengwang = 1;
		if (hero.m_datagroup.m_isplayer) {
			dec_minzhong = 5;
			dec_shengwang = 5;
		}

		hero.m_datacity.Minzhong -= Mathf.Clamp(dec_minzhong, 0, hero.m_datacity.Minzhong);
		hero.m_datagroup.ShengwangBase -= Mathf.Clamp(dec_shengwang, 0, hero.m_datagroup.ShengwangBase);

		int huibingnum = Datacenter.Instance.CalcHuibing(hero);
		if ((hero.m_datacity.m_renkou / 10) < huibingnum)
			huibingnum = hero.m_datacity.m_renkou / 10;
		
		hero.m_acted = true;
		hero.m_datacity.m_yubeishibing += huibingnum;
		hero.m_datacity.m_renkou -= huibingnum;
		
		return huibingnum;
	
	}

	/// <summary>
	/// Random.Range with ints excludes its maximum. The player pays 1 or 2 of each. Other groups
	/// pay 0 Minzhong and 0 or 1 ShengwangBase.
	/// </summary>
	public static int Mubing(DataHero hero) {
		int dec_minzhong = 1;
		int dec_shengwang = 1;
		if (hero.m_datagroup.m_isplayer) {
			dec_minzhong = Random.Range(1, 3);
			dec_shengwang = Random.Range(1, 3);
		}
		else {
			dec_minzhong = 0;
			dec_shengwang = Random.Range(0, 2);
		}
		
		hero.m_datacity.Minzhong -= Mathf.Clamp(dec_minzhong, 0, hero.m_datacity.Minzhong);
		hero.m_datagroup.ShengwangBase -= Mathf.Clamp(dec_shengwang, 0, hero.m_datagroup.ShengwangBase);
		
		// Same tenth-of-m_renkou cap as Huibing.
		int mubingnum = Datacenter.Instance.CalcMubing(hero);
		if ((hero.m_datacity.m_renkou / 10) < mubingnum)
			mubingnum = hero.m_datacity.m_renkou / 10;
		
		hero.m_acted = true;
		hero.m_datacity.m_yubeishibing += mubingnum;
		// Only the player's group has m_renkou reduced. Other groups gain m_yubeishibing without
		// losing m_renkou.
		if (hero.m_datagroup.m_isplayer) {
			hero.m_datacity.m_renkou -= mubingnum;
		}
		return mubingnum;
		
	}

	/// <summary>
	/// The player loses 10 to 19 of each value, other groups 1 to 4 (maximum exclusive), clamped at
	/// zero. Jin and liang are then added from Datacenter's calculations.
	/// </summary>
	public static void Lueduo(DataHero hero) {
		
		int dec_minzhong = 1;
		int dec_shengwang = 1;
		if (hero.m_datagroup.m_isplayer) {
			dec_minzhong = Random.Range(10, 20);
			dec_shengwang = Random.Range(10, 20);
		}
		else {
			dec_minzhong = Random.Range(1, 5);
			dec_shengwang = Random.Range(1, 5);
		}
		
		hero.m_datagroup.ShengwangBase -= Mathf.Clamp(dec_shengwang, 0, hero.m_datagroup.ShengwangBase);
		hero.m_datacity.Minzhong -= Mathf.Clamp(dec_minzhong, 0, hero.m_datacity.Minzhong);
		
		hero.m_datagroup.m_jin += Datacenter.Instance.CalcLueduoJin(hero);
		hero.m_datagroup.m_liang += Datacenter.Instance.CalcLueduoLiang(hero);
	}

	/// <summary>
	/// Moves the offered jin and liang from source to the destination group. It then lowers mutual
	/// hate by 20, never below zero, and sets the relation's month counter to m_qixian. That
	/// counter is what isAllies and the ally exclusions test.
	/// </summary>
	public static void JieMeng(DataGroup source, JieMengData jmd) {
		source.m_jin -= jmd.m_jin;
		source.m_liang -= jmd.m_liang;
		
		jmd.m_dest_group.m_jin += jmd.m_jin;
		jmd.m_dest_group.m_liang += jmd.m_liang;
        
        GroupRelation gr = Datacenter.Instance.GetRelation(source.m_id, jmd.m_dest_group.m_id);
        gr.m_hate -= Mathf.Clamp(20, 0, gr.m_hate);

        gr.m_jiemeng_month = jmd.m_qixian;
	}

	/// <summary>
	/// Same transfer as JieMeng. The hate reduction comes from CalcWJJingong and no month counter
	/// is set.
	/// </summary>
	public static void WJJingong(DataGroup source, JingongData jgd) {
		source.m_jin -= jgd.m_jin;
		source.m_liang -= jgd.m_liang;
		
		jgd.m_dest_group.m_jin += jgd.m_jin;
		jgd.m_dest_group.m_liang += jgd.m_liang;

        GroupRelation gr = Datacenter.Instance.GetRelation(source.m_id, jgd.m_dest_group.m_id);
        int dec_hate = Datacenter.Instance.CalcWJJingong(jgd);
		gr.m_hate -= Mathf.Clamp(dec_hate, 0, gr.m_hate);
        Debug.Log("hate dec : " + dec_hate.ToString());
	}

    
    /// <summary>
    /// Distinct groups owning cities linked to this group's cities. Empty cities are left out, and
    /// groups with a running jiemeng are kept.
    /// </summary>
    public static List<DataGroup> GetNeighborGroup(DataGroup group) {
        List<DataCity> cities = l1_helper.GetNeighborEmemyCities(group, false, false);
        List<DataGroup> groups = new List<DataGroup>();
        foreach (DataCity city in cities) {
            if (city.m_group != null && !groups.Contains(city.m_group)) {
                groups.Add(city.m_group);
            }
        }
        return groups;
	}

	/// <summary>
	/// Linked enemy cities minus allies and minus cities with m_hasbattle set. It returns the list
	/// from GetNeighborEmemyCities after editing it in place.
	/// </summary>
	public static List<DataCity> GetNeighborCanAttack(DataGroup group) {
        List<DataCity> cities = l1_helper.GetNeighborEmemyCities(group, true, false);
        for (int i = 0; i < cities.Count;i++) {
            if (cities[i].m_hasbattle) {
                cities.RemoveAt(i);
                // Steps back after RemoveAt so the element shifted into slot i is still checked.
                i--;
            }
        }
        return cities;
	}

	public static List<DataCity> GetNeighborEmemyCities(DataGroup group, bool bExcludeJiemeng, bool bIncludeEmptyCity = false) {
		return GetNeighborEmemyCities(group, group.GetCities(), bExcludeJiemeng, bIncludeEmptyCity);
	}

	/// <summary>
	/// Union of the cities linked to any city in mycities whose m_groupid differs from group. Group
	/// id 0 is included only with bIncludeEmptyCity. Cities of groups with a positive jiemeng month
	/// are dropped when bExcludeJiemeng is set. Contains keeps each city once. mycities does not
	/// have to belong to group, which GetBestGeoNeighborCityToGet relies on.
	/// </summary>
	public static List<DataCity> GetNeighborEmemyCities(DataGroup group, List<DataCity> mycities, bool bExcludeJiemeng, bool bIncludeEmptyCity = false) {
		List<DataCity> cities = new List<DataCity>();
		foreach (DataCity city1 in mycities) {		
			List<DataCity> citylist = city1.GetCityLinkByFilter(delegate(DataCity city) {
				if (city.m_groupid != group.m_id) {
					if (city.m_groupid == 0) {
						if (bIncludeEmptyCity)
							return true;
					}else {
						if (bExcludeJiemeng) {
							GroupRelation gr = Datacenter.Instance.GetRelation(group.m_id, city.m_groupid);
							if (gr.m_jiemeng_month > 0) {
								return false;
							}		
						}
						return true;
					}
				}
				return false;
			});
			foreach (DataCity city2 in citylist) {
				if (!cities.Contains(city2))
					cities.Add(city2);
			}
		}
		return cities;
	}

    public static List<DataCity> CityPathCalc(DataCity source, DataCity dest) {
        return FindWay(source, dest);
    }
    
	/// <summary>
	/// The days passed per army are 30 minus its m_daystowar. Example: an army 10 days away
	/// contributes the need for 20 days.
	/// </summary>
	public static int CalcBingliangNeed(DataGroup group, List<DataArmy> armylist, bool attacker) {

		int all_need = 0;
		foreach (DataArmy army in armylist) {
			all_need += Datacenter.Instance.CalcBinliangNeed(army.m_hero.m_shibing, 30 - army.m_daystowar, attacker);
		}
		return all_need;
	}

	/// <summary>
	/// Attacker unless the group owns destcity. assit forces attacker. Player heroes need to be
	/// free with any soldiers. AI heroes need more than 4000 soldiers and must be free, or working
	/// when assisting. Defenders take every hero with soldiers. Each hero becomes an army whose
	/// travel days come from the path length, capped at max_delay_days.
	/// </summary>
	public static List<DataArmy> CalcHeroCanWar(DataGroup group, DataCity destcity, int max_delay_days = 25, bool assit = false) {

		bool bAttacker = !(group.m_id == destcity.m_groupid);
		if (assit)
			bAttacker = true;
		
		List<DataHero> heros = new List<DataHero>();
		if (bAttacker) {
			foreach (DataCity city in group.GetCities()) {
				List<DataHero> curlist = city.GetHeroByFilter(delegate(DataHero hero) {
					if (group.m_isplayer) {
						if (hero.isFree() && hero.m_shibing > 0)
							return true;
					}else {
						if (!assit) {
							if (hero.isFree() && hero.m_shibing > 4000)
								return true;
						}else {
							if (hero.isWork() && hero.m_shibing > 4000) 
								return true;
						}
					}
					return false;
				});
				if (group.m_isplayer) {
					heros.AddRange(curlist);
				}else {
					// An AI city needs at least three qualifying heroes, and two random ones stay
					// behind. Three candidates therefore send one, and fewer send none.
					if (curlist.Count > 2) {
						curlist.RemoveAt(UnityEngine.Random.Range(0, curlist.Count));
						// The second removal draws from the already shortened list.
						curlist.RemoveAt(UnityEngine.Random.Range(0, curlist.Count));
						heros.AddRange(curlist);
					}
				}
			}	
		}else {
			foreach (DataCity city in group.GetCities()) {
				List<DataHero> curlist = city.GetHeroByFilter(delegate(DataHero hero) {
					if (hero.m_shibing > 0)
						return true;
					return false;
				});
				heros.AddRange(curlist);
			}
		}

		
		// Paths are cached per source city id, since every hero in a city shares the same route,
		// including a null result.
		Dictionary<int, List<DataCity>> citymap = new Dictionary<int, List<DataCity>>();
		List<DataArmy> armylist = new List<DataArmy>();
		foreach (DataHero hero in heros) {
			
			int daystowar = 0;
			List<DataCity> destlist = null;
			if (citymap.ContainsKey(hero.m_city)) {
				destlist = citymap[hero.m_city];
			}else {
				destlist = l1_helper.CityPathCalc(hero.m_datacity, destcity);
				citymap.Add(hero.m_city, destlist);
			}
			
			if (destlist == null)
				continue;

			if (bAttacker) {
				// The path excludes the source and includes destcity. An attacker's 3-city path
				// gives 10 days. A defender's gives 15, and a defender already in destcity has an
				// empty path and 0 days.
				daystowar = (destlist.Count - 1) * 5;
			}else {
				daystowar = destlist.Count * 5;
			}
			
			// QIANGXING saves one 5-day step but never takes the days below 0.
			if (daystowar >= 5 && hero.isSkill(SKILL.QIANGXING)) {
				daystowar -= 5;
			}
			
			if (daystowar > max_delay_days)
				continue;
			
			DataArmy army = new DataArmy(hero);
			army.m_attacker = bAttacker;
			army.m_daystowar = daystowar;
			// The path entry just before destcity, meaning the last city passed through before
			// arriving.
			if (destlist.Count >= 2)
				army.m_citytowar = destlist[destlist.Count-2];
			armylist.Add(army);
		}
		return armylist;
	}

    
    
	public static List<DataArmy> CityHero2DArmy(DataCity city) {
		List<DataHero> herolist = city.GetHeroByFilter(null);
		List<DataArmy> armylist = new List<DataArmy>();
		foreach (DataHero hero in herolist) {
			DataArmy army = new DataArmy(hero);
			armylist.Add(army);
		}
		return armylist;
	}

	/// <summary>
	/// Greedy assignment of one hero per post. The highest Mei goes to m_shangye, then among those
	/// left the highest Zheng to m_nongye, then Zhi to m_fangzhai, then WU to m_chengfang. With
	/// fewer than four heroes the later posts stay unset. List.Sort is not stable, so the winner
	/// among tied stats is not fixed.
	/// </summary>
	public static CityDev CalcBestCityDev(DataCity city) {
		
		List<DataHero> herolist = city.GetHeroByFilter(null);
		CityDev dev = new CityDev();

		if (herolist.Count == 0)
			return dev;

		if (herolist.Count > 0) {
			herolist.Sort(delegate(DataHero x, DataHero y) { 
				if (x.Mei > y.Mei)
					return -1;
				else if (x.Mei < y.Mei)
					return 1;
				return 0;
			});
			
			dev.m_shangye = herolist[0];
			herolist.Remove(dev.m_shangye);
		}
		
		
		if (herolist.Count > 0) {
			herolist.Sort(delegate(DataHero x, DataHero y) { 
				if (x.Zheng > y.Zheng)
					return -1;
				else if (x.Zheng < y.Zheng)
					return 1;
				return 0;
			});
			
			dev.m_nongye = herolist[0];
			herolist.Remove(dev.m_nongye);
		}
		
		
		if (herolist.Count > 0) {
			herolist.Sort(delegate(DataHero x, DataHero y) { 
				if (x.Zhi > y.Zhi)
					return -1;
				else if (x.Zhi < y.Zhi)
					return 1;
				return 0;
			});
			
			dev.m_fangzhai = herolist[0];
			herolist.Remove(dev.m_fangzhai);	
		}
		
		
		if (herolist.Count > 0) {
			herolist.Sort(delegate(DataHero x, DataHero y) { 
				if (x.WU > y.WU)
					return -1;
				else if (x.WU < y.WU)
					return 1;
				return 0;
			});

			dev.m_chengfang = herolist[0];
			herolist.Remove(dev.m_chengfang);	
		}
		return dev;

	}

	/// <summary>
	/// m_risk sums the soldiers of linked cities owned by other, non-empty groups. m_riskrate
	/// divides that sum by the city's own soldiers plus 1, and the plus 1 keeps the divisor above
	/// zero. Example: 3000 enemy soldiers against 999 own gives 3.0.
	/// </summary>
	public static void UpdateRisk(DataCity city) {
		int risk = 0;
		List<DataCity> citylist = city.GetCityLinkByFilter(null);
		foreach (DataCity city2 in citylist) {
			if (city2.m_groupid == city.m_groupid || city2.m_groupid == 0)
				continue;
			
			risk += city2.GetShibing(false);
		}
		city.m_risk = risk;
		city.m_riskrate = (float)risk / (float)(city.GetShibing(false) + 1);
	}

	/// <summary>
	/// Both sides get their m_shangbing back as soldiers. Both also lose 10 xunlian and 10 shiqi
	/// when m_win is set, or 20 otherwise, never below zero. The penalty depends only on m_win, so
	/// both sides pay the same.
	/// </summary>
	public static void OnBattleEndRestoreShangbing(DataBattle battle) {
		foreach (DataArmy army in battle.m_groupa) {
			army.m_hero.m_shibing += army.m_shangbing;
			army.m_hero.m_xunlian -= (int)Mathf.Clamp(20 * (battle.m_win ? 0.5f : 1.0f), 0, army.m_hero.m_xunlian);
			army.m_hero.m_shiqi -= (int)Mathf.Clamp(20 * (battle.m_win ? 0.5f : 1.0f), 0, army.m_hero.m_shiqi);
		}
		foreach (DataArmy army in battle.m_groupb) {
			army.m_hero.m_shibing += army.m_shangbing;
			army.m_hero.m_xunlian -= (int)Mathf.Clamp(20 * (battle.m_win ? 0.5f : 1.0f), 0, army.m_hero.m_xunlian);
			army.m_hero.m_shiqi -= (int)Mathf.Clamp(20 * (battle.m_win ? 0.5f : 1.0f), 0, army.m_hero.m_shiqi);
		}
	}

	/// <summary>
	/// m_win set means group a won. The winner collects both sides' bingliang.
	/// </summary>
	public static void OnBattleEndRestoreResource(DataBattle battle) {
		DataGroup groupwin = null;
		DataGroup groupfail = null;
		DataGroup groupa = Datacenter.Instance.GetDataGroup(battle.m_groupida);
		DataGroup groupb = Datacenter.Instance.GetDataGroup(battle.m_groupidb);
		if (battle.m_win) {
			groupwin = groupa;
			groupfail = groupb;
		}else {
			groupwin = groupb;
			groupfail = groupa;
		}
		
		groupwin.m_liang += battle.m_groupa_bingliang;
		groupwin.m_liang += battle.m_groupb_bingliang;
		
		// Only a group-a win takes resources. The loser gives up jin and liang divided by its city
		// count plus 1, and the winner receives 70% of that. Example: 900 jin across 2 cities
		// takes 300 and gives 210.
		if (battle.m_win) {
			
			int gotjin = (int)((float)groupfail.m_jin / (float)(groupfail.GetCities().Count + 1));
			int gotliang = (int)((float)groupfail.m_liang / (float)(groupfail.GetCities().Count + 1));
			
			groupfail.m_jin -= gotjin;
			groupfail.m_liang -= gotliang;
			gotjin = (int)(gotjin * 0.7f);
			gotliang = (int)(gotliang * 0.7f);
			
			groupwin.m_jin += gotjin;
			groupwin.m_liang += gotliang;
			
			Debug.Log(string.Format("battleend:win group get jin-{0},liang-{1}", gotjin, gotliang));
		}
		
	}
	
	/// <summary>
	/// Applies only when group a fielded at least 10000 soldiers. The defended city then loses 15%
	/// of Shangye, Nongye, Zhishui and Chengfang on a group-a win, or 5% otherwise, truncated.
	/// Example: Shangye 800 after a win loses 120.
	/// </summary>
	public static void OnBattleEndReduceCityDev(DataBattle battle) {
		int dec_shangye = 0;
		int dec_nongye = 0;
		int dec_fangzai = 0;
		int dec_chengfang = 0;
		float rate = 0;
		if (battle.m_win) {
			rate = 0.15f;
		}else {
			rate = 0.05f;
		}
		
		DataCity destcity = battle.m_defend_city;
		if (battle.m_groupa_total_shibing >= 10000) {
			dec_shangye = (int)Mathf.Clamp(destcity.Shangye * rate, 0, destcity.Shangye);
			dec_nongye = (int)Mathf.Clamp(destcity.Nongye * rate, 0, destcity.Nongye);
			dec_fangzai = (int)Mathf.Clamp(destcity.Zhishui * rate, 0, destcity.Zhishui);
			dec_chengfang = (int)Mathf.Clamp(destcity.Chengfang * rate, 0, destcity.Chengfang);
		}
		
		destcity.Shangye -= dec_shangye;
		destcity.Nongye -= dec_nongye;
		destcity.Zhishui -= dec_fangzai;
		destcity.Chengfang -= dec_chengfang;
		
		Debug.Log(string.Format("battleend:shangye-{0},nongye-{1},fangzai-{2},chengfang-{3}", dec_shangye, dec_nongye, dec_fangzai, dec_chengfang));
	
	}

	/// <summary>
	/// Keeps hate inside 0 to 100. Example: hate 90 with add 30 becomes 100, and hate 10 with add
	/// -30 becomes 0. An add of zero changes nothing.
	/// </summary>
	public static void AddHate(int groupa, int groupb, int add) {
		
		GroupRelation gr = Datacenter.Instance.GetRelation(groupa, groupb);
		if (add > 0) {
			gr.m_hate += Mathf.Clamp(add, 0, 100 - gr.m_hate);
		}else if (add < 0) {
			gr.m_hate -= Mathf.Clamp(Mathf.Abs(add), 0, gr.m_hate);
		}
	}

	/// <summary>
	/// Earliest arrival day, starting from 30. An empty list, or one where every army is 30 or more
	/// days away, returns 30.
	/// </summary>
	public static int FindFirstInDays2War(List<DataArmy> armylist) {
		int day = 30;
		foreach (DataArmy army in armylist) {
			if (army.m_daystowar < day) {
				day = army.m_daystowar;
			}
		}
		return day;
	}

	/// <summary>
	/// Among free heroes of sourcegroup, keeps the one with the lowest PreCalcDengyong score at or
	/// under 71. Using &lt;= means a later hero with an equal score replaces an earlier one.
	/// Returns null when none qualifies.
	/// </summary>
	public static DataHero CalcBestDengyongSource(DataHero desthero, DataGroup sourcegroup) {
		
		DataHero besthero = null;
		int bestscore = 66 + 5;
        List<DataHero> herolist = Datacenter.Instance.GetHeroByFilter(delegate(DataHero hero) {
            if (hero.m_groupid == sourcegroup.m_id && hero.isFree()) {
                return true;
            }
			return false;
		});
		if (herolist != null && herolist.Count > 0) {
			foreach (DataHero hero in herolist) {
				int rateorig = Datacenter.Instance.PreCalcDengyong(hero, desthero, 500);
				if (rateorig <= bestscore) {
					besthero = hero;
					bestscore = rateorig;
				}
			}
		}
		return besthero;
	}

	/// <summary>
	/// Total soldiers of the armies' heroes. CalcShibing below computes the same sum.
	/// </summary>
	public static int GetShibing(List<DataArmy> list) {
		int num = 0;
		foreach (DataArmy army in list) {
			num += army.m_hero.m_shibing;
		}
		return num;
	}

    /// <summary>
    /// Ranking record. neighborcount, the enemy-neighbor count after taking the city, is the sort
    /// key. curneighborcount holds the candidate count before taking it.
    /// </summary>
    private class BestCityToGet {
        public DataCity city;
        public int curneighborcount;
        public int neighborcount;
        public int metric;
        public BestCityToGet() {

        }
    }

	/// <summary>
	/// Ranks every non-allied linked city, empty ones included. For each candidate it counts the
	/// enemy neighbors the group would have if the candidate were added to its cities. Fewest
	/// neighbors come first, then fewest soldiers in the candidate. Returns all candidates best
	/// first, or null if there are none.
	/// </summary>
	public static List<DataCity> GetBestGeoNeighborCityToGet(DataGroup group) {
		List<DataCity> cities = GetNeighborEmemyCities(group, true, true);
		if (cities == null || cities.Count == 0)
			return null;
        List<BestCityToGet> list = new List<BestCityToGet>();
        foreach(DataCity city in cities) {
            BestCityToGet bt = new BestCityToGet();
            bt.city = city;

            List<DataCity> mylist = group.GetCities();
            mylist.Add(city);
            List<DataCity> curcities = GetNeighborEmemyCities(group, mylist, true, true);
            if (curcities != null) {
                bt.curneighborcount = cities.Count;
                bt.neighborcount = curcities.Count;
            }
            list.Add(bt);

        }
        if (list.Count == 0)
            return null;

        list.Sort(delegate(BestCityToGet x, BestCityToGet y) {
            if (x.neighborcount < y.neighborcount)
                return -1;// x, y
            if (x.neighborcount > y.neighborcount)
                return 1;// y, x
            if (x.city.GetShibing(false) < y.city.GetShibing(false))
                return -1;// x, y
            if (x.city.GetShibing(false) > y.city.GetShibing(false))
                return 1;// y, x
            return 0;
        });
        List<DataCity> res = new List<DataCity>();
        foreach (BestCityToGet bt in list)
            res.Add(bt.city);
        return res;
	}

	public static int CalcShibing(List<DataArmy> list) {
		int shibing = 0;
		foreach (DataArmy army in list) {
			shibing += army.m_hero.m_shibing;
		}
		return shibing;
	}

	/// <summary>
	/// With zero grain it returns the first message at once. Otherwise it checks grain needs for
	/// 30, 60 and 90 days at the group's current meta soldier count and reports the first month
	/// count that grain can't cover. Returns null when 90 days are covered.
	/// </summary>
	public static string[] PlayerCanmouBingliangShort(DataGroup group) {


		if (group.m_liang == 0) {
			string str = string.Format("我軍兵糧已經耗盡,將士們情緒低落...");
			return new string[] {str};
		}
		
		MetaGroup meta = Datacenter.Instance.m_metagroup[group.m_id];
		int curshibing = meta.m_shibing;
		for (int i = 1; i < 4; i++) {
			int need = Datacenter.Instance.CalcBinliangNeedNormal(group, curshibing, i * 30);
			
			if (need > group.m_liang) {
				string str = string.Format("我軍兵糧已不足{0}月,請主公謹慎行事.", i);
				return new string[] {str};
			}
		}
		return null;
	}
	
	public static string[] PlayerCanmouMyHeroZhongLow(DataGroup group) {
		List<DataHero> heros = new List<DataHero>();
		foreach (DataHero hero in group.GetDataHeros()) {
			// Only applies once the group has a Canmou. Candidates are living non-master heroes
			// with m_zhong under 85, other than the Canmou, and one is picked at random.
			if (hero.isMaster == false && hero.isLive() && hero.m_zhong < 85 && group.Canmou != null && group.Canmou != hero) {
				heros.Add(hero);
			}
		}
		if (heros.Count > 0) {
			DataHero destHero = heros[UnityEngine.Random.Range(0, heros.Count)];
			string str = string.Format("{0}常常與來路不明者暗中聯系,恐怕另有所圖", destHero.ToColorStr(true));
			return new string[] {str};
		}
		return null;
	}
	
	public static string[] PlayerCanmouDengyongAdv(DataGroup group) {
		List<DataHero> herolist = Datacenter.Instance.GetHeroByFilter(null);
		List<DataHero> destlist = new List<DataHero>();
		foreach (DataHero destHero in herolist) {
			// Working non-master heroes of other groups whose recruitment score against this
			// group's Master is below 65. One is picked at random.
			if (!destHero.isMaster && destHero.isWork() && destHero.m_groupid != group.m_id) {
				int rateorig = Datacenter.Instance.PreCalcDengyong(group.Master, destHero, 500);
				if (rateorig < 65) {
					destlist.Add(destHero);
				}
			}
		}
		if (destlist.Count > 0) {
			DataHero destHero = destlist[UnityEngine.Random.Range(0, destlist.Count)];
			string str = string.Format("{0}的{1}是一名不可多得的人才,現在是登用他的最佳時機.", destHero.m_datacity.ToColorStr(), destHero.ToColorStr(true));
			return new string[] {str};
		}
		return null;
	}
	
	public static string[] PlayerCanmouCityRisk(DataGroup group) {
		List<DataCity> citylist = group.GetCities();
		// Sorts the group's cities by m_riskrate, highest first, and names the first. A message is
		// always returned, so the group needs at least one city.
		citylist.Sort(delegate(DataCity x, DataCity y) { 
			if (x.m_riskrate > y.m_riskrate)
				return -1;
			else if (x.m_riskrate < y.m_riskrate)
				return 1;
			return 0;
		});
		
		string str = string.Format("{0}以目前的軍力,仍然無法抵抗周邊勢力的入侵,需要加強防守.", citylist[0].ToColorStr());
		return new string[] {str};
	}

	/// <summary>
	/// Returns null if there are no neighbor groups or any jiemeng already exists. Otherwise it
	/// picks the strongest neighbor by meta soldiers and suggests it only when that neighbor has at
	/// least 70% of this group's soldiers. Example: 10000 own soldiers need a neighbor with 7000 or
	/// more.
	/// </summary>
	public static string[] PlayerCanmouJiemengAdv(DataGroup group) {
        List<DataGroup> neighbors = GetNeighborGroup(group);
		if (neighbors.Count == 0)
			return null;
		List<DataGroup> tlist = Datacenter.Instance.GetJiemeng(group.m_id);
		if (tlist.Count > 0)
			return null;
		
		DataGroup destgroup = null;
		neighbors.Sort(delegate(DataGroup x, DataGroup y) { 
			int sx = Datacenter.Instance.m_metagroup[x.m_id].m_shibing;
			int sy = Datacenter.Instance.m_metagroup[y.m_id].m_shibing;
			if (sx > sy)
				return -1;
			else if (sx < sy)
				return 1;
			return 0;
		});
		destgroup = neighbors[0];
		if ((float)Datacenter.Instance.m_metagroup[group.m_id].m_shibing * 0.7f > Datacenter.Instance.m_metagroup[destgroup.m_id].m_shibing) {
			return null;
		}
		string str = string.Format("如果能與{0}軍結盟,那麽大人可高枕無憂.", destgroup.Master.ToColorStr(true));
		return new string[] {str};
	}

	public static string[] PlayerCanmouAttackAdv(DataGroup group) {
		int citycount = group.GetCities().Count;
		int herocount = group.GetDataHeros().Count;
		// Integer division, so 11 heroes over 3 cities gives 3 and no advice. The group must own
		// at least one city for this division.
		if (herocount / citycount < 4)
			return null;
		
		List <DataCity> citys = GetNeighborCanAttack(group);
		if (citys != null && citys.Count > 0) {
			string str = string.Format("若能取得{0}對我軍非常有利.", citys[0].ToColorStr());
			return new string[] {str};
		}
		return null;
	}

	public static string[] PlayerCanmouXianrenAdv(DataGroup group) {
		// rate is the last decimal digit of the Canmou's Zhi. The advice continues when a draw
		// from 0 to 19 is at most rate. Example: Zhi 87 gives rate 7, which passes for 8 of 20
		// draws, or 40%.
		int rate = group.Canmou.Zhi - (group.Canmou.Zhi / 10) * 10;
		if (Random.Range(0, 20) > rate)
			return null;
		
		List<DataHero> heroes = Datacenter.Instance.GetHeroByFilter(delegate(DataHero hero) {
			if (hero.m_state == HEROSTATE.YINSHI && hero.m_datacity != null) {
				return true;
			}
			return false;
		});
		if (heroes.Count > 0) {
			DataHero hero = heroes[Random.Range(0, heroes.Count)];
			string str = string.Format("據說有一名叫{0}的能人,目前居住在{1}.", hero.ToColorStr(true), hero.m_datacity.ToColorStr());
			return new string[] {str};
		}
		return null;
	}

	public static string[] PlayerCanmouItemAdv(DataGroup group) {

		// Items currently held by a hero (cur_heroid not -1) who belongs to a non-player group.
		List<ITEM> items = Datacenter.Instance.GetItems(delegate(ITEM item, DataItem dataitem) {
			if (dataitem.cur_heroid != -1) {
				DataHero hero = Datacenter.Instance.GetDataHero(dataitem.cur_heroid);
                
				if (hero != null && hero.m_datagroup != null && !hero.m_datagroup.m_isplayer) {
					return true;
				}
			}
			return false;
		});
		if (items != null && items.Count > 0) {
			ITEM item = items[Random.Range(0, items.Count)];
			DataItem ditem = Datacenter.Instance.GetDataItem(item);
			DataHero hero = Datacenter.Instance.GetDataHero(ditem.cur_heroid);
			string str = "";
			// An even chance of naming the holder, or the holder's group Master.
			if (Random.Range(0.0f, 1.0f) < 0.5f)
				str = string.Format("聽說{0}手裏有一件叫<color=#8000ff>{1}</color>的寶物.", hero.ToColorStr(true), ditem.Name);
			else {
				str = string.Format("據說{0}軍得到了一件叫<color=#8000ff>{1}</color>的傳世珍寶。", hero.m_datagroup.Master.ToColorStr(true), ditem.Name);
			}
				
			return new string[] {str};
		}
		return null;
	}

	public static bool isAllies(DataGroup groupa, DataGroup groupb) {
		GroupRelation gr = Datacenter.Instance.GetRelation(groupa.m_id, groupb.m_id);
		return gr.m_jiemeng_month > 0;
	}

	/// <summary>
	/// A stat counts as unfinished only when it is below its maximum and has a dev assignment. A
	/// stat below its maximum with no assignment does not block a true result.
	/// </summary>
	public static bool isDevFull(DataCity city) {
		if (city.Nongye < city.NongyeMax && city.DevNongye != null)
			return false;
		if (city.Shangye < city.ShangyeMax && city.DevShangye != null)
			return false;
		if (city.Chengfang < DataCity.ChengfangMax && city.DevChengfang != null)
			return false;
		if (city.Zhishui < DataCity.ZhishuiMax && city.DevFangzai != null)
			return false;
		return true;
	}

    /// <summary>
    /// Picks distinct months from 0 to 11 as bits. The tech checks run LV3 first, so the highest
    /// owned level decides the count.
    /// </summary>
    public static int GenNewMarketMash(DataGroup group) {

        int v = 0;
        int cnt = 2;
        if (group.HasTech(TECH_ITEM.SHICHANG_LV3))
            cnt = 5;
        else if (group.HasTech(TECH_ITEM.SHICHANG_LV2))
            cnt = 4;
        else if (group.HasTech(TECH_ITEM.SHICHANG_LV1))
            cnt = 3;

        List<int> l = new List<int> {0,1,2,3,4,5,6,7,8,9,10,11};
        // Post-decrement runs the body exactly cnt times. Removing the drawn month keeps the picks
        // distinct.
        while (cnt-- > 0) {
            int i = Random.Range(0, l.Count);
            int val = l[i];
            l.RemoveAt(i);

            // Example: drawing months 0 and 3 sets 0x1 and 0x8, giving 0x9.
            v |= (1 << val);
        }
        Debug.Log("market mask=" + v.ToString("X"));
        return v;
    }

    public static bool CanMarket(DataGroup group) {
        // Month is shifted down by one, so month 1 tests bit 0 of the mask built by
        // GenNewMarketMash.
        return (group.m_marketmask & (1 << (Datacenter.Instance.Month - 1))) > 0;        
    }
    
}
