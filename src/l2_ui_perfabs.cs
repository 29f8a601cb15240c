/*
 * Holds army sprite arrays assigned in the inspector and exposes them through a static Instance
 * that Awake sets.
 */
using UnityEngine;

public class l2_ui_perfabs:MonoBehaviour
{
    static l2_ui_perfabs m_instance;

    public Sprite[] m_army_blue1_array;
    public Sprite[] m_army_blue2_array;
    public Sprite[] m_army_red1_array;
    public Sprite[] m_army_red2_array;

    public Sprite[] m_army_moved_array;

    public static l2_ui_perfabs Instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        m_instance = this;
    }
}
