// Stand-in for the Unity engine's rendering, audio, physics-2D and asset holders
// (UnityEngine.CoreModule, AudioModule, ParticleSystemModule, Physics2DModule, AnimationModule):
// plain holders that keep what the code sets; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Plain holders for Unity's rendering, audio, particle, 2D collider, camera, curve, video and
    /// post-processing types; they keep what callers set, draw and play nothing, and the few
    /// computed values use simple formulas.
    /// </summary>
    public class Renderer : Behaviour
    {
        Material instanceMaterial;
        public Material sharedMaterial { get; set; }
        public Material material { get => instanceMaterial ??= sharedMaterial != null ? new Material(sharedMaterial) : new Material(); set => instanceMaterial = value; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>
        /// Bounds are centred on the transform with its lossy scale as size, unlike Unity, which
        /// measures the mesh or sprite.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public float pixelsPerUnit { get; set; } = 100;
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        /// <summary>
        /// The pivot is ignored here, unlike Unity, and pixelsPerUnit keeps its default.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public static class SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };
        /// <summary>
        /// An unknown name is added and given the next index, unlike Unity, where layers come from
        /// the project settings.
        /// </summary>
        public static int NameToID(string name) { if (!names.Contains(name)) names.Add(name); return names.IndexOf(name); }
    }

    /// <summary>Nothing is drawn, so there is nothing to clear.</summary>
    public static class GL { public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { } }

    public class Mesh : Object { public Vector3[] vertices { get; set; } = new Vector3[0]; }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source) { if (source == null) return; floats = new Dictionary<string, float>(source.floats); colors = new Dictionary<string, Color>(source.colors); name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string n, float v) => floats[n] = v;
        public float GetFloat(string n) => floats.TryGetValue(n, out var v) ? v : 0f;
        public void SetColor(string n, Color c) => colors[n] = c;
        public Color GetColor(string n) => colors.TryGetValue(n, out var c) ? c : Color.white;
        public void SetInt(string n, int v) => floats[n] = v;
    }

    public class Animator : Behaviour
    {
        public string currentState { get; private set; }
        public float speed { get; set; } = 1;
        public void Play(string stateName) => currentState = stateName;
        /// <summary>
        /// Layer and normalizedTime are ignored; only the state name is kept.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime = 0f) => currentState = stateName;
    }

    public class AudioClip : Object { public float length { get; set; } }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Time never advances and isPlaying stays true past the clip's end, unlike Unity.
        /// </summary>
        public void Play() { isPlaying = true; time = 0; }
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = true;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        internal float simulationSpeedValue = 1, rateOverTimeValue = 10, radiusValue = 1;
        internal Vector3 scaleValue = Vector3.one;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// These bodies are empty, so no particles are cleared, simulated or emitted.
        /// </summary>
        public void Clear() { }
        public void Simulate(float t) { }
        public void Emit(int count) { }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float f) => new MinMaxCurve(f);
        }
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float simulationSpeed { get => ps.simulationSpeedValue; set => ps.simulationSpeedValue = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.rateOverTimeValue; set => ps.rateOverTimeValue = value.constant; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get => ps.radiusValue; set => ps.radiusValue = value; }
            public Vector3 scale { get => ps.scaleValue; set => ps.scaleValue = value; }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public float widthMultiplier { get; set; } = 1;
        public void SetPosition(int index, Vector3 p) => positions[index] = p;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal virtual Vector2 extent => Vector2.zero;
        public Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector2.Scale(extent, transform.lossyScale));
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 extent => size;
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 extent => Vector2.one * radius * 2;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Falls back to any active camera when none is tagged MainCamera, unlike Unity, which then
        /// gives null.
        /// </summary>
        public static Camera main => Engine.behaviours.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"))
            ?? Engine.behaviours.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float aspect => Screen.height == 0 ? 1 : Screen.width / (float)Screen.height;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Nothing is drawn: the target texture is left blank.</summary>
        public void Render() { }

        // Orthographic mapping: the screen's height spans 2 * orthographicSize world units.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The orthographic flag and camera rotation are ignored, so a perspective camera maps
            // as orthographic here.
            float unit = 2 * orthographicSize / pixelHeight;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - pixelWidth / 2f) * unit, c.y + (p.y - pixelHeight / 2f) * unit, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float unit = 2 * orthographicSize / pixelHeight;
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / unit + pixelWidth / 2f, (p.y - c.y) / unit + pixelHeight / 2f, p.z - c.z);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset() { text = ""; }
        public TextAsset(string text) { this.text = text; }
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color color, float time) { this.color = color; this.time = time; } }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public Color Evaluate(float t)
        {
            var keys = colorKeys.OrderBy(k => k.time).ToArray();
            if (t <= keys[0].time) return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Color.Lerp(keys[i - 1].color, keys[i].color, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].color;
        }
    }

    public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0;
            var k = keys.OrderBy(x => x.time).ToArray();
            if (t <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (t <= k[i].time) return Mathf.Lerp(k[i - 1].value, k[i].value, Mathf.InverseLerp(k[i - 1].time, k[i].time, t));
            return k[k.Length - 1].value;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters that are set.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true is returned, unlike Unity, which returns false for a
        /// parameter that is not exposed.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        /// <summary>
        /// loopPointReached is never raised in this stub.
        /// </summary>
        public event EventHandler prepareCompleted, loopPointReached;
        public double time { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        /// <summary>No video is decoded: preparing completes on the next frame.</summary>
        public void Prepare()
        {
            Engine.Later(0, () => { isPrepared = true; prepareCompleted?.Invoke(this); });
        }
        public void Play() => isPlaying = true;
        public void Stop() { isPlaying = false; time = 0; }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T> { public T value; public bool overrideState; }
    public class ClampedFloatParameter : VolumeParameter<float> { }
    public class FloatParameter : VolumeParameter<float> { }
    public class VolumeComponent { public bool active = true; }

    public class VolumeProfile : Object
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
        public T Add<T>() where T : VolumeComponent, new() { var c = new T(); components.Add(c); return c; }
    }

    public class Volume : Behaviour { public VolumeProfile profile { get; set; } = new VolumeProfile(); }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(); }
    public class ColorLookup : VolumeComponent { public ClampedFloatParameter contribution = new ClampedFloatParameter(); }
    public class ColorAdjustments : VolumeComponent { public FloatParameter postExposure = new FloatParameter(); }
}
