// Stand-in for the Unity engine's player loop and static services (UnityEngine.CoreModule,
// InputLegacyModule, JSONSerializeModule, IMGUIModule): the host runs frames with Engine.RunFrame;
// Time, Input, Screen and Application hold what the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: runs frames and keeps the live objects.</summary>
    public static class Engine
    {
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(float time, Action action)> timers = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Exceptions thrown by scripts during frames; the engine logs them and goes on.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Runs after the scripts' Update each frame (tweens hook in here).</summary>
        public static event Action afterUpdate;
        internal static event Action reset;

        /// <summary>Makes an object that is an asset, not part of the scene: it gets no lifecycle
        /// calls, and Instantiate makes live copies of it, as a prefab.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name) { isAsset = true };

        /// <summary>Runs one frame of the player loop with the given delta time.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;

            SceneManagement.SceneManager.Advance();
            foreach (var t in timers.Where(t => t.time <= Time.time).ToList()) { timers.Remove(t); Run(t.action); }

            foreach (var b in behaviours.ToList())
                if (b is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            foreach (var b in behaviours.ToList())
                if (b is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");
            StepCoroutines(false);
            Run(afterUpdate);
            foreach (var b in behaviours.ToList())
                if (b is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate");
            StepCoroutines(true);
            var queued = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (var o in queued) DestroyNow(o);
            Input.EndFrame();
        }

        /// <summary>Runs frames until the given time has passed.</summary>
        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0; t < seconds; t += deltaTime) RunFrame(deltaTime);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (!co.done && co.Ready(endOfFrame)) co.Step();
                if (co.done) coroutines.Remove(co);
            }
        }

        // Object's == treats every destroyed object as null, so lists of objects are searched by reference.
        internal static void RemoveRef<T>(this List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        internal static void Later(float delay, Action action) => timers.Add((Time.time + delay, action));

        internal static void Run(Action action)
        {
            try { action?.Invoke(); }
            catch (Exception e) { Report(e); }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException tie && tie.InnerException != null) e = tie.InnerException;
            exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            Type type = mb.GetType();
            if (!methods.TryGetValue((type, name), out var m)) methods[(type, name)] = m = GameObject.FindMethod(type, name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, null);
                if (result is System.Collections.IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (Exception e) { Report(e); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.Deactivate();
                DestroyTree(go);
                go.transform.AttachTo(null);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.gameObject.activeInHierarchy) mb.Deactivate(true);
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.RemoveRef(c);
                if (c is Behaviour b) behaviours.RemoveRef(b);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                c.destroyed = true;
                if (c is Behaviour b) behaviours.RemoveRef(b);
            }
            go.destroyed = true;
            GameObject.all.RemoveRef(go);
        }

        /// <summary>Ends the current scene: destroys every root object not kept by DontDestroyOnLoad.</summary>
        internal static void UnloadScene()
        {
            foreach (var go in GameObject.all.ToList())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad && !go.isAsset) DestroyNow(go);
        }

        /// <summary>Destroys every object and clears the engine's state, as a new run of the player.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToList()) if (go.transform.parent == null) DestroyNow(go);
            reset?.Invoke();
            behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); timers.Clear(); exceptions.Clear();
            afterUpdate = null;
            Time.time = Time.unscaledTime = 0; Time.frameCount = 0; Time.timeScale = 1;
            Input.Reset();
            SceneManagement.SceneManager.Reset();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftBracket = 91, RightBracket = 93,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, RightShift = 303, LeftShift = 304,
    }

    /// <summary>The input of a frame, as the host sets it; keys and buttons pressed or released
    /// this frame hold until the frame ends.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3];
        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";
        public static bool anyKeyDown => down.Count > 0 || mouseDown.Any(b => b);

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButton(int b) => mouseHeld[b];
        public static bool GetMouseButtonDown(int b) => mouseDown[b];

        /// <summary>Host: presses (or releases) a key for the coming frame.</summary>
        public static void SetKey(KeyCode k, bool pressed)
        {
            if (pressed && held.Add(k)) down.Add(k);
            else if (!pressed) held.Remove(k);
        }
        /// <summary>Host: presses (or releases) a mouse button for the coming frame.</summary>
        public static void SetMouseButton(int b, bool pressed)
        {
            if (pressed && !mouseHeld[b]) mouseDown[b] = true;
            mouseHeld[b] = pressed;
        }
        internal static void EndFrame()
        {
            down.Clear(); inputString = "";
            Array.Clear(mouseDown);
        }
        internal static void Reset() { EndFrame(); held.Clear(); Array.Clear(mouseHeld); mousePosition = Vector3.zero; }
    }

    public static class Debug
    {
        /// <summary>
        /// Here warnings go to standard output and errors and exceptions to standard error, not to
        /// Unity's console or player log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    /// <summary>
    /// Only these languages, numbered from zero in this order, so their numeric values differ from
    /// Unity's SystemLanguage, which has more members and starts with Afrikaans.
    /// </summary>
    public enum SystemLanguage
    {
        Catalan, ChineseSimplified, ChineseTraditional, Dutch, English, French, German, Italian,
        Japanese, Korean, Portuguese, Russian, Slovenian, Spanish, Unknown
    }

    public static class Application
    {
        /// <summary>The folder for saved data; the host sets it.</summary>
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// English unless the host sets another language, where Unity reports the device's
        /// language.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Only logs the URL; Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        /// <summary>
        /// Only logs, and the frames go on; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => Debug.Log("Application.Quit");
    }

    public struct RefreshRate { public uint numerator, denominator; }
    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        /// <summary>
        /// Two fixed modes unless the host sets others; Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions { get; set; } =
            { new Resolution { width = 1280, height = 720, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
              new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } } };
        public static bool fullScreen { get; set; }
        /// <summary>
        /// Always the whole screen with no insets, where Unity leaves out areas such as notches on
        /// devices that have them.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        /// <summary>
        /// The new size takes effect at once here; Unity makes the switch once the current frame
        /// ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed values the host may change; Unity reports the monitor's native resolution.
        /// </summary>
        public int systemWidth { get; set; } = 1920;
        public int systemHeight { get; set; } = 1080;
    }

    public static class Cursor { public static bool visible { get; set; } = true; }
    public static class QualitySettings { public static int vSyncCount { get; set; } }
    /// <summary>
    /// A plain string here; Unity reads and writes the system clipboard.
    /// </summary>
    public static class GUIUtility { public static string systemCopyBuffer { get; set; } = ""; }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// These draw nothing here, where Unity draws in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after Finish is never called here; in Unity a handler added to an
        /// operation that has already completed is called at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Finish() { isDone = true; progress = 1; completed?.Invoke(this); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    /// <summary>Scenes have no content here: loading one ends the current scene (objects kept by
    /// DontDestroyOnLoad stay) and makes the new name the active scene.</summary>
    public static class SceneManager
    {
        static string active = "";
        static readonly List<(string name, AsyncOperation op)> loading = new List<(string, AsyncOperation)>();

        public static Scene GetActiveScene() => new Scene { name = active };
        public static void LoadScene(string name) => LoadSceneAsync(name);
        public static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation { progress = 0.9f };
            loading.Add((name, op));
            return op;
        }
        /// <summary>Host: sets the active scene without loading, as at the player's start.</summary>
        public static void SetActiveSceneName(string name) => active = name;

        internal static void Advance()
        {
            foreach (var l in loading.ToList())
            {
                if (!l.op.allowSceneActivation) continue;
                loading.Remove(l);
                Engine.UnloadScene();
                active = l.name;
                Debug.Log("Scene loaded: " + l.name);
                l.op.Finish();
            }
        }
        internal static void Reset() { loading.Clear(); active = ""; }
    }
}
