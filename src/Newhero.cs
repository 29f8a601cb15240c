/*
 * Lets the player create a new custom hero or pick an existing one to edit, and hands that hero to
 * the hero editor coroutine; cancel returns to the start scene. Editing loops: it shows the
 * custom-hero list, waits for yes or no, opens the editor on the chosen hero and then shows the
 * list again, until no is pressed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Newhero : MonoBehaviour
{

    public Button m_btn_newhero, m_btn_edithero, m_btn_cancel;

    public ui_heroeditor m_ui_heroeditor;
    public ui_listv2 m_uilist;

    void Awake()
    {
        Application.targetFrameRate = 30;

        m_ui_heroeditor.Close();

        m_btn_newhero.onClick.AddListener(() =>
        {
            StartCoroutine(NewHero());
        });

        m_btn_edithero.onClick.AddListener(() =>
        {
            StartCoroutine(EditHero());
        });

        m_btn_cancel.onClick.AddListener(() =>
        {
            Misc.LoadScene("startscene", SceneTransStyle.FADE);
           
        });
        
    }
    /// <summary>
    /// Builds a hero with a fresh id from the data center; the face id is 0 to 499, because the
    /// upper bound of the integer Random.Range is exclusive.
    /// </summary>
    DataHero GetNewHero()
    {
        int heroid = Datacenter.Instance.GenNewHeroID();
        DataHero hero = new DataHero()
        {
            m_id = heroid,
            m_name_t = "NEW",
            m_state = HEROSTATE.DAIMING,
            m_faceid = UnityEngine.Random.Range(0, 500)
        };
        
        return hero;
    }
    IEnumerator NewHero()
    {
        yield return StartCoroutine(m_ui_heroeditor.Open(GetNewHero()));
        
    }
    IEnumerator EditHero()
    {
        List<DataHero> heroes_key_list = new List<DataHero>();
        while (true)
        {
            // The list is rebuilt on every pass so that changes made in the editor appear. The
            // list control is built from this same list, so LastClicked indexes straight into it.
            heroes_key_list.Clear();
            foreach(DataHero hero in Datacenter.Instance.m_custom_dataheros.Values)
            {
                heroes_key_list.Add(hero);
            }
            listv2_celllist newhero_list = listv2_celllist.FromEditHerolist(heroes_key_list);
            m_uilist.Show(newhero_list, 1, 1, false);

            while (!m_uilist.YesClicked && !m_uilist.NoClicked)
            {
                // Returning 1 from the coroutine waits one frame before polling the dialog buttons
                // again.
                yield return 1;
            }

            if (m_uilist.YesClicked)
            {
                yield return StartCoroutine(m_ui_heroeditor.Open(heroes_key_list[m_uilist.LastClicked]));
            }

            if (m_uilist.NoClicked)
            {
                yield break;
            }

            yield return 1;
        }
       
    }

}
