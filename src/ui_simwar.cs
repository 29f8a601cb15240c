/*
 * Plays out a battle as a coroutine, updating a title, two names and two soldier bars as it goes.
 * The day counter m_remaintime starts at 30 minus the later of the two sides' first arrival days
 * and counts down. Each pass adds newly arrived armies to the field. Every living m_groupb army
 * then strikes a random living m_groupa army, and every living m_groupa army then strikes a random
 * living m_groupb army; a struck army counters if it survives. m_win becomes true when m_groupb
 * has no living army, and false when m_groupa has none or the days run out. The panel then closes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;


public class ui_simwar : MonoBehaviour {

    public Text m_title;
    public Text m_attacker_name;
    public Text m_defender_name;
    public Text m_attacker_shibing;
    public Text m_defender_shibing;
    public Slider m_slider_attacker;
    public Slider m_slider_defender;

    public Text m_info;

    /// <summary>
    /// The bars only get their minimum and whole-number mode here; SimWar sets the maxima for each
    /// battle.
    /// </summary>
    private void Awake()
    {
        m_slider_attacker.minValue = 0;
        m_slider_attacker.wholeNumbers = true;
        m_slider_defender.minValue = 0;
        m_slider_defender.wholeNumbers = true;
    }

    private bool GroupLose(List<DataArmy> list)
    {
        foreach (DataArmy a in list)
        {
            if (!a.m_dead)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Damage is (WU + Zhi) * 10 scaled by m_shiqi percent, then by a factor from 1.0 at the
    /// target's m_xunlian 0 down to 0.5 at m_xunlian 100, then by coe. Example: WU 80, Zhi 60 and
    /// m_shiqi 50 give 700; against m_xunlian 0 with coe 0.7 that is 490, and a target with 300
    /// soldiers loses 300. Between 30% and 80% of the loss is added to the target's m_shangbing.
    /// </summary>
    private void DoAttack(DataArmy source, DataArmy dest, float coe)
    {
        float attack = (source.m_hero.WU + source.m_hero.Zhi) * 10 * (float)source.m_hero.m_shiqi / 100;

        float calc_attack = attack * (0.5f + (0.5f * (1 - dest.m_hero.m_xunlian / 100)));
        calc_attack *= coe;


        // Clamping to the target's soldiers keeps m_shibing from going below zero, which is what
        // lets the callers test for exactly 0.
        calc_attack = Mathf.Clamp((int)calc_attack, 0, dest.m_hero.m_shibing);
        int iattack = (int)calc_attack;
        int shangbing = (int)(UnityEngine.Random.Range(0.3f, 0.8f) * iattack);
        dest.m_shangbing += shangbing;
        dest.m_hero.m_shibing -= iattack;
    }

    /// <summary>
    /// Earliest arrival day in the list, capped at 30; an empty list also gives 30.
    /// </summary>
    private int FindFirstInDays2War(List<DataArmy> armylist)
    {
        int min = 30;
        foreach (DataArmy a in armylist)
        {
            if (a.m_daystowar < min)
            {
                min = a.m_daystowar;
            }
        }
        return min;
    }

    public IEnumerator SimWar(DataBattle battle)
    {
        yield return 1;
        gameObject.SetActive(true);

        int daya = FindFirstInDays2War(battle.m_groupa);
        int dayb = FindFirstInDays2War(battle.m_groupb);
        // The battle starts once both sides have an army present. If m_groupa first arrives on day
        // 3 and m_groupb on day 0, the count starts at 30 - 3 = 27.
        battle.m_remaintime = 30 - Mathf.Max(daya, dayb);

        // These totals are taken once and stay the denominators and slider maxima for the whole
        // battle; the later counts pass a different third flag.
        int attacker_total_shibing = battle.GetShibing(true, true, true, true);
        int defender_total_shibing = battle.GetShibing(false, true, true, true);
        int attacker_cur_shibing = attacker_total_shibing;
        int defender_cur_shibing = defender_total_shibing;

        m_title.text = string.Format("{0}之戰(第{1}日)", battle.m_defend_city.m_name, battle.m_remaintime);
        // Names come from the first army of each group, so both groups need at least one army.
        m_attacker_name.text = battle.m_groupa[0].m_hero.m_datagroup.Master.ToColorStr(true);
        m_defender_name.text = battle.m_groupb[0].m_hero.m_datagroup.Master.ToColorStr(true);

        m_attacker_shibing.text = string.Format("{0}/{1}", attacker_total_shibing, attacker_total_shibing);
        m_defender_shibing.text = string.Format("{0}/{1}", defender_total_shibing, defender_total_shibing);

        m_slider_attacker.maxValue = attacker_total_shibing;
        m_slider_attacker.value = attacker_cur_shibing;
        m_slider_defender.maxValue = defender_total_shibing;
        m_slider_defender.value = defender_cur_shibing;

        m_info.text = string.Empty;

        // The field lists only grow, and armies stay in them after death; each day's living lists
        // below are rebuilt from them.
        List<DataArmy> attacker_onfield = new List<DataArmy>();
        List<DataArmy> defender_onfield = new List<DataArmy>();

        bool finished = false;
        while (battle.m_remaintime > 0)
        {
            m_title.text = string.Format("{0}之戰(第{1}日)", battle.m_defend_city.m_name, battle.m_remaintime);
            foreach (DataArmy darmy in battle.m_groupa)
            {
                // An army joins once its arrival day has been reached (those already there on the
                // first pass), even when a 2-day step skips over that exact day.
                if (darmy.m_daystowar <= 30 - battle.m_remaintime)
                {
                    if (!attacker_onfield.Contains(darmy))
                    {
                        attacker_onfield.Add(darmy);
                    }
                }
            }
            foreach (DataArmy darmy in battle.m_groupb)
            {
                if (darmy.m_daystowar <= 30 - battle.m_remaintime)
                {
                    if (!defender_onfield.Contains(darmy))
                    {
                        defender_onfield.Add(darmy);
                    }
                }
            }

            if (attacker_onfield.Count == 0)
            {
                Debug.Break();
            }
            if (defender_onfield.Count == 0)
            {
                Debug.Break();
            }
            attacker_cur_shibing = battle.GetShibing(true, true, false, true);
            defender_cur_shibing = battle.GetShibing(false, true, false, true);
            m_attacker_shibing.text = string.Format("{0}/{1}", attacker_cur_shibing, attacker_total_shibing);
            m_defender_shibing.text = string.Format("{0}/{1}", defender_cur_shibing, defender_total_shibing);
            m_slider_attacker.value = attacker_cur_shibing;
            m_slider_defender.value = defender_cur_shibing;

            // Fresh lists of living armies for this day. Deaths remove an army from these lists
            // only, while m_dead keeps it out on later days.
            List<DataArmy> list_a = new List<DataArmy>();
            List<DataArmy> list_b = new List<DataArmy>();
            foreach (DataArmy darmy in attacker_onfield)
            {
                if (!darmy.m_dead)
                {
                    list_a.Add(darmy);
                }
            }
            foreach (DataArmy darmy in defender_onfield)
            {
                if (!darmy.m_dead)
                {
                    list_b.Add(darmy);
                }
            }

            bool attacker_lose = false;
            bool defender_lose = false;

            if (list_b.Count == 0)
            {
                Debug.Break();
            }

            // m_groupb acts first, striking at full strength, and a surviving target counters at
            // 0.7. Each blow gives 15 experience to the striker and waits for AddExp to finish.
            // The countering army gains m_yongming credit even when its counter leaves the source
            // alive.
            for (int i = 0; i < list_b.Count; i++)
            {
                DataArmy bsource = list_b[i];
                int destidx = Random.Range(0, list_a.Count);
                Debug.Log(destidx);
                DataArmy adest = list_a[destidx];
                DoAttack(bsource, adest, 1.0f);
                yield return StartCoroutine(l1_logic.Instance.AddExp(bsource.m_hero, 15));
                if (adest.m_hero.m_shibing == 0)
                {
                    adest.m_dead = true;
                    list_a.Remove(adest);
                    // The reward is 150 + 150 * m_grow / 10, so m_grow 4 gives 210.
                    l1_logic.Instance.AddYongming(bsource.m_hero, 150 + 150 * bsource.m_hero.m_grow / 10);
                    Debug.Log("SIMWAR: a count=" + list_a.Count);
                }
                else
                {
                    DoAttack(adest, bsource, 0.7f);
                    yield return StartCoroutine(l1_logic.Instance.AddExp(adest.m_hero, 15));
                    if (bsource.m_hero.m_shibing == 0)
                    {
                        bsource.m_dead = true;
                        // RemoveAt followed by i-- keeps the loop on the next army, which has
                        // shifted into slot i.
                        list_b.RemoveAt(i);
                        i--;
                        Debug.Log("SIMWAR: b count=" + list_b.Count);
                        if (list_b.Count == 0)
                        {
                            Debug.Log(string.Empty);
                        }
                    }
                    l1_logic.Instance.AddYongming(adest.m_hero, 150 + 150 * adest.m_hero.m_grow / 10);
                }

                attacker_cur_shibing = battle.GetShibing(true, true, false, true);
                defender_cur_shibing = battle.GetShibing(false, true, false, true);
                m_attacker_shibing.text = string.Format("{0}/{1}", attacker_cur_shibing, attacker_total_shibing);
                m_defender_shibing.text = string.Format("{0}/{1}", defender_cur_shibing, defender_total_shibing);
                m_slider_attacker.value = attacker_cur_shibing;
                m_slider_defender.value = defender_cur_shibing;
                yield return new WaitForSeconds(0.1f);


                // A side with no living army ends the battle at once, even partway through a
                // round; the m_groupa check comes first.
                attacker_lose = (list_a.Count == 0);
                defender_lose = (list_b.Count == 0);
                if (attacker_lose)
                {
                    battle.m_win = false;
                    finished = true;
                    break;
                }
                if (defender_lose)
                {
                    battle.m_win = true;
                    finished = true;
                    break;
                }
            }


            if (finished)
	        {
                break;
	        }

            // m_groupa strikes at 0.7 and takes counters at full strength, so m_groupb hits harder
            // in both halves of the day.
            for (int i = 0; i < list_a.Count; i++)
            {
                DataArmy asource = list_a[i];
                int destidx = Random.Range(0, list_b.Count);
                Debug.Log(destidx);
                DataArmy bdest = list_b[destidx];
                DoAttack(asource, bdest, 0.7f);
                yield return StartCoroutine(l1_logic.Instance.AddExp(asource.m_hero, 15));
                if (bdest.m_hero.m_shibing == 0)
                {
                    bdest.m_dead = true;
                    list_b.Remove(bdest);
                    Debug.Log("SIMWAR: b count=" + list_b.Count);
                    if (list_b.Count == 0)
                    {
                        Debug.Log(string.Empty);
                    }
                    l1_logic.Instance.AddYongming(asource.m_hero, 150 + 150 * asource.m_hero.m_grow / 10);
                }
                else
                {
                    DoAttack(bdest, asource, 1.0f);
                    yield return StartCoroutine(l1_logic.Instance.AddExp(bdest.m_hero, 15));
                    if (asource.m_hero.m_shibing == 0)
                    {
                        asource.m_dead = true;
                        // Same index adjustment as in the first loop; a removal from list_b here
                        // does not shift list_a.
                        list_a.RemoveAt(i);
                        i--;
                        Debug.Log("SIMWAR: a count=" + list_a.Count);
                    }
                    l1_logic.Instance.AddYongming(bdest.m_hero, 150 + 150 * bdest.m_hero.m_grow / 10);
                }
                attacker_cur_shibing = battle.GetShibing(true, true, false, true);
                defender_cur_shibing = battle.GetShibing(false, true, false, true);
                m_attacker_shibing.text = string.Format("{0}/{1}", attacker_cur_shibing, attacker_total_shibing);
                m_defender_shibing.text = string.Format("{0}/{1}", defender_cur_shibing, defender_total_shibing);
                m_slider_attacker.value = attacker_cur_shibing;
                m_slider_defender.value = defender_cur_shibing;
                yield return new WaitForSeconds(0.1f);

                attacker_lose = (list_a.Count == 0);
                defender_lose = (list_b.Count == 0);
                if (attacker_lose)
                {
                    battle.m_win = false;
                    finished = true;
                    break;
                }
                if (defender_lose)
                {
                    battle.m_win = true;
                    finished = true;
                    break;
                }
            }

            if (finished)
	        {
                break;
	        }

            // Days drop two at a time while more than 15 remain, then one at a time. From 27 the
            // title shows 27, 25 and so on down to 17, then 15, 14 and on to 1.
            if (battle.m_remaintime > 15)
            {
                battle.m_remaintime -= 2;
            }
            else
            {
                battle.m_remaintime -= 1;
            }
            yield return 1;
        }

        // Running out of days with neither side emptied counts as m_win false.
        if (!finished)
        {
            battle.m_win = false;
        }
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
