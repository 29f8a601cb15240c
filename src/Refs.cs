/*
 * Scene singleton that exposes sprites and colours set in the inspector. Instance is null until
 * this component's Awake has run.
 */
using UnityEngine;

public class Refs : MonoBehaviour
{
    static Refs m_instance;

    public Sprite[] Mapimgs;
    public Color32 m_gold_green;

    public Color32 m_cmd_yellow;

    public Color32 C_City;
    public Color32 C_Hero;
    public Sprite[] Items;

    

    public static Refs Instance { get { return m_instance; } }

	void Awake()
    {
        m_instance = this;
    }
	
	
}
