/*
 * Draws and drives a grid-based battle map inside a ScrollRect. Grid2Pos turns grid coordinates
 * into local positions, and pooled indicator, fire and flag objects are placed on those positions.
 * The view can jump or glide to an army or a grid. Move and attack animations run on iTween tweens
 * or ui_anim effects whose completion callbacks set the shared m_PlayCompleted flag, which the
 * coroutine versions poll once per frame. Weather tints the map image and cycles rain sprites
 * through InvokeRepeating. Initialize must run before any range, indicator or grid call, because
 * it creates the pools and sets the grid size that Grid2Pos checks against.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class l2_ui_map:MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened map is the one returned by Instance.
    /// </summary>
    static l2_ui_map _instance;

    public delegate void PlayCompletedDelegate();

    /// <summary>
    /// Grid origin offset, square size and grid count; all three stay zero until Initialize runs.
    /// </summary>
    Vector2 m_map_org;
    Vector2 m_gridwh;
    Vector2 m_mapxy;

    public RectTransform m_gridroot;
    public RectTransform m_armyroot;
    public RectTransform m_effectroot;
    public RectTransform m_objroot;

    public RectTransform m_map;
    public Image m_mapimage;

    ScrollRect m_scroll;
    public Sprite[] m_rainsprites;
    public Sprite[] m_heavyrainsprites;
    public Sprite[] m_mapimg;
    public ui_image m_weather;

    List<Transform> m_gridpool;
    List<Transform> m_attackindpool;
    /// <summary>
    /// Normalized scroll units per second, so crossing the whole scrollable range takes about 0.67
    /// s.
    /// </summary>
    float m_map_move_speed = 1.5f;
    Vector2 m_destpos;
    /// <summary>
    /// While true, Update steps the view toward m_destpos each frame; OnClick and non-animated
    /// Scrolling clear it.
    /// </summary>
    public bool m_bAutoScrolling;

    l2_ui_army m_source_army;
    l2_ui_army m_dest_army;

    public bool Clicked;

    /// <summary>
    /// Reset by ShowAttackInd and CloseAttackInd, and set together with AttackIndGrid by an
    /// indicator's click delegate.
    /// </summary>
    public bool AttackIndClicked;
    public GRIDXY AttackIndGrid;

    public bool OnGridClicked;
    public GRIDXY SelectedGridXY;
    Vector2 m_curpos;

    public Action<GRIDXY> OnGridClick;

    //动画播放完毕的消息处理
    public Action OnPlayCompleted;
    /// <summary>
    /// Each Play method resets this flag and both callbacks before starting, so anything subscribed
    /// before the call is dropped and must be attached afterwards.
    /// </summary>
    public bool m_PlayCompleted;
    PlayCompletedDelegate m_playcompleteddelegate;

    /// <summary>
    /// Holds the caller's own list, and MovingOnceCompleted removes entries from its front, so the
    /// caller's path is emptied as the army walks.
    /// </summary>
    List<GRIDXY> m_movepath;
    GameObject m_perfab_gongshi;
    GameObject m_perfab_huoshi;
    GameObject m_gongjian;
    int m_gongshi_play_count;
    /// <summary>
    /// Shot counter and limit for the non-coroutine volley: PlayAttackGongshiOnce increments the
    /// counter, and the volley stops after three shots.
    /// </summary>
    int m_gongshi_play_count_max = 3;//打3下

    /// <summary>
    /// Starts as FINE, so a first UpdateWeather(FINE) returns early without touching the map tint.
    /// </summary>
    WEATHER m_wth = WEATHER.FINE;
    /// <summary>
    /// Set by the tween callback; the V2 volley loop waits on it between shots.
    /// </summary>
    bool gongjian_completed_once = false;

    public static l2_ui_map Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    public void Initialize()
    {
        // With a 4-unit origin, 24-unit squares and 21 squares per side, grid centres run from 16
        // to 4+20*24+12 = 496.
        m_map_org = new Vector2(4f, 4f);
        m_gridwh = new Vector2(24.0f,24.0f);
        m_mapxy = new Vector2(21,21);

        m_gridpool = new List<Transform>();
        m_attackindpool = new List<Transform>();

        m_scroll = GetComponent<ScrollRect>();
        // A normalized position of (0,0) shows the bottom-left corner of the content.
        m_scroll.normalizedPosition = new Vector2(0,0);
    }

    public void SetMapId(int cityid){
       // cityid is 1-based: city 1 uses m_mapimg[0], and 0 or a value above the array length
       // throws.
       m_mapimage.sprite = m_mapimg[cityid-1];
    }

    public void ShowRange(List<GRIDXY> list)
    {
        OnGridClicked = false;
        // The pool only grows by the shortfall. Entries past list.Count are left as they were, so
        // markers from an earlier, longer list stay visible unless CloseRange ran.
        if (list.Count > m_gridpool.Count)
        {
            for (int i = 0, n = list.Count - m_gridpool.Count; i < n; ++i)
            {
                GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_grid_indicator");
                // New markers start inactive and are parented with worldPositionStays false, so
                // their local layout follows m_gridroot.
                obj.SetActive(false);
                obj.transform.SetParent(m_gridroot, false);
                m_gridpool.Add(obj.transform);
            }
        }

        for(int i=0;i< list.Count; ++i)
        {
            Transform rt = m_gridpool[i];
            rt.localPosition = Grid2Pos(list[i]);
            rt.gameObject.SetActive(true);

            // The indicator prefab must carry l2_ui_grid_indicater so the shown grid can be stored
            // on it.
            l2_ui_grid_indicater gi = rt.GetComponent<l2_ui_grid_indicater>();
            gi.m_gridxy = list[i];
        }
    }

    public void CloseRange()
    {
        foreach (var rt in m_gridpool)
        {
            rt.gameObject.SetActive(false);
        }
    }

    public void ShowAttackInd(List<GRIDXY> grids_dests){
        AttackIndClicked = false; 
        if (grids_dests.Count > m_attackindpool.Count)
        {
            for (int i = 0, n = grids_dests.Count - m_attackindpool.Count; i < n; ++i)
            {
                GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_attack_ind");
                obj.SetActive(false);
                obj.transform.SetParent(m_effectroot, false);
                m_attackindpool.Add(obj.transform);
            }
        }
        for(int i=0;i< grids_dests.Count; ++i)
        {
            Transform rt = m_attackindpool[i];
            rt.localPosition = Grid2Pos(grids_dests[i]);
            rt.gameObject.SetActive(true);

            l2_ui_attack_indicater att = rt.GetComponent<l2_ui_attack_indicater>();
            rt.GetComponent<ui_anim>().Play();
            att.m_gridxy = grids_dests[i];
            // Replaces any earlier delegate on a reused indicator. The lambda records the grid the
            // indicator reports.
            att.OnClickDelegate = (xy) => {
                Debug.Log(att.m_gridxy+" clicked");
                AttackIndClicked = true;
                AttackIndGrid = xy;
            };
        }
    }

    public void CloseAttackInd()
    {
        AttackIndClicked = false;
        foreach (var rt in m_attackindpool)
        {
            rt.gameObject.SetActive(false);
        }
    }

    public void ScrollingToArmy(l2_ui_army army,bool srolling = false)
    {
        var rtm = m_scroll.transform as RectTransform;
        var rtb = m_map.transform as RectTransform;

        // Places the army at the centre of the viewport, clamped to the scrollable range. Example:
        // content 504 wide and viewport 300 give a range of 204; army x 250 gives 250-150 = 100,
        // so normalized x is 100/204 ≈ 0.49, while x 100 clamps to 0.
        var x = Mathf.Clamp(army.transform.localPosition.x - rtm.rect.width / 2.0f, 0, rtb.rect.width - rtm.rect.width);
        var y = Mathf.Clamp(army.transform.localPosition.y - rtm.rect.height / 2.0f, 0, rtb.rect.height - rtm.rect.height);

        Vector2 targetPos = new Vector2(
            x / (rtb.rect.width - rtm.rect.width),
            y / (rtb.rect.height - rtm.rect.height)
        );

        Scrolling(targetPos,srolling);
    }

    public void ScrollingToGrid(GRIDXY xy,bool srolling = false)
    {
        var rtm = m_scroll.transform as RectTransform;
        var rtb = m_map.transform as RectTransform;

        Vector2 pos = Grid2Pos(xy);

        // Same centring as ScrollingToArmy, but for the square's centre from Grid2Pos.
        var x = Mathf.Clamp(pos.x - rtm.rect.width / 2.0f, 0, rtb.rect.width - rtm.rect.width);
        var y = Mathf.Clamp(pos.y - rtm.rect.height / 2.0f, 0, rtb.rect.height - rtm.rect.height);

        
        Vector2 targetPos = new Vector2(
            x / (rtb.rect.width - rtm.rect.width),
            y / (rtb.rect.height - rtm.rect.height)
        );

        Scrolling(targetPos,srolling);
    }

    public void Scrolling(Vector2 pos,bool srolling)
    {
        // Clamped again so a caller passing raw values cannot target outside the content.
        pos.x = Mathf.Clamp(pos.x, 0.0f, 1.0f);
        pos.y = Mathf.Clamp(pos.y, 0.0f, 1.0f);

        m_destpos = pos;

        // The animated path only records the target; Update does the moving. The immediate path
        // also stops any glide in progress.
        if (srolling)
        {
            m_bAutoScrolling = true;
        }else{
            m_scroll.normalizedPosition = m_destpos;
            m_bAutoScrolling = false;
        }
    }

    void Update()
    {
        if(m_bAutoScrolling){
            // Each axis moves independently by at most speed and never past the target. Example:
            // dt 0.02 gives a step of 0.03, and from x 0.50 toward 0.51 the clamp makes the step
            // 0.01, landing exactly.
            float speed = m_map_move_speed * Time.deltaTime;
            m_curpos.x = m_scroll.normalizedPosition.x;
            m_curpos.y = m_scroll.normalizedPosition.y;

            if(m_scroll.normalizedPosition.x > m_destpos.x)
            {
                m_curpos.x-=Mathf.Clamp(speed, 0, Mathf.Abs(m_scroll.normalizedPosition.x - m_destpos.x));
            }else if (m_scroll.normalizedPosition.x < m_destpos.x)
            {
                m_curpos.x+=Mathf.Clamp(speed, 0, Mathf.Abs(m_scroll.normalizedPosition.x - m_destpos.x));
            }
            if(m_scroll.normalizedPosition.y > m_destpos.y){
                m_curpos.y-=Mathf.Clamp(speed, 0, Mathf.Abs(m_scroll.normalizedPosition.y - m_destpos.y));
            }else if (m_scroll.normalizedPosition.y < m_destpos.y){
                m_curpos.y+=Mathf.Clamp(speed, 0, Mathf.Abs(m_scroll.normalizedPosition.y - m_destpos.y));
            }

            m_scroll.normalizedPosition = m_curpos;            

            // Stops only when both axes match the target, so an axis that is already done simply
            // waits for the other.
            if (Mathf.Approximately(m_scroll.normalizedPosition.x, m_destpos.x) )
            {
                if (Mathf.Approximately(m_scroll.normalizedPosition.y, m_destpos.y))
                    m_bAutoScrolling = false;
            }
        }
    }

    public Vector2 Grid2Pos(GRIDXY gridxy)
    {
        // Coordinates past the grid give (-1,-1); negative coordinates are not checked.
        if (gridxy.x >= m_mapxy.x || gridxy.y>=m_mapxy.y)
        {
            return new Vector2(-1, -1);
        }
        // Returns the square's centre. Example: grid (2,3) gives (4+48+12, 4+72+12) = (64,88).
        return new Vector2(m_map_org.x + gridxy.x * m_gridwh.x + m_gridwh.x/2.0f, m_map_org.y + gridxy.y * m_gridwh.y+ m_gridwh.y / 2.0f);
    }

    public Vector2 Grid2GPos(GRIDXY gridxy)
    {
        Vector2 pos = Grid2Pos(gridxy);
        // Turns the map-local centre into world space; the (-1,-1) result is transformed too.
        return m_map.TransformPoint(pos.x, pos.y, 0);
    }

    public Vector2 Grid2ScreenPos(GRIDXY xy){
        Vector2 p = Grid2Pos(xy);
        Vector3 v = m_map.TransformPoint(p.x,p.y,0);
        // Projects through Camera.main, so a main camera must exist.
        return Camera.main.WorldToScreenPoint(v);
    }

    /// <summary>
    /// The inverse of Grid2Pos: the 4-unit origin is subtracted before dividing by the square size.
    /// </summary>
    public GRIDXY Pos2Grid(Vector2 pos)
    {
        Vector2 adj = pos - m_map_org;
        // Casting to int truncates: (64,88) gives adj (60,84), and 60/24 = 2.5 and 84/24 = 3.5
        // become (2,3). Positions past the grid are not bounded.
        return new GRIDXY((int)(adj.x / m_gridwh.x), (int)(adj.y / m_gridwh.y));
    }

    public void OnClick()
    {
        Clicked = true;
        // Stopping the glide lets the player's drag or click take over the view.
        m_bAutoScrolling = false;
        // Looks up a GameObject named "Canvas" on every click; its worldCamera is used for the
        // screen-to-local conversion.
        Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        Vector2 screenPos;
        // The mouse point is converted into m_effectroot's local space, the same space Grid2Pos
        // positions are placed in.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_effectroot.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out screenPos))
        {
            if (OnGridClick != null)
                OnGridClick(Pos2Grid(screenPos));
        }
    }

    public void Scrollable(bool b){
        m_scroll.horizontal = b;
        m_scroll.vertical = b;
    }

    void OnPlayFinish()
    {
        // The flag is set first, then the delegate and then the Action are called, so callbacks
        // already see the play as finished.
        m_PlayCompleted = true;
        if (m_playcompleteddelegate != null)
        {
            m_playcompleteddelegate();
        }
        if (OnPlayCompleted!=null)
        {
            OnPlayCompleted();
        }
    }

    public IEnumerator PlayMove(l2_ui_army army,List<GRIDXY> path)
    {
        OnPlayCompleted = null;
        m_PlayCompleted = false;
        m_playcompleteddelegate = null;
        m_source_army = army;
        m_movepath = path;
        // The problem is only logged; MovingOnce reads path[0], so the path needs at least one
        // grid.
        if(path==null || path.Count == 0){
            Debug.LogError("");
        }
        MovingOnce();

        while(!m_PlayCompleted)
        {
            // Yielding any ordinary value waits one frame; the chain of tweens ends by calling
            // OnPlayFinish.
            yield return 1;
        }
    }

    void MovingOnce()
    {
        GRIDXY nextgrid = m_movepath[0];
        // Same column means a vertical step, where a smaller next y counts as DOWN. Same row means
        // a horizontal step. A step that changes both keeps the previous Dir.
        if (m_source_army.GridXY.x == nextgrid.x)
        {
            if (m_source_army.GridXY.y > nextgrid.y)
                m_source_army.Dir = DIR.DOWN;
            else
                m_source_army.Dir = DIR.UP;
        }
        else if (m_source_army.GridXY.y == nextgrid.y)
        {
            if (m_source_army.GridXY.x > nextgrid.x)
                m_source_army.Dir = DIR.LEFT;
            else
                m_source_army.Dir = DIR.RIGHT;
        }

        Vector3 pos = Grid2Pos(nextgrid);
        pos.z = 0;
        Dictionary<object, object> ht = new Dictionary<object, object>();
        ht.Add("position", pos);
        // At 500 local units per second, one 24-unit square takes about 0.05 s. iTween calls the
        // oncomplete method by name on this GameObject, so the string must match
        // MovingOnceCompleted.
        ht.Add("speed", 500);
        ht.Add("islocal", true);
        ht.Add("easetype", iTween.EaseType.linear);
        ht.Add("oncomplete", "MovingOnceCompleted");
        ht.Add("oncompletetarget", this.gameObject);
        iTween.MoveTo(m_source_army.gameObject, ht);        
    }

    void MovingOnceCompleted()
    {
        var nextgrid = m_movepath[0];
        m_movepath.RemoveAt(0);
        // GridXY is updated only after the army arrives, so during a tween it still holds the
        // square being left.
        m_source_army.GridXY = nextgrid;
        if (m_movepath.Count > 0)
        {
            // Each finished step starts the next tween, so the walk proceeds one square at a time
            // until the list is empty.
            MovingOnce();
        }else{
            OnPlayFinish();
        }
    }

    public void PlayAttackNormal(l2_ui_army l2army_source,l2_ui_army l2army_dest,PlayCompletedDelegate deletgate)
    {
        OnPlayCompleted = null;
        m_PlayCompleted = false;
        m_playcompleteddelegate = null;
        GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_attack_nor");
        obj.transform.SetParent(m_effectroot, false);
        // The effect sits halfway between the two armies: source (16,16) and dest (40,16) put it
        // at (28,16).
        obj.transform.localPosition = (l2army_source.transform.localPosition+l2army_dest.transform.localPosition) / 2.0f;
        ui_anim anim = obj.GetComponent<ui_anim>();
        anim.Play();
        anim.OnCompleted = OnPlayFinish;

        SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_NORMAL);
    }

    public IEnumerator PlayAttackNormalV2(l2_ui_army l2army_source,GRIDXY xy)
    {
        OnPlayCompleted = null;
        m_PlayCompleted = false;
        m_playcompleteddelegate = null;

        GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_attack_nor");
        obj.transform.SetParent(m_effectroot, false);        
        Vector2 pos = Grid2Pos(xy);
        // The cast drops z so that the army position and the grid centre can be averaged.
        obj.transform.localPosition = ((Vector2)l2army_source.transform.localPosition+pos) / 2.0f;
        ui_anim anim = obj.GetComponent<ui_anim>();
        anim.Play();
        // Only the flag is set here, so OnPlayCompleted and the delegate are not raised; the
        // caller learns of completion when the coroutine ends.
        anim.OnCompleted = ()=>{
            m_PlayCompleted = true;
        };
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_NORMAL);

        while(!m_PlayCompleted)
        {
            yield return 1;
        }
    }

    public void PlayAttackTuji(l2_ui_army l2army_source,l2_ui_army l2army_dest,PlayCompletedDelegate deletgate)
    {
        OnPlayCompleted = null;
        m_PlayCompleted = false;
        m_playcompleteddelegate = null;
        GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_attack_tuji");
        obj.transform.SetParent(m_effectroot,false);
        obj.transform.localPosition = l2army_dest.transform.localPosition;
        // The attacker is hidden while the charge effect plays on the defender, and
        // OnPlayAttackTuji shows it again before finishing.
        l2army_source.gameObject.SetActive(false);
        m_source_army = l2army_source;
        ui_anim anim = obj.GetComponent<ui_anim>();
        anim.Play();
        anim.OnCompleted = OnPlayAttackTuji;
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_TUJI);
    }

    void OnPlayAttackTuji()
    {
        m_source_army.gameObject.SetActive(true);
        OnPlayFinish();
    }

    public void PlayAttackGongshi(l2_ui_army l2army_source,l2_ui_army l2army_dest,bool fire, PlayCompletedDelegate deletgate)
    {
        OnPlayCompleted = null;
        m_PlayCompleted = false;
        m_playcompleteddelegate = null;
        // The fire and plain projectiles are each loaded once, then cached and reused.
        if(fire){
            if (m_perfab_huoshi == null)
            {
                m_perfab_huoshi = PerfabManager.Load("perfabs/l2/l2_ui_attack_huoshi");
                m_perfab_huoshi.transform.SetParent(m_effectroot,false);
            }
            m_gongjian = m_perfab_huoshi;
        }
        else
        {
            if (m_perfab_gongshi == null)
            {
                m_perfab_gongshi = PerfabManager.Load("perfabs/l2/l2_ui_attack_gongshi");
                m_perfab_gongshi.transform.SetParent(m_effectroot,false);
            }
            m_gongjian = m_perfab_gongshi;
        }
        
        m_gongjian.gameObject.SetActive(true);
        m_source_army = l2army_source;
        m_dest_army= l2army_dest;

        // The target is expressed in the source's local space. Vector2.Angle is unsigned (0 to
        // 180), so the sign of y turns it into a full rotation: a target straight below, (0,-24),
        // gives -90.
        var vector = l2army_source.transform.InverseTransformPoint(l2army_dest.transform.position);
        var angle = Vector2.Angle(vector, new Vector2(1,0)) * (vector.y < 0 ? -1 : 1);
        m_gongjian.transform.localEulerAngles = new Vector3(0, 0, angle);
        // Reset before the first shot; PlayAttackGongshiOnce increments it, so the limit counts
        // shots fired.
        m_gongshi_play_count = 0;
        PlayAttackGongshiOnce();
    }

    public IEnumerator PlayAttackGongshiV2(l2_ui_army l2army_source, GRIDXY xy,bool fire)
    {
        OnPlayCompleted = null;
        m_PlayCompleted = false;
        m_playcompleteddelegate = null;
        if(fire){
            if (m_perfab_huoshi == null)
            {
                m_perfab_huoshi = PerfabManager.Load("perfabs/l2/l2_ui_attack_huoshi");
                m_perfab_huoshi.transform.SetParent(m_effectroot,false);
            }
            m_gongjian = m_perfab_huoshi;
        }
        else
        {
            if (m_perfab_gongshi == null)
            {
                m_perfab_gongshi = PerfabManager.Load("perfabs/l2/l2_ui_attack_gongshi");
                m_perfab_gongshi.transform.SetParent(m_effectroot,false);
            }
            m_gongjian = m_perfab_gongshi;
        }
        
        m_gongjian.gameObject.SetActive(true);

        Debug.Log(""+l2army_source.GridXY+" to "+xy);

        // Aims at the grid's world-space centre, computed in the same way as the non-coroutine
        // volley aims at the defender.
        var rpos = l2army_source.transform.InverseTransformPoint(Grid2GPos(xy));
        var angle1 = Vector2.Angle(rpos, new Vector2(1,0)) * (rpos.y < 0 ? -1 : 1);
        m_gongjian.transform.localEulerAngles = new Vector3(0, 0, angle1);

        int count = 0;
        while(count<m_gongshi_play_count_max){

            count++;
            gongjian_completed_once = false;
            // Every shot restarts from the source's world position, and the tween moves in world
            // space because islocal is not set.
            m_gongjian.transform.position = l2army_source.transform.position;
            SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_GONGJIAN);
            Dictionary<object, object> ht = new Dictionary<object, object>();
            ht.Add("position",Grid2GPos(xy));
            ht.Add("easetype",iTween.EaseType.linear);
            ht.Add("speed",500);
            ht.Add("oncomplete","OnPlayAttackGonshiCompletedV2");
            ht.Add("oncompletetarget",this.gameObject);
            iTween.MoveTo(m_gongjian,ht);

            // Waits for OnPlayAttackGonshiCompletedV2 before firing again, so the three shots run
            // one after another.
            while(!gongjian_completed_once)
            {
                yield return 1;
            }
        }

        // Only hides the projectile; m_gongjian stays set and m_PlayCompleted is untouched.
        m_gongjian.gameObject.SetActive(false);
    }

    void OnPlayAttackGonshiCompletedV2()
    {
        gongjian_completed_once = true;
    }

    void PlayAttackGongshiOnce()
    {
        m_gongshi_play_count++;
        m_gongjian.transform.position = m_source_army.transform.position;
        SoundManager.instance.PlayBEF(BATTLE_EFFECT.ATTACK_GONGJIAN);
        Dictionary<object, object> ht = new Dictionary<object, object>();
        ht.Add("position",m_dest_army.transform.position);
        ht.Add("easetype",iTween.EaseType.linear);
        ht.Add("speed",500);
        ht.Add("oncomplete","OnPlayAttackGonshiCompleted");
        ht.Add("oncompletetarget",this.gameObject);
        iTween.MoveTo(m_gongjian,ht);
    }

    void OnPlayAttackGonshiCompleted()
    {
        // Counts 1 and 2 fire again. At 3 the projectile is hidden and released, and completion is
        // signalled.
        if (m_gongshi_play_count < this.m_gongshi_play_count_max)
        {
            PlayAttackGongshiOnce();
        }
        else
        {
            m_gongjian.gameObject.SetActive(false);
            m_gongjian = null;
            OnPlayFinish();
        }
    }

    List<Transform> m_fire_pool;
    public void SetFire(List<GRIDXY> gridlist)
    {
        if (m_fire_pool == null)
        {
            m_fire_pool = new List<Transform>();
        }
        // A null or empty list hides every fire; otherwise animations are stopped first, and
        // entries past gridlist.Count stay stopped but are not deactivated here.
        if (gridlist == null || gridlist.Count == 0)
        {
            if (m_fire_pool != null)
            {
                foreach (var item in m_fire_pool)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            foreach (var item in m_fire_pool)
            {
                item.GetComponent<ui_anim>().Stop();
            }

            if (gridlist.Count > m_fire_pool.Count)
            {
                for (int i = 0, n = gridlist.Count - m_fire_pool.Count; i < n; ++i)
                {
                    GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_fire");
                    obj.transform.localScale = Vector3.one;
                    obj.SetActive(false);
                    obj.transform.SetParent(m_effectroot, false);
                    // Moved to the front of the sibling list so that fires draw beneath the other
                    // effects.
                    obj.transform.SetAsFirstSibling();
                    m_fire_pool.Add(obj.transform);
                }
            }
            for (int i = 0; i < gridlist.Count; ++i)
            {
                Transform tf = m_fire_pool[i];
                tf.localPosition = Grid2Pos(gridlist[i]);
                tf.GetComponent<ui_anim>().Play();
            }
        }
    }

    List<Transform> m_flag_pool;
    public void SetFlag(List<GRIDXY> gridlist)
    {
        if (m_flag_pool == null)
        {
            m_flag_pool = new List<Transform>();
        }
        if (gridlist == null || gridlist.Count == 0)
        {
            if (m_flag_pool != null)
            {
                foreach (var item in m_flag_pool)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            foreach (var item in m_flag_pool)
            {
                item.GetComponent<ui_anim>().Stop();
            }

            if (gridlist.Count > m_flag_pool.Count)
            {
                for (int i = 0, n = gridlist.Count - m_flag_pool.Count; i < n; ++i)
                {
                    GameObject obj = PerfabManager.Load("perfabs/l2/l2_ui_flag");
                    obj.transform.localScale = Vector3.one;
                    obj.SetActive(false);
                    obj.transform.SetParent(m_objroot, false);
                    obj.transform.SetAsFirstSibling();
                    m_flag_pool.Add(obj.transform);
                }
            }
            for (int i = 0; i < gridlist.Count; ++i)
            {
                Transform tf = m_flag_pool[i];
                var pos = Grid2Pos(gridlist[i]);
                // Flags are raised 8 units above the square's centre: grid (0,0) gives (16,24).
                pos.y += 8;
                tf.localPosition = pos;
                tf.GetComponent<ui_anim>().Play();
            }
        }
    }

    public void PlaySkill(ui_anim skill, GRIDXY xy)
    {
        // The caller owns the skill animation; this only positions it on the square, activates it
        // and plays it.
        skill.transform.localPosition = Grid2Pos(xy);
        skill.gameObject.SetActive(true);
        skill.Play();
    }

    /// <summary>
    /// Cycles through 0 to 7, so both rain sprite arrays need at least eight frames.
    /// </summary>
    int m_rain_animation_index = 0;
    void UpdateRaining()
    {
        if (m_wth == WEATHER.RAIN)
        {
            // FINE and CLOUD change no sprite, but the index still advances.
            m_weather.sprite = m_rainsprites[m_rain_animation_index];
        }
        else if(m_wth == WEATHER.HEAVYRAIN)
        {
            m_weather.sprite = m_heavyrainsprites[m_rain_animation_index];
        }
        m_rain_animation_index++;
        if (m_rain_animation_index == 8)
        {
            m_rain_animation_index = 0;
        }
    }
    public void UpdateWeather(WEATHER wth)
    {
        // Repeating the current weather returns early, which keeps a running rain cycle from
        // restarting.
        if (m_wth == wth)
        {
            return;
        }
        m_wth = wth;
        // An earlier rain timer is cancelled before any new one is scheduled, so only one cycle
        // runs.
        if(IsInvoking("UpdateRaining"))
        {
            CancelInvoke("UpdateRaining");
        }
        if (m_wth == WEATHER.FINE)
        {
            m_mapimage.color = new Color(1, 1, 1);
            m_weather.gameObject.SetActive(false);
        }
        else if (m_wth == WEATHER.CLOUD)
        {
            m_mapimage.color = new Color(0.8f, 0.8f, 0.8f);
            m_weather.gameObject.SetActive(false);
        }
        else if (m_wth == WEATHER.RAIN)
        {
            m_weather.gameObject.SetActive(true);
            m_mapimage.color = new Color(0.8f, 0.8f, 0.8f);
            m_rain_animation_index = 0;
            // The first frame appears after 0.5 s, and a full eight-frame cycle lasts 1.6 s.
            InvokeRepeating("UpdateRaining", 0.5f, 0.2f);// 200ms更新一次
        }
        else if (m_wth == WEATHER.HEAVYRAIN)
        {
            m_weather.gameObject.SetActive(true);
            m_mapimage.color = new Color(0.6f, 0.6f, 0.6f);
            m_rain_animation_index = 0;
            // Heavy rain cycles twice as fast, with a full loop taking 0.8 s.
            InvokeRepeating("UpdateRaining", 0.5f, 0.1f);// 100ms更新一次
        }
    }
}
