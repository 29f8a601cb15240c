// Stand-in for the Unity engine (UnityEngine): the player loop that the host drives. It keeps the
// scene's objects, runs the life cycle (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate,
// OnGUI, OnDisable, OnDestroy), coroutines, Invoke, Instantiate copies, Destroy and scene loading.
// A frame is a fixed step of game time; nothing waits in real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameTime = 1f / 30f;

        /// <summary>Builds the named scene's objects; set by the host.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Builds the prefab at a Resources path, or returns null; set by the host.</summary>
        public static Func<string, GameObject> PrefabBuilder;
        public static RuntimePlatform Platform = RuntimePlatform.WindowsPlayer;
        public static bool QuitRequested;
        public static string Scene { get; private set; } = "";
        /// <summary>Errors and exceptions logged since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();

        internal static int s_frame;
        internal static float s_time;
        static int s_building;
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<GameObject> s_built = new List<GameObject>();
        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        static string s_pendingScene;

        internal static bool BuildingAsset;

        /// <summary>Forgets every object and all state: a fresh player (tests).</summary>
        public static void Reset()
        {
            s_objects.Clear(); s_built.Clear(); s_startQueue.Clear(); s_destroyQueue.Clear(); s_prefabs.Clear();
            s_frame = 0; s_time = 0; s_building = 0; s_pendingScene = null; Scene = "";
            QuitRequested = false; Errors.Clear(); Input.Clear(); GUI.Clear(); PlayerPrefs.Reload();
        }

        public static IEnumerable<GameObject> Roots => s_objects.Where(o => o.m_transform.m_parent == null).ToList();

        // ---- scenes and prefabs ----
        public static void LoadScene(string name) { s_pendingScene = name; }

        static void DoLoadScene()
        {
            string name = s_pendingScene;
            s_pendingScene = null;
            foreach (GameObject root in Roots.Where(r => !r.m_dontDestroy)) DestroyNow(root);
            Scene = name;
            Build(() => SceneBuilder?.Invoke(name));
        }

        /// <summary>Runs a build of objects with the life cycle held back, then wakes what it made.</summary>
        public static void Build(Action build)
        {
            s_building++;
            try { build(); }
            finally { s_building--; }
            if (s_building > 0) return;
            List<GameObject> made = s_built.ToList();
            s_built.Clear();
            foreach (GameObject go in made)
                if (!go.m_destroyed && go.activeInHierarchy)
                    foreach (MonoBehaviour b in go.m_components.OfType<MonoBehaviour>().ToList()) Wake(b);
        }

        /// <summary>A prefab asset from the host's table (kept out of the scene, never woken).</summary>
        internal static GameObject Prefab(string path)
        {
            if (s_prefabs.TryGetValue(path, out GameObject p)) return p;
            if (PrefabBuilder == null) return null;
            bool was = BuildingAsset;
            BuildingAsset = true;
            s_building++;
            try { p = PrefabBuilder(path); }
            finally { BuildingAsset = was; s_building--; }
            if (p != null) s_prefabs[path] = p;
            return p;
        }

        internal static void Register(GameObject go)
        {
            if (go.m_asset) return;
            s_objects.Add(go);
            if (s_building > 0) s_built.Add(go);
        }

        // ---- life cycle ----
        internal static void Added(Component c)
        {
            if (c.gameObject.m_asset || s_building > 0) return;
            if (c is MonoBehaviour b && c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (b.m_destroyed) return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.m_onEnabled && !b.m_destroyed && b.gameObject.activeInHierarchy)
            {
                b.m_onEnabled = true;
                Call(b, "OnEnable");
                if (!b.m_started && !b.m_startQueued) { b.m_startQueued = true; s_startQueue.Add(b); }
            }
        }

        static void Sleep(MonoBehaviour b, bool stopCoroutines)
        {
            if (b.m_onEnabled)
            {
                b.m_onEnabled = false;
                Call(b, "OnDisable");
            }
            if (stopCoroutines) StopAllCoroutines(b);
        }

        internal static void ActiveChanged(GameObject go, bool becameActive)
        {
            if (go.m_asset || s_building > 0) return;
            foreach (Transform t in Tree(go.m_transform, true).ToList())
                foreach (MonoBehaviour b in t.gameObject.m_components.OfType<MonoBehaviour>().ToList())
                {
                    if (becameActive && t.gameObject.activeInHierarchy) Wake(b);
                    else if (!becameActive) Sleep(b, true);
                }
        }

        internal static void EnabledChanged(Behaviour bh)
        {
            if (!(bh is MonoBehaviour b) || b.gameObject.m_asset || s_building > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b); else Sleep(b, false);
        }

        // ---- the frame ----
        /// <summary>Runs one frame of game time.</summary>
        public static void Frame()
        {
            s_frame++;
            s_time += FrameTime * Time.timeScale;
            foreach (MonoBehaviour b in s_startQueue.ToList())
            {
                s_startQueue.Remove(b);
                b.m_startQueued = false;
                if (b.m_started || !b.isActiveAndEnabled) continue;
                b.m_started = true;
                object r = Call(b, "Start");
                if (r is IEnumerator e) StartCoroutine(b, e);
            }
            List<MonoBehaviour> live = Live();
            // FixedUpdate runs exactly once per Frame, just before Update and on the same list;
            // Unity runs it zero or more times per rendered frame, depending on the fixed time
            // step.
            Each(live, "FixedUpdate");
            Each(live, "Update");
            RunInvokes();
            RunCoroutines();
            Each(Live(), "LateUpdate");
            GUI.BeginFrame();
            // OnGUI is called once per Frame here, while Unity calls it several times per frame,
            // once for each GUI event such as layout and repaint.
            Each(Live(), "OnGUI");
            GUI.EndFrame();
            foreach (var d in s_destroyQueue.ToList())
                if (d.Value <= s_time) { s_destroyQueue.Remove(d); DestroyNow(d.Key); }
            Input.Clear();
            if (s_pendingScene != null) DoLoadScene();
        }

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject root in Roots)
                foreach (Transform t in Tree(root.m_transform, false))
                    foreach (Component c in t.gameObject.m_components)
                        if (c is MonoBehaviour b && b.m_onEnabled && b.m_started) list.Add(b);
            return list;
        }

        static void Each(List<MonoBehaviour> list, string message)
        {
            foreach (MonoBehaviour b in list)
                if (!b.m_destroyed && b.isActiveAndEnabled) Call(b, message);
        }

        /// <summary>Calls OnApplicationQuit on every live behaviour and ends the run.</summary>
        public static void Quit()
        {
            // Only OnApplicationQuit is sent: nothing is disabled or destroyed, so OnDisable and
            // OnDestroy do not follow as they do when a Unity player quits.
            QuitRequested = true;
            foreach (GameObject go in s_objects.ToList())
                foreach (MonoBehaviour b in go.m_components.OfType<MonoBehaviour>().ToList()) Call(b, "OnApplicationQuit");
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int args = -1)
        {
            if (s_methods.TryGetValue((type, name, args), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsGenericMethod && (args < 0 ? x.GetParameters().Length <= 1 : x.GetParameters().Length == args));
                if (m != null) break;
            }
            s_methods[(type, name, args)] = m;
            return m;
        }

        static object Call(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message, 0);
            if (m == null) return null;
            return Invoke(b, m, null);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static bool Send(GameObject go, string methodName, object value)
        {
            bool found = false;
            foreach (MonoBehaviour b in go.m_components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo m = FindMethod(b.GetType(), methodName);
                if (m == null) continue;
                found = true;
                Invoke(b, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return found;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_routine = routine, m_owner = owner };
            owner.m_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co.m_done || co.m_running) return;
            co.m_running = true;
            bool more;
            try { more = co.m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            co.m_running = false;
            if (co.m_done) return;
            if (!more) { Finish(co); return; }
            object y = co.m_routine.Current;
            int frame = s_frame;
            switch (y)
            {
                case WaitForSeconds ws:
                    float until = s_time + ws.m_seconds;
                    co.m_ready = () => s_frame > frame && s_time >= until - 1e-4f;
                    break;
                case Coroutine c:
                    co.m_ready = () => c.m_done;
                    if (c.m_done) co.m_ready = () => s_frame > frame;
                    c.m_waiter = co;
                    break;
                case WWW w:
                    co.m_ready = () => w.isDone;
                    break;
                case IEnumerator e:
                    var child = new Coroutine { m_routine = e, m_owner = co.m_owner, m_waiter = co };
                    co.m_owner.m_coroutines.Add(child);
                    co.m_ready = () => child.m_done;
                    Step(child);
                    break;
                default:
                    co.m_ready = () => s_frame > frame;
                    break;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            co.m_owner.m_coroutines.Remove(co);
            Coroutine w = co.m_waiter;
            if (w != null && !w.m_done && !w.m_running && w.m_ready != null && w.m_ready()) Step(w);
        }

        static void RunCoroutines()
        {
            foreach (MonoBehaviour b in s_objects.Where(o => o.activeInHierarchy).SelectMany(o => o.m_components.OfType<MonoBehaviour>()).ToList())
                foreach (Coroutine co in b.m_coroutines.ToList())
                    if (!co.m_done && !b.m_destroyed && co.m_ready != null && co.m_ready()) Step(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c)
        {
            if (c == null) return;
            c.m_done = true;
            owner.m_coroutines.Remove(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in owner.m_coroutines.Where(c => c.m_routine == routine).ToList()) StopCoroutine(owner, c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in owner.m_coroutines.Where(c => c.m_routine.GetType().Name.StartsWith("<" + methodName + ">")).ToList()) StopCoroutine(owner, c);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in owner.m_coroutines.ToList()) c.m_done = true;
            owner.m_coroutines.Clear();
        }

        // ---- Invoke ----
        public sealed class Invocation { public string method; public float due, repeat; }

        internal static void Invoke(MonoBehaviour b, string method, float time, float repeat)
        {
            b.m_invokes.Add(new Invocation { method = method, due = s_time + time, repeat = repeat });
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour b in s_objects.SelectMany(o => o.m_components.OfType<MonoBehaviour>()).Where(b => b.m_invokes.Count > 0).ToList())
                foreach (Invocation i in b.m_invokes.ToList())
                {
                    if (b.m_destroyed || i.due > s_time + 1e-4f || !b.m_invokes.Contains(i)) continue;
                    if (i.repeat < 0) b.m_invokes.Remove(i);
                    else i.due += Math.Max(i.repeat, FrameTime);
                    MethodInfo m = FindMethod(b.GetType(), i.method, 0);
                    if (m == null) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + i.method + " couldn't be called.");
                    else Invoke(b, m, null);
                }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, s_time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in Tree(go.m_transform, true).Reverse().ToList())
                {
                    foreach (Component c in t.gameObject.m_components.ToList()) DestroyComponent(c);
                    t.gameObject.m_destroyed = true;
                    s_objects.Remove(t.gameObject);
                }
                go.m_transform.m_parent?.m_children.Remove(go.m_transform);
                go.m_transform.m_parent = null;
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject?.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour b)
            {
                Sleep(b, true);
                b.m_invokes.Clear();
                if (b.m_awoken) Call(b, "OnDestroy");
            }
            c.m_destroyed = true;
        }

        // ---- finding ----
        /// <summary>The transform and its descendants, depth first; only active ones unless asked.</summary>
        public static IEnumerable<Transform> Tree(Transform t, bool includeInactive)
        {
            if (t == null || t.m_destroyed || (!includeInactive && !t.gameObject.activeInHierarchy)) yield break;
            yield return t;
            foreach (Transform c in t.m_children.ToList())
                foreach (Transform d in Tree(c, includeInactive)) yield return d;
        }

        internal static IEnumerable<Component> InTree(GameObject go, Type type, bool includeInactive) =>
            Tree(go.m_transform, includeInactive).SelectMany(t => t.gameObject.m_components).Where(c => !c.m_destroyed && type.IsInstanceOfType(c));

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject root in Roots)
                foreach (Transform t in Tree(root.m_transform, false))
                {
                    if (type.IsInstanceOfType(t.gameObject)) yield return t.gameObject;
                    foreach (Component c in t.gameObject.m_components)
                        if (!c.m_destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour bh) || bh.enabled || !(c is MonoBehaviour))) yield return c;
                }
        }

        internal static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Roots)
                    if (root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform t = parts.Length > 1 ? root.m_transform.Find(parts[1]) : root.m_transform;
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (GameObject root in Roots)
                foreach (Transform t in Tree(root.m_transform, false))
                    if (t.gameObject.name == name) return t.gameObject;
            return null;
        }

        internal static Transform TransformOf(Object o) => o is GameObject g ? g.transform : (o as Component)?.transform;

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is GameObject g ? g : (original as Component)?.gameObject;
            // Any other Object is copied shallowly with MemberwiseClone, so its reference fields,
            // such as lists, stay shared with the original; Unity copies the serialized data
            // instead.
            if (src == null) return (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            Build(() =>
            {
                copy = CopyTree(src, map);
                copy.name = src.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                if (parent != null) copy.m_transform.SetParent(parent, false);
            });
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in src.m_transform.m_children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.m_transform.m_parent = go.m_transform;
                go.m_transform.m_children.Add(cc.m_transform);
            }
            return go;
        }

        static readonly Assembly s_stubs = typeof(Player).Assembly;

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly != s_stubs && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (CopyValue(f.GetValue(from), map, out object v)) f.SetValue(to, v);
                }
        }

        static bool CopyValue(object v, Dictionary<object, object> map, out object result)
        {
            result = v;
            switch (v)
            {
                // A null reference is copied as null, even for a field of a serializable class,
                // which Unity's serialization fills with a new instance.
                case null: return true;
                case Object o:
                    if (map.TryGetValue(o, out object n)) result = n;
                    return true;
                case string _: return true;
                case Events.UnityEventBase ev:
                    result = ev.CloneFor(x => map.TryGetValue(x, out object m) ? m : x);
                    return true;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) if (CopyValue(a.GetValue(i), map, out object e)) na.SetValue(e, i);
                    result = na;
                    return true;
            }
            Type type = v.GetType();
            if (type.IsValueType) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v) { CopyValue(e, map, out object ne); nl.Add(ne); }
                result = nl;
                return true;
            }
            if (type.IsSerializable && !(v is IEnumerable))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, map);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
