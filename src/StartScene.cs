/*
 * Controls the title screen. Awake caps the frame rate, hides the dialogs and, on mobile, shows
 * the news image once for each new app version. It also wires the buttons: four load other scenes,
 * two show or hide the news, and the feedback panel takes an email, a description and, if chosen,
 * one save. Submitting runs a coroutine that asks for confirmation, compresses and encodes the
 * chosen save, posts a form and shows the JSON result. Escape opens a quit confirmation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using MiniJSON;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System;

public class StartScene : MonoBehaviour
{
    public ui_confirm m_uiconfirm;
    public Button m_btn_newgame;
    public Button m_btn_continuegame;
    public Button m_btn_heroeditor;
    public Button m_btn_multiplayer;
    public Image m_image_news;
    public Button m_btn_show_news;
    public Button m_btn_close_news;

    public Image m_panel_feedback;
    public Button m_btn_show_feedback;
    public Button m_btn_submit;
    public Button m_btn_close_feedback;
    public InputField m_if_email;
    public Toggle m_tg_send_save;
    public Dropdown m_dp_save_idx;
    public InputField m_if_descript;  
    public ui_sysinfo m_ui_sysinfo;

    void Awake()
    {
        Application.targetFrameRate = 30;
        Application.runInBackground = false;
        m_uiconfirm.Close();
        m_ui_sysinfo.CloseSysInfo();

        m_panel_feedback.gameObject.SetActive(false);

        if (Application.platform == RuntimePlatform.Android
            || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // The stored build number is compared with the current one, so the news shows on the
            // first launch after an update, and also on a fresh install, where the stored value is
            // 0.
            int save_ver = PlayerPrefs.GetInt("lastversion", 0);
            int cur_ver = ReleaseVersion.GetIntVersion();

            if (save_ver != cur_ver)
            {
                PlayerPrefs.SetInt("lastversion", cur_ver);
                m_image_news.gameObject.SetActive(true);
            }
            else
            {
                m_image_news.gameObject.SetActive(false);
            }
        }


        m_btn_newgame.onClick.AddListener(() => {
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Misc.LoadScene("gamemode", SceneTransStyle.FADE); 
        });

        m_btn_continuegame.onClick.AddListener(() => {
            SoundManager.instance.PlayEF(EFFECT.BTN);
            SaveLoad.m_fromStart = true;
            SaveLoad.m_isSave = false;
            Misc.LoadScene("loadgame"); 
        });

        m_btn_heroeditor.onClick.AddListener(() => {
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Misc.LoadScene("newhero");
        });

        m_btn_multiplayer.onClick.AddListener(() => {
            SoundManager.instance.PlayEF(EFFECT.BTN);
            Misc.LoadScene("multiplayerSimp");
        });

        m_btn_show_news.onClick.AddListener(() => {
            Debug.Log("show news");
            m_image_news.gameObject.SetActive(true);
        });

        m_btn_close_news.onClick.AddListener(() => {
            Debug.Log("close news");
            m_image_news.gameObject.SetActive(false);
        });

        m_btn_show_feedback.onClick.AddListener(() => {
            m_panel_feedback.gameObject.SetActive(true);
            InitFeedback();
        });

        m_btn_close_feedback.onClick.AddListener(() => {
            m_panel_feedback.gameObject.SetActive(false);
        });
        
        m_btn_submit.onClick.AddListener(() => {
            // Sending needs an email that matches the pattern and a description that is not empty.
            // Otherwise a message is shown and nothing is sent.
            if(CheckEmailValid(m_if_email.text)
                && m_if_descript.text != string.Empty )
            {
                StartCoroutine( DoSubmit() );
            }
            else
            {
                m_ui_sysinfo.ShowSysInfo("請填寫“聯系email“和”詳細說明“。",2);
            }
        });


        // In both cases the selection goes back to entry 0, and only whether the dropdown can be
        // used follows the toggle.
        m_tg_send_save.onValueChanged.AddListener( (bool enable)=> {
            if(enable)
            {
                m_dp_save_idx.interactable = true;
                m_dp_save_idx.value = 0;
            }
            else
            {
                m_dp_save_idx.interactable = false;
                m_dp_save_idx.value = 0;
            }
        });

		// Entry 0 is always the no-save choice. Later entries are added only for those of slots 1
		// to 4 that exist, so an entry's index need not match its slot number.
		m_dp_save_idx.options.Clear ();
		m_dp_save_idx.options.Add (new Dropdown.OptionData("无"));

        for (int i = 0; i < 4; i++)
        {
            int save_idx = i + 1;
            if (GameDB.SaveExist(save_idx))
            {
                Dropdown.OptionData pitem = new Dropdown.OptionData("存檔" + save_idx.ToString());
                m_dp_save_idx.options.Add(pitem);
            }
        }
        m_dp_save_idx.value = 0;
    }

    void Start()
    {
        SoundManager.instance.PlayBG(BGM.TITLE);
    }


    /// <summary>
    /// Checks once a frame until either answer is given, and only Yes quits.
    /// </summary>
    IEnumerator ShowQuit()
    {
        m_uiconfirm.Show("確定要離開遊戲嗎?");

        while (!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
        {
            yield return 1;
        }

        if(m_uiconfirm.YesClicked)
        {
            Application.Quit();
        }
    }

    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            StartCoroutine(ShowQuit());
        }
    }

    /// <summary>
    /// Resets the panel each time it opens: the controls can be used when options exist, the toggle
    /// is off, entry 0 is selected and the description is filled with its template.
    /// </summary>
    void InitFeedback()
    {
        if (m_dp_save_idx.options.Count == 0)
        {
            m_tg_send_save.interactable = false;
            m_dp_save_idx.interactable = false;
        }
        else
        {
            m_tg_send_save.interactable = true;
            m_dp_save_idx.interactable = true;
        }

        m_tg_send_save.isOn = false;
        m_dp_save_idx.value = 0;
        m_if_descript.text = "1)問題描述:\n2)如何操作:";
    }

    bool CheckEmailValid(string email)
    {
        Regex r = new Regex(@"^\w+([-_.]?\w+)*@\w+([\.-]?\w+)*(\.\w{2,6})+$");
        return r.IsMatch(email);
    }

    IEnumerator DoSubmit()
    {
        m_uiconfirm.Show("確定提交嗎？");
        // Waits one frame at a time for an answer, and No ends the coroutine before anything is
        // sent.
        while (!m_uiconfirm.YesClicked && !m_uiconfirm.NoClicked)
        {
            yield return 1;
        }

        if (m_uiconfirm.NoClicked)
            yield break;

        m_uiconfirm.Close();

        m_ui_sysinfo.ShowSysInfo("正在準備數據...",0);
        string filecontent = string.Empty;
        // If the toggle is off, or the chosen slot does not exist, the file field is sent as an
        // empty string.
        if (m_tg_send_save.isOn)
        {
            // Entry n is the n-th save that exists, so the slot is read from its text "存檔<slot>";
            // entry 0, "无", gives 0, which names no save.
            int saveid = m_dp_save_idx.value == 0 ? 0 : int.Parse(m_dp_save_idx.options[m_dp_save_idx.value].text.Substring(2));
            if (GameDB.SaveExist(saveid))
            {
                string filepath = GameDB.GetSave(saveid);
                string file = GameDB.ReadDB(filepath);
                // The save text is encoded as UTF-8, compressed with zlib, then encoded as Base64
                // so it fits in a text form field.
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(file);
                byte[] compressed = compressBytes(byteArray);
                filecontent = Convert.ToBase64String(compressed);
            }
        }

        WWWForm form = new WWWForm();
        form.AddField("email", m_if_email.text);
        form.AddField("appver", ReleaseVersion.GetDotVersion());
        form.AddField("file", filecontent);
        form.AddField("des", m_if_descript.text);

        m_ui_sysinfo.ShowSysInfo("正在提交數據...",0);
        string url = "http://feedback.example/upload.php";
        WWW www = new WWW(url, form);

        yield return www;
        Debug.Log(www.text);

        // Success needs a reply with no network error that parses to a JSON object whose err is 0.
        // A reply that gets through but fails either test shows the server-error message.
        if (www.isDone && www.error == null)
        {
            string rsjson = www.text;
            Dictionary<string, object> js = Json.Deserialize(rsjson) as Dictionary<string, object>;
            if (js != null)
            {
                int errcode = Convert.ToInt32(js["err"]);
                if (errcode == 0)
                {
                    Debug.Log("submit ok");
                    m_ui_sysinfo.ShowSysInfo("提交成功!感謝您的反饋。", 3);
                    // The success message stays for three seconds before the panel closes.
                    yield return new WaitForSeconds(3);
                    m_panel_feedback.gameObject.SetActive(false);
                    yield break;
                }
            }

            m_ui_sysinfo.ShowSysInfo("服務器錯誤...", 3);
        }
        else
        {
            m_ui_sysinfo.ShowSysInfo("網絡異常...",3);
        }

    }
    /// <summary>  
    /// 压缩字节流  
    /// </summary>  
    /// <param name="sourceByte">源字符流</param>  
    static byte[] compressBytes(byte[] sourceByte)
    {
        MemoryStream input = new MemoryStream(sourceByte);
        Stream outStream = compressStream(input);
        // After writing, the output stream sits at its end, so it is rewound before its whole
        // length is read into the array.
        byte[] tempData = new byte[outStream.Length];
        outStream.Position = 0;
        outStream.Read(tempData, 0, tempData.Length);
        outStream.Close();
        input.Close();
        return tempData;
    }

    static Stream compressStream(Stream sourceStream)
    {
        MemoryStream output = new MemoryStream();
        zlib.ZOutputStream outZStream = new zlib.ZOutputStream(output, zlib.zlibConst.Z_DEFAULT_COMPRESSION);
        CopyStream(sourceStream, outZStream);
        // finish writes the rest of the compressed data and the end of the stream, and without it
        // the returned bytes would be incomplete.
        outZStream.finish();
        return output;
    }
    public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
    {
        // Copies in 2000-byte chunks until Read returns 0, writing only the len bytes each read
        // filled, then flushes.
        byte[] buffer = new byte[2000];
        int len;
        while ((len = input.Read(buffer, 0, 2000)) > 0)
        {
            output.Write(buffer, 0, len);
        }
        output.Flush();
    }
}
