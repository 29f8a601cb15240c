/*
 * A popup of four arrow buttons placed at a given position, used to pick a direction. Open resets
 * the choice to DOWN, puts each arrow 20 units from the centre and starts a looping animation that
 * moves each arrow outward. Any arrow handler records its direction, raises OnDirSelected for
 * callers that poll it, and closes the popup, which stops the animations.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class l2_ui_dir_select : ui_base 
{
    public Button m_up;
    public Button m_down;
    public Button m_left;
    public Button m_right;
    public bool OnDirSelected = false;
    /// <summary>
    /// This value is kept until an arrow is clicked, and Open resets it to DOWN.
    /// </summary>
    public DIR SelectedDir = DIR.DOWN;
    public void OnUp()
    {
        SelectedDir = DIR.UP;
        OnDirSelected = true;
        Close();
    }
    public void OnDown()
    {
        SelectedDir = DIR.DOWN;
        OnDirSelected = true;
        Close();
    }
    public void OnLeft()
    {
        SelectedDir = DIR.LEFT;
        OnDirSelected = true;
        Close();
    }
    public void OnRight()
    {
        SelectedDir = DIR.RIGHT;
        OnDirSelected = true;
        Close();
    }
    public void Open(Vector2 gpos)
    {
        OnDirSelected = false;
        SelectedDir = DIR.DOWN;

        this.transform.position = gpos;
        // Positions are set again on every open because MoveBy shifts the arrows from wherever
        // Stop last left them.
        m_down.gameObject.transform.localPosition = new Vector3(0, -20, 0);
        m_up.gameObject.transform.localPosition = new Vector3(0, 20, 0);
        m_left.gameObject.transform.localPosition = new Vector3(-20, 0, 0);
        m_right.gameObject.transform.localPosition = new Vector3(20, 0, 0);

        PlayAnim(true);

        base.Open(false);
    }
    public void Close()
    {
        PlayAnim(false);
        base.Close(false);
    }

    private void PlayAnim(bool b)
    {
        // Each arrow moves 8 units outward over 0.5 seconds. The loop type restarts it from its
        // start point, so it bobs outward repeatedly.
        float offset = 8;
        if (b)
        {
            Dictionary<object, object> args = new Dictionary<object, object>();
            args.Add("y", -offset);
            args.Add("easytype", iTween.EaseType.linear);
            args.Add("time", 0.5f);
            args.Add("looptype", iTween.LoopType.loop);
            iTween.MoveBy(m_down.gameObject, args);

            Dictionary<object, object> args1 = new Dictionary<object, object>();
            args1.Add("y", offset);
            args1.Add("easytype", iTween.EaseType.linear);
            args1.Add("time", 0.5f);
            args1.Add("looptype", iTween.LoopType.loop);
            iTween.MoveBy(m_up.gameObject, args1);

            Dictionary<object, object> args2 = new Dictionary<object, object>();
            args2.Add("x", -offset);
            args2.Add("easytype", iTween.EaseType.linear);
            args2.Add("time", 0.5f);
            args2.Add("looptype", iTween.LoopType.loop);
            iTween.MoveBy(m_left.gameObject, args2);

            Dictionary<object, object> args3 = new Dictionary<object, object>();
            args3.Add("x", offset);
            args3.Add("easytype", iTween.EaseType.linear);
            args3.Add("time", 0.5f);
            args3.Add("looptype", iTween.LoopType.loop);
            iTween.MoveBy(m_right.gameObject, args3);
        }
        else
        {
            // Stopping the tweens leaves the arrows at their current offsets until the next Open
            // resets them.
            iTween.Stop(m_left.gameObject);
            iTween.Stop(m_right.gameObject);
            iTween.Stop(m_up.gameObject);
            iTween.Stop(m_down.gameObject);
        }
    }
}
