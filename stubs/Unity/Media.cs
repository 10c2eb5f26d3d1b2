// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// plain holders for audio, animation, renderers, meshes, materials, textures and sprites; particles that are
// emitted, move and age.
// Nothing is drawn or heard; values are kept so the scripts can read back what they set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A sound asset; the host sets its length in seconds (or creates it with Create).</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        /// <summary>length = lengthSamples / frequency.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    /// <summary>Plays nothing. After Play (or PlayOneShot), isPlaying is true for the clip's length in unscaled time.
    /// With no clip, Play does nothing. False while disabled or inactive.</summary>
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        [NonSerialized] bool playing;
        [NonSerialized] double startedAt;

        [NonSerialized] double oneShotUntil;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Time.unscaledTimeD;
        }
        /// <summary>Counts as playing for the clip's length too.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            oneShotUntil = Math.Max(oneShotUntil, Time.unscaledTimeD + clip.length);
        }
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (Time.unscaledTimeD < oneShotUntil) return true;
                if (!playing || clip == null) return false;
                return Time.unscaledTimeD < startedAt + clip.length;
            }
        }
    }

    /// <summary>Holds particles: SetParticles keeps the given ones (those with remainingLifetime &lt;= 0 are gone, as
    /// dead particles are in the engine) and GetParticles returns them. Emit(n) adds n particles at the system's
    /// position, at rest, with a lifetime of startLifetime (5 s by default, as in the engine). Each frame after Update,
    /// the particles of an active system move by their velocity and age by deltaTime, as in the engine, and a playing
    /// one emits emissionRate particles a second (none unless the host sets it). Play/Stop (with the child systems, as
    /// the engine does) set isPlaying.</summary>
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        List<Particle> particles = new List<Particle>();
        [NonSerialized] bool playing;
        [NonSerialized] float toEmit;
        static readonly List<ParticleSystem> withParticles = new List<ParticleSystem>();

        internal static void Simulate(float dt)
        {
            withParticles.RemoveAll(ps => ps == null || (ps.particles.Count == 0 && !ps.Emitting));
            foreach (var ps in withParticles)
            {
                if (!ps.gameObject.activeInHierarchy) continue;
                var next = new List<Particle>();
                foreach (var p in ps.particles)
                {
                    var q = p;
                    q.position += q.velocity * dt;
                    q.remainingLifetime -= dt;
                    if (q.remainingLifetime > 0f) next.Add(q);
                }
                ps.particles = next;
                if (ps.Emitting) { ps.toEmit += ps.emissionRate * dt; ps.Emit((int)ps.toEmit); ps.toEmit %= 1f; }
            }
        }

        void Track() { if (!withParticles.Contains(this)) withParticles.Add(this); }
        bool Emitting => playing && emissionRate > 0f;

        public bool isPlaying => playing;
        public int particleCount => particles.Count;
        public float emissionRate { get; set; }
        public float startLifetime { get; set; } = 5f;
        public void Play() { foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) { ps.playing = true; ps.Track(); } }
        public void Stop() { foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = false; }

        public void Emit(int count)
        {
            var p = transform.position;
            for (int i = 0; i < count; i++) particles.Add(new Particle { position = p, remainingLifetime = startLifetime, startLifetime = startLifetime });
            Track();
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, this.particles.Count);
            for (int i = 0; i < n; i++) particles[i] = this.particles[i];
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            this.particles = new List<Particle>();
            for (int i = 0; i < size && i < particles.Length; i++)
                if (particles[i].remainingLifetime > 0f) this.particles.Add(particles[i]);
            Track();
        }
    }

    public enum WrapMode { Once = 1, Loop = 2 }

    public sealed class AnimationClip : Object
    {
        public bool legacy { get; set; }
    }

    [Serializable]
    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public WrapMode wrapMode { get; set; }
    }

    /// <summary>Legacy animation holder: clips by name; Play answers whether the clip is there.</summary>
    public sealed class Animation : Behaviour
    {
        List<AnimationState> states = new List<AnimationState>();
        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName });
        }
        public AnimationState this[string name] => states.Find(s => s.name == name);
        public bool Play(string animation) => this[animation] != null;
    }

    /// <summary>Animator holder: Play animates nothing.</summary>
    public sealed class Animator : Behaviour
    {
        public void Play(int stateNameHash) { }
    }

    public class Texture : Object { }

    public sealed class Sprite : Object { }

    /// <summary>Shader holder: Find returns a shader with that name.</summary>
    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Material holder: named float/texture properties.</summary>
    public sealed class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
        }
        /// <summary>The "_Color" property (white when unset).</summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : (name == "_Color" ? Color.white : new Color(0, 0, 0, 0));
        public void SetColor(string name, Color value) => colors[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
    }

    /// <summary>Mesh holder with local bounds.</summary>
    public sealed class Mesh : Object
    {
        public Bounds bounds { get; set; }
        internal static Mesh Primitive(PrimitiveType type)
        {
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Plane: size = new Vector3(10f, 0f, 10f); break;
                default: size = Vector3.one; break;
            }
            return new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m;
        internal Mesh sharedMesh { get => m; set => m = value; }
        /// <summary>As in the engine, reading gives this filter its own copy of the shared mesh (once).</summary>
        public Mesh mesh
        {
            get
            {
                if (m != null && !owned) { var copy = (Mesh)m.ShallowCopy(); copy.name = m.name + " Instance"; m = copy; owned = true; }
                return m;
            }
            set { m = value; owned = false; }
        }
        [NonSerialized] bool owned;
    }

    /// <summary>Renderer holder. Reading material (or materials) gives this renderer its own copy named
    /// "NAME (Instance)" the first time, as in the engine; assigning material sets the shared one.
    /// bounds: the world-space box around the MeshFilter's mesh bounds under the object's transform.</summary>
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        [NonSerialized] bool owned;
        bool on = true;
        public bool enabled { get => on; set => on = value; }

        public Material material
        {
            get { Own(); return mats.Length > 0 ? mats[0] : null; }
            set { mats = new[] { value }; owned = false; }
        }
        public Material[] materials
        {
            get { Own(); return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); owned = false; }
        }
        void Own()
        {
            if (owned) return;
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] != null) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            owned = true;
        }

        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var t = transform;
                if (mf == null || mf.sharedMesh == null) return new Bounds(t.position, Vector3.zero);
                var lb = mf.sharedMesh.bounds;
                var m = t.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var e = lb.extents;
                    var corner = lb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return b;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    /// <summary>3D text holder.</summary>
    public sealed class TextMesh : Component
    {
        string s = "";
        public string text { get => s; set => s = value ?? ""; }
    }
}
