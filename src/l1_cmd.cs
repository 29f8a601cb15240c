/*
 * Runs the player's command phase on the strategy map. Each top-level button opens the shared
 * dynamic menu, and the menu callback starts one coroutine per command. Every command coroutine
 * polls the shared UI widgets once per frame (yield return 1) until a click flag is set, then
 * writes the result into m_mygroup, its cities and its heroes. InitCmd must copy the widget
 * references from l1_logic.Instance before any button is used. CmdEnter hides the command panel
 * and raises InCmd; CmdExit lowers it, refreshes the group display and returns l1_logic to idle,
 * so command coroutines pair the two on their normal and cancel paths. The public coroutines
 * (development, advice, war selection, captives, allies) can also be started from other code and
 * yield on the same widgets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Command controller that sits on a GameObject which also needs an l1_ai component, because Awake
/// fetches it and several commands call into it.
/// </summary>
public class l1_cmd : MonoBehaviour
{
    /// <summary>
    /// Shared UI widgets, all null until InitCmd copies them from l1_logic.Instance. The widgets
    /// are shared with other game code, so their click flags are read here and must not be polled
    /// by two coroutines at once.
    /// </summary>
    ui_listv2 m_uilistv2 = null;
    l1_ui_heroinfo m_l1_heroinfo = null;
    ui_dynmenu m_dynmenu = null;
    private GameObject m_l1_cmd = null;
    private ui_confirm m_ui_confirm = null;
    private l1_ui_map m_l1_map = null;
    private ui_yesno m_yesno = null;
    private ui_msgbox m_ui_msgbox = null;
    private l1_ui_tips m_tips = null;
    private l1_ui_groupinfo m_ui_info = null;
    private ui_talk m_talkbox = null;
    private ui_dev m_uidev = null;
    private ui_proczhanfu m_proczhanfu = null;
    private ui_dengyong m_uidengyong = null;
    private ui_jiemeng m_uijiemeng = null;
    private l1_ui_calc m_ui_calc = null;
    private ui_prebattle m_prebattle = null;
    private ui_sysinfo m_uisysinfo = null;
    private ui_WJjingong m_wjjingong = null;
    private ui_maimai m_uimaimai = null;
    private ui_setting m_uisetting = null;
    private ui_itemctrl m_uiitemctrl = null;
    private ui_item m_uiitem = null;
    /// <summary>
    /// AI helper from the same GameObject; used to pick defenders, allied armies and a replacement
    /// taishou after recruiting one away.
    /// </summary>
    private l1_ai m_ai = null;
    /// <summary>
    /// True from CmdEnter until CmdExit; InCmd exposes it so other code can tell a command is still
    /// running.
    /// </summary>
    private bool m_inCmd;
    /// <summary>
    /// Group whose commands are being issued. Gold (m_jin), grain (m_liang), the command count and
    /// the adviser (Canmou) are all read and spent through this reference, so it must be assigned
    /// before any command runs.
    /// </summary>
    public DataGroup m_mygroup;///ai用

    void Awake()
    {
        // GetComponent returns null when the component is missing; later calls through m_ai would
        // then throw.
        m_ai = GetComponent<l1_ai>();
        m_inCmd = false;
    }

    /// <summary>
    /// Copies each widget reference once. Call this after l1_logic has built its UI and before any
    /// OnBtn handler or public coroutine runs, since they all dereference these fields.
    /// </summary>
    public void InitCmd()
    {
        m_uilistv2 = l1_logic.Instance.m_uilistv2;
        m_l1_heroinfo = l1_logic.Instance.m_l1_heroinfo;
        m_dynmenu = l1_logic.Instance.m_dynmenu;
        m_l1_cmd = l1_logic.Instance.m_ui_l1_cmd;
        m_ui_confirm = l1_logic.Instance.m_ui_confirm;
        m_l1_map = l1_logic.Instance.m_l1_map;
        m_yesno = l1_logic.Instance.m_yesno;
        m_ui_msgbox = l1_logic.Instance.m_ui_msgbox;
        m_tips = l1_logic.Instance.m_tips;
        m_ui_info = l1_logic.Instance.m_ui_info;
        m_talkbox = l1_logic.Instance.m_talkbox;
        m_uidev = l1_logic.Instance.m_uidev;
        m_proczhanfu = l1_logic.Instance.m_proczhanfu;
        m_uidengyong = l1_logic.Instance.m_uidengyong;
        m_uijiemeng = l1_logic.Instance.m_uijiemeng;
        m_ui_calc = l1_logic.Instance.m_ui_calc;
        m_prebattle = l1_logic.Instance.m_prebattle;
        m_uisysinfo = l1_logic.Instance.m_uisysinfo;
        m_wjjingong = l1_logic.Instance.m_wjjingong;
        m_uimaimai = l1_logic.Instance.m_uimaimai;
        m_uisetting = l1_logic.Instance.m_uisetting;
        m_uiitemctrl = l1_logic.Instance.m_uiitemctrl;
        m_uiitem = l1_logic.Instance.m_uiitem;
    }
    /// <summary>
    /// Remaining commands for the current group. Reads go straight to m_mygroup; writes also
    /// refresh the info panel, so a decrement written as MyCmd-- updates the display in the same
    /// step.
    /// </summary>
    int MyCmd
    {
        get
        {
            return m_mygroup.m_cmdnum;
        }
        set
        {
            m_mygroup.m_cmdnum = value;
            // The panel shows the current count against m_cmdnum_max, for example 3 of 5 after two
            // commands.
            m_ui_info.SetCmdNum(m_mygroup.m_cmdnum,m_mygroup.m_cmdnum_max);
            // Assigning ShengwangBase its own value leaves the number unchanged but runs that
            // property's setter again, so whatever it recalculates is refreshed after each command
            // spent.
            m_mygroup.ShengwangBase = m_mygroup.ShengwangBase;
        }
    }
    void CloseDynUI()
    {
        l1_logic.Instance.CloseDynUI();
    }
    void UpdateMetaGroup()
    {
        l1_logic.Instance.UpdateMetaGroup();
    }
    /// <summary>
    /// Hides the command panel and the dynamic menu without touching m_inCmd.
    /// </summary>
    void CloseCmd()
    {
        m_l1_cmd.SetActive(false);
        m_dynmenu.Close();
    }
    /// <summary>
    /// Marks a command as running and hides the panel so its buttons cannot start a second command
    /// while this one waits for input.
    /// </summary>
    void CmdEnter()
    {
        m_inCmd = true;
        m_l1_cmd.SetActive(false);
    }
    /// <summary>
    /// Clears the flag first, then refreshes the group display, then tells l1_logic the command
    /// phase is idle again; l1_logic therefore sees InCmd false when CmdIdle runs.
    /// </summary>
    void CmdExit()
    {
        m_inCmd = false;
        UpdateMetaGroup();
        l1_logic.Instance.CmdIdle();
    }
    public bool InCmd
    {
        get{return m_inCmd;}
    }

    /// <summary>
    /// Toggles the hero list of the last selected city: a second press closes both the list and the
    /// hero detail panel.
    /// </summary>
    public void OnBtnHeroList()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        // An open list means a HeroListCoroutine is already polling it, so the press closes
        // instead of starting another.
        if (m_uilistv2.gameObject.activeSelf)
        {
            m_l1_heroinfo.Close();
            m_uilistv2.Close();
        }
        else
        {
            // Stops any coroutine started on this component so only one loop reads the shared list
            // widget's click flags.
            StopAllCoroutines();
            StartCoroutine(HeroListCoroutine(l1_logic.Instance.m_lastcity));
        }
    }

    /// <summary>
    /// Lists the heroes of a city plus its unaffiliated (zaiye) heroes, and shows a detail panel
    /// for each cell the player clicks until the list's No button is pressed.
    /// </summary>
    IEnumerator HeroListCoroutine(DataCity city)
    {
        // A null result is logged with the city's debug name and the coroutine ends without
        // showing anything.
        List<DataHero> herolist = city.GetHeroByFilter(null);
        if (herolist == null)
        {
            Debug.LogError(city.DebugName + "herolist=null");
            yield break;
        }
        // The zaiye heroes are appended after the city's own heroes, so cell index i maps to
        // herolist[i] for both kinds.
        foreach (DataHero hero in city.GetZaiyeHeroList())
        {
            herolist.Add(hero);
        }
        // An empty city shows nothing and ends at once; no widget was opened, so there is nothing
        // to close.
        if (herolist.Count == 0)
        {
            yield break;
        }
        listv2_celllist celllist = listv2_celllist.FromHerolist(herolist);
        // Both selection bounds are 0 here (the call in BaojiangCoroutine marks these arguments as
        // min and max), so the list is used for browsing rather than for picking.
        m_uilistv2.Show(celllist, 0, 0,false);
        while (true)
        {
            // Waits frame by frame until either a cell is clicked or the list is dismissed.
            while (!m_uilistv2.NoClicked && !m_uilistv2.CellClicked)
            {
                yield return 1;
            }
            if (m_uilistv2.CellClicked)
            {
                // Clearing the flag lets the next click on any cell, even the same one, be
                // detected on a later frame.
                m_uilistv2.CellClicked = false;
                // Guards the index against the list length before showing the hero.
                if (m_uilistv2.LastClicked < herolist.Count)
                {
                    m_l1_heroinfo.Show(herolist[m_uilistv2.LastClicked]);
                }
            }
            // No ends the browsing loop; a cell click alone loops back to waiting.
            if (m_uilistv2.NoClicked)
            {
                break;
            }
        }
        // Closes the detail panel and the list together so neither stays open after the coroutine
        // ends.
        m_l1_heroinfo.Close();
        m_uilistv2.Close();
    }

    /// <summary>
    /// Opens the first command menu with five labels; the chosen index starts the matching command
    /// coroutine.
    /// </summary>
    public void OnBtnNeizheng()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        string[] menu = { "開發", "巡察", "掠奪","市場", "科技" };
        // The row count and the x offset place the menu under its button; each menu handler sets
        // both before Show because the menu object is shared.
        m_dynmenu.SetRows(4);
        m_dynmenu.transform.localPosition = new Vector3(-124, m_dynmenu.transform.localPosition.y, 0);
        // The callback closes the menu before starting the command so the menu cannot receive a
        // second click during the command.
        m_dynmenu.Show(menu, delegate(int idx){
            m_dynmenu.Close();
            // The switch handles indexes 1 to 5, one per label in order; any other index does
            // nothing.
            switch (idx)
            {
                case 1:
                    StartCoroutine(KaifaCoroutine());
                    break;
                case 2:
                    StartCoroutine(XunchaCoroutine());
                    break;
                case 3:
                    StartCoroutine(LueduoCoroutine());
                    break;
                case 4:
                    StartCoroutine(ShichangCoroutine());
                    break;
                case 5:
                    StartCoroutine(TechCoroutine());
                    break;
            }
        });
    }
    /// <summary>
    /// Opens the eight-entry personnel menu; each index from 1 to 8 starts one personnel coroutine.
    /// </summary>
    public void OnBtnRenshi()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        string[] menu = { "搜索", "登用", "褒獎", "太守", "參謀", "擔當", "寶物", "離間" };
        m_dynmenu.SetRows(4);
        m_dynmenu.transform.localPosition = new Vector3(-82, m_dynmenu.transform.localPosition.y, 0);
        m_dynmenu.Show(menu, delegate(int idx)
        {
            m_dynmenu.Close();
            switch (idx)
            {
                case 1://搜索
                    StartCoroutine(SousuoCoroutine());
                    break;
                case 2://登用
                    StartCoroutine(DengyongCoroutine());
                    break;
                case 3://褒獎
                    StartCoroutine(BaojiangCoroutine());
                    break;
                case 4://任命太守
                    StartCoroutine(RenmingTaishouCoroutine());
                    break;
                case 5://任命参谋
                    StartCoroutine(RenmingCanmouCoroutine());
                    break;
                case 6://任命buddy
                    // Index 6 opens the development assignment editor rather than a separate
                    // command.
                    StartCoroutine(KaifaConfigCoroutine());
                    break;
                case 7://宝物
                    StartCoroutine(BaowuCoroutine());
                    break;
                case 8://离间
                    StartCoroutine(LijianCoroutine());
                    break;
            }
        });
    }
    /// <summary>
    /// Opens the three-entry diplomacy menu; indexes 1 to 3 start the alliance, alliance-ending and
    /// tribute coroutines.
    /// </summary>
    public void OnBtnWaijiao()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        string[] menu = { "結盟", "解盟", "進貢"};
        m_dynmenu.SetRows(4);
        m_dynmenu.transform.localPosition = new Vector3(-40, m_dynmenu.transform.localPosition.y, 0);
        m_dynmenu.Show(menu, delegate(int idx)
        {
            m_dynmenu.Close();
            switch (idx)
            {
                case 1://結盟
                    StartCoroutine(WJJiemeng_activeCoroutine());
                    break;
                case 2://解盟
                    StartCoroutine(WJJiemeng_deactiveCoroutine());
                    break;
                case 3://進貢
                    StartCoroutine(WJJingongCoroutine());
                    break;
                case 4://建議全降
                    break;
            }
        });
    }
    /// <summary>
    /// Opens the six-entry military menu laid out in three rows.
    /// </summary>
    public void OnBtnJunshi()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        string[] menu = { "募兵", "訓練", "徵兵", "編成", "移動", "戰爭" };
        m_dynmenu.SetRows(3);
        m_dynmenu.transform.localPosition = new Vector3(2, m_dynmenu.transform.localPosition.y, 0);
        m_dynmenu.Show(menu, delegate(int idx)
        {
            m_dynmenu.Close();
            switch (idx)
            {
                case 1:
                    StartCoroutine(MubingCoroutine());
                    break;
                case 2:
                    StartCoroutine(XunlianCoroutine());
                    break;
                case 3:
                    // Index 3 starts HuibingCoroutine.
                    StartCoroutine(HuibingCoroutine());
                    break;
                case 4:
                    StartCoroutine(BianchengCoroutine());
                    break;
                case 5:
                    StartCoroutine(YidongCoroutine());
                    break;
                case 6:
                    StartCoroutine(ZhanzhengCoroutine());
                    break;
            }
        });
    }
    /// <summary>
    /// Opens the information menu; each index passes a type string that GroupListCoroutine switches
    /// on.
    /// </summary>
    public void OnBtnQingbao()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        string[] menu = { "勢力", "城市", "部下", "武將", "寶物" };
        m_dynmenu.SetRows(4);
        m_dynmenu.transform.localPosition = new Vector3(44, m_dynmenu.transform.localPosition.y, 0);
        m_dynmenu.Show(menu, delegate(int idx)
        {
            m_dynmenu.Close();
            switch (idx)
            {
                // The strings "group", "city", "hero_my", "hero_all" and "items" must match the
                // comparisons in GroupListCoroutine exactly, or the request falls to its error
                // branch.
                case 1:
                    OnBtnInfoList("group");
                    break;
                case 2:
                    OnBtnInfoList("city");
                    break;
                case 3:
                    OnBtnInfoList("hero_my");
                    break;
                case 4:
                    OnBtnInfoList("hero_all");
                    break;
                case 5:
                    OnBtnInfoList("items");
                    break;
            }
        });
    }
    /// <summary>
    /// Opens the system menu with five rows; the handlers end the month, load, save, open settings
    /// or leave the game.
    /// </summary>
    public void OnBtnSys()
    {
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        string[] menu = { "本月結束", "讀取進度", "保存進度", "遊戲設置", "結束遊戲" };
        m_dynmenu.SetRows(5);
        m_dynmenu.transform.localPosition = new Vector3(48, m_dynmenu.transform.localPosition.y, 0);
        m_dynmenu.Show(menu, delegate(int idx)
        {
            m_dynmenu.Close();
            switch (idx)
            {
                case 1:
                    OnBtnRun();
                    break;
                case 2:
                    OnBtnLoad();
                    break;
                case 3:
                    OnBtnSave();
                    break;
                case 4:
                    OnBtnSetting();
                    break;
                case 5:
                    OnBtnGameEnd();
                    break;
            }
        });
    }

    //-------------------------------------
    // 系統
    //-------------------------------------
    public void OnBtnRun()
    {
        // Plays the button sound and asks for confirmation before ending the month.
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        StartCoroutine(RunCoroutine());
    }

    /// <summary>
    /// Confirms ending the current turn. It does not call CmdEnter, so InCmd is left as it was.
    /// </summary>
    IEnumerator RunCoroutine()
    {
        CloseDynUI();
        // Hides the command panel while the confirm dialog is up so no command can start
        // meanwhile.
        m_l1_cmd.gameObject.SetActive(false);
        m_ui_confirm.Show("確定要結束本月的命令嗎？");
        while (true)
        {
            if (m_ui_confirm.YesClicked)
            {
                CloseDynUI();
                // Yes hands control to the next player through the l1_logic state machine and
                // leaves the panel hidden.
                l1_logic.Instance.SendEvent(l1_logic.FSM_EVENT.NEXT_PLAYER);
                break;
            }
            if (m_ui_confirm.NoClicked)
            {
                CloseDynUI();
                // No restores the command panel and changes nothing else.
                m_l1_cmd.gameObject.SetActive(true);
                break;
            }
            yield return 1;
        }
    }
    /// <summary>
    /// Switches to the save screen by setting static flags that the loadgame scene reads, then
    /// fading to that scene.
    /// </summary>
    public void OnBtnSave()
    {
        // Stops every coroutine on this component first so no command loop keeps polling widgets
        // during the scene change.
        StopAllCoroutines();
        // m_fromStart false marks the request as coming from a game in progress rather than the
        // start screen.
        SaveLoad.m_fromStart = false;
        // m_isSave true selects saving; OnBtnLoad sets it false and otherwise follows the same
        // steps.
        SaveLoad.m_isSave = true;
        // Records why the map scene was left, for code that runs when the scene is entered again.
        l1_logic.m_interrupt = L1_INTERRUPT.SAVELOAD;

        Misc.LoadScene("loadgame", SceneTransStyle.FADE);
    }
    /// <summary>
    /// Same as OnBtnSave except that m_isSave is false, so the loadgame scene loads instead of
    /// saving.
    /// </summary>
    public void OnBtnLoad()
    {
        StopAllCoroutines();
        SaveLoad.m_fromStart = false;
        SaveLoad.m_isSave = false;
        l1_logic.m_interrupt = L1_INTERRUPT.SAVELOAD;

        Misc.LoadScene("loadgame"
            , SceneTransStyle.FADE);
    }
    public void OnBtnGameEnd()
    {
        // Clears running coroutines before the confirm dialog, as the save and load handlers do.
        StopAllCoroutines();
        StartCoroutine(GameEndCoroutine());
    }

    /// <summary>
    /// Asks before returning to the start scene; No restores the command panel.
    /// </summary>
    IEnumerator GameEndCoroutine()
    {
        CloseDynUI();
        m_l1_cmd.gameObject.SetActive(false);
        m_ui_confirm.Show("確定要離開遊戲嗎？");
        while (true)
        {
            if (m_ui_confirm.YesClicked)
            {
                CloseDynUI();
                // Yes leaves the map scene entirely with a fade, so nothing after the break runs.
                Misc.LoadScene("startscene"
                    , SceneTransStyle.FADE);
                break;
            }
            if (m_ui_confirm.NoClicked)
            {
                CloseDynUI();
                m_l1_cmd.gameObject.SetActive(true);
                break;
            }
            yield return 1;
        }
    }
    public void OnBtnInfoList(string type)
    {
        // Only one information list runs at a time because the previous coroutine is stopped
        // first.
        StopAllCoroutines();
        StartCoroutine(GroupListCoroutine(type));
    }

    /// <summary>
    /// Shows a read-only list chosen by type. The group and city lists only wait for Yes or No; the
    /// hero and item lists also open a detail panel for each clicked cell and close it when the
    /// list is dismissed.
    /// </summary>
    IEnumerator GroupListCoroutine(string type)
    {
        listv2_celllist celllist = null;
        if (type == "group")
        {
            celllist = listv2_celllist.FromGrouplist(Datacenter.Instance.Groups);
            m_uilistv2.Show(celllist, 0, 1,false);
            // The two selection bounds are 0 and 1 for all five list types here.
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                yield return 1;
        }
        else if (type == "city")
        {
            celllist = listv2_celllist.FromCitylist(Datacenter.Instance.GetCityByFilter(null));
            m_uilistv2.Show(celllist, 0, 1,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                yield return 1;
        }
        else if (type == "hero_all")
        {
            List<DataHero> herolist =
                Datacenter.Instance.GetHeroByFilter(
                    new Datacenter.HeroFilter((DataHero hero) =>
                    {
                        // Excludes heroes in the YINSHI, DAIMING and DEAD states; every other
                        // state is listed.
                        if (hero.m_state != HEROSTATE.YINSHI
                            && hero.m_state != HEROSTATE.DAIMING
                            && hero.m_state != HEROSTATE.DEAD)
                            return true;
                        return false;
                    }));
            celllist = listv2_celllist.FromHerolist(herolist);
            m_uilistv2.Show(celllist, 0, 1,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                // LastClicked of -1 means no pending click; both checks are needed because the
                // loop resets the index to -1 after handling a click.
                if (m_uilistv2.CellClicked &&
                    m_uilistv2.LastClicked != -1)
                {
                    // Cell order matches herolist order because the cell list was built from it.
                    DataHero hero = herolist[m_uilistv2.LastClicked];
                    m_l1_heroinfo.Show(hero);
                    // Resetting both values lets the next click, even on the same cell, show
                    // again.
                    m_uilistv2.CellClicked = false;
                    m_uilistv2.LastClicked = -1;
                }
                yield return 1;
            }
            m_l1_heroinfo.Close();
        }
        else if (type == "hero_my")
        {
            List<DataHero> herolist =
                Datacenter.Instance.GetHeroByFilter(
                    new Datacenter.HeroFilter((DataHero hero) =>
                    {
                        // Same state filter as the all-heroes list, plus membership in m_mygroup.
                        if (hero.m_state != HEROSTATE.YINSHI
                            && hero.m_state != HEROSTATE.DAIMING
                            && hero.m_state != HEROSTATE.DEAD
                            && hero.m_groupid == m_mygroup.m_id)
                            return true;
                        return false;
                    }));
            celllist = listv2_celllist.FromHerolist(herolist);
            m_uilistv2.Show(celllist, 0, 1,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                if (m_uilistv2.CellClicked &&
                    m_uilistv2.LastClicked != -1)
                {
                    DataHero hero = herolist[m_uilistv2.LastClicked];
                    m_l1_heroinfo.Show(hero);
                    m_uilistv2.CellClicked = false;
                    m_uilistv2.LastClicked = -1;
                }
                yield return 1;
            }
            m_l1_heroinfo.Close();
        }
        else if (type == "items")
        {
            // Passing null gets the item list without filtering; each clicked item is shown
            // through m_uiitem with 10.0f as its second argument.
            List<ITEM> itemlist = Datacenter.Instance.GetItems(null);
            celllist = listv2_celllist.FromItemlist(itemlist);
            m_uilistv2.Show(celllist, 0, 1,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                if (m_uilistv2.CellClicked && m_uilistv2.LastClicked != -1)
                {
                    ITEM item = itemlist[m_uilistv2.LastClicked];
                    m_uiitem.Show(item, 10.0f);
                    m_uilistv2.CellClicked = false;
                    m_uilistv2.LastClicked = -1;
                }
                yield return 1;
            }
            m_uiitem.Close();
        }
        else
            Debug.LogError(string.Empty);
    }
    /// <summary>
    /// Opens the settings panel directly; it does not stop coroutines or hide the command panel.
    /// </summary>
    void OnBtnSetting()
    {
        m_uisetting.Show();
    }
    //-------------------------------------
    // 內政
    //-------------------------------------
    //開發設定
    IEnumerator KaifaConfigCoroutine()
    {
        // Edits which heroes handle each of a city's four development slots. It spends no command
        // and no gold; DevCityList later uses the saved slots.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        
        //選擇執行命令的都市
        List<DataCity> mycity = 
            m_mygroup.GetCities();
        // The map allows exactly one city (minimum and maximum both 1) from the group's own
        // cities.
        m_l1_map.WaitingSelect(mycity, 1, 1);
        // Shows only the No side while waiting; a map pick alone ends the wait.
        m_yesno.Show(false, true);
        // A selected id below 1 means no city has been picked yet.
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        // StopSelect runs on both exits so the map stops taking clicks even when the player
        // cancels.
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        //選擇執行命令的都市
        DataCity destcity = 
            m_l1_map.SelectedCity[0];
        //選擇開發擔當武將
        listv2_celllist list = null;
        // Holds the candidates for the slot being edited; the same list is indexed later with the
        // list widget's LastClicked.
        List<DataHero> herolist = null;
        // Works on a clone so Back can discard every change; only OK copies the four slots back
        // onto the city.
        m_uidev.DevCfg = destcity.m_citydev.Clone();
        // Each pass re-shows the panel with the current DevCfg, so Auto, Clear and each slot pick
        // are visible before the next choice.
        while (true)
        {
            m_uidev.Show(destcity);
            // Waits until any one of the eight panel buttons is pressed.
            while (!m_uidev.OkClicked
                && !m_uidev.BackClicked
                && !m_uidev.AutoClicked
                && !m_uidev.ShangyeClicked
                && !m_uidev.NongyeClicked
                && !m_uidev.FangzhaiClicked
                && !m_uidev.ChengfangClicked
                && !m_uidev.ClearClicked
                )
            {
                yield return 1;
            }

            if (m_uidev.AutoClicked)
            {
                // Auto replaces the whole draft with l1_helper's proposal and loops to show it;
                // nothing is written to the city yet.
                CityDev cd = l1_helper.CalcBestCityDev(destcity);
                m_uidev.DevCfg = cd;
                continue;
            }
            else if (m_uidev.OkClicked)
            {
                // The panel closes before the city is written, and the loop ends.
                m_uidev.Close();
                // The four Dev setters copy the draft slots onto the city; slots left null stay
                // null.
                destcity.DevShangye = m_uidev.DevCfg.m_shangye;
                destcity.DevNongye = m_uidev.DevCfg.m_nongye;
                destcity.DevFangzai = m_uidev.DevCfg.m_fangzhai;
                destcity.DevChengfang = m_uidev.DevCfg.m_chengfang;
                break;
            }
            else if (m_uidev.BackClicked)
            {
                // Back discards the draft; the city keeps its previous assignments.
                m_uidev.Close();
                break;
            }
            else if (m_uidev.ShangyeClicked)
            {
                // Candidates for the commerce slot leave out any hero already in one of the other
                // three slots, so one hero cannot hold two slots. The hero currently in this slot
                // stays selectable.
                herolist = destcity.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>{
                        // Each null check lets an empty slot exclude nobody.
                        if (m_uidev.DevCfg.m_nongye != null
                            && hero.m_id == m_uidev.DevCfg.m_nongye.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_fangzhai != null
                            && hero.m_id == m_uidev.DevCfg.m_fangzhai.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_chengfang != null
                            && hero.m_id == m_uidev.DevCfg.m_chengfang.m_id)
                            return false;
                        return true;
                    })
                    );
                list = listv2_celllist.FromHerolist(herolist);
                // One hero must be chosen: minimum and maximum are both 1.
                m_uilistv2.Show(list,
                    1, 1,false);
            }
            else if (m_uidev.NongyeClicked)
            {
                herolist = destcity.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>
                    {
                        if (m_uidev.DevCfg.m_shangye != null
                            && hero.m_id == m_uidev.DevCfg.m_shangye.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_fangzhai != null
                            && hero.m_id == m_uidev.DevCfg.m_fangzhai.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_chengfang != null
                            && hero.m_id == m_uidev.DevCfg.m_chengfang.m_id)
                            return false;
                        return true;
                    })
                    );
                list = listv2_celllist.FromHerolist(herolist);
                m_uilistv2.Show(list,
                    1, 1,false);
            }
            else if (m_uidev.FangzhaiClicked)
            {
                herolist = destcity.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>
                    {
                        if (m_uidev.DevCfg.m_nongye != null
                            && hero.m_id == m_uidev.DevCfg.m_nongye.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_shangye != null
                            && hero.m_id == m_uidev.DevCfg.m_shangye.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_chengfang != null
                            && hero.m_id == m_uidev.DevCfg.m_chengfang.m_id)
                            return false;
                        return true;
                    })
                    );
                list = listv2_celllist.FromHerolist(herolist);
                m_uilistv2.Show(list,
                    1, 1,false);
            }
            else if (m_uidev.ChengfangClicked)
            {
                herolist = destcity.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>
                    {
                        if (m_uidev.DevCfg.m_nongye != null
                            && hero.m_id == m_uidev.DevCfg.m_nongye.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_fangzhai != null
                            && hero.m_id == m_uidev.DevCfg.m_fangzhai.m_id)
                            return false;
                        if (m_uidev.DevCfg.m_shangye != null
                            && hero.m_id == m_uidev.DevCfg.m_shangye.m_id)
                            return false;
                        return true;
                    })
                    );
                list = listv2_celllist.FromHerolist(herolist);
                m_uilistv2.Show(list,
                    1, 1,false);
            }
            else if (m_uidev.ClearClicked)
            {
                // Clear empties all four slots in the draft only, then loops to redisplay.
                m_uidev.DevCfg.m_shangye = null;
                m_uidev.DevCfg.m_nongye = null;
                m_uidev.DevCfg.m_fangzhai = null;
                m_uidev.DevCfg.m_chengfang = null;
                // continue skips the hero list below, which only slot buttons need.
                continue;
            }
            else
                Debug.LogError(string.Empty);
            // The panel is closed while the hero list is shown and reopened on the next pass.
            m_uidev.Close();
            // Waits for the list's Yes or No.
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                yield return 1;
            }

            // The click flag of the slot button is still set after the panel closed, and that flag
            // decides which slot receives the hero.
            if (m_uilistv2.YesClicked)
            {
                // LastClicked indexes herolist because the cells were built from that list in the
                // same order.
                DataHero selected_hero =
                    herolist[m_uilistv2.LastClicked];
                if (m_uidev.ShangyeClicked)
                    m_uidev.DevCfg.m_shangye = selected_hero;
                if (m_uidev.NongyeClicked)
                    m_uidev.DevCfg.m_nongye = selected_hero;
                if (m_uidev.FangzhaiClicked)
                    m_uidev.DevCfg.m_fangzhai = selected_hero;
                if (m_uidev.ChengfangClicked)
                    m_uidev.DevCfg.m_chengfang = selected_hero;
            }
            else if (m_uilistv2.NoClicked)
            {
                // No drops the pick and returns to the panel with the draft unchanged.
                continue;
            }
        }
        // Reached only after OK or Back breaks the loop.
        CmdExit();
    }
    /// <summary>
    /// Applies one development round to each listed city from its saved slots, clamps the growth to
    /// what is left below each maximum, reports the result, then gives experience to each assigned
    /// hero.
    /// </summary>
    public IEnumerator DevCityList(List<DataCity> citylist)
    {
        // Cities are handled one after another; each message and each experience award is waited
        // on before the next city.
        foreach (DataCity destcity in citylist)
        {
            // A null slot contributes no growth and no experience.
            int shangye = 0;
            if (destcity.m_citydev.m_shangye != null)
            {
                // The growth comes from Datacenter based on the assigned hero.
                shangye = Datacenter.Instance.CalcShangyeGrow(destcity.m_citydev.m_shangye);
                // Clamping to the remaining headroom stops at the maximum: Shangye 950 of 1000
                // with growth 80 gives 50.
                shangye = Mathf.Clamp(shangye, 0, destcity.ShangyeMax - destcity.Shangye);
            }
            int nongye = 0;
            if (destcity.m_citydev.m_nongye != null)
            {
                nongye = Datacenter.Instance.CalcNongyeGrow(destcity.m_citydev.m_nongye);
                nongye = Mathf.Clamp(nongye, 0, destcity.NongyeMax - destcity.Nongye);
            }
            int fangzai = 0;
            if (destcity.m_citydev.m_fangzhai != null)
            {
                fangzai = Datacenter.Instance.CalcZhishuiGrow(destcity.m_citydev.m_fangzhai);
                // The fangzai slot raises the city's Zhishui value, capped by the shared
                // DataCity.ZhishuiMax.
                fangzai = Mathf.Clamp(fangzai, 0, DataCity.ZhishuiMax - destcity.Zhishui);
            }
            int chengfang = 0;
            if (destcity.m_citydev.m_chengfang != null)
            {
                chengfang = Datacenter.Instance.CalcChengfangGrow(destcity.m_citydev.m_chengfang);
                chengfang = Mathf.Clamp(chengfang, 0, DataCity.ChengfangMax - destcity.Chengfang);
            }
            // With one or two cities each city gets its own result message; with three or more
            // only one summary is shown after the loop.
            if (citylist.Count < 3)//如果次城市小于3个，显示每次城市的开发结果。
            {
                string rs_str = string.Format("{0}的開發結果:\n", destcity.ToColorStr());
                // When the new total reaches the maximum the line shows the total with the maximum
                // marker instead of the amount added; from the example above it shows 1000.
                if (destcity.Shangye + shangye >= destcity.ShangyeMax)
                    rs_str += string.Format(
                        "商業:{0}(最大)",
                        destcity.Shangye + shangye);
                else
                    rs_str += string.Format(
                        "商業:{0}(+{1})",
                        destcity.Shangye + shangye, shangye);
                if (destcity.Zhishui + fangzai >= DataCity.ZhishuiMax)
                    rs_str += string.Format(
                        "防災:{0}(最大)\n",
                        destcity.Zhishui + fangzai);
                else
                    rs_str += string.Format(
                        "防災:{0}(+{1})\n",
                        destcity.Zhishui + fangzai, fangzai);
                if (destcity.Nongye + nongye >= destcity.NongyeMax)
                    rs_str += string.Format(
                        "農業:{0}(最大)",
                        destcity.Nongye + nongye);
                else
                    rs_str += string.Format(
                        "農業:{0}(+{1})",
                        destcity.Nongye + nongye, nongye);
                if (destcity.Chengfang + chengfang >= DataCity.ChengfangMax)
                    rs_str += string.Format(
                        "城防:{0}(最大)\n",
                        destcity.Chengfang + chengfang);
                else
                    rs_str += string.Format(
                        "城防:{0}(+{1})\n",
                        destcity.Chengfang + chengfang, chengfang);
                // The message is built before the values change, so it adds the growth to the
                // current values for display.
                m_ui_msgbox.Show(rs_str);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
            }
            //更新开发度結果
            destcity.Shangye += shangye;
            // The growth is written only after the message is dismissed.
            destcity.Nongye += nongye;
            destcity.Zhishui += fangzai;
            destcity.Chengfang += chengfang;
            // Each of the four assigned heroes gets 50 experience, in slot order, waiting for each
            // award to finish.
            if (destcity.m_citydev.m_shangye != null)
            yield return StartCoroutine(AddExp(destcity.m_citydev.m_shangye, 50));
            if (destcity.m_citydev.m_nongye != null)
            yield return StartCoroutine(AddExp(destcity.m_citydev.m_nongye, 50));
            if (destcity.m_citydev.m_fangzhai != null)
            yield return StartCoroutine(AddExp(destcity.m_citydev.m_fangzhai, 50));
            if (destcity.m_citydev.m_chengfang != null)
            yield return StartCoroutine(AddExp(destcity.m_citydev.m_chengfang, 50));
        }
        // Summary for large batches: five cities produce one message with the count 5.
        if (citylist.Count >= 3)//如果次城市大于3个，开发完成后统一提示。
        {
            string rs_str = string.Format("{0}個城市開發完成。", citylist.Count);
            m_ui_msgbox.Show(rs_str);
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
        }
    }

    //開發
    IEnumerator KaifaCoroutine()
    {
        // Develops up to several cities at once, costing 100 gold and one command per city, then
        // runs DevCityList on the picked cities.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        // Ends with a message and no cost when no commands remain.
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        // The tip text shows the cost of the command.
        m_tips.SetText("開發<擔當 金100 命令消耗>");
        int max_num;
        // Gold caps the number of cities: 450 gold allows 4.
        max_num = m_mygroup.m_jin / 100;
        // Fewer than 100 gold stops the command before any city is offered.
        if (max_num == 0)
        {
            m_ui_msgbox.Show("沒有足夠的資金進行開發.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        List<DataCity> mycity =
            m_mygroup.GetCities();
        List<DataCity> city_range = new List<DataCity>();
        // Only cities with at least one development slot assigned and not yet fully developed can
        // be picked.
        foreach (DataCity checkcity in mycity)
        {
            if (checkcity.DevShangye != null
                || checkcity.DevNongye != null
                || checkcity.DevFangzai != null
                || checkcity.DevChengfang!=null)
            {
                if (!l1_helper.isDevFull(checkcity))
                    city_range.Add(checkcity);
            }
        }
        // No eligible city ends the command with a message.
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // The limit is the smallest of the gold, city and command caps: 4 by gold, 6 cities and 3
        // commands gives 3.
        max_num = Mathf.Min(max_num, city_range.Count);
        max_num = Mathf.Min(max_num, m_mygroup.m_cmdnum);
        m_tips.SetText(string.Format("可以選擇的城市數量{0}", max_num));
        // The map lets the player pick between 1 and max_num cities.
        m_l1_map.WaitingSelect(city_range, 1, max_num);
        // The yes/no bar starts with its first flag false because nothing is picked yet.
        m_yesno.Show(false, true);
        // Unlike single-city commands this waits for an explicit Yes or No, since several cities
        // can be picked.
        while (!m_yesno.NoClicked && !m_yesno.YesClicked)
        {
            // Re-shown every frame so the first flag follows whether at least one city is
            // currently selected.
            if (m_l1_map.SelectedCity.Count > 0)
                m_yesno.Show(true, true);
            else
                m_yesno.Show(false, true);
            yield return 1;
        }
        // Stops map picking on both Yes and No.
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }

        // The cost is based on how many cities were actually picked, not on the limit.
        int citynum = m_l1_map.SelectedCity.Count;

        CloseDynUI();
        // Three picked cities ask to spend 300 gold.
        string confirm_str = string.Format("消耗{0}金進行開發嗎？", citynum * 100);
        m_ui_confirm.Show(confirm_str);
        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }
        if (m_ui_confirm.NoClicked)
        {
            CmdExit();
            yield break;
        }
        CloseDynUI();
        // Gold and commands are spent only after the confirm: three cities cost 300 gold and three
        // commands.
        m_mygroup.m_jin -= citynum * 100;
        // MyCmd goes through the setter, so the info panel updates at once.
        MyCmd -= citynum;
        l1_logic.Instance.UpdateMetaGroup();

        SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);

        // Passes the map's SelectedCity list; the cities are developed with their saved slots.
        yield return StartCoroutine(DevCityList(m_l1_map.SelectedCity));

        // Returns to idle after every development message and experience award has finished.
        CmdExit();
    }
    #region
    /// <summary>
    /// Lets the adviser propose a development round at the start of a quarter. It returns silently
    /// unless every condition holds, and it does not call CmdEnter or CmdExit.
    /// </summary>
    public IEnumerator PlayerCanmouAdviseDev(DataGroup group)
    {
        // Only a player group gets the proposal.
        if (!group.m_isplayer)
            yield break;
        // Only when no command has been spent yet this month, that is, the count still equals its
        // maximum.
        if (group.m_cmdnum != group.m_cmdnum_max)
            yield break;

        // Requires an adviser, who speaks the proposal.
        if (group.Canmou == null)
            yield break;
        // Only in months 1, 4, 7 and 10.
        if (Datacenter.Instance.Month != 1
            && Datacenter.Instance.Month != 4
            && Datacenter.Instance.Month != 7
            && Datacenter.Instance.Month != 10)
            yield break;
        // The highest owned tech level sets the cap: 18, 9 or 3 cities; with none of the three the
        // proposal is skipped.
        int max_citynum = 0;
        if (group.HasTech(TECH_ITEM.KAIFA_LV3))
            max_citynum = 18;
        else if (group.HasTech(TECH_ITEM.KAIFA_LV2))
            max_citynum = 9;
        else if (group.HasTech(TECH_ITEM.KAIFA_LV1))
            max_citynum = 3;
        else yield break;
        // Candidates are this group's cities that are not yet fully developed.
        List<DataCity> citylist =
            Datacenter.Instance.GetCityByFilter(
            new Datacenter.CityFilter((DataCity city) =>
            {
                if (city.m_groupid == group.m_id)
                    return !l1_helper.isDevFull(city);
                return false;
            }));
        // Fewer than two candidates is not worth proposing.
        if (citylist.Count < 2)
            yield break;
        // Random cities are dropped until the cap is met: 12 candidates under the 9-city cap lose
        // 3 at random.
        while (citylist.Count > max_citynum)
        {
            citylist.RemoveAt(Random.Range(0, citylist.Count));
        }
        // 100 gold per city; nine cities need 900 gold.
        int needjin = citylist.Count * 100;
        // The proposal is skipped when the group cannot pay the full amount.
        if(citylist.Count*100>group.m_jin)
            yield break;
        string advstr = string.Format("大人，是否願意花{0}金開發{1}座城市？",
            needjin, citylist.Count);
        // The adviser's line stays up while the confirm dialog asks whether to accept.
        m_talkbox.Show(group.Canmou.m_id, advstr, 0.0f, false);
        m_ui_confirm.Show(
            string.Format("是否同意{0}的建議？",
            group.Canmou.ToColorStr(true)));
        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }
        // The talk box is closed whichever answer was given.
        m_talkbox.Close();
        if (m_ui_confirm.NoClicked)
        {
            yield break;
        }
        CloseDynUI();
        // Payment and the command are taken from m_mygroup, which other commands also charge.
        m_mygroup.m_jin -= needjin;
        // The whole batch costs one command, unlike KaifaCoroutine which charges one per city.
        MyCmd--;
        l1_logic.Instance.UpdateMetaGroup();
        SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);
        // Runs the same development routine as a manual order.
        yield return StartCoroutine(DevCityList(citylist));
    }
    #endregion
    //巡察
    IEnumerator XunchaCoroutine()
    {
        // Sends one free hero on patrol in an own city; a random event follows, and the hero and
        // one command are spent afterwards.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        // No commands left ends with a message and no cost.
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        m_tips.SetText("巡察<命令消耗>");
        List<DataCity> mycity =m_mygroup.GetCities();
        List<DataCity> city_range = new List<DataCity>();
        // A city qualifies only if it has at least one hero for whom isFree is true.
        foreach (DataCity checkcity in mycity)
        {
            List<DataHero> checkherolist =
                checkcity.GetHeroByFilter(
                new DataCity.HeroFilter((DataHero hero) =>
                {
                    if (hero.isFree())
                        return true;
                    return false;
                }));
            if (checkherolist.Count > 0)
                city_range.Add(checkcity);
        }
        // No such city ends the command.
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        //選擇執行命令的都市
        m_l1_map.WaitingSelect(city_range, 1, 1);
        m_yesno.Show(false, true);
        // Waits for a single map pick or No.
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        //選擇執行命令的都市
        DataCity destcity
            = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //選擇能夠執行命令的武將
        CloseDynUI();
        m_tips.SetText("請選擇執行命令的武將");
        // The hero list repeats the isFree filter for the chosen city, so every listed hero can
        // act.
        List<DataHero> hero_range = destcity.GetHeroByFilter(
            new DataCity.HeroFilter((DataHero hero) =>{
                if (hero.isFree())
                    return true;
                return false;
            })
            );
        listv2_celllist celllist = listv2_celllist.FromHerolist(hero_range);
        // Exactly one hero is required.
        m_uilistv2.Show(celllist,
            1,
            1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        CloseDynUI();

        // The event runs to completion, including any dialogs and experience, before the hero is
        // marked.
        yield return StartCoroutine(
                XunchaRandomEvent(hero_range[m_uilistv2.LastClicked])
                );

        // Marking the hero after the event keeps the same hero from being offered again this turn,
        // if isFree checks this flag.
        hero_range[m_uilistv2.LastClicked].m_acted = true;
        // One command per patrol; cancelling earlier spends nothing.
        MyCmd--;
        CmdExit();
    }
    /// <summary>
    /// Picks one patrol event at random and plays its dialog, changing public support (Minzhong),
    /// the group's ShengwangBase, resources, reserve troops and the hero's experience and fame.
    /// </summary>
    IEnumerator XunchaRandomEvent( DataHero hero)
    {
        // The city affected is the hero's own city.
        DataCity destcity = hero.m_datacity;
        // Events 1 and 2 are always possible; 0 and 3 are added only when the hero's group can
        // afford them.
        List<int> xunchalist = new List<int>();
        xunchalist.Add(1);
        xunchalist.Add(2);
        // Event 0 needs more than 1000 grain.
        if (hero.m_datagroup.m_liang > 1000)
            xunchalist.Add(0);
        // Event 3 needs more than 200 gold.
        if(hero.m_datagroup.m_jin>200)
            xunchalist.Add(3);
        // Random.Range with ints excludes the upper bound, so each event in the pool is equally
        // likely: with grain 1500 and gold 100 the pool is 1, 2 and 0, each at one in three.
        int random_idx = Random.Range(0, xunchalist.Count);
        int xunchaid = xunchalist[random_idx];
        // Event 0: the people ask for 1000 grain.
        if (xunchaid == 0)//0:领主给我们粮食
        {
            m_talkbox.Show(504, "我們快餓死了,給我們1000糧食吧？", 0.0f, true);
            //询问领主是否开仓放粮，一定概率增加领主声望和看情况增加城市的民忠
            m_ui_confirm.Show("給他們1000糧食嗎？");
            // Waits for the player's answer to the request.
            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            // Closes the talk box and dialog before the result message.
            l1_logic.Instance.CloseDynUI();
            if (m_ui_confirm.NoClicked)//拒绝
            {
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string text = string.Format("{0}的民忠下降了.", destcity.ToColorStr());
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                // Subtracting the clamped amount stops at zero: Minzhong 4 loses 4, not 6.
                destcity.Minzhong -= Mathf.Clamp(6, 0, destcity.Minzhong);
                // ShengwangBase is reduced the same way and cannot go below zero.
                m_mygroup.ShengwangBase -= Mathf.Clamp(6, 0, m_mygroup.ShengwangBase);
                l1_logic.Instance.UpdateMetaGroup();
            }
            else if (m_ui_confirm.YesClicked)//决定开仓
            {
                SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);
                string text = string.Format("{0}的民忠上升了.", destcity.ToColorStr());
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                // Adding the clamped headroom stops at MinzhongMax: a city 3 below the maximum
                // gains 3.
                destcity.Minzhong += Mathf.Clamp(6, 0, DataCity.MinzhongMax - destcity.Minzhong);
                // The grain payment stops at zero, though the event is only offered above 1000
                // grain.
                m_mygroup.m_liang -= Mathf.Clamp(1000, 0, m_mygroup.m_liang);
                // The ShengwangBase reward is added without an upper clamp.
                m_mygroup.ShengwangBase += 6;
                l1_logic.Instance.UpdateMetaGroup();
                // Helping earns the patrolling hero 50 experience; refusing earns none.
                yield return StartCoroutine(
                   AddExp(hero, 50));
                
            }

        }
        else if (xunchaid == 3)//3:领主借金钱
        {
            //大人能否借我200金给母亲治病
            m_talkbox.Show(505, "大人，能否借我200金給母親治病？", 0.0f, true);
            //询问领主是否借款
            m_ui_confirm.Show("給他200金嗎？");
            // Event 3: a request for 200 gold, handled like event 0 with smaller changes.
            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            l1_logic.Instance.CloseDynUI();
            if (m_ui_confirm.NoClicked)//拒绝
            {
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string text = string.Format("{0}的民忠下降了.", destcity.ToColorStr());
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                // Refusing costs 2 public support and 2 ShengwangBase, each stopping at zero.
                destcity.Minzhong -= Mathf.Clamp(2, 0, destcity.Minzhong);
                m_mygroup.ShengwangBase -= Mathf.Clamp(2, 0, m_mygroup.ShengwangBase);
                l1_logic.Instance.UpdateMetaGroup();
            }
            else if (m_ui_confirm.YesClicked)//决定借金
            {
                SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);
                string text = string.Format("{0}的民忠上升了.", destcity.ToColorStr());
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                // Lending raises public support by up to 4 and ShengwangBase by 4, and takes up to
                // 200 gold.
                destcity.Minzhong += Mathf.Clamp(4, 0, DataCity.MinzhongMax - destcity.Minzhong);
                m_mygroup.m_jin -= Mathf.Clamp(200, 0, m_mygroup.m_jin);
                m_mygroup.ShengwangBase += 4;
                l1_logic.Instance.UpdateMetaGroup();
                yield return StartCoroutine(
                   AddExp(hero, 50));

            }
        }
        else if (xunchaid == 1)//1:剿匪
        {
            // Event 1: bandits in the city. A message first, then a three-way choice on the
            // dynamic menu.
            m_ui_msgbox.Show(string.Format("發現有盜賊正在城中燒殺搶掠,請問{0}大人如何處理?",
                hero.ToColorStr(true)));
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            // The three options are handled as LastBtnId 1, 2 and 3 below.
            string[] menu = { "討伐", "說服", "不管" };
            // The menu is moved to the centre; the y and z positions are kept.
            m_dynmenu.transform.localPosition = new Vector3(0, m_dynmenu.transform.localPosition.y,m_dynmenu.transform.localPosition.z);
            // A null callback means the choice is read by polling Clicked and LastBtnId instead.
            m_dynmenu.Show(menu, null);
            while (!m_dynmenu.Clicked)
            {
                yield return 1;
            }
            // Option 1 uses the hero's WU as the success chance.
            if (m_dynmenu.LastBtnId == 1)//1討伐:
            {
                // A roll from 0 to 99, so WU 70 succeeds 70 times in 100 and WU of 100 or more
                // always succeeds.
                int rate = Random.Range(0, 100);
                if (rate < hero.WU)//有几率增加领主声望和城市民忠
                {
                    SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
                    string text = string.Format("{0}大人的英勇事蹟已經在城裏傳開,得到了百姓的稱讚", hero.ToColorStr(true));
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    text = string.Format("{0}的民忠上升了.", destcity.ToColorStr());
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    destcity.Minzhong += Mathf.Clamp(4, 0, DataCity.MinzhongMax - destcity.Minzhong);
                    m_mygroup.ShengwangBase += 4;
                    l1_logic.Instance.UpdateMetaGroup();
                    yield return StartCoroutine(
                   AddExp(hero, 50));
                    // Success also adds 25 fame through AddYongming, which does not yield.
                    AddYongming(hero, 25);
                }
                else//受伤
                {
                    SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                    string text = string.Format("{0}大人在讨贼的过程中受伤.", hero.ToColorStr(true));
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    // Failure still gives 25 experience and 5 fame but changes nothing else.
                    yield return StartCoroutine(
                   AddExp(hero, 25));
                    AddYongming(hero, 5);
                }
            }
            else if (m_dynmenu.LastBtnId == 2)//2收买：智力越高，收买的士兵越高，有几次失败，失败后损失民忠和声望
            {
                // Option 2 uses the hero's Zhi as the success chance, rolled the same way.
                int rate = Random.Range(0, 100);
                if (rate < hero.Zhi)
                {
                    SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
                    // Base recruits scale with population: 300000 people give a random base from
                    // 1000 up to 1499.
                    int shibing_base = Random.Range(destcity.m_renkou / 300, destcity.m_renkou / 200);
                    // The weaker and stronger of WU and Zhi set the range: base 1200, WU 60 and
                    // Zhi 80 give 720 to 960.
                    int shibing_min = shibing_base * Mathf.Min(hero.WU, hero.Zhi) / 100;
                    int shibing_max = shibing_base * Mathf.Max(hero.WU, hero.Zhi) / 100;
                    // The upper bound is excluded, so the example yields 720 to 959.
                    int shibing_add=Random.Range(shibing_min, shibing_max);
                    // The result is then forced into 200 to 3000 whatever the stats.
                    shibing_add = Mathf.Clamp(shibing_add, 200, 3000);
                    string text = string.Format("{0}大人已經說服{1}名盜賊加入預備軍",
                        hero.ToColorStr(true),shibing_add);
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    // Recruited bandits join the city's reserve troops, not a hero's unit.
                    destcity.m_yubeishibing += shibing_add;
                    l1_logic.Instance.UpdateMetaGroup();
                    yield return StartCoroutine(
                        AddExp(hero, 50));
                    AddYongming(hero, 10);
                }
                else
                {
                    SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                    string text = string.Format("盜賊帶著搶到手的錢糧逃走");
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    text = string.Format("{0}的民忠下降了。", destcity.ToColorStr());
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    // Failure costs 2 public support and 2 ShengwangBase, stopping at zero, and
                    // gives 25 experience.
                    destcity.Minzhong -= Mathf.Clamp(2, 0, destcity.Minzhong);
                    m_mygroup.ShengwangBase -= Mathf.Clamp(2, 0, m_mygroup.ShengwangBase);
                    l1_logic.Instance.UpdateMetaGroup();
                    yield return StartCoroutine(
                        AddExp(hero, 25));
                }
            }
            else if (m_dynmenu.LastBtnId == 3)//3不管:城市民忠下降
            {
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string text = string.Format("{0}的民忠下降了.", destcity.ToColorStr());
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                // Option 3 costs 4 of each with no experience.
                destcity.Minzhong -= Mathf.Clamp(4, 0, destcity.Minzhong);
                m_mygroup.ShengwangBase -= Mathf.Clamp(4, 0, m_mygroup.ShengwangBase);
                l1_logic.Instance.UpdateMetaGroup();
            }
        }
        else if (xunchaid == 2)//2:领主救拐走的妻子
        {
            // Event 2: a kidnapping. Refusing or failing loses support; succeeding mirrors the
            // bandit success.
            m_talkbox.Show(502, "我的妻子被強盜搶入山中,请大人救救她吧?", 0.0f, true);
            m_ui_confirm.Show("是否進山討賊?");
            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            l1_logic.Instance.CloseDynUI();
            if (m_ui_confirm.NoClicked)//拒绝：城市民忠下降
            {
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string text = string.Format("{0}大人見死不救的事情已經在城裏傳開", hero.ToColorStr(true));
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                text = string.Format("{0}的民忠下降了.", destcity.ToColorStr());
                m_ui_msgbox.Show(text);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                destcity.Minzhong -= Mathf.Clamp(4, 0, destcity.Minzhong);
                m_mygroup.ShengwangBase -= Mathf.Clamp(4, 0, m_mygroup.ShengwangBase);
                l1_logic.Instance.UpdateMetaGroup();
            }
            else if (m_ui_confirm.YesClicked)//决定讨贼
            {
                // Success chance is WU out of 100, as for the bandit fight.
                int rate = Random.Range(0, 100);
                if (rate < hero.WU)// 有武力几率成功
                {
                    SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
                    string text = string.Format("{0}大人的英勇事蹟已經在城裏傳開,受到了百姓的稱讚",
                        hero.ToColorStr(true));
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    text = string.Format("{0}的民忠上升了.", destcity.ToColorStr());
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    destcity.Minzhong += Mathf.Clamp(4, 0, DataCity.MinzhongMax - destcity.Minzhong);
                    m_mygroup.ShengwangBase += 4;
                    l1_logic.Instance.UpdateMetaGroup();
                    yield return StartCoroutine(
                        AddExp(hero, 50));
                    AddYongming(hero, 25);
                }
                else//否则负伤
                {
                    SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                    string text = string.Format("{0}大人在討賊的過程中受了傷.", hero.ToColorStr(true));
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    yield return StartCoroutine(
                        AddExp(hero, 25));
                    // Failure here gives 10 fame, more than the 5 for a failed bandit fight.
                    AddYongming(hero, 10);
                }
            }
        }
        // Yields one last frame before the caller continues.
        yield return 0;
    }

    //掠奪
    IEnumerator LueduoCoroutine()
    {
        // Raids an own city with one free hero: after a warning and confirm, l1_helper.Lueduo
        // applies the effects, the hero is marked acted and one command is spent.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        // No commands left ends with a message.
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        m_tips.SetText("掠奪<命令消耗>");
        List<DataCity> mycity =
            m_mygroup.GetCities();
        // Same city filter as patrol: own cities with at least one free hero.
        List<DataCity> city_range = new List<DataCity>();
        foreach (DataCity checkcity in mycity)
        {
            List<DataHero> checkherolist =
                checkcity.GetHeroByFilter(
                new DataCity.HeroFilter((DataHero hero) =>
                {
                    if (hero.isFree())
                        return true;
                    return false;
                }));
            if (checkherolist.Count > 0)
                city_range.Add(checkcity);
        }
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        //选择执行命令的都市
        m_l1_map.WaitingSelect(city_range, 1, 1);
        // Waits for one map pick or No.
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        //选择能保执行命令的城市
        DataCity destcity =
            Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //选择能保执行命令的武将
        CloseDynUI();
        m_tips.SetText("請選擇執行命令的武將.");
        // Only free heroes of the chosen city are offered.
        List<DataHero> hero_range = destcity.GetHeroByFilter(
            new DataCity.HeroFilter((DataHero hero) =>
            {
                if (hero.isFree())
                    return true;
                return false;
            })
            );
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1,
            1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        // LastClicked indexes hero_range because the cells were built from it.
        DataHero desthero = hero_range[m_uilistv2.LastClicked];

        CloseDynUI();
        // The adviser's warning appears only if the group has one; the confirm follows either way.
        if (m_mygroup.Canmou != null)
        {
            m_talkbox.Show(m_mygroup.Canmou.m_id, "這樣必定會引起民眾的公憤,請三思...",0.0f,true);
        }
        // The confirm names the city about to be raided.
        m_ui_confirm.Show(string.Format("確定要對{0}進行掠奪嗎？",
            destcity.ToColorStr()));
        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }
        CloseDynUI();
        if (m_ui_confirm.NoClicked)
        {
            CmdExit();
            yield break;
        }
        else if (m_ui_confirm.YesClicked)
        {
            // The loss message comes before the effect is applied.
            SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
            string text = string.Format("{0}軍的聲望降低了",
            m_mygroup.m_master.ToColorStr(true));
            m_ui_msgbox.Show(text);
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            // All resource and support changes happen inside l1_helper.Lueduo.
            l1_helper.Lueduo(desthero);
            desthero.m_acted = true;
            // One command is spent only after Yes.
            MyCmd--;
            l1_logic.Instance.UpdateMetaGroup();
            // The raiding hero gets 50 experience.
            yield return StartCoroutine(
                        AddExp(desthero, 50));
        }
        CmdExit();
    }

    //市場
    IEnumerator ShichangCoroutine()
    {
        // Converts between gold and grain through the market panel. It is only possible when
        // l1_helper.CanMarket allows it; otherwise a message explains and nothing is spent.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        if (l1_helper.CanMarket(m_mygroup))
        {
            // The command check happens only after the market check, so a closed market is
            // reported even with no commands left.
            if (m_mygroup.m_cmdnum == 0)
            {
                yield return StartCoroutine(ShowCmdOver());
                CmdExit(); 
                yield break;
            }
            m_tips.SetText("市場<命令消耗>");
            m_uimaimai.Show(m_mygroup);
            // Waits for Yes or No on the market panel.
            while (!m_uimaimai.YesClicked && !m_uimaimai.NoClicked)
            {
                yield return 1;
            }
            if (m_uimaimai.YesClicked)
            {
                // One command is spent only when the trade is confirmed.
                MyCmd--;
                // The slider value becomes the new gold total, replacing rather than adding.
                m_mygroup.m_jin = (int)m_uimaimai.m_slider.value;
                // The part of the slider range not kept as gold becomes grain at CalcMiPerJin:
                // maxValue 1000, value 600 and rate 2.5 give 600 gold and (int)(400 * 2.5) = 1000
                // grain.
                m_mygroup.m_liang = (int)((m_uimaimai.m_slider.maxValue-m_uimaimai.m_slider.value)*Datacenter.Instance.CalcMiPerJin(m_mygroup));
                UpdateMetaGroup();
            }
        }
        else
        {
            // Shown when the market check fails; no command is spent.
            m_ui_msgbox.Show("本月不可進行交易");
            while (!m_ui_msgbox.Clicked)
                yield return 1;
        }
        CmdExit();
    }

    /// <summary>
    /// Decides whether a tech can be started or bought now. The prerequisite must be owned and the
    /// tech itself not yet owned; the price and, for reputation-gated techs, Shengwang are checked
    /// against m_mygroup.
    /// </summary>
    bool isReadytoDev(DataGroup group,TECH_ITEM item)
    {
        // NONE means the tech has no prerequisite.
        TECH_ITEM need_item =
            TechData.GetNeedItem(item);
        if (need_item != TECH_ITEM.NONE)
        {
            if (!group.HasTech(need_item))
                return false;
        }
        // An already owned tech returns false.
        if (!group.HasTech(item))
        {
            TechData.NeedType need_type =TechData.GetNeedType(item);
            if (need_type == TechData.NeedType.GOLD)
            {
                // A gold tech also requires that no research is in progress, since only one item
                // is researched at a time.
                if (m_mygroup.m_techdata.m_cur_research_item == TECH_ITEM.NONE
                    && m_mygroup.m_jin >= TechData.GetPriceNeed(item))
                    return true;
            }
            else if (need_type == TechData.NeedType.SHENGWANG)
            {
                // A reputation tech needs enough Shengwang and the gold price, but does not care
                // about ongoing research.
                int shengwang = TechData.GetShengwangNeed(item);
                if (m_mygroup.Shengwang >= shengwang
                    && m_mygroup.m_jin >= TechData.GetPriceNeed(item))
                {
                    return true;
                }
            }
        }
        // Any other need type, or a failed check, returns false.
        return false;
    }
    /// <summary>
    /// Lets the player start a gold-priced research or buy a reputation-gated tech. It spends gold
    /// but no command.
    /// </summary>
    IEnumerator TechCoroutine()
    {
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        m_tips.SetText("科技研究");
        // Cells follow the order of TechData.ItemList, which the click handler relies on.
        listv2_celllist cell = listv2_celllist.FromTechlist(m_mygroup);

        // Remembers the last clicked tech for the Yes branch.
        TECH_ITEM item_select=TECH_ITEM.NONE;
        while (true)
        {
            m_uilistv2.Show(cell, 1, 1,false);
            // Sorting is switched off so cell positions keep matching TechData.ItemList indexes.
            m_uilistv2.Sortable = false;
            // OK stays hidden until a tech that passes isReadytoDev is clicked.
            m_uilistv2.m_ok.gameObject.SetActive(false);
            while (!m_uilistv2.NoClicked && !m_uilistv2.YesClicked)
            {
                if (m_uilistv2.CellClicked)
                {
                    // Maps the clicked cell directly to a tech through ItemList.
                    item_select = TechData.ItemList[m_uilistv2.LastClicked];
                    m_uilistv2.CellClicked = false;
                    // Hidden first, then shown only if the new pick is ready, so a ready pick
                    // followed by an unready one hides OK again.
                    m_uilistv2.m_ok.gameObject.SetActive(false);
                    if (isReadytoDev(m_mygroup,item_select))
                    {
                        m_uilistv2.m_ok.gameObject.SetActive(true);
                    }
                }
                yield return 1;
            }
            if (m_uilistv2.NoClicked)
            {
                break;
            }
            else if (m_uilistv2.YesClicked)
            {
                // The need type decides between starting research and buying at once.
                TechData.NeedType type = TechData.GetNeedType(item_select);
                if (type == TechData.NeedType.GOLD)
                {
                    string techconfirmstr = string.Format("研發{0}需要花費{1}金,消耗{2}個月的時間。是否繼續？",
                        TechData.GetItemNameRichText(item_select),
                        TechData.GetPriceNeed(item_select),
                        TechData.GetMonthNeed(item_select)
                        );
                    m_ui_confirm.Show(techconfirmstr);
                    while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
                    {
                        yield return 1;
                    }
                    if (m_ui_confirm.YesClicked)
                    {
                        // Starting research resets the month counter and records the item; the
                        // tech is finished elsewhere as months pass.
                        m_mygroup.m_techdata.m_used_month = 0;
                        m_mygroup.m_techdata.m_cur_research_item = item_select;
                        m_mygroup.m_jin -=
                            TechData.GetPriceNeed(item_select);
                        // Gold is deducted once at the start, and the coroutine leaves the loop.
                        break;
                    }
                    else if (m_ui_confirm.NoClicked)
                    {
                        // Declining the confirm also leaves the loop, ending the command instead
                        // of returning to the list.
                        break;
                    }
                 }
                 else if (type == TechData.NeedType.SHENGWANG)
                {
                    string techconfirmstr = string.Format("購買{0}需要花費{1}金。是否繼續？",
                        TechData.GetItemNameRichText(item_select),
                        TechData.GetPriceNeed(item_select)
                        );
                    m_ui_confirm.Show(techconfirmstr);
                    while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
                    {
                        yield return 1;
                    }
                    if (m_ui_confirm.YesClicked)
                    {
                        // A reputation tech is granted at once by adding it to the owned list.
                        m_mygroup.m_techdata.m_item_valid.Add(item_select);
                        string techresearch_str = string.Format("獲得{0}！",
                            TechData.GetItemNameRichText(item_select));
                        // The system message is shown for 3 seconds, and the coroutine waits the
                        // same 3 seconds.
                        m_uisysinfo.ShowSysInfo(techresearch_str, 3);
                        yield return new WaitForSeconds(3.0f);
                        // The price is deducted after the wait.
                        m_mygroup.m_jin -=
                            TechData.GetPriceNeed(item_select);
                        break;
                    }
                    else if (m_ui_confirm.NoClicked)
                    {
                        break;
                    }
                }
            }
            // Yields a frame before the list would be shown again.
            yield return 1;
        }
        CmdExit();
    }
    #region
    //搜索
    IEnumerator SousuoCoroutine()
    {
        // Searches an own city with one free hero. Confirming spends the hero and one command; the
        // search then finds either a person to recruit, or gold or grain, or nothing.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        // No commands left ends with a message.
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit();
            yield break;
        }
        m_tips.SetText("搜索<命令消耗>");
        List<DataCity> mycity =
            m_mygroup.GetCities();
        List<DataCity> city_range = new List<DataCity>();
        foreach (DataCity checkcity in mycity)
        {
            List<DataHero> checkherolist =
                checkcity.GetHeroByFilter(
                new DataCity.HeroFilter((DataHero hero) =>
                {
                    if (hero.isFree())
                        return true;
                    return false;
                }));
            if (checkherolist.Count > 0)
                city_range.Add(checkcity);
        }
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        //选择执行命令的都市
        m_l1_map.WaitingSelect(city_range, 1, 1);
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        //选择能保执行命令的城市
        DataCity destcity =
            Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //选择能保执行命令的武将
        CloseDynUI();
        m_tips.SetText("請選擇執行命令的武將.");
        List<DataHero> hero_range = destcity.GetHeroByFilter(
            new DataCity.HeroFilter((DataHero hero) =>
            {
                if (hero.isFree())
                    return true;
                return false;
            })
            );
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1,
            1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        // The searching hero, taken from the list by LastClicked.
        DataHero sourcehero = hero_range[m_uilistv2.LastClicked];

        CloseDynUI();
        m_ui_confirm.Show(string.Format("確定要對{0}進行搜索嗎？",
            destcity.ToColorStr()));
        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }
        CloseDynUI();
        if (m_ui_confirm.NoClicked)
        {
            CmdExit();
            yield break;
        }
        else if (m_ui_confirm.YesClicked)
        {
            // The hero and the command are spent before the outcome is known.
            sourcehero.m_acted = true;
            MyCmd--;
            // A non-null result means a person was found; null falls back to the item search.
            DataHero foundhero = Datacenter.Instance.CalcSousuoHero(sourcehero);
            // With nobody found, the resource chance is a roll from 0 to 100 below Zhi: Zhi 50
            // succeeds 50 times in 101.
            if (foundhero == null)
            {
                //发现物品--智力几率
                if (Random.Range(0, 101) < sourcehero.Zhi)
                {
                    SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
                    string search_rs = string.Empty;
                    // Gold is chosen with chance Shangye / (Shangye + Nongye): 300 and 100 give 75
                    // percent gold. If both are 0 the ratio is NaN, the comparison is false, and
                    // grain is found.
                    if (Random.Range(0.0f, 1.0f) < (float)destcity.Shangye / (float)(destcity.Shangye+destcity.Nongye))
                    {
                        // The amount lies between Zhi and Shangye whichever is larger, with the
                        // upper end excluded: Zhi 60 and Shangye 300 give 60 to 299 gold.
                        int min = Mathf.Min(sourcehero.Zhi,destcity.Shangye);
                        int max = Mathf.Max(sourcehero.Zhi, destcity.Shangye); 
                        int jin_grow = Random.Range(min,max);
                        search_rs = string.Format("在城中搜索到{0}金", jin_grow);
                        sourcehero.m_datagroup.m_jin += jin_grow;
                    }
                    else
                    {
                        int min = Mathf.Min(sourcehero.Zhi, destcity.Nongye);
                        int max = Mathf.Max(sourcehero.Zhi, destcity.Nongye); 
                        int liang_grow = Random.Range(min, max);
                        search_rs = string.Format("在城中搜索到{0}糧", liang_grow);
                        sourcehero.m_datagroup.m_liang += liang_grow;
                    }
                    m_ui_msgbox.Show(search_rs);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    yield return StartCoroutine(
                                AddExp(sourcehero,
                                50));
                    // The display is refreshed after the resource and experience changes.
                    l1_logic.Instance.UpdateMetaGroup();
                }
                else//否则失败
                {
                    SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                    string text = string.Format("沒有任何發現...");
                    m_ui_msgbox.Show(text);
                    while (!m_ui_msgbox.Clicked)
                    {
                        yield return 1;
                    }
                    yield return StartCoroutine(
                                AddExp(sourcehero,
                                25));
                }
            }
            else
            {
                // The confirm and the found person's info panel are shown together.
                string text = string.Format("發現一名叫{0}的人才,是否登用?", foundhero.ToColorStr(true));
                m_ui_confirm.Show(text);
                m_l1_heroinfo.Show(foundhero);
                while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
                {
                    yield return 1;
                }
                // Declining still gives 75 experience.
                if (m_ui_confirm.NoClicked)
                {
                    yield return StartCoroutine(
                                AddExp(sourcehero,
                                75));
                }
                else if (m_ui_confirm.YesClicked)
                {
                    // The recruitment roll is made with 0 as its third argument, where
                    // DengyongCoroutine passes 500.
                    if (Datacenter.Instance.CalcDengyong(sourcehero, foundhero, 0))
                    {
                        SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
                        m_talkbox.Show(foundhero.m_id, "我對貴軍仰慕已久,願效犬馬之勞.", 0.0f, true);
                        while (!m_talkbox.Clicked)
                        {
                            yield return 1;
                        }
                        // A recruited person starts working in the searched city.
                        Datacenter.Instance.HeroGoWork(foundhero, destcity);
                        // Loyalty is set fresh for this group.
                        foundhero.m_zhong =
                            Datacenter.Instance.CalcNewZhong(
                            foundhero, m_mygroup);
                        // The new recruit cannot act again this turn.
                        foundhero.m_acted = true;
                        yield return StartCoroutine(
                            AddExp(sourcehero,
                            150));
                    }
                    else
                    {
                        SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                        m_talkbox.Show(foundhero.m_id, "我無心謀官,請回吧...", 0.0f, true);
                        while (!m_talkbox.Clicked)
                        {
                            yield return 1;
                        }
                        // A refused person is moved by HeroGoXiaye, and the searcher still gets
                        // 100 experience.
                        Datacenter.Instance.HeroGoXiaye(foundhero);
                        yield return StartCoroutine(
                            AddExp(sourcehero,
                            100));
                    }
                }
            }

        }
        CmdExit();
    }
    #endregion

    /* 褒賞命令 */
    IEnumerator BaojiangCoroutine()
    {
        // Used as the gold cost per rewarded hero: each hero rewarded costs 100 gold.
        int expadd__ = 100;
        // Base amount passed to CalcZhongGrow for each hero.
        int zhongadd__ = 100;
        // Rewards up to several heroes at 100 gold each; all of them together cost one command.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit();
            yield break;
        }
        m_tips.SetText("褒獎<金100 命令消耗>");

        // Needs at least 100 gold for one hero.
        if (m_mygroup.m_jin < expadd__)
        {
            m_ui_msgbox.Show("沒有足夠的資金進行褒獎。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Candidates are living non-master heroes of Datacenter.Instance.PlayerGroup whose loyalty
        // is below 100.
        List<DataHero> hero_range =
            Datacenter.Instance.GetHeroByFilter(
                new Datacenter.HeroFilter(
                    (DataHero hero) =>
                    {
                        // Heroes already at loyalty 100 are left out, since the reward would add
                        // nothing.
                        if (!hero.Dead()
                            && hero.m_groupid == Datacenter.Instance.PlayerGroup
                            && !hero.isMaster
                            && hero.m_zhong < 100)
                            return true;
                        return false;
                    })
                    );
        if (hero_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有需要褒獎的武將。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Gold limits how many heroes can be picked: 350 gold allows 3.
        int baojianghero_num = m_mygroup.m_jin / expadd__;
        // The player may pick from 1 up to that many heroes.
        m_uilistv2.Show(
                listv2_celllist.FromHerolist(hero_range),
                1,//min
                baojianghero_num, false//max
                );
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }

        CloseDynUI();
        // SelectedCell holds list indexes, which map into hero_range.
        foreach (int heroidx in m_uilistv2.SelectedCell)
        {
            SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
            DataHero desthero = hero_range[heroidx];
            // The loyalty gain is computed by Datacenter for this hero.
            int zhonggrow =
                Datacenter.Instance.CalcZhongGrow(desthero, zhongadd__);
            string text = string.Format("多謝！");
            m_talkbox.Show(desthero.m_id, text, 0.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }
            // Loyalty is capped at 100: loyalty 95 with gain 12 ends at 100.
            desthero.m_zhong +=
                Mathf.Clamp(zhonggrow, 0, 100 - desthero.m_zhong);
            // Gold is paid per hero inside the loop.
            m_mygroup.m_jin -= expadd__;
        }
        // The display is refreshed once after all heroes.
        UpdateMetaGroup();
        
        // One command for the whole batch.
        MyCmd--;
        CmdExit();
    }

    //***** 人事命令
    //任命參謀
    IEnumerator RenmingCanmouCoroutine()
    {
        // Appoints the group's adviser (Canmou) without spending a command or gold.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        m_tips.SetText("任命參謀");
        // Only living non-master heroes of Datacenter.Instance.PlayerGroup whose state is JUNSHI
        // can be chosen.
        List<DataHero> hero_range =
           Datacenter.Instance.GetHeroByFilter(
               new Datacenter.HeroFilter(
                   (DataHero hero) =>
                   {
                       if (!hero.Dead()
                           && hero.m_groupid == Datacenter.Instance.PlayerGroup
                           && !hero.isMaster
                           &&hero.m_state==HEROSTATE.JUNSHI)
                           return true;
                       return false;
                   })
                   );
        if (hero_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以任命為參謀的武將。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Exactly one hero must be picked.
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1,//min
            1, false//max
            );
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }

        CloseDynUI();
        // The chosen hero from the filtered list.
        DataHero desthero = hero_range[m_uilistv2.LastClicked];
        string text = string.Format("{0}軍的參謀現在由{1}來擔任。", 
        m_mygroup.m_master.ToColorStr(true),
            desthero.ToColorStr(true));
        m_ui_msgbox.Show(text);
        while (!m_ui_msgbox.Clicked)
        {
            yield return 1;
        }
        // The new adviser is assigned after the message, replacing any previous one.
        m_mygroup.Canmou = desthero;
        CmdExit();
    }
    //任命太守
    IEnumerator RenmingTaishouCoroutine()
    {
        // Appoints a city's taishou. It spends no command; the city is picked here and the hero in
        // RenmingTaishouInternalCoroutine.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        m_tips.SetText("任命太守");
        // Starts from all of the group's cities.
        List<DataCity> city_range =
            m_mygroup.GetCities();
            // The master's own city is removed from the choices; Remove does nothing if that city
            // is not in the list.
            city_range.Remove(m_mygroup.m_master.m_datacity);
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Exactly one city can be picked.
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);

        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }

        // The picked city is looked up by id.
        DataCity destcity =
            Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        // The hero choice and the assignment happen in the shared routine, which other code can
        // also start directly.
        yield return StartCoroutine(RenmingTaishouInternalCoroutine(destcity));
        CmdExit();

    }

    /// <summary>
    /// Lets the player pick any hero in the city and makes that hero its taishou. The force flag is
    /// passed on to the list widget as its fourth argument.
    /// </summary>
    public IEnumerator RenmingTaishouInternalCoroutine(DataCity destcity,bool force=false)
    {
        CloseDynUI();
        m_tips.SetText("請任命擔當太守的武將。");
        // Null filter: every hero in the city is a candidate.
        List<DataHero> hero_range = destcity.GetHeroByFilter(null);
        // Exactly one hero must be picked.
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1, 1, force);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            // No calls CmdExit here and ends without changing the taishou.
            CmdExit();
            yield break;
        }
        CloseDynUI();
        DataHero desthero = hero_range[m_uilistv2.LastClicked];
        string text = string.Format("{0}的太守現在由{1}來擔任。",
            destcity.ToColorStr(),
            desthero.ToColorStr(true));
        m_ui_msgbox.Show(text);
        while (!m_ui_msgbox.Clicked)
        {
            yield return 1;
        }
        // The taishou is set only after the message has been dismissed.
        destcity.Taishou = desthero;

    }


    //登用
    IEnumerator DengyongCoroutine()
    {
        // Recruits one hero from an own city's roster or from another group's city. The attempt
        // costs one command, and the 500 gold is paid only on success.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit();
            yield break;
        }
        m_tips.SetText("登用<500金 命令消耗>");

        // At least 500 gold is required before anything is offered.
        if (m_mygroup.m_jin < 500)
        {
            m_ui_msgbox.Show("沒有足夠的資金執行登用。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Possible envoys are this group's living heroes that are free.
        List<DataHero> source_range =
            Datacenter.Instance.GetHeroByFilter(
                new Datacenter.HeroFilter(
                    (DataHero hero) =>
                    {
                        if (!hero.Dead()
                            && hero.m_groupid == m_mygroup.m_id
                            && hero.isFree()) 
                            return true;
                        return false;
                    })
                    );
        if (source_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行登用的武將。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // A city qualifies if it is this group's and m_herolistWide is not empty, or if it belongs
        // to another group (id not 0) and has a working hero who is not the master.
        List<DataCity> city_range =
            Datacenter.Instance.GetCityByFilter(
            new Datacenter.CityFilter((DataCity city) =>
            {
                // Working non-master heroes of the city, used only for the second clause.
                List<DataHero> herolist = city.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>
                    {
                        if (hero.isWork()
                            && !hero.isMaster)
                            return true;
                        return false;
                    })
                    );

                // Cities with group id 0 never pass the second clause.
                if ((city.m_groupid == m_mygroup.m_id
                    && city.m_herolistWide.Count > 0)
                    || (city.m_groupid != 0
                    && city.m_groupid != m_mygroup.m_id
                    && herolist.Count > 0)
                    )
                    return true;
                return false;
            })
            );

        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }

        //選擇執行城市
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false,true);
        
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        
        // The picked city is looked up by id.
        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //選擇目標
        CloseDynUI();
        m_tips.SetText("請選擇要登用的目標武將.");
        // Targets come from m_herolistWide in an own city, or from the non-master heroes of a
        // foreign city.
        List<DataHero> hero_range=null;
        // GetRange makes a separate list, so changes to m_herolistWide during the command do not
        // shift the indexes used below.
        if (destcity.m_groupid == m_mygroup.m_id)
            hero_range = destcity.m_herolistWide.GetRange(0, destcity.m_herolistWide.Count);
        else
        {
            // In a foreign city the master cannot be targeted.
            hero_range = destcity.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>
                    {
                        if(!hero.isMaster)
                        {
                            return true;
                        }
                        return false;
                    }));
        }
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1, 1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        //選擇登用目標
        DataHero desthero = hero_range[m_uilistv2.LastClicked];
        // Difficulty estimate, 0 to 101, set only when the adviser is present.
        int act_drate=0;        
        bool succ = false;

        // Stays true unless the player accepts the suggested envoy.
        bool select_source=true;
        // l1_helper suggests the best envoy for this target; null skips the suggestion.
        DataHero sourcehero =
            l1_helper.CalcBestDengyongSource(desthero,m_mygroup);
        // The suggested envoy speaks first and the player confirms or declines.
        if (sourcehero != null)//参谋可用
        {
            string sourcetalk=string.Empty;
            // The line differs when the suggested envoy is the master.
            if (sourcehero.isMaster)
                sourcetalk = string.Format("我親自前往登用{0}.",desthero.ToColorStr(true));
            else
                sourcetalk = string.Format("在下願意前往登用{0}.", desthero.ToColorStr(true));
            m_talkbox.Show(sourcehero.m_id,sourcetalk, 0.0f, true); 
            string dengyongconfirmstr = string.Format("費用:500金\n讓{0}去登用{1}吗?",
                sourcehero.ToColorStr(true), desthero.ToColorStr(true));
            m_ui_confirm.Show(dengyongconfirmstr);
            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            if (m_ui_confirm.YesClicked)
            {
                // Accepting the suggestion skips the manual pick below.
                select_source = false;
                // The result is decided at once by Datacenter, with 500 as the third argument.
                succ = Datacenter.Instance.CalcDengyong(sourcehero, desthero, 500);
            }
        }
        // Reached when there was no suggestion or the player declined it.
        if (select_source)//需另选人登用
        {
            m_tips.SetText("派誰去登用？");
            m_uilistv2.Show(listv2_celllist.FromHerolist(source_range),
                1, 1,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                yield return 1;
            }
            if (m_uilistv2.NoClicked)
            {
                CmdExit();
                yield break;
            }

            // The first manual pick of the envoy.
            sourcehero = source_range[m_uilistv2.LastClicked];

            // Loops until the player sends the envoy or cancels; Change picks another envoy and
            // asks again.
            while (true)
            {
                CloseDynUI();
                // With an adviser, the difficulty estimate is shown as a hint before each confirm.
                if (m_mygroup.Canmou != null)
                {
                    // Datacenter's estimate, later compared against a random roll.
                    act_drate = Datacenter.Instance.PreCalcDengyong(sourcehero, desthero, 500);
                    // A higher adviser Zhi gives a smaller error rate: Zhi 80 gives 0.2.
                    float wucha_rate = Mathf.Clamp((100 - m_mygroup.Canmou.Zhi) / 100.0f, 0.0f, 1.0f);
                    act_drate += Random.Range(-1, 1) * 100 * (int)wucha_rate;
                    // Kept within 0 to 101; the top value 101 can never be beaten by the roll
                    // below, which ends at 99.
                    act_drate = Mathf.Clamp(act_drate, 0, 101);
                    string canmou_str=string.Empty;
                    // 20 or less gives the confident hint, 21 to 75 the middle hint, above 75 the
                    // doubtful hint.
                    if (act_drate <= 20)
                        canmou_str = string.Format("{0}對主公仰慕已久,在下認為此事必成.", desthero.ToColorStr(true));
                    else if (act_drate <= 75)
                        canmou_str = string.Format("{0}似乎很滿意現在的生活狀況.", desthero.ToColorStr(true));
                    else
                        canmou_str = string.Format("在下認為此事甚難.");
                    Debug.Log("canmou diffrate = "+act_drate.ToString());
                    m_talkbox.Show(m_mygroup.Canmou.m_id,canmou_str,0.0f,false); 
                }
                string dengyongconfirmstr = string.Format("費用:500金\n讓{0}去登用{1}吗?",
                    sourcehero.ToColorStr(true), desthero.ToColorStr(true));
                // The recruitment panel offers Yes, No and Change.
                m_uidengyong.Show(dengyongconfirmstr);
                while (!m_uidengyong.YesClicked
                    && !m_uidengyong.NoClicked
                    && !m_uidengyong.ChangeClicked)
                {
                    yield return 1;
                }
                // Yes leaves the loop with the current envoy.
                if (m_uidengyong.YesClicked)
                {
                    break;
                }
                else if (m_uidengyong.NoClicked)
                {
                    CmdExit();
                    yield break;
                }
                else//m_uidengyong.ChangeClicked
                {
                    // Change shows the envoy list again.
                    m_tips.SetText("派誰去登用？");
                    m_uilistv2.Show(listv2_celllist.FromHerolist(source_range),
                        1, 1,false);
                    while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                    {
                        yield return 1;
                    }
                    if (m_uilistv2.NoClicked)
                    {
                        // Cancelling the new pick keeps the previous envoy and shows the panel
                        // again.
                        continue;
                    }
                    sourcehero = source_range[m_uilistv2.LastClicked];
                }
            }
            CloseDynUI();
            // With an adviser, the outcome comes from the same estimate as the hint: success needs
            // a roll from 0 to 99 above it, so 30 succeeds 69 times in 100.
            if (m_mygroup.Canmou != null)//参谋参选
            {
                if(Random.Range(0,100)>act_drate)
                    succ=true;
                else
                    succ=false;
            }
            else
            {
                // Without an adviser, Datacenter decides directly.
                succ = Datacenter.Instance.CalcDengyong(sourcehero, desthero, 500);
            }
        }

        CloseDynUI();
        string desthero_talk=string.Empty;
        // Success moves the target into this group; failure only gives some experience and adds
        // hostility.
        if (succ)
        {
            // The target's taishou flag and city are saved before it moves, so the city it left
            // can be given a new taishou afterwards.
            bool needselect_taishou = desthero.m_taishou;
            DataCity needselect_taishou_city = desthero.m_datacity;
            SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
            desthero_talk = "我對貴軍仰慕已久,我這就隨你去！";
            // Recruiting from another group adds 5 hostility toward it.
            if (desthero.m_groupid != 0)
            {
                l1_helper.AddHate(m_mygroup.m_id, desthero.m_groupid, 5);
            }
            // A hero serving elsewhere joins through HeroJoin; anyone else starts work through
            // HeroGoWork.
            if (desthero.isWork())
            {
                if (desthero.m_datacity != null)
                {
                    // Troops the target led are returned to its old city's reserve before it
                    // leaves.
                    desthero.m_datacity.m_yubeishibing += desthero.m_shibing;
                    desthero.m_shibing = 0;
                }
                // The recruit arrives in the envoy's city.
                Datacenter.Instance.HeroJoin(desthero, sourcehero.m_datacity);
            }
            else
            {
                Datacenter.Instance.HeroGoWork(desthero,sourcehero.m_datacity);
            }
            // Loyalty is recomputed for the new group.
            desthero.m_zhong = Datacenter.Instance.CalcNewZhong(desthero, m_mygroup);

            desthero.m_acted = true;
            // Gold is paid only on success.
            m_mygroup.m_jin-=500;
            yield return StartCoroutine(
                        AddExp(sourcehero,
                        150));
            // If the recruit was a taishou, the AI picks a replacement for the city it left.
            if (needselect_taishou)
            {
                m_ai.AISelectNewTaishou(needselect_taishou_city);

            }

            UpdateMetaGroup();
        }
        else
        {
            SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
            // One of three refusal lines at random.
            switch (Random.Range(0, 3))
            {
                case 0:
                    desthero_talk = "道不同,不相為謀,你還是快走吧.";
                    break;
                case 1:
                    desthero_talk = "國賊！我與你不兩立！";
                    break;
                default:
                    desthero_talk = "多謝貴軍一番好意，但我絕對不會做出背叛之事.";
                    break;
            }
            yield return StartCoroutine(
                        AddExp(sourcehero,
                        25));
            // A failed attempt on another group's hero adds 2 hostility.
            if (desthero.m_groupid != 0)
            {
                l1_helper.AddHate(m_mygroup.m_id, desthero.m_groupid, 2);
            }
        }
        // The target's reply is shown and waited on in both outcomes.
        m_talkbox.Show(desthero.m_id, desthero_talk, 0.0f, true);
        while (!m_talkbox.Clicked)
        {
            yield return 1;
        }
        // The envoy and one command are spent whether the attempt succeeded or not.
        sourcehero.m_acted = true;
        MyCmd--;
        
        CmdExit();
    }


    //宝物
    IEnumerator BaowuCoroutine()
    {
        // Moves items between the master and other heroes of the group through the item panel. It
        // spends no command.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        // The item panel offers the Moshou, Shouyu and Cancel buttons.
        m_uiitemctrl.Show();

        // Waits until one of the three is clicked.
        while (!m_uiitemctrl.MoshouClicked
            && !m_uiitemctrl.ShouyuClicked
            && !m_uiitemctrl.CancelClicked)
        {
            yield return 1;
        }
        if(m_uiitemctrl.CancelClicked)
        {
            CmdExit();
            yield break;
        }
        else if (m_uiitemctrl.MoshouClicked)
        {
            //没收宝物
            List<DataHero> herolist =
            Datacenter.Instance.GetHeroByFilter(
                        new Datacenter.HeroFilter(
                            (DataHero hero) =>
                            {
                                // The Moshou branch lists living non-master heroes of this group
                                // who hold at least one item.
                                if (!hero.Dead()
                                     && hero.m_groupid == m_mygroup.m_id
                                     && hero.isLive()
                                     && !hero.isMaster
                                     && hero.m_items.Count > 0
                                     )
                                    return true;
                                return false;
                            })
                            );
            // No such hero ends the branch with a message.
            if (herolist.Count == 0)
            {
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string moushouerr = "沒有持有寶物的武將";
                m_ui_msgbox.Show(moushouerr);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                CmdExit();
                yield break;
            }
            m_tips.SetText("沒收誰的寶物？");
            listv2_celllist celllist = listv2_celllist.FromHerolist(herolist);
            m_uilistv2.Show(celllist, 1, 1,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                yield return 1;
            }
            if (m_uilistv2.NoClicked)
            {
                CmdExit();
                yield break;
            }
            else if (m_uilistv2.YesClicked)
            {
                
                m_tips.SetText("要沒收哪壹件？");
                // The chosen hero, then any number of their items from one to all.
                DataHero selecthero = herolist[m_uilistv2.LastClicked];
                listv2_celllist itemlist = listv2_celllist.FromItemlist(selecthero.m_items);
                // The maximum selection equals the item count, so every item can be taken at once.
                m_uilistv2.Show(itemlist,1, itemlist.m_celllist.Count, false);
                while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                {
                    // Clicking a cell shows the item's details; the reset lets the same cell be
                    // clicked again.
                    if (m_uilistv2.CellClicked)
                    {
                        m_uiitem.Show(selecthero.m_items[m_uilistv2.LastClicked], 10.0f);
                        m_uilistv2.CellClicked = false;
                        m_uilistv2.LastClicked = -1;
                    }
                    yield return 1;
                }
                m_uiitem.Close();
                m_tips.SetText(string.Empty);
                if (m_uilistv2.NoClicked)
                {
                    CmdExit();
                    yield break;
                }
                else if (m_uilistv2.YesClicked)
                {
                    // The items are collected first because removing them while reading
                    // SelectedCell indexes would shift the later indexes.
                    List<ITEM> removelist = new List<ITEM>();
                    foreach (int idx in m_uilistv2.SelectedCell)
                    {
                        removelist.Add(selecthero.m_items[idx]);
                    }
                    foreach(ITEM item in removelist)
                    {
                        // Each item leaves the hero and goes to their group's master.
                        selecthero.RemoveItem(item);
                        selecthero.m_datagroup.Master.AddItem(item);
                    }
                }
                CmdExit();
                yield break;
            }
        }
        else if (m_uiitemctrl.ShouyuClicked)
        {
            //授予宝物
            if (m_mygroup.Master.m_items.Count == 0)
            {
                // The Shouyu branch needs the master to hold at least one item.
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string shouyuerr = "沒有寶物可以授予其他的武將";
                m_ui_msgbox.Show(shouyuerr);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                CmdExit();
                yield break;
            }
            // Possible recipients are living members of this group other than the master.
            List<DataHero> herolist=
                Datacenter.Instance.GetHeroByFilter(
                new Datacenter.HeroFilter(
                    (DataHero hero) =>{
                        if (!hero.Dead() 
                            && hero.m_groupid == m_mygroup.m_id
                            && hero.isLive()
                            && !hero.isMaster )//注意，此处过滤了君主自身
                            return true;
                        return false;
                    })
                    );
            if (herolist.Count == 0)
            {
                SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                string shouyuerr = "沒有可以授予寶物的武將";
                m_ui_msgbox.Show(shouyuerr);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                CmdExit();
                yield break;
            }
            m_tips.SetText("將哪件寶物授予武將?");
            // Items come from the master's list; one or more can be chosen.
            listv2_celllist itemlist = listv2_celllist.FromItemlist(m_mygroup.Master.m_items);
            m_uilistv2.Show(itemlist, 1, itemlist.m_celllist.Count, false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                if (m_uilistv2.CellClicked)
                {
                    m_uiitem.Show(m_mygroup.Master.m_items[m_uilistv2.LastClicked], 10.0f);
                    m_uilistv2.CellClicked = false;
                    m_uilistv2.LastClicked = -1;
                }
                yield return 1;
            }
            m_uiitem.Close();
            if (m_uilistv2.NoClicked)
            {
                CmdExit();
                yield break;
            }
            else if (m_uilistv2.YesClicked)
            {
                m_tips.SetText("將寶物授予誰？");
                // The chosen items are gathered before the recipient list reuses the list widget
                // and its selection.
                List<ITEM> removeitem = new List<ITEM>();
                foreach(int idx in m_uilistv2.SelectedCell)
                {
                    removeitem.Add(m_mygroup.Master.m_items[idx]);
                }
                listv2_celllist celllist = listv2_celllist.FromHerolist(herolist); 
                // Exactly one recipient.
                m_uilistv2.Show(celllist, 1, 1,false);
                while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                {
                    yield return 1;
                }
                if (m_uilistv2.NoClicked)
                {
                    CmdExit();
                    yield break;
                }
                else if (m_uilistv2.YesClicked)
                {
                    DataHero selecthero = herolist[m_uilistv2.LastClicked];
                    // Each chosen item moves from the master to the recipient.
                    foreach (ITEM item in removeitem)
                    {
                        m_mygroup.Master.RemoveItem(item);
                        selecthero.AddItem(item);
                    }
                }
                CmdExit();
                yield break;
            }
        }
        // Reached after Cancel or either finished branch.
        CmdExit();
        
    }
    #region
    
    /* 離間命令 */
    IEnumerator LijianCoroutine()
    {
        // Sends one of this group's free heroes to lower the loyalty of a hero in another group's
        // city. The hero and one command are spent only when confirmed.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit();
            yield break;
        }
        m_tips.SetText("離間<命令消耗>");
       
        // Possible envoys: this group's living free heroes.
        List<DataHero> source_range =
            Datacenter.Instance.GetHeroByFilter(
                new Datacenter.HeroFilter(
                    (DataHero hero) =>
                    {
                        if (!hero.Dead()
                            && hero.m_groupid == m_mygroup.m_id
                            && hero.isFree())
                            return true;
                        return false;
                    })
                    );
        if (source_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行離間的武將。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Cities of other groups (id not 0) that have at least one working non-master hero.
        List<DataCity> city_range =
            Datacenter.Instance.GetCityByFilter(
            new Datacenter.CityFilter((DataCity city) =>
            {
                List<DataHero> herolist = city.GetHeroByFilter(
                    new DataCity.HeroFilter((DataHero hero) =>
                    {
                        if (hero.isWork()
                            && !hero.isMaster)
                            return true;
                        return false;
                    })
                    );
                // Own cities and cities with group id 0 are excluded.
                if (city.m_groupid != 0
                    && city.m_groupid != m_mygroup.m_id
                    && herolist.Count > 0)
                    return true;
                return false;
            })
            );

        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }

        //選擇執行城市
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);

        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }

        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //選擇目標
        CloseDynUI();
        m_tips.SetText("請選擇要<離間>的目標武將.");
        // Targets are all non-master heroes in the chosen city.
        List<DataHero> hero_range = destcity.GetHeroByFilter(new DataCity.HeroFilter((DataHero hero) =>
        {
            if (!hero.isMaster)
            {
                return true;
            }
            return false;
        }));

        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1, 1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        //選擇離間目標
        DataHero desthero = hero_range[m_uilistv2.LastClicked];

        // The envoy is picked after the target, using the list built at the start.
        CloseDynUI();
        m_tips.SetText("派誰去<離間>？");
        // Exactly one envoy.
        m_uilistv2.Show(listv2_celllist.FromHerolist(source_range),
            1, 1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        // The chosen envoy.
        DataHero sourcehero = source_range[m_uilistv2.LastClicked];
        CloseDynUI();

        //最終命令,確認領主是否進行最終命令輸入
        string lijian_confirm_str = string.Format("派{0}去離間{1}嗎?", sourcehero.ToColorStr(true), desthero.ToColorStr(true));
        // Final confirm naming envoy and target.
        m_ui_confirm.Show(lijian_confirm_str);

        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }

        //execute
        if (m_ui_confirm.YesClicked)
        {
            //傳入武將進行計算
            int zhong_dec = Datacenter.Instance.CalcLijian(sourcehero, desthero); ;
            // Stays empty when CalcLijian returns a negative value.
            string lijian_rs_str = string.Empty;
            // 0 means the attempt failed.
            if (zhong_dec == 0)
            {
                lijian_rs_str = string.Format("很遺憾，沒有成功...");
            }
            else if (zhong_dec > 0)
            {
                // A positive result lowers loyalty, kept within 0 to ZhongMax: loyalty 40 minus 15
                // gives 25.
                desthero.m_zhong = Mathf.Clamp(desthero.m_zhong - zhong_dec, 0, DataHero.ZhongMax);
                // One of three result lines, picked from 1 to 3.
                int rn_event = Random.Range(1, 4);
                if (rn_event == 1)
                    lijian_rs_str = string.Format("{0}開始懷疑自己在{1}軍中的地位.",
                        desthero.ToColorStr(true),
                        desthero.m_datagroup.Master.ToColorStr(true));
                else if (rn_event == 2)
                    lijian_rs_str = string.Format("聽說{0}與{1}產生了矛盾.",
                        desthero.ToColorStr(true),
                        desthero.m_datagroup.Master.ToColorStr(true));
                else
                    lijian_rs_str = string.Format("{0}心中似乎有了其它打算.",
                        desthero.ToColorStr(true));

            }
            // The envoy reports the result.
            m_talkbox.Show(sourcehero.m_id, lijian_rs_str, 2.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }

        }
        else if (m_ui_confirm.NoClicked)
        {
            CmdExit();
            yield break;
        }
        // Envoy and command are spent after a confirmed attempt, even a failed one.
        sourcehero.m_acted = true;
        MyCmd--;

        CmdExit();

    }

    //結盟
    IEnumerator WJJiemeng_activeCoroutine()
    {
        // Proposes an alliance through the alliance panel. The outcome is decided before the final
        // confirm, and confirming spends one command and the envoy.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        // No commands left ends with a message.
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        m_tips.SetText("結盟<命令消耗>");
        List<DataHero> source_range =
            Datacenter.Instance.GetHeroByFilter(
                new Datacenter.HeroFilter(
                    (DataHero hero) =>
                    {
                        if (!hero.Dead()
                            && hero.m_groupid == m_mygroup.m_id
                            && hero.isFree())
                            return true;
                        return false;
                    })
                    );
        if (source_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行結盟的武將。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // Found if this group has any alliance in force.
        GroupRelation has_gr = null;
        // All relations that involve this group.
        List<GroupRelation> grlist = Datacenter.Instance.GetRelation(m_mygroup.m_id);

        // An alliance is in force while m_jiemeng_month is above 0.
        foreach (GroupRelation gr in grlist)
        {
            if (gr.m_jiemeng_month > 0)
            {
                has_gr = gr;break;
            }
        }
        // Only one alliance at a time: an existing one blocks the command and the message names
        // the current ally.
        if (has_gr != null)
        {
            // The relation stores both group ids; GetAnotherGroup returns the one that is not
            // ours.
            int another_group = has_gr.GetAnotherGroup(m_mygroup.m_id);
            DataGroup destgroup = Datacenter.Instance.GetDataGroup(another_group);
            string jiemeng_multi_err = string.Format("我軍已經與{0}軍結盟,同時不能再與其他勢力結盟",destgroup.Master.ToColorStr(true));
            m_ui_msgbox.Show(jiemeng_multi_err);
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // The alliance panel runs as its own coroutine and returns when closed.
        yield return StartCoroutine(
                m_uijiemeng.Show(m_mygroup)
                );
        // Only a panel closed with Yes continues.
        if (m_uijiemeng.OnYes)
        {
            // The result is decided here, before the confirm, so the adviser's hint below matches
            // what will actually happen.
            bool succ= Datacenter.Instance.CalcJiemeng(m_uijiemeng.m_jiemeng);
            DataGroup destgroup = m_uijiemeng.m_jiemeng.m_dest_group;
            CloseDynUI();
            // With an adviser, the hint is the real outcome.
            if (m_mygroup.Canmou != null)
            {
                string canmou_adv_str = string.Empty;
                if (succ)
                {
                    canmou_adv_str = string.Format("在下認為{0}軍壹定會同意結盟的",destgroup.Master.ToColorStr(true));                    
                }
                else
                {
                    canmou_adv_str = string.Format("在下認為,以現在條件提出結盟,{0}軍是不會答應的", destgroup.Master.ToColorStr(true));
                }
                m_talkbox.Show(m_mygroup.Canmou.m_id,
                canmou_adv_str, 0.0f, false); 
            }

            // Final confirm naming the target group's master.
            m_ui_confirm.Show(string.Format("確定要與{0}軍結盟嗎?",
                m_uijiemeng.m_jiemeng.m_dest_group.Master.ToColorStr(true)));

            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            CloseDynUI();
            // Declining costs nothing.
            if (m_ui_confirm.YesClicked)
            {
                // The command and the envoy are spent whether or not the other side accepts.
                MyCmd--;
                m_uijiemeng.m_jiemeng.m_shizhe.m_acted = true;
                string jm_rs_str = string.Empty;
                if(succ)
                {
                    // l1_helper.JieMeng creates the alliance only when the result was success.
                    l1_helper.JieMeng(m_mygroup, m_uijiemeng.m_jiemeng);
                    jm_rs_str = string.Format("我早就想與妳家主公平分天下,共圖大事!");
                    SoundManager.instance.PlayEF(EFFECT.SUCESS, 0.0f);
                }
                else
                {
                    jm_rs_str = string.Format("我與妳家主公不共戴天!還不快走!");
                    SoundManager.instance.PlayEF(EFFECT.FAILD, 0.0f);
                }
                // The other master answers, with 3.0f as the talk box's third argument.
                m_talkbox.Show(destgroup.Master.m_id, jm_rs_str, 3.0f, true);
                while (!m_talkbox.Clicked)
                {
                    yield return 1;
                }
            }
        }
        CmdExit();
        // Yields one more frame after returning to idle.
        yield return 1;
    }
    //解盟
    IEnumerator WJJiemeng_deactiveCoroutine()
    {
        // Ends the current alliance after a confirm. It needs no command and spends none.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        // Relations involving this group.
        List<GroupRelation> grlist =
            Datacenter.Instance.
            GetRelation(m_mygroup.m_id);
        GroupRelation has_gr = null;
        // The first relation with months remaining is treated as the alliance.
        foreach (GroupRelation gr in grlist)
        {
            if (gr.m_jiemeng_month > 0)
            {
                has_gr = gr; break;
            }
        }
        // Without an alliance a message says so.
        if (has_gr != null)
        {
            int another_group = has_gr.GetAnotherGroup(m_mygroup.m_id);
            DataGroup destgroup = Datacenter.Instance.GetDataGroup(another_group);            
            string jiemeng_err = string.Format("確定要與{0}軍解除盟約嗎?", destgroup.Master.ToColorStr(true));
            m_ui_confirm.Show(jiemeng_err);
            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            if (m_ui_confirm.YesClicked)
            {
                // Setting the months to 0 ends the alliance.
                has_gr.m_jiemeng_month = 0;                
                // l1_logic shows the change; false is passed as its last argument.
                yield return StartCoroutine(l1_logic.Instance.ShowJiemeng(m_mygroup, destgroup, false));
            }
        }
        else
        {
            string jiemeng_err = string.Format("沒有與任何勢力結盟");
            m_ui_msgbox.Show(jiemeng_err);
            while (!m_ui_msgbox.Clicked)
            {
                // Unity waits one frame for any plain value, so 2 works the same as 1.
                yield return 2;
            }
        }
        CmdExit();
        yield return 1;
    }

    //進貢
    IEnumerator WJJingongCoroutine()
    {
        // Sends tribute to another group through the tribute panel; confirming spends one command
        // and the envoy, applies the tribute and shows the relation change.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        m_tips.SetText("進貢<命令消耗>");
        List<DataHero> source_range =
            Datacenter.Instance.GetHeroByFilter(
                new Datacenter.HeroFilter(
                    (DataHero hero) =>
                    {
                        if (!hero.Dead()
                            && hero.m_groupid == m_mygroup.m_id
                            && hero.isFree())
                            return true;
                        return false;
                    })
                    );
        if (source_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行進貢的武將。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // The tribute panel runs as a coroutine and returns when closed.
        yield return StartCoroutine(
                m_wjjingong.Show(m_mygroup)
                );

        // Only a panel closed with Yes continues.
        if (m_wjjingong.OnYes)
        {
            // The receiving group chosen in the panel.
            DataGroup destgroup = m_wjjingong.m_jingong.m_dest_group;
            CloseDynUI();
            m_ui_confirm.Show(string.Format("確定要向{0}進貢嗎?", destgroup.Master.ToColorStr(true)));
            while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            CloseDynUI();
            if (m_ui_confirm.YesClicked)
            {
                // Spent after the confirm.
                MyCmd--;
                // The envoy picked in the panel is marked acted.
                m_wjjingong.m_jingong.m_shizhe.m_acted = true;
                // Resource transfer and relation changes happen inside l1_helper.WJJingong.
                l1_helper.WJJingong(m_mygroup, m_wjjingong.m_jingong);
                
                // Waits for the relation change display before exiting.
                yield return StartCoroutine(
                    l1_logic.Instance.ShowRelationChange(m_mygroup, destgroup, true));
                
            }
        }

        CmdExit();
        yield return 1;
    }
    IEnumerator WJQuanxiangCoroutine()
    {
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        CmdExit();
        yield return 1;
    }
    #endregion

    /* 募兵命令 */
    IEnumerator MubingCoroutine()
    {
        // Recruits reserve troops in an own city for 2000 gold and one command, then offers to
        // assign them straight away.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }

        // Gold is checked before the command tip and city list.
        if (m_mygroup.m_jin < 2000)
        {
            m_ui_msgbox.Show("沒有足夠的資金執行募兵。");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        m_tips.SetText("募兵<金2000 命令消耗>");
        // Own cities below their reserve cap that have at least one free hero.
        List<DataCity> city_range =
          Datacenter.Instance.GetCityByFilter(
              new Datacenter.CityFilter((DataCity city) =>
              {
                  if (city.m_groupid == m_mygroup.m_id)
                  {
                      // Cities whose reserve is already full are left out.
                      if (city.isYubeiMax())
                          return false;
                      List<DataHero> a =
                      city.GetHeroByFilter(
                       new DataCity.HeroFilter((DataHero hero) =>
                       {
                           if (hero.isFree())
                               return true;
                           return false;
                       })
                       );
                      if (a.Count > 0)
                          return true;
                      return false;
                  }
                  return false;
              })
              );
        // No city ends with a message.
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的都市");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        //選擇執行城市
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }

        // The picked city is looked up by id.
        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //選擇能保執行命令的武將
        CloseDynUI();
        m_tips.SetText("請選擇要執行命令的武將.");
        List<DataHero> hero_range = destcity.GetHeroByFilter(
            new DataCity.HeroFilter((DataHero hero) =>
            {
                if (hero.isFree())
                    return true;
                return false;
            })
            );
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1, 1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        DataHero desthero = hero_range[m_uilistv2.LastClicked];

        CloseDynUI();
        // l1_helper.Mubing applies the recruitment and returns the number added, shown in the
        // message below.
        int shibinggrow = l1_helper.Mubing(desthero);
        // The fixed 2000 gold is paid after recruiting.
        m_mygroup.m_jin -= 2000;
        // The hero gets 100 experience before the command is spent.
        yield return StartCoroutine(
                        AddExp(desthero,
                        100));
        MyCmd--;
        UpdateMetaGroup();
        SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);
        // Reports the new reserve and asks whether to assign it now.
        string text = string.Format("{0}增加{1}名預備士兵.\n是否進行編成？", destcity.ToColorStr(), shibinggrow);
        m_ui_confirm.Show(text);
        while (!m_ui_confirm.NoClicked && !m_ui_confirm.YesClicked)
        {
            yield return 1;
        }
        // No ends the command with the reserve unassigned.
        if (m_ui_confirm.NoClicked)
        {
        }
        else if (m_ui_confirm.YesClicked)
        {
            CloseDynUI();
            // Yes opens the same assignment loop as BianchengCoroutine for this city.
            yield return StartCoroutine(BianchengInternal(destcity));
        }
        CmdExit();

    }

    /* 徽兵命令 */
    IEnumerator HuibingCoroutine()
    {
        // Drafts reserve troops in an own city with one free hero. It costs one command and no
        // gold, and then offers assignment like MubingCoroutine.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        //選擇執行城市
        m_tips.SetText("请选择需要执行命令<徽兵>的都市.");
        // Same city filter as MubingCoroutine: own, below reserve cap, with a free hero.
        List<DataCity> city_range =
            Datacenter.Instance.GetCityByFilter(
            new Datacenter.CityFilter((DataCity city) =>
            {
                if (city.m_groupid == m_mygroup.m_id)
                {
                    if (city.isYubeiMax())
                        return false;
                    List<DataHero> a = 
                    city.GetHeroByFilter(
                        new DataCity.HeroFilter((DataHero hero) =>
                        {
                            if (hero.isFree())
                                return true;
                            return false;
                        })
                        );
                    if (a.Count > 0)
                        return true;
                    return false;
                }
                return false;
            }));
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的都市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        m_tips.SetText("徽兵<命令消耗>");
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }

        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        CloseDynUI();
        m_tips.SetText("請選擇要執行命令的武將.");
        List<DataHero> hero_range = destcity.GetHeroByFilter(
            new DataCity.HeroFilter((DataHero hero) =>
            {
                if (hero.isFree())
                    return true;
                return false;
            })
            );
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1, 1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }

        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        DataHero desthero = hero_range[m_uilistv2.LastClicked];

        CloseDynUI();
        // Unlike MubingCoroutine, it asks for confirmation before anything changes.
        m_ui_confirm.Show(string.Format("確定要在{0}進行徽兵嗎?", 
            destcity.ToColorStr()));
        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }
        if (m_ui_confirm.NoClicked)
        {
            CmdExit();
            yield break;
        }
        CloseDynUI();
        // l1_helper.Huibing applies the draft and returns the number of troops added.
        int shibinggrow = l1_helper.Huibing(desthero);
        // The command is spent before the experience award.
        MyCmd--;
        UpdateMetaGroup();
        yield return StartCoroutine(
                        AddExp(desthero,
                        100));
        SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);
        string text = string.Format("{0}增加{1}名預備士兵.\n是否進行編成？", destcity.ToColorStr(), shibinggrow);
        m_ui_confirm.Show(text);
        while (!m_ui_confirm.NoClicked && !m_ui_confirm.YesClicked)
        {
            yield return 1;
        }
        if (m_ui_confirm.NoClicked)
        {
        }
        else if (m_ui_confirm.YesClicked)
        {
            CloseDynUI();
            // Yes opens the assignment loop for the same city.
            yield return StartCoroutine(BianchengInternal(destcity));
        }
        CmdExit();
    }

    /* 移動命令 */
    IEnumerator YidongCoroutine()
    {
        // Moves any number of this group's free heroes into one own or empty city bordering this
        // group's land, for one command in total; cities left without heroes are emptied and
        // cities that lost their taishou get a new one.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        //選擇目的城市
        m_tips.SetText("請選擇要移動到的目標城市.");
        // Destinations start as own cities and cities with group id 0.
        List<DataCity> city_range =
            Datacenter.Instance.GetCityByFilter(
            new Datacenter.CityFilter((DataCity city) =>
            {
                if (city.m_groupid == m_mygroup.m_id
                    || city.m_groupid == 0)
                    return true;
                return false;
            }));
        // Keeps only destinations with at least one neighbouring city of this group.
        for (int i = 0; i < city_range.Count; i++)
        {
            DataCity checkcityneigbher = city_range[i];
            // Null filter: all linked cities.
            List<DataCity> checkneigbher = checkcityneigbher.GetCityLinkByFilter(null);
            bool hasneighber=false;
            foreach(DataCity checkcity in checkneigbher)
            {
                if (checkcity.m_groupid==m_mygroup.m_id)
                {
                    hasneighber=true;
                    break;
                }
            }
            // Stepping i back after RemoveAt keeps the next city from being skipped.
            if(!hasneighber)
            {
                city_range.RemoveAt(i);
                i--;
            }
        }
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以移動的城市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        m_tips.SetText("移動<命令消耗>");
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        //選擇能保執行命令的武將
        CloseDynUI();
        m_tips.SetText(string.Format("請選擇要移動到{0}武將",destcity.ToColorStr()));
        // Candidates are living free heroes of this group outside the destination who have a path
        // to it.
        List<DataHero> hero_range = Datacenter.Instance.GetHeroByFilter(
            new Datacenter.HeroFilter((DataHero hero) =>
            {
                // A null path from CityPathCalc means the destination cannot be reached from the
                // hero's city.
                if (!hero.Dead()  
                    && hero.m_groupid == m_mygroup.m_id
                    && hero.m_city != destcity.m_id
                    && hero.isFree()
                    && l1_helper.CityPathCalc(hero.m_datacity, destcity) != null)
                    return true;
                return false;
            })
            );
        if (hero_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以移動的武將.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // From 1 up to all candidates can be moved at once.
        m_uilistv2.Show(
            listv2_celllist.FromHerolist(hero_range),
            1, hero_range.Count,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }

        CloseDynUI();
        // Cities whose taishou moves away, handled after all moves.
        List<DataCity> needselecttaishou = new List<DataCity>();
        // The selection is copied before the moves begin.
        List<int> movedherolist = m_uilistv2.SelectedCell.GetRange(0, m_uilistv2.SelectedCell.Count);
        foreach (int heroidx in movedherolist)
        {
            DataHero movedhero = hero_range[heroidx];
            DataCity sourcecity = movedhero.m_datacity;
            movedhero.m_acted = true;
            // The city is recorded before HeroMove changes the hero's m_datacity.
            if (movedhero.m_taishou)
            {
                needselecttaishou.Add(movedhero.m_datacity);
            }
            // The move runs immediately; no travel time is handled here.
            Datacenter.Instance.HeroMove(movedhero, destcity);
            // A source city left with no heroes is emptied through Datacenter.
            if (sourcecity.GetHeroByFilter(null).Count == 0)
            {                
                // Called once per emptied city, right after its last hero moved.
                Datacenter.Instance.EmptyCity(sourcecity);
            }
        }
        // The new taishou is chosen after every move, so the choice sees the final roster.
        foreach (DataCity needtaishoucity in needselecttaishou)
        {
            // Skipped when the city is no longer this group's or has no heroes left.
            if (needtaishoucity.m_groupid == m_mygroup.m_id
                && needtaishoucity.m_herolist.Count > 0)
            {
                // Waits for each selection in turn.
                yield return StartCoroutine(l1_logic.Instance.SelectTaishou(needtaishoucity));
            }
        }
        // One command however many heroes moved.
        MyCmd--;
        CmdExit();
    }

    /* 訓練命令 */
    IEnumerator XunlianCoroutine()
    {
        // One free hero trains every troop-leading hero in an own city, raising training and
        // morale; the trainer gets experience and fame, and one command is spent.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }
        //選擇執行城市
        m_tips.SetText("請選擇需要執行訓練命令的城市.");
        // Own cities with at least one free hero.
        List<DataCity> city_range =
            Datacenter.Instance.GetCityByFilter(
                new Datacenter.CityFilter((DataCity city) =>
                {
                    if (city.m_groupid == m_mygroup.m_id)
                    {                        
                        List<DataHero> a = city.GetHeroByFilter(
                            new DataCity.HeroFilter((DataHero hero) =>
                            {
                                if (hero.isFree())
                                    return true;
                                return false;
                            })
                            );
                        if (a.Count > 0)
                            return true;
                        return false;
                    }
                    return false;
                }));
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的都市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }

        m_tips.SetText("訓練<命令消耗>");
        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);
        CloseDynUI();
        m_tips.SetText("請選擇要執行命令的武將.");
        List<DataHero> hero_range = destcity.GetHeroByFilter(
            new DataCity.HeroFilter((DataHero hero) =>
            {
                if (hero.isFree())
                    return true;
                return false;
            })
            );
        m_uilistv2.Show(listv2_celllist.FromHerolist(hero_range),
            1, 1,false);

        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }

        if (m_uilistv2.NoClicked)
        {
            CmdExit();
            yield break;
        }
        // The trainer picked from the free heroes.
        DataHero desthero = hero_range[m_uilistv2.LastClicked];

        // Every hero in the city, including the trainer, is a candidate for training.
        List<DataHero> herolist = destcity.GetHeroByFilter(null);
        foreach (DataHero hero in herolist)
        {

            // Heroes with no troops are skipped.
            if (hero.m_shibing > 0)
            {
                // The gain depends on both trainer and trainee.
                int xunlian_add = Datacenter.Instance.CalcXunlian(desthero, hero);
                // Morale rises by half the training gain, rounded down: 15 gives 7.
                int shiqi_add = xunlian_add / 2;
                // Both values stop at their maximum: training 95 of 100 with gain 15 rises by 5.
                hero.m_xunlian += Mathf.Clamp(xunlian_add, 0, DataHero.XunlianMax - hero.m_xunlian);
                hero.m_shiqi += Mathf.Clamp(shiqi_add, 0, DataHero.ShiqiMax - hero.m_shiqi);
            }
        }
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.ATTENTION, 0.0f);
        m_ui_msgbox.Show(string.Format("{0}士兵訓練度得到了提升.", destcity.ToColorStr()));
        while (!m_ui_msgbox.Clicked)
        {
            yield return 1;
        }
        // The selection is limited to one hero, so this loop handles just the trainer.
        foreach (int heroidx in m_uilistv2.SelectedCell)
        {
            // Marked acted, then 75 experience and 10 fame.
            hero_range[heroidx].m_acted = true;
            yield return StartCoroutine(
                    AddExp(hero_range[heroidx],
                    75));
            AddYongming(hero_range[heroidx], 10);
        }
        // One command for the whole city.
        MyCmd--;

        CmdExit();
    }

    /*重新編成命令 */
    IEnumerator BianchengCoroutine()
    {
        // Lets the player reassign troops in one own city; no command or gold is spent.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);
        m_tips.SetText("請選擇需要重新編成的城市");
        // Own cities with heroes and with troops according to GetShibing(true).
        List<DataCity> city_range =
            Datacenter.Instance.GetCityByFilter(
                new Datacenter.CityFilter((DataCity city) =>
                {
                    if (city.m_groupid == m_mygroup.m_id
                        && city.m_herolist.Count > 0
                        && city.GetShibing(true) > 0)
                        return true;
                    return false;
                }));
        if (city_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的城市");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }

        m_l1_map.WaitingSelect(city_range,
            1, 1);
        m_yesno.Show(false, true);
        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }

        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);

        // All changes happen in the shared assignment loop.
        yield return StartCoroutine(BianchengInternal(destcity));


        CmdExit();    
    }

    /// <summary>
    /// Assignment loop: clicking a hero opens a number panel that moves troops between that hero
    /// and the city reserve. Each change is written at once; Yes or No on the list ends the loop.
    /// </summary>
    IEnumerator BianchengInternal(DataCity city)
    {
        // Repeats until the list is closed with Yes or No.
        while (true)
        {
            CloseDynUI();
            // The list is rebuilt each pass so it shows updated troop numbers.
            List<DataHero> herolist = city.GetHeroByFilter(null);
            // Selection bounds 0 and 1 let a single click act without requiring Yes.
            m_uilistv2.Show(listv2_celllist.FromHerolist(herolist),
                0, 1,false);

            // A cell click counts here as well as Yes and No.
            while (!m_uilistv2.CellClicked && !m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                yield return 1;
            }
            if (m_uilistv2.CellClicked)
            {
                // Cleared so the next pass waits for a new click.
                m_uilistv2.CellClicked = false;
                DataHero desthero = herolist[m_uilistv2.LastClicked];

                CloseDynUI();

                // The panel starts at the hero's current troops, ranges from 0 to the hero's
                // maximum, and uses the city reserve as the pool to draw from.
                m_ui_calc.Show(desthero.m_shibing, 0, Datacenter.Instance.CalcMaxShibing(desthero),
                    city.m_yubeishibing, l1_ui_calc.CALCTYPE.SHIBING);

                while (!m_ui_calc.YesClicked && !m_ui_calc.NoClicked)
                {
                    yield return 1;
                }
                m_ui_calc.Close();
                // No returns to the list with nothing changed.
                if (m_ui_calc.NoClicked)
                {
                    continue;
                }
                // The hero's new troop count and the new reserve are both taken from the panel, so
                // troops move between them rather than being created.
                desthero.m_shibing = m_ui_calc.CurValue;
                city.m_yubeishibing = m_ui_calc.RemainValue;
            }
            else
            {
                // Yes or No on the list ends the loop.
                break;
            }
            // Yields a frame before rebuilding the list.
            yield return 1;
        }
    }

    /* 進軍命令 */
    IEnumerator ZhanzhengCoroutine()
    {
        // Attacks a neighbouring city. The player builds a battle record, picks armies and
        // optional allies, and pays for allies and supplies; then the battle resolves at once,
        // goes to the battle scene, or occupies an empty city.
        CmdEnter();
        CloseDynUI();
        SoundManager.instance.PlayEF(EFFECT.BTN, 0.0f);

        if (m_mygroup.m_cmdnum == 0)
        {
            yield return StartCoroutine(ShowCmdOver());
            CmdExit(); 
            yield break;
        }

        m_tips.SetText("請選擇進軍的都市.");
        // Targets come from l1_helper.GetNeighborCanAttack.
        List<DataCity> destcity_range = l1_helper.GetNeighborCanAttack(m_mygroup);
        if (destcity_range.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以進攻的城市.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }

        // Exactly one target city.
        m_l1_map.WaitingSelect(destcity_range,
            1, 1);

        m_yesno.Show(false, true);

        while (m_l1_map.m_select_cityid < 1
            && !m_yesno.NoClicked)
        {
            yield return 1;
        }
        m_l1_map.StopSelect();
        if (m_yesno.NoClicked)
        {
            CmdExit();
            yield break;
        }
        DataCity destcity = Datacenter.Instance.GetDataCity(m_l1_map.m_select_cityid);

        CloseDynUI();
        m_tips.SetText("請組建軍隊.");

        // A new battle record; side a is the attacker, side b the defender.
        DataBattle battle = new DataBattle();
        battle.m_battletype = BATTLETYPE.ATTACK;
        battle.m_defend_city = destcity;
        // The attacker id is Datacenter's player group.
        battle.m_groupida = Datacenter.Instance.PlayerGroup;
        // May be 0 for an empty city, which is handled on its own path at the end.
        battle.m_groupidb = destcity.m_groupid;

        // Armies this group can send; the call passes 25 and false.
        List<DataArmy> armylist_a =
            l1_helper.CalcHeroCanWar(m_mygroup, destcity, 25, false);
        if (armylist_a.Count == 0)
        {
            m_ui_msgbox.Show("沒有可以執行命令的武將.");
            while (!m_ui_msgbox.Clicked)
            {
                yield return 1;
            }
            CmdExit();
            yield break;
        }
        // An AI defender chooses its armies right away so the player can see them while preparing.
        if (destcity.m_groupid != 0
            && !destcity.m_group.m_isplayer)//AI
        {
            battle.m_groupb =
                m_ai.AICalcHeroToWar(destcity.m_group, destcity, 25, 10);

            // The defender's supply need is the sum over its armies, based on troops and 30 minus
            // each army's m_daystowar.
            foreach (DataArmy darmy in battle.m_groupb)
            {
                battle.m_groupb_bingliang += Datacenter.Instance.CalcBinliangNeed(darmy.m_hero.m_shibing,
                    30 - darmy.m_daystowar, false);
            }
            // Capped at what the defender actually has: a need of 12000 against 8000 grain gives
            // 8000.
            battle.m_groupb_bingliang = Mathf.Min(battle.m_groupb_bingliang, destcity.m_group.m_liang);
        }
        string str_groupa_prepare = string.Format("{0}大人請選擇派誰出戰？", m_mygroup.Master.ToColorStr(false));
        l1_logic.Instance.m_uisysinfo.ShowSysInfo(str_groupa_prepare, 2);        
        // The preparation panel shows the battle for this group.
        m_prebattle.Show(battle, m_mygroup);

        // Handles the panel's requests until Yes or No.
        while (!m_prebattle.YesClicked && !m_prebattle.NoClicked)
        {
            // Flags are cleared before the sub-coroutine runs, so one request is handled once.
            if (m_prebattle.SelectHero)
            {
                m_prebattle.SelectHero = false;
                yield return StartCoroutine(
                    SelectHero4War(m_mygroup, armylist_a, battle.m_groupb, destcity));
            }
            if (m_prebattle.AttackerAllies)
            {
                m_prebattle.AttackerAllies = false;
                yield return StartCoroutine(PlayerRequestAllies(battle, m_mygroup));
                // The panel is refreshed so newly recruited allies appear.
                m_prebattle.RefreshUI();
            }
            yield return 1;
        }

        // Cancelling costs nothing.
        if (m_prebattle.NoClicked)
        {            
            CmdExit();
            yield break;
        }
        // Allied help is paid only when an ally was agreed and it brings armies.
        if (battle.m_groupida_allies > 0
            && battle.m_groupa_allies.Count > 0)//如果游戏玩家有盟友参加
        {
            // The payment cannot push gold below 0: 2000 gold against a price of 3000 leaves 0.
            m_mygroup.m_jin = Mathf.Clamp(m_mygroup.m_jin - battle.m_alliesa_need_gold, 0, m_mygroup.m_jin);
            m_mygroup.m_liang = Mathf.Clamp(m_mygroup.m_liang - battle.m_alliesa_need_liang, 0, m_mygroup.m_liang);
            DataGroup alliesgroup = Datacenter.Instance.GetDataGroup(battle.m_groupida_allies);
            // The ally receives the full agreed amount.
            alliesgroup.m_jin += battle.m_alliesa_need_gold;
            alliesgroup.m_liang += battle.m_alliesa_need_liang;
        }
        
        m_tips.SetText(string.Empty);
        // The command is spent once the attack is committed.
        MyCmd--;
        // Every attacking hero is marked acted.
        foreach (DataArmy darmy in battle.m_groupa)
        {
            darmy.m_hero.m_acted = true;
        }
        // The attacker's supply cost, stopping at zero.
        m_mygroup.m_liang -= Mathf.Clamp(battle.m_groupa_bingliang, 0, m_mygroup.m_liang); ;
        
        // Stored on Datacenter so the result handling and the battle scene can read it.
        Datacenter.Instance.m_battle = battle;
        // An owned city is fought over; an empty city is occupied on the else path.
        if (destcity.m_groupid != 0)
        {
            // Attacking adds 20 hostility.
            l1_helper.AddHate(m_mygroup.m_id, destcity.m_groupid, 20);
            // Flags the city as having had a battle.
            destcity.m_hasbattle = true;
            // The march animation starts from the first attacking army's origin city.
            m_l1_map.PlayArmyAttack(battle.m_groupa[0].m_citytowar, battle.m_defend_city, true);
            // Waits for the animation.
            while (!m_l1_map.PlayArmyAttackCompleted)
            {
                yield return 1;
            }
            // The defender pays its supplies here.
            destcity.m_group.m_liang -= battle.m_groupb_bingliang;

            // A city with no troops falls without a fight.
            if (destcity.GetShibing(false) == 0)
            {
                // Every defending hero becomes an army and is marked captured.
                battle.m_groupb = l1_helper.CityHero2DArmy(destcity);
                foreach (DataArmy darmy in battle.m_groupb)
                {
                    darmy.m_underarrest = true;
                }
                // Recorded as a win before the result handling runs.
                battle.m_win = true;
                yield return StartCoroutine(l1_logic.Instance.ProcBattleResult());
                // Returns to idle after the result has been processed.
                CmdExit();
                UpdateMetaGroup();
            }
            else
            {
                // A player defender picks its own armies through the same panel.
                if (destcity.m_groupid != 0
                && destcity.m_group.m_isplayer)//Player
                {
                    string str_groupb_prepare = string.Format("{0}大人請選擇派誰出戰？", destcity.m_group.Master.ToColorStr(false));
                    l1_logic.Instance.m_uisysinfo.ShowSysInfo(str_groupb_prepare, 2);                    
                    // Defender candidates use the same call with the defender's group.
                    List<DataArmy> armylist_b =
                        l1_helper.CalcHeroCanWar(destcity.m_group, destcity, 25, false);
                    // Panel for the defending group.
                    m_prebattle.Show(battle,destcity.m_group);
                    // The defender's Yes or No both end this loop; the battle goes ahead either
                    // way.
                    while (!m_prebattle.YesClicked && !m_prebattle.NoClicked)
                    {
                        if (m_prebattle.SelectHero)
                        {
                            m_prebattle.SelectHero = false;
                            yield return StartCoroutine(
                                SelectHero4War(destcity.m_group, armylist_b, battle.m_groupa, destcity));
                        }
                        if (m_prebattle.DefenderAllies)
                        {
                            m_prebattle.DefenderAllies = false;
                            yield return StartCoroutine(PlayerRequestAllies(battle, destcity.m_group));
                            m_prebattle.RefreshUI();
                        }
                        yield return 1;
                    }
                    // Same ally payment as for the attacker, on side b.
                    if (battle.m_groupidb_allies > 0
                    && battle.m_groupb_allies.Count > 0)//如果游戏玩家有盟友参加
                    {
                        destcity.m_group.m_jin = Mathf.Clamp(destcity.m_group.m_jin - battle.m_alliesb_need_gold, 0, destcity.m_group.m_jin);
                        destcity.m_group.m_liang = Mathf.Clamp(destcity.m_group.m_liang - battle.m_alliesb_need_liang, 0, destcity.m_group.m_liang);
                        DataGroup alliesgroup = Datacenter.Instance.GetDataGroup(battle.m_groupidb_allies);
                        alliesgroup.m_jin += battle.m_alliesb_need_gold;
                        alliesgroup.m_liang += battle.m_alliesb_need_liang;
                    }
                }
                // Marks that the map scene is left for a player battle.
                l1_logic.m_interrupt = L1_INTERRUPT.BATTLE_PLAYER;
                // Frame rate set to 60 before the battle scene loads.
                Application.targetFrameRate = 60;
                // Music fades to 0 over 2.0 seconds.
                SoundManager.instance.SetBGMVolume(0f, 2.0f);
                // Saves the starting state of the battle.
                battle.RecordInitData();
                // Loads the battle scene; this path does not call CmdExit.
                Misc.LoadScene("l2map"
                , SceneTransStyle.MASIC);
            }
        }
        else
        {
            // An empty city is occupied through l1_logic with the attacking armies.
            yield return
                StartCoroutine(
                l1_logic.Instance.ProcBattleOccputEmpty(m_mygroup, destcity, battle.m_groupa)
                );
            CmdExit();
            UpdateMetaGroup();
        }
    }
    /// <summary>
    /// Lets a group choose 1 to 10 armies for a battle and hands them to the preparation panel. A
    /// defender must include at least one army that reaches the field no later than the first
    /// enemy.
    /// </summary>
    public IEnumerator SelectHero4War(DataGroup group, List<DataArmy> list, List<DataArmy> enemylist, DataCity destcity)
    {
        // The group defends when it owns the target city.
        bool defender = destcity.m_groupid == group.m_id;
        // Arrival day of the first enemy army, used only for a defender.
        int enemydays = 0;
        if (defender)
        {
            enemydays = l1_helper.FindFirstInDays2War(enemylist);
        }
        while (true)
        {
            // From 1 to 10 armies can be picked.
            m_uilistv2.Show(listv2_celllist.FromDataArmylist(list),
                1, 10,false);
            while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
            {
                yield return 1;
            }
            if (m_uilistv2.YesClicked)
            {
                // Maps the selected indexes to the armies shown.
                List<DataArmy> newarmylist = new List<DataArmy>();
                foreach (int heroidx in m_uilistv2.SelectedCell)
                {
                    newarmylist.Add(list[heroidx]);
                }
                if (defender)//如果选择守备
                {
                    // The earliest arrival among the picked armies.
                    int defenderdays = l1_helper.FindFirstInDays2War(newarmylist);
                    // Enemy arriving on day 3 and the earliest pick arriving on day 5 is rejected,
                    // and the list is shown again.
                    if (defenderdays > enemydays)
                    {
                        string dayserrstr = string.Format("至少要選擇壹名{0}日或更早達到戰場的武將", enemydays);
                        m_ui_msgbox.Show(dayserrstr);
                        while (!m_ui_msgbox.Clicked)
                        {
                            yield return 1;
                        }
                    }
                    else
                    {
                        // Accepted picks replace the panel's selection.
                        m_prebattle.SetHero(newarmylist);
                        break;
                    }
                }
                else
                {
                    m_prebattle.SetHero(newarmylist);
                    break;
                }
                // Back to the list after the error message.
                continue;
            }
            else if (m_uilistv2.NoClicked)
            {
                // No leaves the panel's selection unchanged.
                break;
            }
        }
    }
    /// <summary>
    /// Forces the player to choose a new master from the group's living heroes; the list cannot be
    /// dismissed, and only a confirmed choice ends the loop.
    /// </summary>
    public IEnumerator PlayerSelectNewMaster(DataGroup group)
    {
        // Enters command mode so the normal command panel stays hidden during the choice.
        CmdEnter();
        CloseDynUI();
                
        m_ui_msgbox.Show("請選擇一名武將擔任君主");

        // Every living hero of the group is a candidate.
        List<DataHero> hero_range = Datacenter.Instance.GetHeroByFilter(
            new Datacenter.HeroFilter((DataHero hero) =>
            {
                if (!hero.Dead()
                    && hero.m_groupid == group.m_id)
                    return true;
                return false;
            })
            );
        while (true)
        {
            // The list is shown with true as its fourth argument.
            m_uilistv2.Show(
                listv2_celllist.FromHerolist(hero_range),
                1, 1,true);
            // Only Yes is waited for, so the list must end with a choice.
            while (!m_uilistv2.YesClicked)
            {
                yield return 1;
            }
            // The chosen hero.
            DataHero desthero = hero_range[m_uilistv2.LastClicked];
            string select_newmaster = string.Format("讓{0}擔任君主嗎?",
                desthero.ToColorStr(true));
            m_ui_confirm.Show(select_newmaster);
            while (!m_ui_confirm.YesClicked &&!m_ui_confirm.NoClicked)
            {
                yield return 1;
            }
            if(m_ui_confirm.YesClicked)
            {
                // Sets the new master.
                group.Master = desthero;
                // The new master also becomes taishou of the city they are in.
                desthero.m_datacity.Taishou = desthero;
                string newmaster = string.Format("{0}已成為君主", desthero.ToColorStr(true));
                m_ui_msgbox.Show(newmaster);
                while (!m_ui_msgbox.Clicked)
                {
                    yield return 1;
                }
                break;
            }
            else if(m_ui_confirm.NoClicked)
            {
                // No closes the confirm and shows the list again.
                m_ui_confirm.Close();
            }
        }
        
        CmdExit();
    }
    /// <summary>
    /// Decides a captive's fate for the winning group: recruit, release, execute, or take items.
    /// The result is written to the army's m_zhanfustate, and for execution also to the hero's
    /// state.
    /// </summary>
    public IEnumerator PlayerProcZhanfu(DataGroup wingroup, DataArmy darmy)
    {
        // Info panel and a fixed plea from the captive stay up for the whole decision.
        m_l1_heroinfo.Show(darmy.m_hero);
        m_talkbox.Show(darmy.m_hero.m_id, "放了我!",0.0f,true);
        // A master cannot be recruited.
        bool allowed_dengyong = !darmy.m_hero.isMaster;
        // Loops until a decision other than taking items is made.
        while (true)
        {
            // The recruit option is offered only while allowed_dengyong is true.
            m_proczhanfu.Show(darmy.m_hero, allowed_dengyong, true, true);
            while (!m_proczhanfu.DengyongClicked
                && !m_proczhanfu.ChuzhanClicked
                && !m_proczhanfu.ShifangClicked
                && !m_proczhanfu.MoshouClicked)
            {
                yield return 1;
            }
            if (m_proczhanfu.DengyongClicked)
            {
                // Recruitment is decided by Datacenter with the winning master as recruiter and 0
                // as the third argument.
                if (Datacenter.Instance.CalcDengyong(wingroup.m_master, darmy.m_hero,0))
                {
                    string talk = string.Empty;
                    // One of two acceptance lines at random.
                    int idx = Random.Range(0, 2);
                    if (idx == 0)
                        talk = "識時務者為俊傑,我從了你們";
                    else talk = "我對貴軍仰慕已久";
                    m_talkbox.Show(darmy.m_hero.m_id,talk,2.0f,true);
                    // Waits as long as the talk box shows.
                    yield return new WaitForSeconds(2.0f);
                    // Marked to join; the coroutine leaves the loop.
                    darmy.m_zhanfustate = ZHANFU_STATE.JOIN;
                    break;
                }
                else
                {
                    m_talkbox.Show(darmy.m_hero.m_id,"寧死不降！",0.0f,true);
                    // After one refusal the recruit option is withdrawn for this captive.
                    allowed_dengyong = false;
                }
            }
            else
            if (m_proczhanfu.ShifangClicked)
            {
                string talk = string.Empty;
                // One of three release lines.
                int idx = Random.Range(0, 3);
                if (idx == 0)
                    talk = "這仇我一定會報";
                else if (idx == 1)
                    talk = string.Format("沒想到{0}竟然如此仁義", wingroup.m_master.ToColorStr(true));
                else
                    talk = "謝不殺之恩";
                m_talkbox.Show(darmy.m_hero.m_id, talk, 2.0f, true);
                yield return new WaitForSeconds(2.0f);
                // Marked released.
                darmy.m_zhanfustate = ZHANFU_STATE.RELEASE;
                break;
            }
            else
            if (m_proczhanfu.ChuzhanClicked)
            {
                m_talkbox.Show(darmy.m_hero.m_id, "難道就這麼結束了嗎？...", 2.0f, true);
                yield return new WaitForSeconds(2.0f);
                // Execution sets the hero's state to DEAD here as well as marking the army.
                darmy.m_hero.m_state = HEROSTATE.DEAD;
                darmy.m_zhanfustate = ZHANFU_STATE.KILL;
                break;

            }
            else
            if (m_proczhanfu.MoshouClicked)
            {


                // Taking items lets the player choose any number of the captive's items.
                listv2_celllist itemlist = listv2_celllist.FromItemlist(darmy.m_hero.m_items);
                // The maximum equals the item count.
                m_uilistv2.Show(itemlist, 1, itemlist.m_celllist.Count, false);
                while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
                {
                    if (m_uilistv2.CellClicked)
                    {
                        m_uiitem.Show(darmy.m_hero.m_items[m_uilistv2.LastClicked], 10.0f);
                        m_uilistv2.CellClicked = false;
                        m_uilistv2.LastClicked = -1;
                    }
                    yield return 1;
                }
                m_uiitem.Close();
                if (m_uilistv2.YesClicked)
                {
                    // Collected first so the removals do not shift the selected indexes.
                    List<ITEM> moshoulist = new List<ITEM>();
                    foreach (int idx in m_uilistv2.SelectedCell)
                    {
                        moshoulist.Add(darmy.m_hero.m_items[idx]);
                    }
                    foreach (ITEM item in moshoulist)
                    {
                        darmy.m_hero.RemoveItem(item);
                        // Taken items go to the winning group's master.
                        wingroup.Master.AddItem(item);
                    }
                }
            }
            // After taking items the loop continues, so a fate still has to be chosen.
            yield return 1;
        }
        // The three panels close once a fate is set.
        m_l1_heroinfo.Close();
        m_talkbox.Close();
        m_proczhanfu.Close();
    }

    /// <summary>
    /// Asks an allied group to join a battle. A refusal or a declined price leaves the battle
    /// unchanged; an accepted deal stores the ally's armies and price on this group's side of the
    /// battle, and ZhanzhengCoroutine charges the price later.
    /// </summary>
    public IEnumerator PlayerRequestAllies(DataBattle battle, DataGroup group)
    {
        // The enemy is the other side of the battle from the requesting group.
        int enemy_group_id = battle.m_groupida;
        if (battle.m_groupida == group.m_id)
        {
            enemy_group_id = battle.m_groupidb;
        }

        // All relations involving the requesting group.
        List<GroupRelation> grlist = Datacenter.Instance.GetRelation(group.m_id);
        List<GroupRelation> alliesgroups = new List<GroupRelation>();
        List<DataGroup> allies_datagroups = new List<DataGroup>();
        List<List<DataArmy>> allies_armylist_list = new List<List<DataArmy>>();
        // Collects each ally's relation, group and proposed armies.
        for (int i = 0; i < grlist.Count; i++)
        {
            // Only relations with alliance months remaining count.
            if (grlist[i].m_jiemeng_month > 0)//如果是结盟关系
            {
                alliesgroups.Add(grlist[i]);

                int alliesgroupid = grlist[i].GetAnotherGroup(group.m_id);
                DataGroup alliesgroup = Datacenter.Instance.GetDataGroup(alliesgroupid);
                // The AI proposes the ally's armies for the defended city, passing 10.
                List<DataArmy> allies_armylist =
                    m_ai.AICalcHeroToWarForAllies(alliesgroup, battle.m_defend_city, 10);
                if (allies_armylist.Count >= 0)
                {
                    allies_datagroups.Add(alliesgroup);
                    allies_armylist_list.Add(allies_armylist);
                }
            }
        }
        // No ally ends the request silently.
        if (alliesgroups.Count <= 0)
        {
            yield break;
        }
        // The player picks one ally from the list.
        listv2_celllist list =
        listv2_celllist.FromGrouplist(allies_datagroups);
        m_uilistv2.Show(list, 1, 1,false);
        while (!m_uilistv2.YesClicked && !m_uilistv2.NoClicked)
        {
            yield return 1;
        }
        if (m_uilistv2.NoClicked)
        {
            yield break;
        }
        // The picked index is used for both the relation list and the army list, which were filled
        // in the same loop pass.
        int group_idx = m_uilistv2.SelectedCell[0];
        // The ally's id taken from the relation.
        int groupid = alliesgroups[group_idx].GetAnotherGroup(group.m_id);
        DataGroup selected_group = Datacenter.Instance.GetDataGroup(groupid);
        List<DataArmy> armylist = allies_armylist_list[group_idx];
        // The ally's relation to the enemy.
        GroupRelation gr_selected_enemy=Datacenter.Instance.GetRelation(selected_group.m_id, enemy_group_id);
        // The ally's relation to the requester.
        GroupRelation gr_i_allies=Datacenter.Instance.GetRelation(selected_group.m_id, group.m_id);
        // Hostility of 30 or more toward the requester is an outright refusal.
        if (gr_i_allies.m_hate >= 30)
        {
            string str_deny_by_hate = string.Format("以我們兩家現在的關系，我軍是不會出兵協助的。",
                selected_group.Master.ToColorStr(true));
            m_talkbox.Show(selected_group.Master.m_id, str_deny_by_hate, 0.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }
            yield break;
        }
        // An ally also allied with the enemy refuses.
        if (gr_selected_enemy.m_jiemeng_month > 0)
        {
            string str_deny_by_bothside_allies = string.Format("我軍已經與{0}軍結為盟友，我絕不會背叛盟友。", Datacenter.Instance.GetDataGroup(enemy_group_id).Master.ToColorStr(true));
            m_talkbox.Show(selected_group.Master.m_id, str_deny_by_bothside_allies, 0.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }
            yield break;
        }
        // Total troops in the proposed armies.
        int allies_shibing = l1_helper.GetShibing(armylist);
        foreach (DataArmy d in armylist)
        {
            Debug.Log("allies army =" + d.m_hero.m_name_t + " shibing:" + d.m_hero.m_shibing);
        }
        // 5000 troops or fewer is a refusal.
        if (allies_shibing <= 5000)
        {
            string str_deny_by_low_shibing = string.Format("我軍心有余而力不足...");
            m_talkbox.Show(selected_group.Master.m_id, str_deny_by_low_shibing, 0.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }
            yield break;
        }
        // Price: a third of the troops in gold and the same number in grain; 9000 troops cost 3000
        // gold and 9000 grain.
        int gold_need = allies_shibing / 3;
        int liang_need = allies_shibing;
        string str_condition = string.Format("如果{0}大人可以拿出{1}金和{2}米作為戰爭物資，我軍非常願意幫助您。",
            group.Master.ToColorStr(true), gold_need, liang_need);
        // The ally states its price while the confirm asks for an answer.
        m_talkbox.Show(selected_group.Master.m_id, str_condition, 0.0f, false);
        string str_accept = string.Format("是否答應{0}軍的條件?", selected_group.Master.ToColorStr(true));
        // The player can decline the price.
        m_ui_confirm.Show(str_accept);
        while (!m_ui_confirm.YesClicked && !m_ui_confirm.NoClicked)
        {
            yield return 1;
        }
        // Declining ends the request.
        if (m_ui_confirm.NoClicked)
        {
            m_talkbox.Show(selected_group.Master.m_id, "非常遺憾...", 0.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }
            yield break;
        }
        // Funds are checked only after the player accepts; a shortfall in either gold or grain
        // cancels the deal.
        if (group.m_jin < gold_need || group.m_liang < liang_need)
        {
            m_talkbox.Show(selected_group.Master.m_id, "貴軍沒有足夠的錢糧，此事就此作罷。", 0.0f, true);
            while (!m_talkbox.Clicked)
            {
                yield return 1;
            }
            yield break;
        }
        m_talkbox.Show(selected_group.Master.m_id, "請大人放心！我軍即刻發兵！", 0.0f, true);
        while (!m_talkbox.Clicked)
        {
            yield return 1;
        }
        // The deal is stored on side a when the requester is the attacker, otherwise on side b.
        if (group.m_id == battle.m_groupida)
        {
            // Armies, ally id and price are stored; nothing is paid yet.
            battle.m_groupa_allies = armylist;
            battle.m_groupida_allies = selected_group.m_id;
            battle.m_alliesa_need_gold = gold_need;
            battle.m_alliesa_need_liang = liang_need;
        }
        else
        {
            // The defender's side uses the b fields.
            battle.m_groupb_allies = armylist;
            battle.m_groupidb_allies = selected_group.m_id;
            battle.m_alliesb_need_gold = gold_need;
            battle.m_alliesb_need_liang = liang_need;
        }

    }
    /// <summary>
    /// Reports that no commands are left and waits for a click; callers then call CmdExit.
    /// </summary>
    IEnumerator ShowCmdOver()
    {
        m_ui_msgbox.Show("本月命令書已經用完。");
        while (!m_ui_msgbox.Clicked)
        {
            yield return 1;
        }
    }

    /// <summary>
    /// Runs Datacenter's experience award with the system info widget and finishes only when that
    /// coroutine does, so callers can yield on it.
    /// </summary>
    public IEnumerator AddExp(DataHero hero, int add)
    {
        yield return StartCoroutine(Datacenter.Instance.AddExp(hero, add, m_uisysinfo));
    }
    /// <summary>
    /// Adds fame without yielding.
    /// </summary>
    public void AddYongming(DataHero hero, int add)
    {
        Datacenter.Instance.AddYongming(hero, add);
    }

    /// <summary>
    /// Starts the AI's test attack coroutine on this component.
    /// </summary>
    public void OnBtnTestAttack()
    {
        StartCoroutine(m_ai.AITestAttack());
    }

}
