/*
 * Plays the battle result banner. It shows the win sprite growing from double size to normal, or
 * the lose sprite fading in. Each animation lasts one second through iTween, and its oncomplete
 * callback sets Completed, which callers can poll to know when the animation has ended.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class l2_ui_battleresult : MonoBehaviour 
{
    public Sprite m_sp_win;
    public Sprite m_sp_lose;

    /// <summary>
    /// Cached in Awake and used by the fade in the loss branch and by OnUpdate.
    /// </summary>
    private Image m_image;

    public bool Completed = false;
	
	void Awake () 
    {
        m_image = this.GetComponent<Image>();
	}

    public void Show(bool success)
    {
        if (success)
        {
            this.GetComponent<Image>().sprite = m_sp_win;
        }
        else
        {
            this.GetComponent<Image>().sprite = m_sp_lose;
        }
        
        // Reset before each animation, so a poll reads false until the new tween finishes.
        Completed = false;
        if (success)
        {
            this.gameObject.SetActive(true);
            this.transform.localScale = new Vector3(2, 2, 1);
            
            Dictionary<object, object> args = new Dictionary<object, object>();
            args.Add("time", 1);
            args.Add("scale", Vector3.one);
            args.Add("looptype", iTween.LoopType.none);
            args.Add("oncompletetarget", this.gameObject);
            args.Add("oncomplete", "OnCompleted");
            iTween.ScaleTo(this.gameObject, args);
        }
        else
        {
            this.gameObject.SetActive(true);
            // The banner starts fully transparent. OnUpdate then raises alpha from 0 to 1.
            m_image.color = new Color(1, 1, 1, 0);
            this.transform.localScale = Vector3.one;

            Dictionary<object, object> args = new Dictionary<object, object>();
            args.Add("from", 0);
            args.Add("to", 1);
            args.Add("time", 1);
            args.Add("scale", Vector3.one);
            args.Add("looptype", iTween.LoopType.none);
            args.Add("onupdate", "OnUpdate");
            args.Add("oncompletetarget", this.gameObject);
            args.Add("oncomplete", "OnCompleted");
            iTween.ValueTo(this.gameObject, args);
        }

    }

    void OnUpdate(float newValue)
    {
        m_image.color = new Color(1, 1, 1, newValue);
    }

    void OnCompleted()
    {
        Completed = true;
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }
}
