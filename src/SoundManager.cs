/*
 * Plays background music and sound effects through two AudioSources, reached from other code via a
 * static instance that survives scene loads. Effect methods pick a clip from an array by casting
 * the enum value to an index, so each array must cover its enum's values. PlayBG runs a coroutine
 * that fades out a different playing track, then loops the new clip. When the track has a second
 * part in ui_bgm_2, it is instead played once, and Update swaps to the looping second part when it
 * stops.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour {

    /// <summary>
    /// Reassigned in every Awake, so the most recently awakened manager is the one callers reach.
    /// </summary>
    public static SoundManager instance;
    public AudioSource m_bg;
    public AudioSource m_ef;

    public AudioClip[] ui_common;
    public AudioClip[] ui_bgm;
    public AudioClip[] ui_bgm_2;

    public AudioClip[] m_battle_effects;
    public AudioClip[] m_pk_effects;
    public AudioClip[] m_sc_effects;

    private BGM m_cur_bgm;

    /// <summary>
    /// Volume ceilings; the setters below also apply them to the sources at once.
    /// </summary>
    public float m_max_bgm = 1.0f;
    public float m_max_eff = 1.0f;


    // Use this for initialization
    void Awake () 
    {
        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    public float MaxBGM
    {
        get
        {
            return m_max_bgm;
        }
        set
        {
            m_max_bgm = value;
            m_bg.volume = m_max_bgm;
        }
    }

    public float MaxEFF
    {
        get
        {
            return m_max_eff;
        }
        set
        {
            m_max_eff = value;
            m_ef.volume = m_max_eff;
        }
    }

    public void PlaySC(STRATEGY_COMMON sc)
    {
        m_ef.PlayOneShot(m_sc_effects[(int)sc]);
    }

    public void PlayEF(EFFECT effect, float delay = 0)
    {
        m_ef.PlayDelayed(delay);
        m_ef.PlayOneShot(ui_common[(int)effect]);
    }

    public void PlayPKEF(PK_EFFECT ef)
    {
        m_ef.PlayOneShot(m_pk_effects[(int)ef]);
    }

    public void SetBGMVolume(float v, float duration)
    {
        // Keeps fades under the ceiling: v = 2 with m_max_bgm = 0.8 fades to 0.8, and a negative v
        // fades to 0.
        v = Mathf.Clamp(v, 0, m_max_bgm);
        iTween.AudioTo(m_bg.gameObject, v, m_bg.pitch, duration);
    }

    
    public void PlayBG(BGM bgm)
    {
        StartCoroutine(ChangeBGMSmooth(bgm));
    }
    IEnumerator ChangeBGMSmooth(BGM bgm)
    {
        // Recorded before any wait, so Update looks up the second part of the latest request.
        m_cur_bgm = bgm;
        // A different playing clip fades to 0 over 2 seconds, with a 3-second wait before the
        // tween is stopped and the clip swapped. The same clip ends the coroutine. A stopped
        // source with another clip switches immediately.
        if (m_bg.clip != ui_bgm[(int)bgm] && m_bg.isPlaying)
        {
            iTween.AudioTo(m_bg.gameObject, 0, m_bg.pitch, 2);
            yield return new WaitForSeconds(3.0f);
            iTween.Stop(m_bg.gameObject);
        }
        else if (m_bg.clip == ui_bgm[(int)bgm])
        {
            yield break;
        }
        m_bg.clip = ui_bgm[(int)bgm];
        m_bg.Play();
        m_bg.volume = m_max_bgm;
        m_bg.loop = true;

        // Non-looping play lets Update notice when the first part ends.
        if (ui_bgm_2[(int)bgm] != null)
        {
            m_bg.loop = false;
        }
    }

    public void PlayBEF(BATTLE_EFFECT be)
    {
        m_ef.PlayOneShot(m_battle_effects[(int)be]);
    }

	// Update is called once per frame
	void Update () 
    {
        // Each frame, a loaded clip that has stopped and isn't looping is taken as the end of a
        // first part.
        if (m_bg.clip != null && m_bg.isPlaying == false && m_bg.loop == false)
        {
            if (ui_bgm_2[(int)m_cur_bgm] != null)
            {
                m_bg.clip = ui_bgm_2[(int)m_cur_bgm];
                // Restarts at a third of the ceiling and ramps up over 0.1 s; with m_max_bgm = 0.9
                // it starts at 0.3.
                m_bg.volume = m_max_bgm / 3; 
                m_bg.Play();
                m_bg.loop = true;
                iTween.AudioTo(m_bg.gameObject, m_max_bgm, m_bg.pitch, 0.1f);
            }
        }
       
	}


}
