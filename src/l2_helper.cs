/*
 * Static battle formulas for armies and heroes, reading shared state from Datacenter.Instance
 * (weather, the defending city's Chengfang, story difficulty, formation tables) and from
 * l2_battle_logic.Instance (map terrain, facing, army table, attacker base). Methods named Calc
 * and PreCalc without Update only compute a value or roll a chance. CalcUpdate methods and the Add
 * methods also change soldier counts or hero stats. Chance rolls compare Random.Range(0f, 1f)
 * against a computed rate, so any rate of 1 or more always succeeds. The file also decides duel
 * outcomes and picks a city governor.
 */
using UnityEngine;

public static class l2_helper
{
	/// <summary>
	/// Outcome of CalcPKRs; KILL is only reached when the story config enables battle deaths.
	/// </summary>
	public enum PK_RESULT
	{
		NONE,
		UNDERREST,
		KILL
	}


	/// <summary>
	/// Both overloads forward to Datacenter.Instance.AddYongming; the army overload passes the
	/// army's hero.
	/// </summary>
	public static void AddYongming(DataHero hero, int add)
	{
		Datacenter.Instance.AddYongming(hero, add);
	}

	public static void AddYongming(l2_ui_army army, int add)
	{
		Datacenter.Instance.AddYongming(army.m_dataarmy.m_hero, add);
	}

	//士气最大值是100
	//士气最小值是0
	//返回值：返回实际值
	public static int AddShiqi(l2_ui_army army, int shiqi)
	{
		// The requested change is clamped to the room left on each side: at 90 morale, +20 becomes
		// +10; at 5 morale, -9 becomes -5. A zero request takes the else branch and yields 0.
		int add;
		if (shiqi > 0)
		{
			add = Mathf.Clamp(shiqi, 0,
				100 - army.m_dataarmy.m_hero.m_shiqi);
		}
		else
		{
			add = Mathf.Clamp(shiqi, 
				-army.m_dataarmy.m_hero.m_shiqi,
				0);
		}

		army.m_dataarmy.m_hero.m_shiqi += add;

		return add;
	}

	//训练最大值是100
	//训练最小值是0
	//返回值：返回实际值
	public static int AddXunlian(l2_ui_army army, int xunlian)
	{
		// Same clamping as AddShiqi, applied to the hero's m_xunlian.
		int add;
		if (xunlian > 0)
		{
			add = Mathf.Clamp(xunlian, 0,
				100 - army.m_dataarmy.m_hero.m_xunlian);
		}
		else
		{
			add = Mathf.Clamp(xunlian, 
				-army.m_dataarmy.m_hero.m_xunlian, 0);
		}

		army.m_dataarmy.m_hero.m_xunlian += add;

		return add;
	}

	/// <summary>
	/// Positions are passed in rather than read from the armies, so the damage can be computed for
	/// any squares. tuji is 0 or 1 from the two wrappers below. Nothing is modified; the result is
	/// clamped to dest.Shibing.
	/// </summary>
	public static int CalcDamage(l2_ui_army source, GRIDXY source_xy, 
		l2_ui_army dest, GRIDXY dest_xy, int tuji)
	{
		DataHero source_hero = source.m_dataarmy.m_hero;
		DataHero dest_hero = dest.m_dataarmy.m_hero;

		float local_source = 0f;
		L2Terrian source_terrian = l2_battle_logic.Instance.m_l2bmap.GetTerrian(source_xy);
		ZhenxingInfo zhenxing_source = Datacenter.Instance.GetZhenxingInfo(source.Zhenxing);
		ZhenxingTypeDetail type_source = Datacenter.Instance.GetZhenxingTypeDetail(zhenxing_source.m_type);
		if (source_terrian == L2Terrian.CHENG)
		{
			// On a city tile the terrain factor comes from the city's Chengfang, e.g. 700 gives 10
			// + 11 = 21, and is capped at 25. SHUISHANG formations get half.
			local_source = Datacenter.Instance.m_battle.m_defend_city.Chengfang / 70 + 11;
			local_source = Mathf.Clamp(local_source, 0f, 25f);

			if (zhenxing_source.m_type == ZHENXING_TYPE.SHUISHANG)
			{
				local_source /= 2;
			}
		}
		else
		{
			// Otherwise the factor is the formation type's m_attack_value entry indexed by the
			// terrain enum.
			local_source = type_source.m_attack_value[ (int) source_terrian];
		}
			
		// BAGUA replaces the terrain factor with 1 even on city tiles, after the branch above.
		if (source.Zhenxing == ZHENXING.BAGUA)
		{
			local_source = 1.0f;
		}

		float local_damage = 0f;
		L2Terrian dest_terrian = l2_battle_logic.Instance.m_l2bmap.GetTerrian(dest_xy);
		ZhenxingInfo zhenxing_dest = Datacenter.Instance.GetZhenxingInfo(dest.Zhenxing);
		if (dest_terrian == L2Terrian.CHENG)
		{
			local_damage = (Datacenter.Instance.m_battle.m_defend_city.Chengfang / 70.0f) + 11.0f;
			local_damage = Mathf.Clamp(local_damage, 0f, 25f);

			if (zhenxing_dest.m_type == ZHENXING_TYPE.SHUISHANG)
			{
				local_damage /= 2;
			}
		}
		else
		{
            ZhenxingTypeDetail type_dest = Datacenter.Instance.GetZhenxingTypeDetail(zhenxing_dest.m_type);
			// An army standing on the attacker's base uses a fixed factor of 20 instead of the
			// terrain table.
			if (OnAttackerBase(dest))
			{
				local_damage = 20;
			}
			else
			{
				local_damage = type_dest.m_attack_value[ (int) dest_terrian];
			}
		}
			
		if (dest.Zhenxing == ZHENXING.BAGUA)
		{
			local_damage = 1;
		}

		// Each facing value indexes the formation's m_kdir table below.
		int source_face = l2_battle_logic.Instance.m_l2bmap.GetArmyFaceTo(source, dest);
		int dest_face = l2_battle_logic.Instance.m_l2bmap.GetArmyFaceTo(dest, source);

		// Attack uses WU plus morale; defence below uses WU plus training. Example: WU 80, morale
		// 60, tuji 0, yongming 2000 gives 7000 + 1000 = 8000. A terrain factor of 16 keeps it at
		// 8000, the +1 makes 8001, and m_kdir 16 leaves 8001. The +1 keeps the value positive when
		// the terrain factor is 0.
		float base_attackvalue = (source_hero.WU + source_hero.m_shiqi) * 50f +
			tuji *  source_hero.m_yongmeng * 100f +
			source_hero.m_yongming / 2f;

		base_attackvalue *= (local_source / 16f);
		base_attackvalue += 1f;
		base_attackvalue *= (zhenxing_source.m_kdir[source_face] / 16f);

		float base_dangevalue = (dest_hero.WU + dest_hero.m_xunlian) * 50f +
			tuji *  dest_hero.m_yongmeng * 100f +
			dest_hero.m_yongming / 2f;

		base_dangevalue *= (local_damage / 16f);
		base_dangevalue += 1f;
		// On the attacker base the defender's direction factor is always m_kdir[0], whatever its
		// facing.
		if (OnAttackerBase(dest))
		{
			base_dangevalue *= (zhenxing_dest.m_kdir [0] / 16f);
		}
		else
		{	
			base_dangevalue *= (zhenxing_dest.m_kdir [dest_face] / 16f);
		}

		// SHUISHEN adds 5% in rain and 15% in heavy rain, for attacker and defender alike.
		if (source.isSkill(SKILL.SHUISHEN))
		{
			if (Datacenter.Instance.m_battle.m_weather == WEATHER.RAIN)
			{
				base_attackvalue *= 1.05f;
			}
			else if (Datacenter.Instance.m_battle.m_weather == WEATHER.HEAVYRAIN)
			{
				base_attackvalue *= 1.15f;
			}
		}

		if (dest.isSkill(SKILL.SHUISHEN))
		{
			if (Datacenter.Instance.m_battle.m_weather == WEATHER.RAIN)
			{
				base_dangevalue *= 1.05f;
			}
			else if (Datacenter.Instance.m_battle.m_weather == WEATHER.HEAVYRAIN)
			{
				base_dangevalue *= 1.15f;
			}
		}

		// YANYUE scales by 1 + 0.3 × yongming / 10000, so yongming 10000 gives ×1.3. WUSHUANG
		// applies the same factor, but only to the defender.
		if (source.Zhenxing == ZHENXING.YANYUE)
		{
			base_attackvalue *= (1.0f + 0.3f * source.m_dataarmy.m_hero.m_yongming/10000f);
		}

		if (dest.Zhenxing == ZHENXING.YANYUE)
		{
			base_dangevalue *= (1.0f + 0.3f * dest.m_dataarmy.m_hero.m_yongming/10000f);
		}

		if (dest.isSkill(SKILL.WUSHUANG))
		{
			base_dangevalue *= (1.0f + 0.3f * dest.m_dataarmy.m_hero.m_yongming/10000f);
		}

		// The BK_MOZI item gives ×1.5 defence only when the defender is on a city tile.
		if (dest_terrian == L2Terrian.CHENG && dest_hero.HasItem(ITEM.BK_MOZI))
		{
			base_dangevalue *= 1.5f;
		}

		// Attacker's share of the combined strength, as a percent: 8001 against 8001 gives 50.
		float baseRate = 100.0f * base_attackvalue / (base_attackvalue + base_dangevalue);
		float shibingContribution = (8 + tuji * 4.0f);
		float shibingRate1 = (dest_hero.m_shibing / shibingContribution + 100.0f);
		float shibingRate2 = ((100.0f - baseRate) * (100.0f - baseRate));

		// Worked case: baseRate 50, both sides 5000 soldiers, tuji 0. The soldier factor is 8, so
		// shibingRate1 = 725 and shibingRate2 = 2500. The first term is 2500 × 725 / 5000 = 362.5.
		// The third is 725 × 500 / 725 = 500. With the two 1s the total is 864.5.
		float intDamage = (baseRate * baseRate) * shibingRate1 / ((Mathf.Pow(baseRate, 2) + shibingRate2)) +
			1.0f + 
			((source_hero.m_shibing / shibingContribution + 100.0f) * 500) / shibingRate1 +
			1.0f;

		// The formations' attack-minus-defence difference is counted in sixteenths: a difference
		// of 4 adds 25%. A large enough negative difference drives the value below 0, which the
		// clamp turns into 0.
		intDamage += intDamage * (zhenxing_source.Gongji(source.Group) - zhenxing_dest.Fangyu(dest.Group)) / 16f;

		// The cast back to int truncates the clamped float.
		var realDamage = Mathf.Clamp(intDamage, 0, dest.Shibing);

		return (int) realDamage;
	}

	/// <summary>
	/// Plain attack: both armies at their current squares with tuji 0.
	/// </summary>
	public static int CalcAttackNormal(l2_ui_army source, l2_ui_army dest)
	{
		return CalcDamage(source, source.GridXY,
			dest, dest.GridXY,
			0);
	}

	/// <summary>
	/// tuji 1 adds the yongmeng terms and raises the soldier factor from 8 to 12.
	/// </summary>
	public static int CalcAttackTuji(l2_ui_army source, l2_ui_army dest)
	{
		return CalcDamage(source, source.GridXY,
			dest, dest.GridXY,
			1);
	}

	/// <summary>
	/// Siege-style damage uses a separate model. The base is 10% of the attacker's soldiers, scaled
	/// by factors of the form 1 ± x/32 and by (morale − target training) / 200. With every factor 0
	/// and morale equal to training, 5000 soldiers give 500. Nothing is modified.
	/// </summary>
	public static int CalcGongshi(l2_ui_army source, l2_ui_army dest)
	{
		L2Terrian source_terrian = l2_battle_logic.Instance.m_l2bmap.GetTerrian(source.GridXY);
		ZhenxingInfo zhenxing_source = Datacenter.Instance.GetZhenxingInfo(source.Zhenxing);
		ZhenxingTypeDetail type_source = Datacenter.Instance.GetZhenxingTypeDetail(zhenxing_source.m_type);
		int local_source = type_source.m_attack_value[ (int) source_terrian];

		// This reads the attacker's own square again, so the city override applies when the
		// attacker stands on a city tile.
		L2Terrian city_terrian = l2_battle_logic.Instance.m_l2bmap.GetTerrian(source.GridXY);
		if (city_terrian == L2Terrian.CHENG)
		{
			local_source = Datacenter.Instance.m_battle.m_defend_city.Chengfang / 70 + 11;
			local_source = Mathf.Clamp(local_source, 0, 25);

			if (zhenxing_source.m_type == ZHENXING_TYPE.SHUISHANG)
			{
				local_source /= 2;
			}
		}

		int local_damage = 0;
		L2Terrian _dest_terrian = l2_battle_logic.Instance.m_l2bmap.GetTerrian(dest.GridXY);
		ZhenxingInfo zhenxing_dest = Datacenter.Instance.GetZhenxingInfo(dest.Zhenxing);
		if (_dest_terrian == L2Terrian.CHENG)
		{
			local_damage = (int) ((Datacenter.Instance.m_battle.m_defend_city.Chengfang / 70.0f) + 11.0f);
			local_damage = Mathf.Clamp(local_damage, 0, 25);

			if (zhenxing_dest.m_type == ZHENXING_TYPE.SHUISHANG)
			{
				local_damage /= 2;
			}
		}
		else
		{
			ZhenxingTypeDetail type_dest = Datacenter.Instance.GetZhenxingTypeDetail(zhenxing_dest.m_type);
			if (OnAttackerBase(dest))
			{
				local_damage = 20;
			}
			else
			{
				local_damage = type_dest.m_attack_value[ (int) _dest_terrian];
			}
		}

		int source_face = l2_battle_logic.Instance.m_l2bmap.GetArmyFaceTo(source, dest);
		int dest_face = l2_battle_logic.Instance.m_l2bmap.GetArmyFaceTo(dest, source);

		float base_attackvalue = source.Shibing * 0.1f;
		base_attackvalue *= (1.0f + zhenxing_source.m_kdir[source_face] / 32f);
		if (OnAttackerBase(dest))
		{
			// Here the defender's direction value is subtracted, so an m_kdir of 32 cancels the
			// damage entirely.
			base_attackvalue *= (1.0f - zhenxing_dest.m_kdir[0] / 32f);
		}
		else
		{
			base_attackvalue *= (1.0f - zhenxing_dest.m_kdir[dest_face] / 32f);
		}
		base_attackvalue *= (1.0f + local_source / 32f);
		base_attackvalue *= (1.0f - local_damage / 32f);
		base_attackvalue *= (1.0f + (source.Shiqi - dest.Xunlian) / 200f);

		var realDamage = Mathf.Clamp(base_attackvalue, 0, dest.Shibing);

		return (int) realDamage;
	}

	public static void CalcUpdateShangbing(l2_ui_army source, int damage)
	{
		ZhenxingInfo zhenxing = Datacenter.Instance.GetZhenxingInfo(source.Zhenxing);
		// Only Shangbing changes: 1000 damage with m_aliverate 30 adds 300.
		source.Shangbing += damage * zhenxing.m_aliverate / 100;
	}

	public static int CalcUpdateHuifuShangbing(l2_ui_army source)
	{
		// Recovers ten soldiers per training point, e.g. training 80 gives 800, capped by current
		// Shangbing. The amount moves from Shangbing to Shibing and is returned.
		int temp_shangbing = (1000 * source.m_dataarmy.m_hero.m_xunlian/100);
		int realShangbing = Mathf.Clamp(temp_shangbing, 0, source.Shangbing);
		source.Shibing += realShangbing;
		source.Shangbing -= realShangbing;

		return realShangbing;
	}

	public static bool CalcHuoji(l2_ui_army source, GRIDXY xy)
	{
		// GetArmy returns -1 when no army occupies the square; the chance then uses only the
		// attacker's Zhi (capped at 99) and experience.
		int destarmyid = l2_battle_logic.Instance.m_l2bmap.GetArmy(xy);

		float huojilei = 0;
		if (destarmyid == -1)
		{
			huojilei = Mathf.Clamp(source.m_dataarmy.m_hero.Zhi,0,99)/ 100.0f * 0.7f + 
				source.m_dataarmy.m_hero.m_exp/ 60000f * 0.3f;
		}
		else
		{
			l2_ui_army dest = l2_battle_logic.Instance.m_army[destarmyid];
			// A target already in Hunluan is always hit.
			if (dest.Hunluan == true)
			{
				return true;
			}
			// Example: Zhi 90 against 60 gives 0.6 × 0.7 = 0.42; equal experience adds 0.5 × 0.3 =
			// 0.15, for a chance of 0.57.
			huojilei = (float)source.m_dataarmy.m_hero.Zhi / (float)(source.m_dataarmy.m_hero.Zhi + dest.m_dataarmy.m_hero.Zhi) * 0.7f + 
				(float)source.m_dataarmy.m_hero.m_exp / (float)(source.m_dataarmy.m_hero.m_exp + dest.m_dataarmy.m_hero.m_exp) * 0.3f;
		}

		if (Random.Range(0f, 1f) < huojilei)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static int CalcUpdateHuoDamage(l2_ui_army dest)
	{
		// Training 50 gives (150 − 50) / 100 × 1500 = 1500. This is halved under CLOUD weather,
		// doubled with TENGJIA, then capped at current soldiers.
		float local = (150 - dest.m_dataarmy.m_hero.m_xunlian)/ 100f * 1500f;
		if (Datacenter.Instance.m_battle.m_weather == WEATHER.CLOUD)
		{
			local /= 2;
		}

		if (dest.isSkill(SKILL.TENGJIA))
		{
			local *= 2;
		}

		local = Mathf.Clamp(local, 0, dest.Shibing);

		// TENGJIA armies lose their soldiers outright; other armies have 80% of the loss moved
		// into Shangbing.
		if (!dest.isSkill(SKILL.TENGJIA))
		{
			dest.Shangbing += (int)(((float)local)*0.8f);
		}
		dest.Shibing -= (int)local;

		return (int)local;
	}

	public static float PreCalcSkillCommon(l2_ui_army source, l2_ui_army dest)
	{
		// Zhi weighs 70% and experience 30%, each as the source's share against the target. The
		// difficulty setting then raises the player's chance by 10% on EASY and lowers it by 10%
		// on HARD, with AI armies adjusted the other way. NORMAL leaves it unchanged.
		float local = (float)source.m_dataarmy.m_hero.Zhi/ (float)(source.m_dataarmy.m_hero.Zhi + dest.m_dataarmy.m_hero.Zhi) * 0.7f + 
			(float)source.m_dataarmy.m_hero.m_exp/ (float)(source.m_dataarmy.m_hero.m_exp + dest.m_dataarmy.m_hero.m_exp) * 0.3f;

		switch (Datacenter.Instance.m_storycfg.m_difficult)
		{
		case StoryDifficult.EASY:
			{
				if (source.Group.m_isplayer)
				{
					local *= 1.1f;
				}
				else
				{
					local *= 0.9f;
				}
			}
			break;

		case StoryDifficult.NORMAL:
			{
			}
			break;

		case StoryDifficult.HARD:
			{
				if (source.Group.m_isplayer)
				{
					local *= 0.9f;
				}
				else
				{
					local *= 1.1f;
				}
			}
			break;
		default:
			break;
		}

		return local;
	}

	public static bool CalcSkillCommon(l2_ui_army source, l2_ui_army dest)
	{
		// Rolls once against the difficulty-adjusted chance.
		float local = PreCalcSkillCommon( source, dest);
		if (Random.Range(0f, 1f) < local)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static bool CalcSkillCommon(l2_ui_army source)
	{
		// Without a target, Zhi out of 100 and experience out of 60000 weigh half each; Zhi 100
		// with 60000 experience reaches 1.0 before the difficulty factor.
		float local = source.m_dataarmy.m_hero.Zhi/ (float)100 * 0.5f +
			source.m_dataarmy.m_hero.m_exp /60000f * 0.5f;

		switch (Datacenter.Instance.m_storycfg.m_difficult)
		{
		case StoryDifficult.EASY:
			{
				if (source.Group.m_isplayer)
				{
					local *= 1.1f;
				}
				else
				{
					local *= 0.9f;
				}
			}
			break;

		case StoryDifficult.NORMAL:
			{
			}
			break;

		case StoryDifficult.HARD:
			{
				if (source.Group.m_isplayer)
				{
					local *= 0.9f;
				}
				else
				{
					local *= 1.1f;
				}
			}
			break;
		default:
			break;
		}

		if (Random.Range(0f, 1f) < local)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static float CalcSkillRate(l2_ui_army source, l2_ui_army dest)
	{
		// The same ratio as PreCalcSkillCommon, with no difficulty adjustment and no roll.
		float local = (float)source.m_dataarmy.m_hero.Zhi/ (float)(source.m_dataarmy.m_hero.Zhi + dest.m_dataarmy.m_hero.Zhi) * 0.7f + 
			(float)source.m_dataarmy.m_hero.m_exp/ (float)(source.m_dataarmy.m_hero.m_exp + dest.m_dataarmy.m_hero.m_exp) * 0.3f;

		return local;
	}

	public static int CalcUpdateSkillCommonDamage(l2_ui_army dest, int maxdamage, float shangbing_rate)
	{
		//训练越高，减少伤害越多，最少70%伤害
		var localdamage = (int)((100 - dest.m_dataarmy.m_hero.m_xunlian) * 0.3f / 100 * maxdamage) + (int)(maxdamage * 0.7f); 

		// On EASY only player armies take 10% less. On HARD player armies take 30% more and AI
		// armies 20% less.
		switch (Datacenter.Instance.m_storycfg.m_difficult)
		{
		case StoryDifficult.EASY:
			{
				if (dest.Group.m_isplayer)
				{
					localdamage = (int)(localdamage * 0.9f);
				}
				else
				{
					
				}
			}
			break;

		case StoryDifficult.NORMAL:
			{
			}
			break;
	
		case StoryDifficult.HARD:
			{
				if (dest.Group.m_isplayer)
				{
					localdamage = (int)(localdamage * 1.3f);
				}
				else
				{
					localdamage = (int)(localdamage * 0.8f);
				}
			}
			break;
		default:
			break;
		}
		// After clamping to current soldiers, the shangbing_rate fraction of the loss moves into
		// Shangbing, and all of the loss leaves Shibing.
		var realdamage = Mathf.Clamp(localdamage, 0, dest.Shibing);
		dest.Shangbing += (int)(realdamage * shangbing_rate);
		dest.Shibing -= realdamage;

		return realdamage;
	}

	public static int CalcUpdateFubingShiqiDown(l2_ui_army dest)
	{
		// Puts the army into Hunluan and draws a morale loss of 1 to 9, since the integer
		// Random.Range excludes its maximum. Returns AddShiqi's clamped change, which is zero or
		// negative.
		dest.Hunluan = true;
		var realcost = Random.Range(1, 10);
		return AddShiqi(dest, -realcost);
	}

	public static bool CalcRetrieveFromSkillCommon(l2_ui_army source)
	{
		// Weights are 30% Zhi, 30% experience and 40% training; all three at their maximum give
		// 1.0, a certain success.
		float local = source.m_dataarmy.m_hero.Zhi/ (float)100 * 0.3f +
			source.m_dataarmy.m_hero.m_exp /60000f * 0.3f +
			source.m_dataarmy.m_hero.m_xunlian /100f * 0.4f;

		if (Random.Range(0f, 1f) < local)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static int CalcShecheng(l2_ui_army army)
	{
		ZhenxingInfo zhenxing = Datacenter.Instance.GetZhenxingInfo(army.Zhenxing);
		// The formation's range for this group, plus one with YUANJIAN.
		var xingshe = zhenxing.Shecheng(army.Group);
		if (army.isSkill( SKILL.YUANJIAN))
		{
			xingshe++;
		}
		return xingshe;
	}

	#region PK & BUDUO
	public static bool CalcYiji(l2_ui_army source, l2_ui_army dest)
	{
		// No chance when the source's WU leads by 30 or more, when the target's WU is under 70, or
		// when its tili is under 50.
		if (Mathf.Abs(source.m_dataarmy.m_hero.WU - dest.m_dataarmy.m_hero.WU) >= 30 && source.m_dataarmy.m_hero.WU > dest.m_dataarmy.m_hero.WU)
		{
			return false;
		}
		if (dest.m_dataarmy.m_hero.WU < 70)
		{
			return false;
		}
		if (dest.m_dataarmy.m_hero.m_tili < 50)
		{
			return false;
		}

		int source_local = source.m_dataarmy.m_hero.WU * 2 + source.m_dataarmy.m_hero.m_tili;
		int dest_local = dest.m_dataarmy.m_hero.WU * 2 + dest.m_dataarmy.m_hero.m_tili;
		// Half of the rate comes from (16 − lenjing) / 16 and half from the target's share of WU ×
		// 2 + tili. Example: lenjing 8 with equal stats gives 0.25 + 0.25 = 0.5.
		float rate = (16f - dest.m_dataarmy.m_hero.m_lenjing) * 0.5f/ 16f + 
			(float)dest_local/ (float)(source_local + dest_local) * 0.5f;
		Debug.Log("PK:rate = " + rate.ToString());

		if (Random.Range(0f, 1f) < rate)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public static bool CalcHuoshi(DataHero hero)
	{
		float rate = 0.6f;
		// Experience 60000 raises the base 0.6 chance to 0.9.
		rate += hero.m_exp* 0.3f/60000f;

		return (Random.Range(0f, 1f) < rate);
	}

	public static PK_RESULT CalcPKRs(DataHero win, DataHero lose)
	{
		int WUdis = Mathf.Abs(win.WU_PK - lose.WU_PK);
		// Any of these six items halves the WU_PK gap. A gap of 40 becomes 20, which no longer
		// passes the "> 20" test for KILL.
		if (lose.HasItem(ITEM.HS_CHITUMA) || 
			lose.HasItem(ITEM.HS_DILU) || 
			lose.HasItem(ITEM.HS_ZHUAHUANGFEIDIAN) || 
			lose.HasItem(ITEM.HS_JUEYING) || 
			lose.HasItem(ITEM.HS_DAWANMA) || 
			lose.HasItem(ITEM.HS_SILUNCHE))
		{
			WUdis /= 2;
		}
		// With a gap of 40 and no item, KILL has a 20% chance (0..99 below 20). If that fails,
		// UNDERREST has 40%.
		if (win.WU_PK > lose.WU_PK && WUdis > 20 && 
			Datacenter.Instance.m_storycfg.m_battle_dead &&
			Random.Range(0, 100) < WUdis/2)
		{
			return PK_RESULT.KILL;
		}
		if (Random.Range(0, 100) < WUdis)
		{
			return PK_RESULT.UNDERREST;
		}
		return PK_RESULT.NONE;
	}
	#endregion

	#region func about selecting taishou

	public static void AutoSelectTaishou(DataCity needtaishoucity)
	{
		// An empty city is only logged, and no governor is set.
		if (needtaishoucity.m_herolist.Keys.Count == 0)
		{
			Debug.Log(needtaishoucity.m_name + " empty:");
		}
		else if (needtaishoucity.m_herolist.Keys.Count == 1)
		{
			needtaishoucity.Taishou = needtaishoucity.GetHeroByFilter(null)[0];
			Debug.Log(needtaishoucity.m_name + " auto select taishou:" + needtaishoucity.GetHeroByFilter(null)[0].m_name_t);
		}
		else
		{
			// With several heroes the group master wins if present. Otherwise the first hero in
			// the dictionary's enumeration order is taken.
			if (needtaishoucity.m_herolist.ContainsKey(needtaishoucity.m_group.m_master.m_id))
			{
				needtaishoucity.Taishou = needtaishoucity.m_group.Master;
				Debug.Log(needtaishoucity.m_name + " auto select taishou:" + needtaishoucity.m_group.m_master.m_id);
			}
			else
			{
				foreach	(DataHero _hero in needtaishoucity.m_herolist.Values)
				{
					needtaishoucity.Taishou = _hero;
					break;
				}
			}
		}
	}

	#endregion


	//通用的判断是否是攻方大本营
	public static bool OnAttackerBase(l2_ui_army l2army)
	{
		GRIDXY test = l2_battle_logic.Instance.m_attackerbase_pos;
		// GRIDXY.Invalid means there is no attacker base, so no army counts as on it.
		if (test.Equals(GRIDXY.Invalid))
		{
			return false;
		}
		else
		{
			if (l2army.GridXY.Equals(test))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

    //判断武将是否拥有骏马的办法
    public static bool hasHourse(DataHero hero)
    {
        // Checks five horse items; CalcPKRs also counts HS_SILUNCHE, which this check does not.
        if (hero.HasItem(ITEM.HS_CHITUMA) || 
			hero.HasItem(ITEM.HS_DAWANMA) || 
			hero.HasItem(ITEM.HS_DILU) || 
			hero.HasItem(ITEM.HS_JUEYING) || 
			hero.HasItem(ITEM.HS_ZHUAHUANGFEIDIAN))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
