// Stand-in for the Unity engine's rendering, particles, animation, terrain, GL and GUI: they hold their values and draw nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Never null in this stub: any name yields a new shader, unlike Unity, which returns null
        /// when no shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(string contents) { shader = new Shader { name = contents }; }
        public Material(Material source) { shader = source.shader; foreach (var kv in source.props) props[kv.Key] = kv.Value; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return props.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public void SetInt(string name, int value) { props[name] = (float)value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return props.TryGetValue(name, out object v) && v is Color c ? c : Color.white; }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return props.TryGetValue(name, out object v) ? v as Texture : null; }
        public bool SetPass(int pass) { return true; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetColor(string name, Color value) { values[name] = value; }
        public float GetFloat(string name) { return values.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public void Clear() { values.Clear(); }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32, Depth, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// A blank picture of a size; its pixels are kept so that reads and writes hold.
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// Reads the screen's pixels: the stand-in draws nothing, so they read as black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { ReadPixels(source, destX, destY); }
        /// Takes the size from a PNG header, if the data is one; the picture itself stays blank.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
            return true;
        }
        /// <summary>
        /// Always an empty array here, unlike Unity, which returns the texture encoded as PNG.
        /// </summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Always a new texture with no pooling, and ReleaseTemporary does nothing.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { }
        public bool Create() { return true; }
        public void Release() { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) return;
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public class Renderer : Component
    {
        Material[] mats = { new Material((Shader)null) };
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// True whenever the renderer is enabled and its object active, unlike Unity, where it
        /// means some camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// The same object as sharedMaterials[0], unlike Unity, whose getter gives the renderer its
        /// own copy; the setter replaces the whole array with one material.
        /// </summary>
        public Material material { get { return mats[0]; } set { mats = new[] { value }; } }
        public Material[] sharedMaterials { get { return mats; } set { mats = value; } }
        /// <summary>
        /// Centred on the position and sized by lossyScale whatever the mesh, unlike Unity, which
        /// bounds the rendered geometry in world space.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.values.Clear(); foreach (var kv in properties.values) block.values[kv.Key] = kv.Value; }
    }
    public class MeshRenderer : Renderer { }

    /// Particles are not simulated; the system keeps whether it plays and its settings.
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public Color startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public float startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public float startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public float startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public float duration { get { return ps.duration; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.enableEmission; } set { ps.enableEmission = value; } }
        }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public int particleCount { get; private set; }
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool enableEmission { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public MainModule main { get { return new MainModule(this); } }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { isPlaying = true; isPaused = false; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { isPlaying = false; isPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Clear() { particleCount = 0; }
        public void Clear(bool withChildren) { particleCount = 0; }
        /// <summary>
        /// Only adds to the count: nothing is simulated, so particles never die and only Clear
        /// lowers it.
        /// </summary>
        public void Emit(int count) { particleCount += count; }
        public void Simulate(float t) { }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    /// One clip's playback state; time runs on with the frames while the animation plays it.
    public class AnimationState
    {
        public static implicit operator bool(AnimationState s) { return s != null; }
        internal Animation owner;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 1f; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
    }

    /// Keeps its clips' states; Play/CrossFade start a state, and the states' times advance each frame.
    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return states.Exists(s => s.enabled); } }
        /// <summary>
        /// An unknown name adds a new state with a one-second clip, where Unity gives null.
        /// </summary>
        public AnimationState this[string name] { get { return State(name); } }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

        AnimationState State(string name)
        {
            AnimationState s = states.Find(x => x.name == name);
            if (s == null)
            {
                s = new AnimationState { owner = this, name = name, clip = new AnimationClip { name = name } };
                states.Add(s);
                AnimationDriver.Track(this);
            }
            return s;
        }
        public bool Play() { return Play(clip != null ? clip.name : states.Count > 0 ? states[0].name : "default"); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        /// <summary>
        /// The mode is ignored: every state stops whatever its layer, and this always returns true,
        /// unlike Unity, which returns false when the clip can't be played.
        /// </summary>
        public bool Play(string name, PlayMode mode)
        {
            foreach (AnimationState other in states) other.enabled = false;
            AnimationState s = State(name);
            s.enabled = true;
            s.weight = 1f;
            s.time = s.speed < 0f ? s.length : 0f;
            return true;
        }
        /// <summary>
        /// Switches at once with no fade; fadeLength and mode are ignored.
        /// </summary>
        public void CrossFade(string name) { Play(name); }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void CrossFade(string name, float fadeLength, PlayMode mode) { Play(name); }
        /// <summary>
        /// The weight jumps to targetWeight at once, ignoring fadeLength, and the state's time is
        /// not reset.
        /// </summary>
        public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = State(name); s.enabled = true; s.weight = targetWeight; }
        public void Stop() { foreach (AnimationState s in states) s.enabled = false; }
        public void Stop(string name) { State(name).enabled = false; }
        public void Sample() { }

        internal void Tick(float dt)
        {
            if (!isActiveAndEnabled) return;
            foreach (AnimationState s in states)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                WrapMode w = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                if (w == WrapMode.Loop) s.time = Mathf.Repeat(s.time, s.length);
                else if (w != WrapMode.ClampForever && (s.time > s.length || s.time < 0f)) { s.enabled = false; s.time = Mathf.Clamp(s.time, 0f, s.length); }
            }
        }
    }

    /// Advances the animations that play, once a frame.
    internal static class AnimationDriver
    {
        static readonly List<Animation> tracked = new List<Animation>();
        internal static void Track(Animation a) { if (!tracked.Contains(a)) tracked.Add(a); }
        internal static void Tick(float dt)
        {
            tracked.RemoveAll(a => a == null);
            foreach (Animation a in tracked.ToArray()) a.Tick(dt);
        }
    }

    /// A flat terrain: every point samples the terrain's own height.
    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain { get { return Object.FindObjectOfType<Terrain>(); } }
        public static Terrain[] activeTerrains { get { return Object.FindObjectsOfType<Terrain>(); } }
        public float treeDistance { get; set; } = 5000f;
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }

    public static class GL
    {
        public const int LINES = 1, TRIANGLES = 4, QUADS = 7, LINE_STRIP = 2;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public class GUIStyle { public int fontSize { get; set; } public Color normalTextColor { get; set; } }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        /// <summary>
        /// Always false, so no click is ever reported, unlike Unity, which returns true when the
        /// button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
    }
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIElement : Behaviour { }
    public class GUIText : GUIElement
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public Material material { get; set; }
    }

}
