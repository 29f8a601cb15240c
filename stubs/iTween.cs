// Stand-in for the iTween tween library: a small working replacement. Each tween is a component on
// its object that moves, scales or tweens a value (or an AudioSource's volume) linearly in game time,
// sends its onupdate value each frame and its oncomplete message at the end.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutBack }
    public enum LoopType { none, loop }

    enum Kind { Move, Scale, Value, Audio }
    Kind m_kind;
    IDictionary m_args;
    Vector3 m_from, m_to;
    float m_fromF, m_toF, m_time, m_elapsed, m_delay;
    bool m_local, m_ready;
    LoopType m_loop;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static int Count(GameObject target) => target.GetComponents<iTween>().Length;
    public static void Stop(GameObject target) { foreach (iTween t in target.GetComponents<iTween>()) DestroyImmediate(t); }

    public static void MoveTo(GameObject target, IDictionary args) => Launch(target, Kind.Move, args);
    public static void MoveBy(GameObject target, IDictionary args) => Launch(target, Kind.Move, With(args, "by", true));
    public static void ScaleTo(GameObject target, IDictionary args) => Launch(target, Kind.Scale, args);
    public static void ValueTo(GameObject target, IDictionary args) => Launch(target, Kind.Value, args);
    /// <summary>
    /// pitch goes into the arguments but is never applied; only the AudioSource's volume is
    /// tweened, whereas iTween also tweens pitch.
    /// </summary>
    public static void AudioTo(GameObject target, float volume, float pitch, float time) => Launch(target, Kind.Audio, Hash("volume", volume, "pitch", pitch, "time", time));

    static IDictionary With(IDictionary h, string key, object value) { var c = new Hashtable(h); c[key] = value; return c; }

    static void Launch(GameObject target, Kind kind, IDictionary args)
    {
        iTween t = target.AddComponent<iTween>();
        t.m_kind = kind;
        t.m_args = args;
        t.Setup();
    }

    static float F(object o) => Convert.ToSingle(o);

    void Setup()
    {
        m_local = m_args.Contains("islocal") && (bool)m_args["islocal"];
        m_loop = m_args.Contains("looptype") ? (LoopType)m_args["looptype"] : LoopType.none;
        m_delay = m_args.Contains("delay") ? F(m_args["delay"]) : 0f;
        switch (m_kind)
        {
            case Kind.Move:
                m_from = m_local ? transform.localPosition : transform.position;
                m_to = m_from;
                if (m_args.Contains("by")) m_to = Amount(m_from);
                else if (m_args.Contains("position")) m_to = m_args["position"] is Transform tr ? tr.position : (Vector3)m_args["position"];
                else m_to = Amount(m_from);
                break;
            case Kind.Scale:
                m_from = transform.localScale;
                m_to = m_args.Contains("scale") ? (Vector3)m_args["scale"] : Amount(m_from);
                break;
            case Kind.Value:
                m_fromF = F(m_args["from"]);
                m_toF = F(m_args["to"]);
                break;
            case Kind.Audio:
                AudioSource a = GetComponent<AudioSource>();
                m_fromF = a != null ? a.volume : 0f;
                m_toF = F(m_args["volume"]);
                break;
        }
        if (m_args.Contains("time")) m_time = F(m_args["time"]);
        else if (m_args.Contains("speed"))
        {
            float distance = m_kind == Kind.Value || m_kind == Kind.Audio ? Math.Abs(m_toF - m_fromF) : (m_to - m_from).magnitude;
            m_time = distance / F(m_args["speed"]);
        }
        else m_time = 1f;
        m_ready = true;
    }

    /// <summary>v with x, y, z of the arguments: added to it for MoveBy, put in its place otherwise.</summary>
    Vector3 Amount(Vector3 v)
    {
        bool by = m_args.Contains("by");
        if (m_args.Contains("x")) v.x = (by ? v.x : 0) + F(m_args["x"]);
        if (m_args.Contains("y")) v.y = (by ? v.y : 0) + F(m_args["y"]);
        if (m_args.Contains("z")) v.z = (by ? v.z : 0) + F(m_args["z"]);
        return v;
    }

    void Update()
    {
        if (!m_ready) return;
        if (m_delay > 0) { m_delay -= Time.deltaTime; return; }
        m_elapsed += Time.deltaTime;
        // Progress is always linear: no "easetype" key is read, so easeOutBack behaves as linear,
        // unlike iTween, which eases the curve.
        float p = m_time <= 0 ? 1f : Mathf.Clamp01(m_elapsed / m_time);
        Apply(p);
        if (m_elapsed < m_time) return;
        if (m_loop == LoopType.loop) { m_elapsed = 0; return; }
        Destroy(this);
        m_ready = false;
        Message("oncomplete", null);
    }

    void Apply(float p)
    {
        switch (m_kind)
        {
            case Kind.Move:
                Vector3 v = Vector3.Lerp(m_from, m_to, p);
                if (m_local) transform.localPosition = v; else transform.position = v;
                break;
            case Kind.Scale: transform.localScale = Vector3.Lerp(m_from, m_to, p); break;
            case Kind.Value: Message("onupdate", Mathf.Lerp(m_fromF, m_toF, p)); break;
            case Kind.Audio:
                AudioSource a = GetComponent<AudioSource>();
                if (a != null) a.volume = Mathf.Lerp(m_fromF, m_toF, p);
                break;
        }
    }

    void Message(string key, object value)
    {
        if (!m_args.Contains(key)) return;
        GameObject target = m_args[key + "target"] as GameObject ?? gameObject;
        object param = m_args.Contains(key + "params") ? m_args[key + "params"] : value;
        target.SendMessage((string)m_args[key], param, SendMessageOptions.DontRequireReceiver);
    }
}
