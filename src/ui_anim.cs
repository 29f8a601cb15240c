using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
 
/// <summary>
/// Plays m_frames on the Image on this object, either m_counts full passes or forever. The Image is
/// looked up once in Awake.
/// </summary>
public class ui_anim: MonoBehaviour
{
    public enum ANIMTYPE
    {
        COUNTS,
        LOOP
    };
 
    public Sprite[] m_frames;
    public float m_interval;
    public ANIMTYPE m_animtype;
    public int m_counts = 1;
    public bool m_auto_destroy = true;
    public bool m_autoplay = true;
    public Action OnCompleted;
 
    bool m_completed;
    public bool Completed { get { return m_completed; } }
 
    Image m_host;

    int m_cur_frame;
    // animType is count, this variable to control how many times play
    int m_countdown;
 
    void Awake()
    {
        m_host = gameObject.GetComponent<Image>();
    }
 
    void Start()
    {
        if (m_autoplay)
            Play();
    }
    void OnDestroy()
    {
        Stop();
    }
    public void Play()
    {
        gameObject.SetActive(true);
 
        m_completed = false;
 
        // With no frames or a non-positive interval the object is shown but nothing plays, and
        // Completed stays false.
        if (m_frames == null || m_frames.Length == 0 || m_interval <= 0)
            return;
 
        if (m_animtype == ANIMTYPE.COUNTS)
        {
            m_countdown = m_counts;
        }
 
        m_cur_frame = 0;
        m_host.sprite = m_frames[m_cur_frame];
 
        // Any pass already running is cancelled first, so calling Play again restarts from frame 0
        // instead of running two loops.
        StopAllCoroutines();
        StartCoroutine(PlayInternal());
    }

    IEnumerator PlayInternal()
    {
        m_cur_frame = 0;

        // The loop also ends when the object is deactivated, for example by Stop.
        while (gameObject.activeSelf) {
            m_host.sprite =  m_frames[m_cur_frame];
            yield return new WaitForSeconds(m_interval);

            // move to next frame
            m_cur_frame++;

            if (m_cur_frame >= m_frames.Length) {
                // it is time to destroy this game object according to
                // countdown when type is counts, so break out of the loop
                // now for next step operation.
                if (m_animtype == ANIMTYPE.LOOP) {
                    // infinite times play, just go back to frame 0
                    // and continue to update frame.
                    m_cur_frame = 0;
                } else if (m_animtype == ANIMTYPE.COUNTS) {
                    // COUNTS finishes after m_counts full passes. With 3 frames and m_counts 2,
                    // six frames are shown.
                    m_countdown--;
                    if (m_countdown == 0) {
                        break;
                    }

                    // still has times, reset to frame 0 and continue.
                    m_cur_frame = 0;
                }
            }
        }
 
        // emit complete event to listeners and destroy game object if user config
        Stop();
        // By the time listeners run, Completed is already true and the object is inactive.
        if (OnCompleted != null)
            OnCompleted();
        if (m_auto_destroy)
            Destroy(gameObject);
    }
    public void Stop()
    {
        StopAllCoroutines();
        m_completed = true;
        gameObject.SetActive(false);
    }
}
