// Stand-in for the Unity engine (UnityEngine): the player's services (Application, Debug, Time, Input,
// Screen, PlayerPrefs, Resources and assets, WWW, audio, animation, camera, immediate-mode GUI and the
// phone's Java side). Headless: no sound, no rendering; sizes and positions are what was set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's player services for a headless run. Logs go to standard error, preferences
    /// go to a file, and assets come from a Resources folder found on disk. Web requests run
    /// through HttpClient, and key presses and GUI clicks are injected by the host for each frame.
    /// Sound, rendering and the Java calls do nothing.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
    public enum KeyCode { Escape = 27, F = 102, G = 103, Mouse0 = 323, Mouse1 }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }

    public static class Application
    {
        /// <summary>The folder for saves and preferences: $SANGUO_DATA, else ~/.sanguo.</summary>
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("SANGUO_DATA");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sanguo");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static RuntimePlatform platform => Player.Platform;
        /// <summary>The bundle version of the player settings.</summary>
        public static string version = "1.2.0";
        public static int targetFrameRate;
        public static bool runInBackground;
        public static bool isEditor => platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.LinuxEditor;
        /// <summary>Whether the player is an unaltered build: this stand-in is not one.</summary>
        public static bool genuine => false;
        /// <summary>
        /// Only logs the URL, unlike Unity, which opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void Quit() => Player.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
            Player.Errors.Add(message?.ToString());
        }
        public static void LogException(Exception e)
        {
            Console.Error.WriteLine("Exception: " + e);
            Player.Errors.Add(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
        /// <summary>
        /// Does nothing here, unlike Unity, which pauses the editor.
        /// </summary>
        public static void Break() { }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
    }

    public static class Time
    {
        public static float time => Player.s_time;
        /// <summary>
        /// Uses the host's fixed frame time scaled by timeScale, unlike Unity, which measures the
        /// real interval between frames.
        /// </summary>
        public static float deltaTime => Player.FrameTime * timeScale;
        public static float timeScale = 1f;
    }


    /// <summary>The keys, buttons and touches the host delivers, for one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        public static bool multiTouchEnabled = true;
        public static Vector3 mousePosition;
        public static int touchCount;
        public static void Press(KeyCode key) => s_down.Add(key);
        internal static void Clear() { s_down.Clear(); touchCount = 0; }
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        /// <summary>
        /// True for any key pressed this frame, unlike Unity, where it is true only in the frame
        /// the key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => s_down.Contains(key);
        public static bool GetKey(KeyCode key) => s_down.Contains(key);
        // The mouse buttons are also the keys Mouse0.. (as in Unity), so `key Mouse1` presses the right button.
        public static bool GetMouseButton(int button) => s_down.Contains(KeyCode.Mouse0 + button);
    }

    public struct Resolution { public int width, height, refreshRate; }
    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    /// <summary>Preferences kept in a file, prefs.txt, in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.txt");
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) s_values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return s_values;
            }
        }
        internal static void Reload() => s_values = null;
        /// <summary>
        /// Writes the whole file on every set, whereas Unity writes preferences on Save or when the
        /// application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        public static void SetInt(string key, int value) => Set(key, "i" + value);
        public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + value);
        static string Get(string key, char kind) => Values.TryGetValue(key, out string v) && v.Length > 0 && v[0] == kind ? v.Substring(1) : null;
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => float.TryParse(Get(key, 'f'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public string text => new UTF8Encoding(false).GetString(bytes);
    }

    public class Texture : Object { public int width = 1, height = 1; }
    /// <summary>A blank placeholder image.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    /// <summary>Assets under Resources/: text from .txt/.json/.bytes, blank images for .png, prefabs from the host.</summary>
    public static class Resources
    {
        /// <summary>The Resources folder: $SANGUO_RESOURCES, else the nearest "Resources" folder above the program.</summary>
        public static string Root => s_root ?? (s_root = FindRoot());
        static string s_root;

        static string FindRoot()
        {
            string r = Environment.GetEnvironmentVariable("SANGUO_RESOURCES");
            if (!string.IsNullOrEmpty(r)) return r;
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) return Path.Combine(d.FullName, "Resources");
            return "Resources";
        }

        public static Object Load(string path)
        {
            string basePath = Path.Combine(Root, path);
            foreach (string ext in new[] { ".txt", ".json", ".bytes" })
                if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(path) };
            // A .png gives a blank 1x1 texture here, unlike Unity, which loads the image at its
            // real size.
            if (File.Exists(basePath + ".png")) return new Texture2D(1, 1) { name = Path.GetFileName(path) };
            return Player.Prefab(path);
        }
        public static T Load<T>(string path) where T : Object
        {
            Object o = Load(path);
            if (typeof(T) == typeof(Sprite) && o is Texture2D tex) return Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.zero) as T;
            return o as T;
        }
    }

    /// <summary>A web request done with HttpClient in the background; isDone when it has ended.</summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        readonly Task m_task;
        public string url { get; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        // A frame lasts 1/30 s in Unity, and the host runs frames at once: while the request runs, each
        // look at isDone lets up to one frame of real time pass, so an answer comes in the game time it would.
        public bool isDone => m_task.IsCompleted || m_task.Wait(33);
        /// <summary>
        /// Only ever 0 or 1 here, unlike Unity, which reports the fraction downloaded.
        /// </summary>
        public float progress => isDone ? 1f : 0f;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            m_task = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r = form == null ? await s_client.GetAsync(url) : await s_client.PostAsync(url, form.Content());
                    bytes = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { error = e.Message; }
            });
        }
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<Tuple<string, string, byte[], string>> m_fields = new List<Tuple<string, string, byte[], string>>();
        public void AddField(string fieldName, string value) => m_fields.Add(Tuple.Create(fieldName, value, (byte[])null, (string)null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        internal HttpContent Content()
        {
            var c = new MultipartFormDataContent();
            foreach (var f in m_fields)
                if (f.Item3 == null) c.Add(new StringContent(f.Item2 ?? "", Encoding.UTF8), f.Item1);
                else c.Add(new ByteArrayContent(f.Item3), f.Item1, f.Item4);
            return c;
        }
    }

    public class AudioClip : Object { public float length = 1f; }
    /// <summary>Keeps clip, volume and whether it plays; no sound.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        /// <summary>
        /// Stays true after the clip's length has passed, since only Stop clears it, unlike Unity,
        /// which clears it when playback ends.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void PlayDelayed(float delay) => Play();
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Plays nothing and leaves isPlaying unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
    }

    public class Animator : Behaviour
    {
        public string currentState;
        public float speed = 1f;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { currentState = stateName; }
        public void StopPlayback() { }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectOfType<Camera>();
        /// <summary>
        /// Returns the position unchanged, unlike Unity, which projects a world point to pixel
        /// coordinates through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float scaleFactor = 1f;
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rectangle's local space (screen and world are one here).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    /// <summary>Immediate-mode GUI: what each OnGUI draws is kept for the screen; a button is clicked by its label.</summary>
    public static class GUI
    {
        public static readonly List<string> Drawn = new List<string>();
        static readonly List<string> s_frame = new List<string>();
        static string s_click;
        public static void Click(string label) { s_click = label; }
        internal static void Clear() { Drawn.Clear(); s_frame.Clear(); s_click = null; }
        internal static void BeginFrame() => s_frame.Clear();
        internal static void EndFrame()
        {
            if (s_frame.Count > 0 || Drawn.Count > 0) { Drawn.Clear(); Drawn.AddRange(s_frame); }
            s_click = null;
        }
        public static bool Button(Rect position, string text)
        {
            s_frame.Add("[" + text + "]");
            if (s_click != text) return false;
            s_click = null;
            return true;
        }
        public static bool Toggle(Rect position, bool value, string text)
        {
            s_frame.Add("[" + (value ? "x" : " ") + "] " + text);
            if (s_click != text) return value;
            s_click = null;
            return !value;
        }
        public static void Label(Rect position, string text) => s_frame.Add(text);
    }
    public class GUILayoutOption { }
    public static class GUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }

    /// <summary>The phone's Java side: calls do nothing and return defaults.</summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string method, params object[] args) { }
        public T Call<T>(string method, params object[] args) => Default<T>(method);
        public void CallStatic(string method, params object[] args) { }
        public T CallStatic<T>(string method, params object[] args) => Default<T>(method);
        public T Get<T>(string field) => Default<T>(field);
        public T GetStatic<T>(string field) => Default<T>(field);
        static T Default<T>(string name) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
