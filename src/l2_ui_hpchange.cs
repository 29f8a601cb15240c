/*
 * Pops up a coloured number over an army. For HP changes, the number rises, drops back, waits
 * m_disapDelay seconds and disappears, chained through iTween oncomplete callbacks and Invoke. The
 * army's soldier display is hidden while the number is up and shown again at the end, and
 * Completed then becomes true. For SHIQI changes, only the colour is set, so Completed stays
 * false.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class l2_ui_hpchange : MonoBehaviour
{
    Text m_text;

    l2_ui_army m_army;

    public bool Completed = false;
    Vector3 m_orgpos;

    public float m_jumpoffset = 16;
    public float m_jumpspeed = 50;
    public float m_disapDelay = 2;

    public void Show(l2_ui_army army, int dlt, HC_TYPE type = HC_TYPE.HP)
    {
        this.gameObject.SetActive(true);

        this.transform.localScale = Vector3.one;
        // Starts at the army's world position, which ReachTop and ReachBottom move from.
        this.transform.position = army.transform.position;
        m_army = army;
        ShowAnim(dlt, type);
    }
    void Awake()
    {
        m_text = GetComponent<Text>();
    }

    void ShowAnim(int dlt, HC_TYPE type)
    {
        Completed = false;


        if (type == HC_TYPE.HP)
        {
            // A change of zero counts as a loss and is shown in red.
            if (dlt > 0)
            {
                m_text.color = new Color32(0, 255, 0, 255);
            }
            else
            {
                m_text.color = new Color32(255, 0, 0, 255);
            }
            // The value is divided by 100 with integer division, which truncates toward zero. For
            // example, -250 shows "-2" and 50 shows "0".
            m_text.text = (dlt / 100).ToString();

            m_army.EnableShibing(false);

            Dictionary<object, object> args = new Dictionary<object, object>();
            args.Add("y", m_jumpoffset);
            args.Add("speed", m_jumpspeed);
            args.Add("oncompletetarget", this.gameObject);
            args.Add("oncomplete", "ReachTop");
            // Moves up by m_jumpoffset at m_jumpspeed, then calls ReachTop by name.
            iTween.MoveBy(this.gameObject, args);
        }
        else if (type == HC_TYPE.SHIQI)
        {
            if (dlt > 0)
            {
                m_text.color = new Color32(0, 255, 0, 255);
            }
            else
            {
                m_text.color = new Color32(255, 0, 0, 255);
            }
        }
    }

    void ReachTop()
    {
        Dictionary<object, object> args = new Dictionary<object, object>();
        args.Add("y", -m_jumpoffset);
        args.Add("speed", m_jumpspeed);
        args.Add("oncompletetarget", this.gameObject);
        args.Add("oncomplete", "ReachBottom");
        // Moving down by the same offset brings the text back to where it started.
        iTween.MoveBy(this.gameObject, args);
    }

    void ReachBottom()
    {
        // The number stays visible for m_disapDelay seconds before OnCompleted hides it.
        this.Invoke("OnCompleted", m_disapDelay);
    }

    void OnCompleted()
    {
        m_army.EnableShibing(true);
        this.gameObject.SetActive(false);
        Completed = true;
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }
}
