/*
 * Runs the computer-controlled side of a grid battle as Unity coroutines. AITurn builds a queue of
 * army ids from the given list, with armies on burning tiles first, then plays each eligible army
 * in turn and stops early once either group has no living army. An attacking army runs AI_GroupA
 * and any other army runs AI_GroupB. Both refresh the map's risk values, then work down a priority
 * ladder: leave the field, retreat toward a city, escape fire, switch formation, use a skill,
 * attack, or move toward a city or enemy. Every step reads and writes state on the shared
 * l2_battle_logic component, including its map, its army tables and the per-army candidate lists
 * filled by GetMenuV2, and each step checks the army's Acted flag to see whether the turn is
 * already spent. Moves, attacks and skills are l2_battle_logic coroutines awaited through
 * StartCoroutine, so each finishes before the next decision is made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Must share its GameObject with an l2_battle_logic component, which Awake looks up and every
/// decision method then uses.
/// </summary>
public class l2_ai : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake; it holds the map (m_l2bmap), the army dictionary keyed by id and both group
    /// lists that all AI decisions read.
    /// </summary>
    private l2_battle_logic m_battle_logic;
    /// <summary>
    /// Ids of the armies that act this turn, rebuilt by GetArmyQue at the start of each AITurn;
    /// AITurn looks each id up again in m_battle_logic.m_army when its turn comes.
    /// </summary>
    private List<int> m_army_action_que;
    /// <summary>
    /// Set when AITurn starts and cleared only after the turn-advance coroutine has been started at
    /// its end.
    /// </summary>
    private bool m_aiturn_lock;
    private void Awake()
    {
        // GetComponent yields null when no l2_battle_logic is attached, and every later use of
        // m_battle_logic would then throw.
        this.m_battle_logic = base.GetComponent<l2_battle_logic>();
    }
    private void AILog(object obj)
    {
        Debug.Log(obj);
    }

    /// <summary>
    /// True only when both Shangbing and Shibing are below 3000, e.g. 2000 and 2500; AI_GroupA then
    /// removes the army from the field through DoLeaveInternal instead of fighting.
    /// </summary>
    private bool AICheckNeedFallback(l2_ui_army army)
    {
        if (army.Shangbing < 3000 && army.Shibing < 3000)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decides whether an attacking army switches to retreat mode; AI_GroupA calls it only after
    /// AICheckNeedFallback returned false, so Shangbing and Shibing are never both under 3000 here.
    /// </summary>
    private bool AICheckNeedRetrieve(l2_ui_army army)
    {
        if (army.Shangbing > 0)
        {
            L2Terrian terrian = this.m_battle_logic.m_l2bmap.GetTerrian(army.GridXY);
            // An army with any Shangbing that already stands on CHENG, GUAN or the attacker base
            // stays in retreat mode, so AIRetrie keeps it there rather than sending it out.
            if (terrian == L2Terrian.CHENG ||
                terrian == L2Terrian.GUAN ||
                l2_helper.OnAttackerBase(army)
                ) return true;
            
        }
        else if (army.Shibing < 3000)
        {
            // Reached only when Shangbing is 0 and Shibing is below 3000.
            return true;
        }

        // The denominator is positive at this point, because either Shangbing is above 0 or
        // Shibing is at least 3000. Example: Shangbing 5000 and Shibing 3500 give about 0.59 with
        // Shibing under 4000, so true; 3000 and 3500 give about 0.46, so false.
        float shangbingRate = (float)army.Shangbing / (float)(army.Shangbing + army.Shibing);
        if (shangbingRate > 0.5f && army.Shibing < 4000)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Fills m_army_action_que with the ids of armies that can still act, in the order of the
    /// sorted list.
    /// </summary>
    private void GetArmyQue(List<l2_ui_army> l2list)
    {
        if (this.m_army_action_que == null)
        {
            this.m_army_action_que = new List<int>();
        }
        this.m_army_action_que.Clear();
        // Sorts the caller's own list in place, putting armies whose tile is on fire first so they
        // can move out early; List.Sort is not stable, so the order among equal armies may change.
        l2list.Sort((l2_ui_army x, l2_ui_army y) =>
        {
            bool fireX = this.m_battle_logic.m_l2bmap.GetFire(x.GridXY);
            bool fireY = this.m_battle_logic.m_l2bmap.GetFire(y.GridXY);
            if (fireX && !fireY) return -1;
            if (!fireX && fireY) return 1;
            return 0;
        });
        foreach (l2_ui_army current in l2list)
        {
            // Dead, Hunluan, Leave and Acted armies get no slot at all.
            if (!current.Dead && !current.Hunluan && !current.Leave && !current.Acted)
            {
                this.m_army_action_que.Add(current.ArmyId);
            }
        }
    }
    /// <summary>
    /// Coroutine for one full AI turn. Each queued army is announced, paused for, then handed to
    /// AI_GroupA or AI_GroupB. After every army both groups are checked for survivors, and the turn
    /// check is started once the loop ends.
    /// </summary>
    public IEnumerator AITurn(List<l2_ui_army> l2list)
    {
        this.m_aiturn_lock = true;
        this.GetArmyQue(l2list);
        foreach (int current in this.m_army_action_que)
        {
            l2_ui_army army;
            // An id can disappear from m_army between building the queue and the army's turn; such
            // ids are skipped.
            if (this.m_battle_logic.m_army.ContainsKey(current))
            {
                army = this.m_battle_logic.m_army[current];
            }
            else
            {
                continue;
            }

            // The queue already excluded dead armies, so this catches armies killed earlier in
            // this same turn.
            if (army.Dead)
            {
                //do nothing
            }
            else
            {
                // Announces the acting army with its hero's colored name, shows its info panel,
                // scrolls the map to it and sets the pointer on its tile, then waits 0.5 seconds
                // before deciding.
                this.m_battle_logic.m_uisysinfo.ShowSysInfo(string.Format("{0}軍戰略中", army.m_dataarmy.m_hero.ToColorStr(false)), 1);
                this.m_battle_logic.m_l2uibattleinfo.ShowArmyInfo(army);
                this.m_battle_logic.m_l2uimap.ScrollingToArmy(army, false);
                this.m_battle_logic.SetPointer(army.GridXY);
                yield return new WaitForSeconds(0.5f);
                // An army that became Hunluan after the queue was built loses its turn without
                // acting.
                if (army.Hunluan)
                {
                    army.Acted = true;
                }
                else
                {
                    // isAttacker picks the decision tree: AI_GroupA for the attacking side,
                    // AI_GroupB for the other.
                    if (army.isAttacker)
                    {
                        yield return StartCoroutine(this.AI_GroupA(army));
                    }
                    else
                    {
                        yield return StartCoroutine(this.AI_GroupB(army));
                    }

                    // Group A counts as alive if any army in m_army_groupa is not Dead.
                    bool a_alive = false;
                    foreach (var checkarmy in m_battle_logic.m_army_groupa)
                    {
                        if (!checkarmy.Dead)
                        {
                            a_alive = true;
                            break;
                        }
                    }

                    bool b_alive = false;
                    foreach (var checkarmy in m_battle_logic.m_army_groupb)
                    {
                        if (!checkarmy.Dead)
                        {
                            b_alive = true;
                            break;
                        }
                    }
                    // As soon as either side has no living army, the loop ends and the remaining
                    // queued armies do not act.
                    if (!a_alive || !b_alive) break;

                    // Refreshes the soldier display after each surviving army has acted.
                    m_battle_logic.UpdateShibingInfo();
                }
            }
        }
        // Started but not yielded, so AITurn clears the lock and finishes without waiting for the
        // turn check to complete.
        StartCoroutine(m_battle_logic.CheckAndUpdateTurn());
        
        this.m_aiturn_lock = false;
        yield break;
    }
    /// <summary>
    /// Decision tree for an attacking army: leave, retreat, or escape fire and then change
    /// formation, use a skill, attack, or move toward the nearer of a free city and an enemy. Acted
    /// is read after each step to see whether the turn is spent.
    /// </summary>
    private IEnumerator AI_GroupA(l2_ui_army army)
    {
        // Risk is rebuilt with groupb passed first and groupa second (the order is swapped in
        // AI_GroupB). RiskResetDone is polled once per frame because later steps sort tiles by
        // m_risk and need current values.
        this.m_battle_logic.m_l2bmap.RiskReset(this.m_battle_logic.m_army_groupb, this.m_battle_logic.m_army_groupa);
        while (!this.m_battle_logic.m_l2bmap.RiskResetDone)
        {
            yield return 1;
        }
        // Too weak on both counts, so the army leaves the field and no other decision runs for it.
        if (this.AICheckNeedFallback(army))
        {
            List<l2_ui_army> leavelist = new List<l2_ui_army>();
            leavelist.Add(army);
            // DoLeaveInternal takes a list, so the single army is wrapped in one.
            yield return StartCoroutine(this.m_battle_logic.DoLeaveInternal(leavelist));
        }
        else
        {
            //撤退
            if (this.AICheckNeedRetrieve(army))
            {
                // AI_Defend is rewritten every turn, so it always reflects the current soldier
                // counts.
                army.AI_Defend = true;
            }
            else
            {
                army.AI_Defend = false;
            }
            if (army.AI_Defend)
            {
                // AIRetrie completes with Acted set on every path.
                yield return StartCoroutine(this.AIRetrie(army));
            }
            else
            {
                //复核到火
                yield return StartCoroutine(this.EscapeFromFire(army));
                // If the escape move already spent the turn, only an attack from the new tile is
                // tried, with GetMenuV2 built in the after-move mode (false).
                if (army.Acted)
                {
                    yield return StartCoroutine(this.AttackWeakestArmy(army, false));
                }
                else
                {
                    //查看换阵
                    this.ChangeBestZhenxingForAttack(army);
                    // Switching formation without the BUZHEN skill sets Acted, which ends this
                    // army's turn here.
                    if (army.Acted)
                    {
                        yield return 1;
                    }
                    else
                    {
                        //计算方法技能
                        yield return StartCoroutine(this.DoSkill(army));
                        // DoSkill sets Acted only when it used a skill.
                        if (army.Acted)
                        {
                            yield return new WaitForSeconds(1);
                        }
                        else
                        {
                            // Tries an attack from the current tile first; moving is considered
                            // only when no attack happened.
                            yield return StartCoroutine(this.AttackWeakestArmy(army));
                            if (!army.Acted)
                            {
                                //最近城池        
                                GRIDXY dest_city_xy = GetNearestCity(army, AI_CITY_FILTER.NO_OCCUPT, true);
                                if (dest_city_xy != null && !this.m_battle_logic.m_l2bmap.IsFree(dest_city_xy))
                                {
                                    dest_city_xy = this.AIGetFreeGridAround(army, dest_city_xy, true);
                                }
                                
                                //最近敌军
                                var nearlyarmy = this.GetNearestEnemy(army, true);
                                GRIDXY dest_army_xy = null;
                                if (nearlyarmy != null)
                                {
                                    dest_army_xy = GetBestAttackPos(army, nearlyarmy, 1);
                                    // When no attack position is reachable, the lowest-risk free
                                    // tile around the enemy is used instead.
                                    if (dest_army_xy == null)
                                    {
                                        dest_army_xy = this.AIGetFreeGridAround(army, nearlyarmy.GridXY, true);
                                    }
                                }

                                // 999 means no usable city.
                                int dis_city = 999;
                                if (dest_city_xy != null)
                                {
                                    dis_city = this.Distance(army.GridXY, dest_city_xy);
                                }

                                int dis_army = 999;
                                if (nearlyarmy != null && dest_army_xy != null)
                                {
                                    // The distance is measured to the enemy's own tile, not to
                                    // dest_army_xy.
                                    dis_army = this.Distance(army.GridXY, nearlyarmy.GridXY);
                                }

                                GRIDXY destxy = null;
                                // With neither target available, the army ends its turn where it
                                // stands.
                                if (dis_city == 999 && dis_army == 999)
                                {
                                    army.Acted = true;
                                    yield break;
                                }
                                // Ties favor the city: a city 5 away against an enemy 5 away picks
                                // the city, while a city 7 away against an enemy 5 away picks the
                                // attack position.
                                if (dis_city <= dis_army && dest_city_xy != null)
                                {
                                    destxy = dest_city_xy;
                                }
                                else if (dest_army_xy != null)
                                {
                                    destxy = dest_army_xy;
                                }
                                if (destxy != null)
                                {
                                    yield return StartCoroutine(this.m_battle_logic.DoAIMoveInternal(army, destxy));
                                }

                                // A Hunluan army gets no attack after moving. Otherwise the menu
                                // mode passed to AttackWeakestArmy follows whether the move set
                                // Acted.
                                if (!army.Hunluan)
                                {
                                    if (!army.Acted)
                                    {
                                        yield return StartCoroutine(this.AttackWeakestArmy(army, true));
                                    }
                                    else
                                    {
                                        yield return StartCoroutine(this.AttackWeakestArmy(army, false));
                                    }
                                    
                                }
                                // The turn ends here whatever the attack did.
                                army.Acted = true;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Decision tree for the non-attacking side. AI_Point 10 selects a stationary branch that faces
    /// the enemy and holds CHENG or GUAN. Any other value uses a ladder like AI_GroupA's that can
    /// also march on the attacker base.
    /// </summary>
    private IEnumerator AI_GroupB(l2_ui_army army)
    {
        // Same risk rebuild as AI_GroupA, with the groups passed in the opposite order.
        this.m_battle_logic.m_l2bmap.RiskReset(this.m_battle_logic.m_army_groupa, this.m_battle_logic.m_army_groupb);
        while (!this.m_battle_logic.m_l2bmap.RiskResetDone)
        {
            yield return 1;
        }
        // This branch always leaves the army as an archer facing its nearest enemy.
        if (army.AI_Point == 10) //防守
        {
            // With false, any living enemy counts, whether or not an attack position exists.
            var nearlyarmy = this.GetNearestEnemy(army, false);
            if (nearlyarmy != null)
            {
                DirToDestArmy(army, nearlyarmy);
            }
            army.m_attacktype = AI_ATTACK_TYPE.ARCHER;
            
            L2Terrian terrian = this.m_battle_logic.m_l2bmap.GetTerrian(army.GridXY);
            // AIRetrie completes with Acted set on every path, so the formation step below runs
            // only when the army already stands on CHENG or GUAN.
            if (terrian != L2Terrian.CHENG && terrian != L2Terrian.GUAN)
            {
                yield return StartCoroutine(this.AIRetrie(army));
                if (army.Acted)
                {
                    yield break;
                }
            }

           
            // A formation switch without BUZHEN sets Acted, which skips both the skill and the
            // attack.
            this.ChangeZhenxingForDefend(army);
            if (!army.Acted)
            {
                yield return StartCoroutine(this.DoSkill(army));
                if (army.Acted)
                {
                    yield break;
                }
                yield return StartCoroutine(this.AttackWeakestArmy(army));
            }
            // The turn always ends here in this branch.
            army.Acted = true;
        }
        else
        {
            //撤退
            if (army.Shibing < 1500)
            {
                army.AI_Defend = true;
            }
            else
            {
                army.AI_Defend = false;
            }
            // Below 1500 Shibing the army retreats; unlike in AI_GroupA, Shangbing plays no part
            // in this choice.
            if (army.AI_Defend)
            {
                yield return StartCoroutine(this.AIRetrie(army));
            }
            else
            {
                //复核到火
                yield return StartCoroutine(this.EscapeFromFire(army));
                // Same order as AI_GroupA: escape fire, then formation, then skill, each ending
                // the turn when it sets Acted.
                if (army.Acted)
                {
                    yield return 1;
                }
                else
                {
                    this.ChangeBestZhenxingForAttack(army);
                    if (army.Acted)
                    {
                        yield return new WaitForSeconds(1f);
                    }
                    else
                    {
                        yield return StartCoroutine(this.DoSkill(army));
                        if (army.Acted)
                        {
                            yield return new WaitForSeconds(1f);
                        }
                        else
                        {
                            // 9999 stays in place when no attackable enemy exists.
                            var nearlyarmy = this.GetNearestEnemy(army, true);
                            int dist_to_army = 9999;
                            if (nearlyarmy != null)
                            {
                                dist_to_army = Distance(army.GridXY, nearlyarmy.GridXY);
                            }

                            int dist_to_attackerbase = 8888;
                            // With a valid m_attackerbase_pos, the army marches there only if the
                            // base is reachable and strictly nearer than the nearest enemy. With
                            // no enemy found, any reachable base qualifies; base 6 away against an
                            // enemy 6 away does not.
                            if (this.m_battle_logic.m_attackerbase_pos != GRIDXY.Invalid)
                            {
                                dist_to_attackerbase = Distance(army.GridXY, this.m_battle_logic.m_attackerbase_pos);
                                bool rich = CheckGridxyReachable(army, this.m_battle_logic.m_attackerbase_pos);
                                if (dist_to_attackerbase < dist_to_army && rich)
                                {
                                    yield return StartCoroutine(this.m_battle_logic.DoAIMoveInternal(army, this.m_battle_logic.m_attackerbase_pos));
                                    // After reaching the base, a non-Hunluan army attacks from
                                    // there using the after-move menu, and its turn ends.
                                    if (!army.Hunluan)
                                    {
                                        yield return StartCoroutine(this.AttackWeakestArmy(army, false));
                                        army.Acted = true;
                                    }
                                    yield break;
                                }
                            }


                            // Flips to false once a move has been made, so the attack below uses
                            // the after-move menu.
                            bool befereMove = true;
                            // Archers with QISHE and foot units close in before attacking; other
                            // archers first try shooting from where they stand.
                            if ((army.m_attacktype == AI_ATTACK_TYPE.ARCHER && army.isSkill(SKILL.QISHE))
                                || army.m_attacktype == AI_ATTACK_TYPE.FOOT)
                            {
                                if (nearlyarmy != null)
                                {
                                    GRIDXY bestattackpos = GetBestAttackPos(army, nearlyarmy, 0);
                                    // The army moves only when the best position is a different
                                    // tile from the one it stands on.
                                    if (bestattackpos != null && !army.GridXY.Equals(bestattackpos))
                                    {
                                        yield return StartCoroutine(this.m_battle_logic.DoAIMoveInternal(army, bestattackpos));
                                        DirToDestArmy(army, nearlyarmy);
                                        this.m_battle_logic.m_l2uimap.ScrollingToArmy(army, false);
                                        befereMove = false;

                                        // An army that became Hunluan during the move ends its
                                        // turn there.
                                        if (army.Hunluan)
                                        {
                                            yield break;
                                        }
                                    }
                                }
                            }
                            
                            yield return StartCoroutine(this.AttackWeakestArmy(army, befereMove));
                            if (army.Acted)
                            {
                                yield return new WaitForSeconds(1f);
                            }
                            else
                            {
                                // No attack happened, so the army steps to the best attack
                                // position anyway and its turn ends.
                                if (nearlyarmy != null)
                                {
                                    GRIDXY bestattackpos = GetBestAttackPos(army, nearlyarmy, 0);
                                    if (bestattackpos != null && !army.GridXY.Equals(bestattackpos))
                                    {
                                        yield return StartCoroutine(this.m_battle_logic.DoAIMoveInternal(army, bestattackpos));
                                        DirToDestArmy(army, nearlyarmy);
                                        this.m_battle_logic.m_l2uimap.ScrollingToArmy(army, false);

                                        if (army.Hunluan)
                                        {
                                            yield break;
                                        }
                                    }
                                }
                                army.Acted = true;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Builds the before-move menu and uses the first skill whose condition holds, in a fixed
    /// priority order. Each skill that fires sets Acted. If none applies, Acted is left unchanged
    /// so the caller can still attack.
    /// </summary>
    private IEnumerator DoSkill(l2_ui_army army)
    {
        l2_ui_army dest_army = null;

        //计策
        m_battle_logic.GetMenuV2(army, true);
        // Shoushi is checked first and, whenever it has entries, is always used.
        if (army.m_shoushi != null && army.m_shoushi.Count > 0)
        {//守势
            yield return StartCoroutine(m_battle_logic.DoShoushi(army));
            army.Acted = true;
        }
        else
        {
            // Miehuo is used only when at least one listed fire tile holds an army that is not an
            // enemy; fire on enemy tiles alone does not trigger it.
            var miehuolist = m_battle_logic.CheckMiehuo(army);
            if (miehuolist != null && miehuolist.Count > 0)
            {
                bool need_miehuo = false;
                foreach (GRIDXY firegrid in miehuolist)
                {//检查是否有友军
                    var firearmy = m_battle_logic.GetArmy(firegrid);
                    if (firearmy != null && !firearmy.IsEnemyOf(army))
                    {
                        need_miehuo = true;
                        break;
                    }
                }
                if (need_miehuo)
                {
                    yield return StartCoroutine(m_battle_logic.DoMiehuo(army));
                    army.Acted = true;
                    yield break;
                }
            }

            if (army.m_luoshi != null && army.m_luoshi.Count > 0)
            {//落石
                // Luoshi targets the candidate with the highest predicted rate above 0.5, and
                // falls through when none reaches that rate.
                dest_army = GetWeakestDoSkillArmy(army, army.m_luoshi);
                if (dest_army != null)
                {
                    DirToDestArmy(army, dest_army);
                    yield return StartCoroutine(m_battle_logic.DoLuoshi(army, dest_army));
                    army.Acted = true;
                    yield break;
                }
            }
            // Area skills need two or more candidates, and more than 20% of them must have a
            // predicted rate above 0.5. One of 4 gives 0.25, which is enough; one of 5 gives 0.2,
            // which is not.
            if (army.m_luosha != null && army.m_luosha.Count > 1)
            {//落杀
                float succ_rate = GetAOERate(army, army.m_luosha);
                if (succ_rate > 0.2f)
                {
                    yield return StartCoroutine(m_battle_logic.DoLuosha(army));
                    army.Acted = true;
                    yield break;
                }
            }
            
            if (army.m_shuiji != null && army.m_shuiji.Count > 1)
            {//水计
                float succ_rate = GetAOERate(army, army.m_shuiji);
                if (succ_rate > 0.2f)
                {
                    yield return StartCoroutine(m_battle_logic.DoShuiji(army));
                    army.Acted = true;
                    yield break;
                }
            }
            // Luanshe fires whenever it has two or more candidates, with no rate check.
            if (army.m_luanshe != null && army.m_luanshe.Count > 1)
            {//乱射
                yield return StartCoroutine(m_battle_logic.DoLuanshe(army));
                army.Acted = true;
                yield break;
            }
            if (army.m_hunluan != null && army.m_hunluan.Count > 0)
            {//混乱
                // Keeps the last listed target on a burning tile, and only while the acting army
                // itself is not Hunluan. Otherwise it falls back to the candidate with the best
                // predicted rate.
                foreach (l2_ui_army xx in army.m_hunluan)
                {
                    bool fired = l2_battle_map.Instance.GetFire(xx.GridXY);
                    if (!army.Hunluan && fired)
                    {
                        dest_army = xx;
                    }
                }
                if (dest_army == null)
                {
                    dest_army = GetWeakestDoSkillArmy(army, army.m_hunluan);
                }
                if (dest_army != null)
                {
                    DirToDestArmy(army, dest_army);
                    yield return StartCoroutine(m_battle_logic.DoHunluan(army, dest_army));
                    army.Acted = true;
                    yield break;
                }
            }
            if (army.m_huoji != null && army.m_huoji.Count > 0)
            {//火计
                l2_ui_army best_zhi_army = null;
                l2_ui_army best_hunluan_army = null;
                // m_huoji holds grid positions rather than armies, so each position is resolved to
                // an army through the map.
                foreach (GRIDXY xy in army.m_huoji)
                {
                    // -1 means no army stands on that grid.
                    int armyid = m_battle_logic.m_l2bmap.GetArmy(xy);
                    if (armyid != -1 && this.m_battle_logic.m_army.ContainsKey(armyid))
                    {
                        dest_army = this.m_battle_logic.m_army[armyid];
                        if (dest_army.IsEnemyOf(army))
                        {
                            bool fired = l2_battle_map.Instance.GetFire(dest_army.GridXY);
                            // Tiles that are already burning are skipped.
                            if (!fired)
                            {
                                // Among enemies without FANJI, the one whose hero has the lowest
                                // Zhi is kept.
                                if(!dest_army.isSkill(SKILL.FANJI))
                                {
                                    if (best_zhi_army == null || best_zhi_army.m_dataarmy.m_hero.Zhi > dest_army.m_dataarmy.m_hero.Zhi)
                                    {
                                        best_zhi_army = dest_army;
                                    }
                                }

                                // A Hunluan enemy, the last one seen, takes precedence over the
                                // low-Zhi pick below, even if it has FANJI.
                                if (dest_army.Hunluan)
                                {
                                    best_hunluan_army = dest_army;
                                }
                                
                            }
                        }
                    }
                }
                if (best_hunluan_army != null)
                {
                    DirToDestArmy(army, best_hunluan_army);
                    yield return StartCoroutine(m_battle_logic.DoHuoji(army, best_hunluan_army.GridXY));
                    army.Acted = true;
                    yield break;
                }
                else if (best_zhi_army != null)
                {
                    DirToDestArmy(army, best_zhi_army);
                    yield return StartCoroutine(m_battle_logic.DoHuoji(army, best_zhi_army.GridXY));
                    army.Acted = true;
                    yield break;
                }
            }
            if (army.m_fubing != null && army.m_fubing.Count > 0)
            {//伏兵
                // Fubing and Neihong are tried last, each on its best predicted-rate target above
                // 0.5.
                dest_army = GetWeakestDoSkillArmy(army, army.m_fubing);
                if (dest_army != null)
                {
                    yield return StartCoroutine(m_battle_logic.DoFubing(army, dest_army));
                    army.Acted = true;
                    yield break;
                }
            }
            if (army.m_neihong != null && army.m_neihong.Count > 0)
            { //内哄
                dest_army = GetWeakestDoSkillArmy(army, army.m_neihong);
                if (dest_army != null)
                {
                    yield return StartCoroutine(m_battle_logic.DoNeihong(army, dest_army));
                    army.Acted = true;
                }
            }
        }
    }

    #region 攻击方法
    /// <summary>
    /// Returns the army whose hero has the lowest Zhi, with ties keeping the earlier army, or null
    /// when CalcSkillRate against that army is under 0.5.
    /// </summary>
    private l2_ui_army GetZhiWeakestArmy(l2_ui_army source_army, List<l2_ui_army> list)
    {
        l2_ui_army result = null;
        foreach (l2_ui_army current in list)
        {
            if (result == null || result.m_dataarmy.m_hero.Zhi > current.m_dataarmy.m_hero.Zhi)
            {
                result = current;
            }
        }

        float rate = l2_helper.CalcSkillRate(source_army, result);
        if (rate < 0.5f) return null;

        return result;
    }
    /// <summary>
    /// Returns the army with the fewest Shibing, with ties keeping the earliest; an empty list
    /// returns null.
    /// </summary>
    private l2_ui_army GetShibingWeakestArmy(List<l2_ui_army> list)
    {
        l2_ui_army result = null;
        foreach (l2_ui_army current in list)
        {
            if (result == null || result.Shibing > current.Shibing)
            {
                result = current;
            }
        }
        return result;
    }
    /// <summary>
    /// Returns the candidate with the highest PreCalcSkillCommon rate above 0.5. Rates 0.4, 0.7,
    /// 0.6 pick the second; if nothing exceeds 0.5 it returns null; on equal rates the earlier
    /// candidate stays.
    /// </summary>
    private l2_ui_army GetWeakestDoSkillArmy(l2_ui_army source, List<l2_ui_army> list)
    {
        l2_ui_army result = null;
        float maxSucc = 0.0f;
        foreach (l2_ui_army current in list)
        {
            float rate = l2_helper.PreCalcSkillCommon(source, current);
            if (rate > 0.5f)
            {
                if (result == null || rate > maxSucc)
                {
                    result = current;
                    maxSucc = rate;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Fraction of candidates whose predicted rate is above 0.5; 3 of 4 gives 0.75. The callers
    /// only pass lists of two or more.
    /// </summary>
    private float GetAOERate(l2_ui_army source, List<l2_ui_army> list)
    {
        float result = 0.0f;
        foreach (l2_ui_army current in list)
        {
            float rate = l2_helper.PreCalcSkillCommon(source, current);
            if (rate > 0.5f)
            {
                result += 1.0f;
            }
        }
        return result / (float)list.Count;
    }
    /// <summary>
    /// Manhattan distance on the grid: (2,3) to (5,1) gives 3 + 2 = 5.
    /// </summary>
    private int Distance(GRIDXY a, GRIDXY b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
    }

    /// <summary>
    /// If the army stands on fire, it moves once to the lowest-risk reachable tile in its move
    /// range. It does not set Acted itself; callers read Acted afterwards.
    /// </summary>
    private IEnumerator EscapeFromFire(l2_ui_army army)
    {
        // Yields one frame before checking the tile.
        yield return 0;
        if (this.m_battle_logic.m_l2bmap.GetFire(army.GridXY))
        {
            List<GRIDXY> movertge = this.m_battle_logic.GetMoveRange(army);
            if (movertge != null && movertge.Count != 0)
            {
                // Lowest m_risk comes first, so the first reachable tile in the loop is the safest
                // one available.
                movertge.Sort((GRIDXY x, GRIDXY y) =>
                {
                    L2Tiled l2Tiled = this.m_battle_logic.m_l2bmap.GetL2Tile(x);
                    L2Tiled l2Tiled2 = this.m_battle_logic.m_l2bmap.GetL2Tile(y);
                    if (l2Tiled.m_risk > l2Tiled2.m_risk)
                    {
                        return 1;
                    }
                    if (l2Tiled.m_risk < l2Tiled2.m_risk)
                    {
                        return -1;
                    }
                    return 0;
                });
                foreach (GRIDXY current in movertge)
                {
                    if (this.CheckGridxyReachable(army, current))
                    {
                        yield return StartCoroutine(this.m_battle_logic.DoAIMoveInternal(army, current));
                        // Only one move is made; if no tile in the range is reachable, the army
                        // stays on the fire.
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// City filters used by GetNearestCity: EMPTY means no army on the tile, OCCUPT and NO_OCCUPT
    /// test m_occput, and ENEMY requires an occupant whose hero data has an m_groupid different
    /// from the source's ArmyId.
    /// </summary>
    private enum AI_CITY_FILTER
    {
        EMPTY,
        OCCUPT,
        NO_OCCUPT,
        ENEMY
    }
    /// <summary>
    /// Scans the map's main city list for the closest city by Manhattan distance that passes the
    /// filter and, by default, can be reached. Returns null when nothing qualifies.
    /// </summary>
    private GRIDXY GetNearestCity(l2_ui_army source, AI_CITY_FILTER filter, bool reachable = true)
    {
        GRIDXY target = null;
        int targetDis = 999;
        var cityxylist = this.m_battle_logic.m_l2bmap.GetMainL2CityList();
        foreach (GRIDXY cityxy in cityxylist)
        {
            L2Tiled l2cell = this.m_battle_logic.m_l2bmap.GetL2Tile(cityxy);
            DataHero dataEnemy = null;
            if (filter == AI_CITY_FILTER.ENEMY)
            {
                // For ENEMY, tiles without an army are skipped, and the occupant's hero data is
                // fetched using its army id.
                if (l2cell.m_armyid != -1)
                {
                    dataEnemy = Datacenter.Instance.GetDataHero(l2cell.m_armyid);
                }
                else
                {
                    continue;
                }
            }
            if (filter == AI_CITY_FILTER.EMPTY && l2cell.m_armyid == -1
                || filter == AI_CITY_FILTER.OCCUPT && l2cell.m_occput
                || filter == AI_CITY_FILTER.NO_OCCUPT && !l2cell.m_occput
                || (filter == AI_CITY_FILTER.ENEMY && dataEnemy != null && dataEnemy.m_groupid != source.ArmyId)
                )
            {//过滤
                int curdis = this.Distance(source.GridXY, cityxy);
                bool reach = true;
                if (reachable)
                {
                    if (this.CheckGridxyReachable(source, cityxy))
                    {
                        reach = true;
                    }
                    else
                    {
                        reach = false;
                    }
                }
                // Unreachable cities never become the target, and on equal distance the earlier
                // city in the list is kept.
                if (target == null || curdis < targetDis)
                {
                    if (reach)
                    {
                        target = cityxy;
                        targetDis = curdis;
                    }
                }
            }
        }
        if (target == null)
        {
            return null;
        }
        // Returns a Clone of the grid rather than the list element itself.
        return target.Clone();
    }

    /// <summary>
    /// Builds the army's menu in the given mode and makes one attack by type. ARCHER shoots the
    /// enemy with the fewest Shibing; FOOT prefers tuji, then tongchang, each on the enemy with the
    /// most Shibing, and shoots otherwise. Acted is left unchanged when no list has a target.
    /// </summary>
    private IEnumerator AttackWeakestArmy(l2_ui_army army, bool beforeMove=true)
    {
        m_battle_logic.GetMenuV2(army, beforeMove);

        bool bfire = false;
        if (army.m_attacktype == AI_ATTACK_TYPE.ARCHER)
        {
            List<l2_ui_army> destlist = null;
            // Fire shots (m_huoshi) are preferred over plain shots, and bfire tells the attack
            // coroutine which one is used.
            if (army.m_huoshi != null && army.m_huoshi.Count > 0)
            {
                destlist = army.m_huoshi;
                bfire = true;
            }
            else if (army.m_gongshi != null && army.m_gongshi.Count > 0)
            {
                destlist = army.m_gongshi;
                bfire = false;
            }

            if (destlist != null && destlist.Count>0 )
            {
                // Sorted ascending by Shibing, so the target has the fewest soldiers; the sort
                // reorders the army's own candidate list in place.
                destlist.Sort((l2_ui_army x, l2_ui_army y) =>
                {
                    if (x.Shibing > y.Shibing)
                    {
                        return 1;
                    }
                    if (x.Shibing < y.Shibing)
                    {
                        return -1;
                    }
                    return 0;
                });
                DirToDestArmy(army, destlist[0]);
                yield return StartCoroutine((this.m_battle_logic.DoAttackGongshiInternal(army, destlist[0], bfire)));
                army.Acted = true;
            }
        }
        else if (army.m_attacktype == AI_ATTACK_TYPE.FOOT)
        {
            L2Terrian terrian = this.m_battle_logic.m_l2bmap.GetTerrian(army.GridXY);
            if (army.m_tuji != null && army.m_tuji.Count > 0)
            {
                // The condition reduces to: not on CHENG or GUAN, or the hero's m_lenjing is below
                // 2.
                if ((terrian == L2Terrian.CHENG || terrian == L2Terrian.GUAN) && army.m_dataarmy.m_hero.m_lenjing < 2
                    || (terrian != L2Terrian.CHENG && terrian != L2Terrian.GUAN)
                    )
                {
                    // Sorted descending by Shibing, so tuji hits the enemy with the most soldiers.
                    army.m_tuji.Sort((l2_ui_army x, l2_ui_army y) =>
                    {
                        if (x.Shibing > y.Shibing)
                        {
                            return -1;
                        }
                        if (x.Shibing < y.Shibing)
                        {
                            return 1;
                        }
                        return 0;
                    });
                    DirToDestArmy(army, army.m_tuji[0]);
                    yield return StartCoroutine((this.m_battle_logic.DoAttackTujiInternal(army, army.m_tuji[0])));
                    army.Acted = true;
                    yield break;
                }
            }

            if (army.m_tongchang != null && army.m_tongchang.Count > 0)
            {
                // Tongchang also targets the enemy with the most soldiers.
                army.m_tongchang.Sort((l2_ui_army x, l2_ui_army y) =>
                {
                    if (x.Shibing > y.Shibing)
                    {
                        return -1;
                    }
                    if (x.Shibing < y.Shibing)
                    {
                        return 1;
                    }
                    return 0;
                });
                DirToDestArmy(army, army.m_tongchang[0]);
                yield return StartCoroutine((this.m_battle_logic.DoAttackNormalAtom(army, army.m_tongchang[0], false)));
                army.Acted = true;
            }
            else if (army.m_gongshi != null && army.m_gongshi.Count > 0)
            {
                // With no melee target, a foot army shoots; bfire is always false in this branch.
                army.m_gongshi.Sort((l2_ui_army x, l2_ui_army y) =>
                {
                    if (x.Shibing > y.Shibing)
                    {
                        return 1;
                    }
                    if (x.Shibing < y.Shibing)
                    {
                        return -1;
                    }
                    return 0;
                });
                DirToDestArmy(army, army.m_gongshi[0]);
                yield return StartCoroutine((this.m_battle_logic.DoAttackGongshiInternal(army, army.m_gongshi[0], bfire)));
                army.Acted = true;
            }
        }

    }

   
    /// <summary>
    /// Returns a reachable tile from which source can attack dest, or null. Foot units pick an
    /// orthogonal neighbor ranked by predicted damage. Archers pick the lowest-risk tile within
    /// firing range, with their current tile put first in some cases.
    /// </summary>
    private GRIDXY GetBestAttackPos(l2_ui_army source, l2_ui_army dest, int metho)
    {
        List<GRIDXY> bestlist = new List<GRIDXY>();
        if (source.m_attacktype == AI_ATTACK_TYPE.FOOT)
        {
            // The four neighbors of dest are listed in an order set by dest.Dir, with the two side
            // tiles in the middle. Any other Dir leaves the list empty, so the method returns
            // null. The sort below then reorders them.
            if (dest.Dir == DIR.DOWN)
            {
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y + 1));
                bestlist.Add(new GRIDXY(dest.GridXY.x + 1, dest.GridXY.y));
                bestlist.Add(new GRIDXY(dest.GridXY.x - 1, dest.GridXY.y));
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y - 1));
            }
            else if (dest.Dir == DIR.UP)
            {
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y - 1));
                bestlist.Add(new GRIDXY(dest.GridXY.x + 1, dest.GridXY.y));
                bestlist.Add(new GRIDXY(dest.GridXY.x - 1, dest.GridXY.y));
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y + 1));
            }
            else if (dest.Dir == DIR.LEFT)
            {
                bestlist.Add(new GRIDXY(dest.GridXY.x + 1, dest.GridXY.y));
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y + 1));
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y - 1));
                bestlist.Add(new GRIDXY(dest.GridXY.x - 1, dest.GridXY.y));
            }
            else if (dest.Dir == DIR.RIGHT)
            {
                bestlist.Add(new GRIDXY(dest.GridXY.x - 1, dest.GridXY.y));
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y - 1));
                bestlist.Add(new GRIDXY(dest.GridXY.x, dest.GridXY.y + 1));
                bestlist.Add(new GRIDXY(dest.GridXY.x + 1, dest.GridXY.y));
            }
        }
        else if (source.m_attacktype == AI_ATTACK_TYPE.ARCHER)
        {
            // Candidates are all tiles that GetRange returns within the army's CalcShecheng
            // distance of dest, sorted by ascending m_risk.
            int bulletrange = l2_helper.CalcShecheng(source);
            bestlist = this.m_battle_logic.m_l2bmap.GetRange(dest.GridXY, bulletrange);
            bestlist.Sort((GRIDXY x, GRIDXY y) =>
            {
                L2Tiled l2Tiled = this.m_battle_logic.m_l2bmap.GetL2Tile(x);
                L2Tiled l2Tiled2 = this.m_battle_logic.m_l2bmap.GetL2Tile(y);
                if (l2Tiled.m_risk > l2Tiled2.m_risk)
                {
                    return 1;
                }
                if (l2Tiled.m_risk < l2Tiled2.m_risk)
                {
                    return -1;
                }
                return 0;
            });

            L2Tiled source_gridxy = this.m_battle_logic.m_l2bmap.GetL2Tile(source.GridXY);
            // The current tile goes first when its m_risk is below the army's Shibing and dest
            // already appears in gongshi or huoshi from the last GetMenuV2 call. Example: risk 800
            // against 2000 Shibing lets the army shoot without moving.
            if (source_gridxy.m_risk < source.Shibing)
            {
                if ((source.m_gongshi != null && source.m_gongshi.Contains(dest))
                    || (source.m_huoshi != null && source.m_huoshi.Contains(dest))
                    )
                {
                    bestlist.Insert(0, source.GridXY);
                }
            }
        }

        if (bestlist.Count > 0)
        {
            if (source.m_attacktype == AI_ATTACK_TYPE.FOOT)
            {
                // Sorted ascending by predicted counter damage taken, then by damage dealt,
                // highest first. Example: two tiles that each take 200 back but deal 500 and 700
                // put the 700 tile first. A tile where the hit kills takes 0 back and ranks ahead.
                bestlist.Sort((x, y) =>
                {
                    int automatic_x = 0; int automatic_y = 0;
                    int counter_x = 0; int counter_y = 0;

                    PreCalcNormalDamage(source, dest, x, out automatic_x, out counter_x);
                    PreCalcNormalDamage(source, dest, y, out automatic_y, out counter_y);

                    if (automatic_x < automatic_y)
                    {
                        return -1;
                    }
                    else if (automatic_x > automatic_y)
                    {
                        return 1;
                    }
                    else if (counter_x < counter_y)
                    {
                        return 1;
                    }
                    return -1;
                });
            }

            foreach (var xy in bestlist)
            {
                // The army's own tile counts as reachable; the first passing tile is returned as a
                // Clone.
                if (source.GridXY.Equals(xy) || this.CheckGridxyReachable(source, xy))
                {
                    return xy.Clone();
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Searches outward with radius 1, 2 and 3 around xy for a free tile, reachable if requested.
    /// Returns a Clone of the lowest-risk tile at the first radius that has one, or null.
    /// </summary>
    private GRIDXY AIGetFreeGridAround(l2_ui_army army, GRIDXY xy, bool checkreachable)
    {
        for (int i = 0; i < 3; i++)
        {
            List<GRIDXY> range = this.m_battle_logic.m_l2bmap.GetRange(xy, i+1);
            for (int j = 0; j < range.Count; j++)
            {
                if (!this.m_battle_logic.m_l2bmap.IsFree(range[j]) ||
                    checkreachable && !this.CheckGridxyReachable(army, range[j])
                    )
                {
                    // Removing the entry and stepping j back keeps the next element from being
                    // skipped.
                    range.RemoveAt(j);
                    j--;
                }
            }

            if (range.Count > 0)
            {
                range.Sort((GRIDXY x, GRIDXY y) =>
                {
                    L2Tiled l2Tiled = this.m_battle_logic.m_l2bmap.GetL2Tile(x);
                    L2Tiled l2Tiled2 = this.m_battle_logic.m_l2bmap.GetL2Tile(y);
                    if (l2Tiled.m_risk > l2Tiled2.m_risk)
                    {
                        return 1;
                    }
                    if (l2Tiled.m_risk < l2Tiled2.m_risk)
                    {
                        return -1;
                    }
                    return 0;
                });
                return range[0].Clone();
            }
        }
        return null;
    }

    /// <summary>
    /// A tile counts as reachable when it is the army's own tile or FindWay finds a non-empty path
    /// to it using the movement rules of the army's current formation type.
    /// </summary>
    private bool CheckGridxyReachable(l2_ui_army army, GRIDXY xy)
    {
        if (xy.Equals(army.GridXY))
        {
            return true;
        }
        ZhenxingInfo zx = Datacenter.Instance.GetZhenxingInfo(army.Zhenxing);
        ZhenxingTypeDetail ztd = Datacenter.Instance.GetZhenxingTypeDetail(zx.m_type);
        var way = this.m_battle_logic.m_l2bmap.FindWay(army.GridXY, xy, ztd);
        if (way == null || way.Count == 0)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns the closest living army of the other group by Manhattan distance, with ties keeping
    /// the earlier one. With attackable, it must also have a reachable attack position and must not
    /// be a TENGJIA target for an archer lacking HUOJIAN.
    /// </summary>
    private l2_ui_army GetNearestEnemy(l2_ui_army source, bool attackable = true)
    {
        List<l2_ui_army> source_armylist = this.m_battle_logic.m_army_groupb;
        if (!source.isAttacker)
        {
            source_armylist = this.m_battle_logic.m_army_groupa;
        }

        l2_ui_army nearlyarmy = null;
        int nearlydist = 9999;
        GRIDXY best_attack_pos = null;
        bool bCheckEvasion = false;
        foreach (l2_ui_army current in source_armylist)
        {
            if (!current.Dead)
            {
                int curdist = this.Distance(source.GridXY, current.GridXY);
                
                if (attackable)
                {
                    // For archers, GetBestAttackPos reads the gongshi and huoshi lists left by the
                    // last GetMenuV2 call, so the result depends on that menu.
                    best_attack_pos = this.GetBestAttackPos(source, current, 0);
                    if (current.isSkill(SKILL.TENGJIA) && !source.isSkill(SKILL.HUOJIAN) && source.m_attacktype == AI_ATTACK_TYPE.ARCHER)
                    {
                        bCheckEvasion = false;
                    }
                    else
                    {
                        bCheckEvasion = true;
                    }
                }
                
                if (nearlyarmy == null || curdist < nearlydist)
                {
                    // Without attackable, every living enemy qualifies.
                    if (!attackable || (best_attack_pos != null && bCheckEvasion))
                    {
                        nearlyarmy = current;
                        nearlydist = curdist;
                    }
                }
            }
        }
        return nearlyarmy;
    }
    /// <summary>
    /// Sets sourcearmy.Dir from the direction to destarmy. The angle to the right axis (0 to 180)
    /// is mirrored to 360 minus the angle when dest's grid y is smaller. The bands are 45 to 135
    /// UP, 135 to 215 LEFT, above 215 to below 305 DOWN, and RIGHT otherwise.
    /// </summary>
    private void DirToDestArmy(l2_ui_army sourcearmy, l2_ui_army destarmy)
    {
        Vector2 from = sourcearmy.transform.InverseTransformPoint(destarmy.transform.position);
        float angle = Vector2.Angle(from, Vector2.right);
        // Vector2.Angle has no sign, so the grid y comparison picks the half-plane. Example: 90
        // degrees with a smaller dest y becomes 270, which gives DOWN.
        if (destarmy.GridXY.y < sourcearmy.GridXY.y)
        {
            angle = 360f - angle;
        }
        if (angle >= 45.0f && angle <= 135.0f)
        {
            sourcearmy.Dir = DIR.UP;
        }
        else if (angle >= 135.0f && angle <= 215.0f)
        {
            sourcearmy.Dir = DIR.LEFT;
        }
        else if (angle > 215.0f && angle < 305.0f)
        {
            sourcearmy.Dir = DIR.DOWN;
        }
        else
        {
            sourcearmy.Dir = DIR.RIGHT;
        }
    }
    /// <summary>
    /// Chooses among the hero's available formations. On CHENG or GUAN it takes the highest
    /// Gonggong for the army's Group, excluding SHUIZHEN; elsewhere it takes the highest
    /// m_attack_value for the terrain. It then sets the attack type and switches formation, which
    /// costs the turn without BUZHEN.
    /// </summary>
    private void ChangeZhenxingForDefend(l2_ui_army army)
    {
        ZHENXING defendzx = ZHENXING.NONE;
        ZhenxingInfo strong_zi = null;
        int strong_attackv = 0;
        army.m_dataarmy.m_hero.GetZhenxingAvalied(delegate (ZHENXING zx)
        {
            ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(zx);
            L2Terrian terrian = this.m_battle_logic.m_l2bmap.GetTerrian(army.GridXY);
            int attackv = 0;
            // Terrain is read inside the callback, and it is the same for every candidate.
            if (terrian == L2Terrian.CHENG || terrian == L2Terrian.GUAN)
            {
                if (strong_zi == null || zi.Gonggong(army.Group) > strong_zi.Gonggong(army.Group))
                {
                    if(zx != ZHENXING.SHUIZHEN)
                    {
                        defendzx = zx;
                        strong_zi = zi;
                    }
                }
            }
            else
            {
                // m_attack_value is indexed by the terrain enum value. strong_zi is only set in
                // the CHENG/GUAN branch above.
                attackv = zi.m_ztd.m_attack_value[(int)terrian];
                if (defendzx == ZHENXING.NONE || strong_attackv < attackv)
                {
                    defendzx = zx;
                    strong_attackv = attackv;
                }
            }
        });
        // Under 2000 Shibing the army is an archer. Otherwise it is foot only if Gongji exceeds
        // Gonggong by more than 2: 9 against 6 gives FOOT, 8 against 6 gives ARCHER.
        if (army.Shibing < 2000)
        {
            army.m_attacktype = AI_ATTACK_TYPE.ARCHER;
        }
        else if (strong_zi.Gongji(army.Group) > strong_zi.Gonggong(army.Group) + 2)
        {
            army.m_attacktype = AI_ATTACK_TYPE.FOOT;
        }
        else
        {
            army.m_attacktype = AI_ATTACK_TYPE.ARCHER;
        }
        // Switching formation without BUZHEN sets Acted, which ends the army's turn.
        if (army.Zhenxing != defendzx)
        {
            army.Zhenxing = defendzx;
            if (!army.isSkill(SKILL.BUZHEN))
            {
                army.Acted = true;
            }
        }
    }
    private void ChangeZhenxingForMove(l2_ui_army army)
    {

    }
    /// <summary>
    /// Compares an attack-oriented formation pick with a second pick. Choosing the first makes the
    /// army FOOT; choosing the second makes it ARCHER. Switching costs the turn unless the army has
    /// BUZHEN.
    /// </summary>
    private void ChangeBestZhenxingForAttack(l2_ui_army army)
    {
        ZHENXING strong_zx_gongji = ZHENXING.NONE;
        ZHENXING strong_zx_gonggong = ZHENXING.NONE;
        ZhenxingInfo strong_zi_gongji = null;
        ZhenxingInfo strong_zi_gonggong = null;

        // On SHUI terrain with SHUIZHEN available, both picks are SHUIZHEN, so only the attack
        // type depends on its values.
        if (this.m_battle_logic.m_l2bmap.GetTerrian(army.GridXY) == L2Terrian.SHUI 
            && army.m_dataarmy.m_hero.CheckZhenxingAvalid(ZHENXING.SHUIZHEN))
        {
            strong_zx_gongji = ZHENXING.SHUIZHEN;
            strong_zx_gonggong = ZHENXING.SHUIZHEN;
            var zx = Datacenter.Instance.GetZhenxingInfo(ZHENXING.SHUIZHEN);
            strong_zi_gongji = zx;
            strong_zi_gonggong = zx;

        }
        else
        {
            army.m_dataarmy.m_hero.GetZhenxingAvalied(delegate (ZHENXING zx)
            {
                ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(zx);
                // First pick: the formation with the highest Gongji for the army's Group.
                if (strong_zx_gongji == ZHENXING.NONE || strong_zi_gongji.Gongji(army.Group) < zi.Gongji(army.Group))
                {
                    strong_zx_gongji = zx;
                    strong_zi_gongji = zi;
                }

                // Second pick: replaced whenever a candidate's Gonggong exceeds the current second
                // pick's Gongji.
                if (strong_zx_gonggong == ZHENXING.NONE || strong_zi_gonggong.Gongji(army.Group) < zi.Gonggong(army.Group))
                {
                    strong_zx_gonggong = zx;
                    strong_zi_gonggong = zi;
                }
            });
        }
        ZHENXING zx_sel;
        // Ties go to FOOT: Gongji 8 against Gonggong 8 selects the first pick and FOOT.
        if (strong_zi_gongji.Gongji(army.Group) >= strong_zi_gonggong.Gonggong(army.Group))
        {
            zx_sel = strong_zx_gongji;
            army.m_attacktype = AI_ATTACK_TYPE.FOOT;
        }
        else
        {
            zx_sel = strong_zx_gonggong;
            army.m_attacktype = AI_ATTACK_TYPE.ARCHER;
        }

        // Switching formation without BUZHEN sets Acted, which ends the army's turn.
        if (army.Zhenxing != zx_sel)
        {
            army.Zhenxing = zx_sel;
            if (!army.isSkill(SKILL.BUZHEN))
            {
                army.Acted = true;
            }
        }
    }
    /// <summary>
    /// Picks a formation by the army's current mode and switches to it, costing the turn without
    /// BUZHEN. Called from AIRetrie after m_attacktype is forced to ARCHER, so the FOOT branch is
    /// not taken there.
    /// </summary>
    private void AIChangeBestZhenxing(l2_ui_army army)
    {
        ZHENXING strong_zx = ZHENXING.NONE;
        ZhenxingInfo strong_zi = null;
        army.m_dataarmy.m_hero.GetZhenxingAvalied(delegate (ZHENXING zx)
        {
            ZhenxingInfo zi = Datacenter.Instance.GetZhenxingInfo(zx);
            // The ARCHER branch and the AI_Defend branch use the same comparison: a candidate
            // replaces the pick when its Gonggong exceeds the pick's Gongji.
            if (!army.AI_Defend)
            {
                if (army.m_attacktype == AI_ATTACK_TYPE.FOOT)
                {
                    if (strong_zx == ZHENXING.NONE || strong_zi.Gongji(army.Group) < zi.Gongji(army.Group))
                    {
                        strong_zx = zx;
                        strong_zi = zi;
                    }
                }
                else if (army.m_attacktype == AI_ATTACK_TYPE.ARCHER)
                {
                    if (strong_zx == ZHENXING.NONE || strong_zi.Gongji(army.Group) < zi.Gonggong(army.Group))
                    {
                        strong_zx = zx;
                        strong_zi = zi;
                    }
                }
            }
            else
            {
                if (strong_zx == ZHENXING.NONE || strong_zi.Gongji(army.Group) < zi.Gonggong(army.Group))
                {
                    strong_zx = zx;
                    strong_zi = zi;
                }
            }
        });
        // Switching formation without BUZHEN sets Acted, which ends the army's turn.
        if (army.Zhenxing != strong_zx)
        {
            army.Zhenxing = strong_zx;
            if (!army.isSkill(SKILL.BUZHEN))
            {
                army.Acted = true;
            }
        }
    }
    /// <summary>
    /// Retreat routine. The army becomes an archer and changes formation. Unless it is on CHENG,
    /// GUAN or the attacker base, it moves to the nearest empty reachable city or near it. It then
    /// tries a skill or an attack. Acted is set on every path that completes.
    /// </summary>
    private IEnumerator AIRetrie(l2_ui_army army)
    {
        // Yields one frame before acting.
        yield return 1;
        army.m_attacktype = AI_ATTACK_TYPE.ARCHER;
        this.AIChangeBestZhenxing(army);
        if (army.Acted)
        {
            yield break;
        }
        else
        {
            GRIDXY target = null;
            L2Terrian terrian = this.m_battle_logic.m_l2bmap.GetTerrian(army.GridXY);
            // An army already on CHENG, GUAN or the attacker base does not move and only attacks.
            if (terrian != L2Terrian.CHENG && terrian != L2Terrian.GUAN && !l2_helper.OnAttackerBase(army))
            {
                target = GetNearestCity(army, AI_CITY_FILTER.EMPTY);
            }

            if (target != null)
            {
                GRIDXY act_dest = null;
                // GetNearestCity was asked for reachable cities, so the fallback to a free tile
                // around the city applies only if the path check disagrees.
                if (CheckGridxyReachable(army, target))
                {
                    act_dest = target;
                }
                else
                {
                    act_dest = AIGetFreeGridAround(army, target, true);
                }

                if (act_dest != null)
                {
                    // A move that does not set Acted still allows a skill and then an attack. A
                    // move that sets Acted allows an in-place attack only with QISHE.
                    yield return StartCoroutine(this.m_battle_logic.DoAIMoveInternal(army, act_dest));
                    
                    if (!army.Hunluan)
                    {
                        if (!army.Acted)
                        {
                            yield return StartCoroutine((this.DoSkill(army)));
                            if (army.Acted)
                            {
                                yield return new WaitForSeconds(1);
                                yield break;
                            }
                            else
                            {
                                yield return StartCoroutine((this.AttackWeakestArmy(army)));
                            }
                        }
                        else if (army.Acted && army.isSkill(SKILL.QISHE))
                        {
                            yield return StartCoroutine(this.AttackWeakestArmy(army, false));
                        }
                    }
                }
                else
                {
                    // No usable tile near the city was found, so the army attacks from where it
                    // stands.
                    yield return StartCoroutine(this.AttackWeakestArmy(army));
                }
            }
            else
            {
                yield return StartCoroutine(this.AttackWeakestArmy(army));
            }
            // Marks the turn spent on every path through the move branch, whether or not an attack
            // happened.
            army.Acted = true;
            yield break;
        }
    }

    /// <summary>
    /// destdamage is the damage source would deal to dest from source_pos. sourcedamage is the
    /// counter damage dest would deal back, and is 0 when the hit would leave dest with no
    /// soldiers, e.g. 1200 damage against 1000 Shibing.
    /// </summary>
    private void PreCalcNormalDamage(l2_ui_army source, l2_ui_army dest, GRIDXY source_pos, out int sourcedamage, out int destdamage)
    {
        destdamage = l2_helper.CalcDamage(source, source_pos, dest, dest.GridXY, 0);
        sourcedamage = 0;
        if (dest.Shibing > destdamage)
        {
            sourcedamage = l2_helper.CalcDamage(dest, dest.GridXY, source, source_pos, 0);
        }
    }
    #endregion
}
