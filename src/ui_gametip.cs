/*
 * Slides a single tip banner in, holds it, and slides it out. The static ShowATip picks a random
 * tip for a scene from Datacenter when tips are enabled. The last instance to run Awake becomes
 * Instance. While an animation runs, m_playing makes new requests be dropped rather than queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_gametip : MonoBehaviour {
    private static ui_gametip m_inst = null;
    public Text m_content;
    Vector2 tmppos;
    bool m_playing = false;

    public static ui_gametip Instance
    {
        get
        {
            return m_inst;
        }
    }

	void Awake () {
        m_inst = this;
	}

    public void Show(string txt,float stay_time = 2f)
    {
        if (string.IsNullOrEmpty(txt))
        {
            return;
        }
        if (m_playing)
        {
            return;
        }
        m_content.text = txt;
        StartCoroutine(ShowAnimation(stay_time));
    }

    IEnumerator ShowAnimation(float stay_time)
    {
        m_playing = true;
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0,-32);
        while (rt.anchoredPosition.y < 0)
        {
            // Moves up 128 units per second, clamped at 0, so the 32-unit slide takes about a
            // quarter second; at 60 frames per second that is roughly 15 frames.
            tmppos.Set(rt.anchoredPosition.x, Mathf.Clamp(rt.anchoredPosition.y + (Time.deltaTime * 128f), -32, 0));
            rt.anchoredPosition = tmppos;
            yield return 1;
        }
        yield return new WaitForSeconds(stay_time);
        while (rt.anchoredPosition.y > -32)
        {
            tmppos.Set(rt.anchoredPosition.x, Mathf.Clamp(rt.anchoredPosition.y - (Time.deltaTime * 128f), -32, 0));
            rt.anchoredPosition = tmppos;
            yield return 1;
        }
        m_playing = false;
    }

    public static void ShowATip(TIP_SCENE scene)
    {
        if (!Preference.GameTipsEnable)
        {
            return;
        }
        string strscene = string.Empty;
        // Scene values other than the three listed leave the key empty, so nothing is shown.
        if (scene == TIP_SCENE.L1)
        {
            strscene = "l1";
        }
        else if (scene == TIP_SCENE.L2)
        {
            strscene = "l2";
        }
        else if (scene == TIP_SCENE.PK)
        {
            strscene = "pk";
        }
        if (Instance != null && strscene != string.Empty)
        {
            string content = Datacenter.Instance.GetARandomGametips(strscene);
            if (!string.IsNullOrEmpty(content))
            {
                // Tips from this path stay three seconds instead of the default two.
                Instance.Show(content, 3f);
            }
        }
    }
}
