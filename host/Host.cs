// The start: does the Unity player's part for the game's scripts (the scene table, the prefab table,
// the frame loop and the player's input) and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class Host
{
    public const float CommandSeconds = 2f;
    List<string> m_screen = new List<string>();

    /// <summary>A fresh player on the given platform ("Android", "IPhonePlayer" or the desktop's).</summary>
    public Host(string platform = null)
    {
        ResetStatics();
        Player.Reset();
        Player.Platform = platform == null ? RuntimePlatform.WindowsPlayer : (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), platform);
        Player.SceneBuilder = BuildScene;
        Player.PrefabBuilder = BuildPrefab;
    }

    static Dictionary<System.Reflection.FieldInfo, object> s_initialStatics;

    /// <summary>Puts the game's static fields back to their first values, as a new process has them.</summary>
    static void ResetStatics()
    {
        if (s_initialStatics != null)
        {
            foreach (var f in s_initialStatics) f.Key.SetValue(null, f.Value);
            return;
        }
        s_initialStatics = new Dictionary<System.Reflection.FieldInfo, object>();
        foreach (System.Type t in typeof(Datacenter).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) s_initialStatics[f] = f.GetValue(null);
        }
    }

    /// <summary>Loads the first scene and runs until the screen has settled.</summary>
    public string Start(string scene = "prestart")
    {
        // A scene opened by name starts after what the first scene leaves for the whole run (sound,
        // release version, ads manager, data, preferences); the debug scenes set up their own.
        if (scene != "prestart" && scene != "l1test" && scene != "l2test")
        {
            Player.LoadScene("prestart");
            Run(CommandSeconds - 1f);
            m_glimpsed.Clear();
        }
        Player.LoadScene(scene);
        Run(CommandSeconds - 1f);
        return Changes();
    }

    public string Scene => Player.Scene;
    public bool Quit => Player.QuitRequested;

    public void Run(float seconds)
    {
        int frames = (int)Math.Round(seconds / Player.FrameTime);
        for (int i = 0; i < frames && !Player.QuitRequested; i++)
        {
            Player.Frame();
            if (i % 3 == 2) foreach (string l in Screen()) m_glimpsed.Add(l);
        }
    }
    readonly HashSet<string> m_glimpsed = new HashSet<string>();

    /// <summary>Runs one command line and returns what changed on the screen.</summary>
    public string Execute(string line)
    {
        string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        string result = "";
        switch (w[0])
        {
            case "show": return string.Join("\n", Screen());
            case "scene": return "scene: " + Player.Scene;
            case "quit": Player.Quit(); return "bye";
            case "wait": Run(float.Parse(w[1], CultureInfo.InvariantCulture)); return Changes();
            case "key": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
            case "click": result = Click(string.Join(" ", w.Skip(1))); break;
            case "type": result = TypeText(w[1], w.Length > 2 ? w[2] : ""); break;
            case "set": result = Set(w[1], w.Length > 2 ? w[2] : ""); break;
            default: return "unknown command: " + w[0] + " (show, click PATH, type PATH TEXT, set PATH VALUE, key NAME, wait SECONDS, scene, quit)";
        }
        if (result != "") return result;
        Run(CommandSeconds);
        return Changes();
    }

    // ---- input ----
    string Click(string path)
    {
        if (GUI.Drawn.Contains("[" + path + "]") || GUI.Drawn.Any(d => d.EndsWith("] " + path)))
        {
            GUI.Click(path);
            return "";
        }
        GameObject go = Target(path, g => g.GetComponent<Selectable>() is Button || g.GetComponent<Toggle>() != null || g.GetComponent<EventTrigger>() != null, out string error);
        if (go == null) return error;
        Selectable s = go.GetComponent<Selectable>();
        if (s != null && !(s.IsInteractable() && s.isActiveAndEnabled)) return "not interactable: " + PathOf(go.transform);
        EventSystem.Press(go);
        return "";
    }

    string TypeText(string path, string text)
    {
        GameObject go = Target(path, g => g.GetComponent<InputField>() != null, out string error);
        if (go == null) return error;
        go.GetComponent<InputField>().Type(text);
        return "";
    }

    string Set(string path, string value)
    {
        GameObject go = Target(path, g => g.GetComponent<Toggle>() != null || g.GetComponent<Slider>() != null || g.GetComponent<Dropdown>() != null, out string error);
        if (go == null) return error;
        if (go.GetComponent<Toggle>() is Toggle t) t.isOn = value == "on" || value == "true" || value == "1";
        else if (go.GetComponent<Slider>() is Slider s) s.value = float.Parse(value, CultureInfo.InvariantCulture);
        else go.GetComponent<Dropdown>().value = int.Parse(value);
        return "";
    }

    /// <summary>The one active object whose path is PATH or ends with "/PATH" and that fits.</summary>
    static GameObject Target(string path, Func<GameObject, bool> fits, out string error)
    {
        var found = All().Where(t => fits(t.gameObject)).Where(t => new[] { ShownPath(t), PathOf(t) + Place(t) }.Any(p => p == path || p.EndsWith("/" + path))).ToList();
        error = found.Count == 1 ? "" : found.Count == 0 ? "nothing to use at " + path : "ambiguous: " + string.Join(", ", found.Select(ShownPath));
        return found.Count == 1 ? found[0].gameObject : null;
    }

    // ---- the screen ----
    static IEnumerable<Transform> All() => Player.Roots.SelectMany(r => Player.Tree(r.transform, false));

    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    /// <summary>The path as the screen shows it: an object that shares its name with an active
    /// sibling is told apart by its place, NAME@X,Y (its local position); a command may name any
    /// object so.</summary>
    public static string ShownPath(Transform t)
    {
        if (t.parent == null) return t.name;
        string name = t.name;
        for (int i = 0; i < t.parent.childCount; i++)
        {
            Transform s = t.parent.GetChild(i);
            if (s == t || s.name != t.name || !s.gameObject.activeSelf) continue;
            name += Place(t);
            break;
        }
        return ShownPath(t.parent) + "/" + name;
    }

    static string Place(Transform t) => "@" + Mathf.RoundToInt(t.localPosition.x) + "," + Mathf.RoundToInt(t.localPosition.y);

    /// <summary>Every active Text, control and GUI element, one line each.</summary>
    public static List<string> Screen()
    {
        var lines = new List<string>();
        foreach (Transform t in All())
        {
            string p = ShownPath(t);
            foreach (Component c in t.GetComponents<Component>())
            {
                if (!(c is Behaviour b) || !b.enabled) continue;
                switch (c)
                {
                    case Text x when x.text != "": lines.Add(p + ": " + x.text.Replace("\n", "\\n")); break;
                    case Button x: lines.Add(p + " [button" + (x.interactable ? "" : ", off") + "]"); break;
                    case Toggle x: lines.Add(p + " [toggle " + (x.isOn ? "on" : "off") + (x.interactable ? "" : ", off") + "]"); break;
                    case Slider x: lines.Add(p + " [slider " + x.value + " of " + x.minValue + ".." + x.maxValue + "]"); break;
                    case Dropdown x: lines.Add(p + " [dropdown " + x.value + ": " + string.Join(" | ", x.options.Select(o => o.text)) + "]"); break;
                    case InputField x: lines.Add(p + " [input \"" + x.text.Replace("\n", "\\n") + "\"]"); break;
                    case EventTrigger x when x.triggers.Count > 0 && t.GetComponent<Selectable>() == null: lines.Add(p + " [cell]"); break;
                }
            }
        }
        lines.AddRange(GUI.Drawn.Select(d => "GUI " + d));
        return lines;
    }

    /// <summary>What the screen shows now that it did not before.</summary>
    public string Changes()
    {
        List<string> now = Screen();
        var old = new HashSet<string>(m_screen);
        var sb = new StringBuilder();
        var shown = new HashSet<string>(now.Select(KeyOf));
        foreach (string l in m_screen) if (!shown.Contains(KeyOf(l))) sb.AppendLine("- " + KeyOf(l));
        foreach (string l in now) if (!old.Contains(l)) sb.AppendLine("+ " + l);
        foreach (string l in m_glimpsed) if (!old.Contains(l) && !now.Contains(l)) sb.AppendLine("~ " + l);
        m_glimpsed.Clear();
        if (m_sceneShown != Player.Scene) { sb.Insert(0, "scene: " + Player.Scene + "\n"); m_sceneShown = Player.Scene; }
        m_screen = now;
        return sb.ToString().TrimEnd();
    }
    string m_sceneShown = "";
    static string KeyOf(string line) { int i = line.IndexOf(": "), j = line.IndexOf(" ["); int k = i < 0 ? j : j < 0 ? i : Math.Min(i, j); return k < 0 ? line : line.Substring(0, k); }
}
