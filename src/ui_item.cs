/*
 * Fills an item detail panel from Datacenter and hides it after a delay; a repeated Show cancels
 * the pending Close so the timer restarts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_item : MonoBehaviour {
    public Image m_image;
    public Text m_name;
    public Text m_owner;
    public Text m_attr;
    public Text m_addon;

    public void Show(ITEM item, float delay = 10f)
    {
        gameObject.SetActive(true);
        DataItem d = Datacenter.Instance.GetDataItem(item);
        // The sprite index is the item value minus one, so Items[0] belongs to item value 1.
        m_image.sprite = Refs.Instance.Items[(int)item - 1];
        m_name.text = d.Name;
        // -1 means no owner, shown as a dash.
        if (d.cur_heroid != -1)
        {
            DataHero h = Datacenter.Instance.GetDataHero(d.cur_heroid);
            m_owner.text = h.m_name_t;
        }           
        else
            m_owner.text = "-";
        m_attr.text = d.Attribute;
        m_addon.text = d.AddOn;
        if (IsInvoking())
        {
            CancelInvoke();
        }
        Invoke("Close", delay);
    }

    public void Close()
    {
        if (IsInvoking())
        {
            CancelInvoke();
        }
        gameObject.SetActive(false);
    }
}
