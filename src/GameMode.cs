/*
 * Handles the game-mode menu: each button plays the button sound effect and most then load another
 * scene with a fade. The random button also prepares story data first, and the player button only
 * plays the sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMode : MonoBehaviour {
    public Button m_btn_story;
    public Button m_btn_random;
    public Button m_btn_player;
    public Button m_btn_back;

    void Start()
    {
        m_btn_story.onClick.AddListener( () =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN,0);
            Misc.LoadScene("selectstory",SceneTransStyle.FADE);
        });
        m_btn_random.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN, 0);
            // Runs before the scene change, so the "storycfg" scene finds the random story already
            // prepared.
            PrepareRandomStory();
            Misc.LoadScene("storycfg", SceneTransStyle.FADE);
        });
        m_btn_player.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN,0);
        });
        m_btn_back.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayEF(EFFECT.BTN,0);
            Misc.LoadScene("startscene", SceneTransStyle.FADE);
        });
    }

    private void PrepareRandomStory()
    {
        // Turns off the custom group, retrieves story "2" and applies random mode, in that order.
        Datacenter.Instance.m_storycfg.m_cusgroup_enable = false;
        Datacenter.Instance.Retrieve("2", true);
        Datacenter.Instance.RandomMode();
    }
}
