/*
 * Drives one city marker on a map. Init loads a prefab under this object and finds its flag image
 * and its name and soldier labels by child name, and the setters then fill those widgets. SetFlash
 * pulses the flag's scale and SetShake bobs its position, each through a coroutine. Both start and
 * stop by calling StopAllCoroutines, so switching either one on or off also halts the other's
 * loop. Init must run before any setter or effect, since they use the references it finds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class l1_ui_city : MonoBehaviour
{
    private Image m_flag;
    private Text m_mastername;
    private Text m_shibing;

    private bool m_anim;
    private bool m_shake;

    /// <summary>
    /// This default is replaced in Init by the flag's position in the prefab, which SetShake
    /// restores.
    /// </summary>
    private Vector2 m_flag_org_pos = new Vector2(-4, 4);
    private Vector3 m_scale = new Vector3(1, 1, 1);
    private Vector2 m_tmp_pos = new Vector2(0, 0);


    private void Awake()
    {

    }

    public void Init()
    {
        GameObject go = PerfabManager.Load("perfabs/l1/l1_city");

        Image[] iu = go.GetComponentsInChildren<Image>();
        foreach (Image i in iu)
        {
            if (i.name == "Image_flag")
            {
                m_flag = i;
            }
        }
        // The prefab must contain an Image named Image_flag, since m_flag is read here without a
        // null check.
        m_flag_org_pos = m_flag.transform.localPosition;

        Text[] tu = go.GetComponentsInChildren<Text>();
        foreach (Text t in tu)
        {
            if (t.name == "Text_shibing")
            {
                m_shibing = t;
            }
            else if (t.name == "Text_mastername")
            {
                m_mastername = t;
            }
            else if (t.name == "Text_cityname")
            {

            }
        }

        // Attaches with worldPositionStays false, then resets scale and position so the prefab
        // sits at this object's origin at unit size.
        go.transform.SetParent(transform, false);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
    }

    public Color32 CityColor
    { set { m_flag.color = value; } }

    public string Mastername
    { 
        set 
        { 
            m_mastername.text = value;
            // An empty name hides both the name and the soldier count; any other value shows them
            // again.
            if (value == string.Empty)
            {
                m_mastername.gameObject.SetActive(false);
                m_shibing.gameObject.SetActive(false);
            }
            else
            {
                m_mastername.gameObject.SetActive(true);
                m_shibing.gameObject.SetActive(true);
            }
        }
    }

    public string Cityname
    { set { } }

    public int Shibing
    { set { m_shibing.text = value.ToString(); } }


    public void SetFlash(bool b)
    {
        m_anim = b;
        if (b)
        {
            m_flag.transform.localScale = Vector3.one;
            StopAllCoroutines();
            StartCoroutine(FlashCoroute());
        }
        else
        {
            StopAllCoroutines();
            m_flag.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Scale grows by one unit per second up to 1.5, then shrinks back to 1, so one full pulse
    /// takes about one second, with one step per frame. When m_anim turns false the loop ends and
    /// the flag returns to unit scale.
    /// </summary>
    private IEnumerator FlashCoroute()
    {
        bool up = true;
        while (m_anim)
        {
            if (up)
            {
                m_scale.x += Time.deltaTime * 1;
                m_scale.y += Time.deltaTime * 1;
                if (m_scale.x >= 1.5f)
                {
                    m_scale.x = 1.5f;
                    m_scale.y = 1.5f;
                    up = false;
                }
            }
            else
            {
                m_scale.x -= Time.deltaTime * 1;
                m_scale.y -= Time.deltaTime * 1;
                if (m_scale.x <= 1f)
                {
                    m_scale.x = 1;
                    m_scale.y = 1;
                    up = true;
                }
            }
            m_flag.transform.localScale = m_scale;
            yield return 1;
        }
        m_flag.transform.localScale = Vector3.one;
    }

    public void SetShake(bool b)
    {
        m_shake = b;
        if (b)
        {
            m_flag.transform.localPosition = m_flag_org_pos;
            StopAllCoroutines();
            StartCoroutine(ShakeCoroute());
        }
        else
        {
            StopAllCoroutines();
            m_flag.transform.localPosition = m_flag_org_pos;
        }
    }
    /// <summary>
    /// Moves the flag's y between 4 and 8 at 5 units per second, starting from its current
    /// position, so one rise or fall takes about 0.8 seconds while x stays as it was.
    /// </summary>
    private IEnumerator ShakeCoroute()
    {
        bool up = true;
        m_tmp_pos = m_flag.transform.localPosition;
        while (m_shake)
        {
            if (up)
            {
                m_tmp_pos.y += Time.deltaTime*5;
                if (m_tmp_pos.y >= 8)
                {
                    m_tmp_pos.y = 8;
                    up = false;
                }
            }
            else
            {
                m_tmp_pos.y -= Time.deltaTime * 5;
                if (m_tmp_pos.y <= 4)
                {
                    m_tmp_pos.y = 4;
                    up = true;
                }
            }
            m_flag.transform.localPosition = m_tmp_pos;
            yield return 1;
        }
    }
}
