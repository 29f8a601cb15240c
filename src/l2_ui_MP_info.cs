/*
 * Battle HUD showing city name, days left, attacker and defender soldier counts, weather and wind
 * icons, and a per-turn countdown. SetTurnRemain stores the seconds and starts a one-second
 * repeating TurnRemainTimer that decrements and redraws until zero; StopTurnRemain cancels it and
 * shows zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class l2_ui_MP_info : MonoBehaviour {
	public Text m_text_attacker1shibing;
	public Text m_text_defender1shibing;
	public Text m_text_cityname;
    public Text m_text_timeremain;
    public Text m_text_turnremain;
    public Image m_image_weather;
    public Image m_image_winddir;
    public Sprite[] weathers;
    public Sprite[] winddirs;
    private int m_turnremain;

    public void Init()
    {
        SetCityName(string.Empty);
        SetTimeRemain(0);
        SetTurnRemain(0);
        SetCurPlayer(0);
    }
	
	public void SetCityName(string cityname)
	{
		m_text_cityname.text = cityname;
	}

    public void SetTimeRemain(int days)
    {
        m_text_timeremain.text = string.Format("剩餘{0}日", days);
    }

	public void SetShibing(int attacker, int defender)
	{
		m_text_attacker1shibing.text = attacker.ToString ();
		m_text_defender1shibing.text = defender.ToString ();
	}

    public void SetWeather(WEATHER weather)
    {
        // Weather values start at 1, so the sprite index is the value minus one; wind directions
        // index winddirs directly.
        m_image_weather.sprite = weathers[(int)weather - 1];
    }

    public void SetWindDir(WIND_DIR dir)
    {
        m_image_winddir.sprite = winddirs[(int)dir];
    }


	public void SetCurPlayer(int idx=0)
	{
	}

    public void SetTurnRemain(int seconds)
    {
        m_turnremain = seconds;
        SetTurnTime(m_turnremain);
        // Any running countdown is cancelled first so a new turn does not run two timers at once;
        // zero or negative seconds leave no timer running.
        if (IsInvoking("TurnRemainTimer"))
            CancelInvoke("TurnRemainTimer");
        if (m_turnremain > 0)
            InvokeRepeating("TurnRemainTimer", 1, 1);
    }

    public void StopTurnRemain()
    {
        SetTurnTime(0);
        if (IsInvoking("TurnRemainTimer"))
            CancelInvoke("TurnRemainTimer");
    }

    void TurnRemainTimer()
    {
        if (m_turnremain == 0)
        {
            CancelInvoke("TurnRemainTimer");
            return;
        }
        m_turnremain--;
        SetTurnTime(m_turnremain);
    }

    void SetTurnTime(int second)
    {
        // Formats seconds as hh:mm:ss, e.g. 3725 gives 01:02:05.
        int hour = second / 3600;
        int minute = (second % 3600) / 60;
        int mseconds = (second % 3600) % 60;
        m_text_turnremain.text = string.Format("回合时间: {0:D2}:{1:D2}:{2:D2}", hour, minute, mseconds);
    }
}
