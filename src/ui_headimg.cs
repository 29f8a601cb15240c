/*
 * Shows a hero portrait and the first character of the hero's name. The face switch chooses
 * between the real portrait with the name hidden, and a placeholder flag with the name shown.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ui_headimg : MonoBehaviour {
    public Text FirstName;
    public Image Head;
    public Sprite m_head_flag;  //没有出面的标志
    public int HeroId
    {
        set
        {
            int heroId = value;
            // -1 is the empty value; any other id is looked up in Datacenter.
            if (heroId == -1)
            {
                FirstName.text = string.Empty;
                Head.sprite = null;
                Head.gameObject.SetActive(false);
            }
            else
            {
                Head.gameObject.SetActive(true);
                if (ReleaseVersion.Instance.FaceSwitch)
                {
                    Head.sprite = Datacenter.Instance.GetHeroImage(heroId);
                }
                else
                {
                    Head.sprite = m_head_flag;
                }

                // refresh first name
                DataHero dataHero = Datacenter.Instance.GetDataHero(heroId);
                // Missing data or an empty name shows "?". Otherwise only the first character is
                // kept, so a two-character name shows just its first.
                if (dataHero != null && !string.IsNullOrEmpty(dataHero.m_name_t))
                {
                    FirstName.text = dataHero.m_name_t.Substring(0, 1);
                }
                else
                    FirstName.text = "?";
            }
        }
    }
    void Start()
    {
        // Name visibility is set once in Start, while the HeroId setter reads FaceSwitch again on
        // each assignment.
        if (ReleaseVersion.Instance.FaceSwitch)
        {
            FirstName.gameObject.SetActive(false);
        }
        else
        {
            FirstName.gameObject.SetActive(true);
        }
    }       
}
