/*
 * Shows a season banner as a coroutine. It lowers background music, waits half a second, then
 * shows the season's background, text sprite and effect sound. It fades the background in over two
 * seconds, waits three, restores music volume and hides itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ui_season : MonoBehaviour {
	public Image m_bg;
	public Image m_seasontext;

	public Sprite[] m_bg_refs;
	public Sprite[] m_seasontext_refs;

	public IEnumerator Show(SEASON season)
	{
        SoundManager.instance.SetBGMVolume(0.5f, 1);
		yield return new WaitForSeconds (0.5f);
		this.gameObject.SetActive (true);

		// Both sprite arrays need four entries in the order spring, summer, autumn, winter; any
		// other season value leaves the previous sprites in place.
		if(season == SEASON.SPRING)
		{
			m_bg.sprite = m_bg_refs [0];
            m_seasontext.sprite = m_seasontext_refs [0];
            SoundManager.instance.PlayEF(EFFECT.SPRING, 0);
        }
		else if(season == SEASON.SUMMER)
		{
            m_bg.sprite = m_bg_refs[1];
			m_seasontext.sprite = m_seasontext_refs [1];
            SoundManager.instance.PlayEF(EFFECT.SUMMER, 0);
        }
		else if(season == SEASON.AUTURM)
		{
            m_bg.sprite = m_bg_refs [2];
			m_seasontext.sprite = m_seasontext_refs [2];
            SoundManager.instance.PlayEF(EFFECT.AUTURM, 0);
        }
		else if(season == SEASON.WINTER)
		{
            m_bg.sprite = m_bg_refs [3];
			m_seasontext.sprite = m_seasontext_refs [3];
            SoundManager.instance.PlayEF(EFFECT.WINTER, 0);
        }
        
		// Dropping alpha to zero instantly first makes the two-second fade start from fully
		// transparent.
		m_bg.CrossFadeAlpha (0.0f, 0.0f, true);
		m_bg.CrossFadeAlpha (1.0f, 2.0f, true);
		yield return new WaitForSeconds (3.0f);
        SoundManager.instance.SetBGMVolume(1, 1);
		Close ();
	}

	public void Close()
	{
		this.gameObject.SetActive (false);
	}
}
