/*
 * Holds references to eight Text fields, a ui_headimg and a flag Image; it defines no behaviour of
 * its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ui_groupinfo : MonoBehaviour {

    public Text m_groupname;
    public Text m_mingsheng;
    public Text m_chanmou;
    public Text m_jin;
    public Text m_mi;
    public Text m_shibing;
    public Text m_heronum;
    public Text m_citynum;
    public ui_headimg m_head;
    public Image m_flag;
}
