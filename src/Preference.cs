/*
 * Static audio and tips settings kept in PlayerPrefs. Retrieve loads them, with each volume
 * defaulting to 0.8 and tips to enabled. The volume setters clamp to 0–1 and pass the value to
 * SoundManager, so Retrieve needs SoundManager.instance to exist. Save writes the current values
 * back.
 */
using UnityEngine;

public class Preference : MonoBehaviour
{
    const string KEY_BGM_VOLUME = "bgm_volume";
    const string KEY_EFF_VOLUME = "eff_volume";
    const string KEY_GAMETIPS_VOLUME = "tips_enable";
    static float m_bgm_volume = 1f;
    static float m_eff_volume = 1f;
    static int m_gametips_enable = 1;

    public static void Retrieve()
    {
        BGM_volume = PlayerPrefs.GetFloat(KEY_BGM_VOLUME, 0.8f);
        EFF_volume = PlayerPrefs.GetFloat(KEY_EFF_VOLUME, 0.8f);
        GameTipsEnable = PlayerPrefs.GetInt(KEY_GAMETIPS_VOLUME, 1) == 1 ? true : false;
    }

    public static void Save()
    {
        PlayerPrefs.SetFloat(KEY_BGM_VOLUME, m_bgm_volume);
        PlayerPrefs.SetFloat(KEY_EFF_VOLUME, m_eff_volume);
        PlayerPrefs.SetInt(KEY_GAMETIPS_VOLUME, m_gametips_enable);
    }

    public static float BGM_volume
    {
        get
        {
            return m_bgm_volume;
        }
        set
        {
            // Because of the clamp, 1.5 is stored as 1 and -0.2 as 0.
            m_bgm_volume = Mathf.Clamp(value, 0f, 1f);
            SoundManager.instance.MaxBGM = m_bgm_volume;
        }
    }

    public static float EFF_volume
    {
        get
        {
            return m_eff_volume;
        }
        set
        {
            m_eff_volume = Mathf.Clamp(value, 0, 1);
            SoundManager.instance.MaxEFF = m_eff_volume;
        }
    }

    public static bool GameTipsEnable
    {
        get
        {
            return m_gametips_enable == 1;
        }
        set
        {
            // Stored as 1 or 0 so that Save can write it with SetInt.
            m_gametips_enable = value ? 1 : 0;
        }
    }
}
