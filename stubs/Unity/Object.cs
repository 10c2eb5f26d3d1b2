// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// Object, GameObject, Component, Behaviour, MonoBehaviour and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Cube = 3, Plane = 4 }

    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null and is false.</summary>
    public class Object
    {
        static int s_nextId;
        internal int instanceId = ++s_nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value ?? ""; }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
        public override int GetHashCode() => instanceId;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal Object ShallowCopy() { var c = (Object)MemberwiseClone(); c.instanceId = ++s_nextId; c.destroyed = false; return c; }

        // ---- Instantiate: see Cloner in Lifecycle.cs ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, false, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, true, position, rotation);
        /// <summary>Deferred to the end of the current frame (immediate when called by the host outside a frame).</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        /// <summary>Destroyed at the end of the first frame whose scaled Time.time reaches now + t.</summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        /// <summary>Marks the root of the object's hierarchy to survive scene loads.</summary>
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);
    }

    /// <summary>A scene object: a name, a tag, an active flag and an ordered list of components (Transform first).</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true;
        internal bool dontDestroyOnLoad;
        internal bool prefabRoot;
        string objTag = "Untagged";

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            Engine.RegisterObject(this);
            if (withTransform) Engine.AttachComponent(this, Transform.Create(), false);
        }

        public Transform transform => comps.Count > 0 ? comps[0] as Transform : null;
        public GameObject gameObject => this;
        public string tag { get => objTag; set => objTag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => objTag == tag;
        public bool activeSelf => selfActive;
        /// <summary>False for destroyed objects and for prefab templates (see EngineHost.MakePrefab).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (var t = transform; t != null; t = t.parentT)
                {
                    var g = t.go;
                    if (!g.selfActive) return false;
                    if (t.parentT == null && g.prefabRoot) return false;
                }
                return true;
            }
        }
        /// <summary>Active up the chain, ignoring the prefab flag: how searches inside a prefab template see it.</summary>
        internal bool ActiveChain { get { if (destroyed) return false; for (var t = transform; t != null; t = t.parentT) if (!t.go.selfActive) return false; return true; } }
        internal bool IsPrefabPart { get { var t = transform; while (t.parentT != null) t = t.parentT; return t.go.prefabRoot; } }
        public void SetActive(bool value) => Engine.SetActive(this, value);

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in comps) if (c is T t) l.Add(t); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in Engine.Walk(this, includeInactive))
                foreach (var c in g.comps) if (c is T t) return t;
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        /// <summary>Depth-first, this object first, children in order; inactive branches only with includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            foreach (var g in Engine.Walk(this, includeInactive))
                foreach (var c in g.comps) if (c is T t) l.Add(t);
            return l.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>On an active object (outside a scene build) a script gets Awake and OnEnable at once.</summary>
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        /// <summary>First active object with this tag, in creation order.</summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var g in Engine.LiveObjects()) if (g.CompareTag(tag) && g.activeInHierarchy) return g; return null; }
        /// <summary>All active objects with this tag, in creation order.</summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { var l = new List<GameObject>(); foreach (var g in Engine.LiveObjects()) if (g.CompareTag(tag) && g.activeInHierarchy) l.Add(g); return l.ToArray(); }

        /// <summary>Each has a MeshFilter (mesh bounds: Cube 1x1x1, Plane 10x0x10 in XZ), a MeshRenderer and a collider (Box for the cube, a MeshCollider for the plane).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            var mesh = Mesh.Primitive(type);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                default: g.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return g;
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled { get => enabledFlag; set => Engine.SetEnabled(this, value); }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    /// <summary>Base of all scripts. Lifecycle methods are found by reflection (private too) and called by the player loop.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, isOn, started, startQueued;
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        internal Messages msgCache;
        internal Messages messages => msgCache ?? (msgCache = Messages.For(GetType()));

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

    }

    // ---- Inspector attributes used by the scripts: empty markers here ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : PropertyAttribute { }
    /// <summary>AddComponent adds the required component first when it is missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // Only the namespace is needed by the scripts (an unused using directive).
    internal static class NamespaceHolder { }
}
