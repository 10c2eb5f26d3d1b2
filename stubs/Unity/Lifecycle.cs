// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// the object registry, activation and the script lifecycle (Awake, OnEnable, Start, OnDisable, OnDestroy),
// destruction, DontDestroyOnLoad, scene loading, Instantiate (Cloner) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>The engine's bookkeeping. Internal; the host drives it through EngineHost.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();      // creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        internal static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        internal static bool building, inFrame;
        internal static int? pendingScene;

        // ---------- registry ----------
        internal static void RegisterObject(GameObject g) => objects.Add(g);

        internal static IEnumerable<GameObject> LiveObjects()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                var g = objects[i];
                if (!g.destroyed && !g.IsPrefabPart) yield return g;
            }
        }

        /// <summary>Depth-first walk of a hierarchy; inactive branches are skipped unless includeInactive.</summary>
        internal static IEnumerable<GameObject> Walk(GameObject root, bool includeInactive)
        {
            if (root.destroyed || (!includeInactive && !root.ActiveChain)) yield break;
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t.go;
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    var c = t.children[i];
                    if (includeInactive || c.go.selfActive) stack.Push(c);
                }
            }
        }

        internal static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }

        // ---------- components ----------
        internal static void AttachComponent(GameObject g, Component c, bool runLifecycle)
        {
            c.go = g;
            g.comps.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Collider col) colliders.Add(col);
            if (c is Rigidbody rb) bodies.Add(rb);
            if (runLifecycle && c is MonoBehaviour m && !building && g.activeInHierarchy) Wake(m);
        }

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (g.destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (type == typeof(RectTransform))
            {
                if (!(g.transform is RectTransform)) ReplaceWithRectTransform(g);
                return g.transform;
            }
            if (type == typeof(Transform)) return g.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (g.GetComponent(rc.m_Type0) == null) AddComponent(g, rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(g, c, true);
            return c;
        }

        static void ReplaceWithRectTransform(GameObject g)
        {
            var old = g.transform;
            var rt = new RectTransform { lp = old.lp, lr = old.lr, ls = old.ls, parentT = old.parentT };
            rt.children.AddRange(old.children);
            foreach (var ch in rt.children) ch.parentT = rt;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            rt.go = g;
            g.comps[0] = rt;
            old.destroyed = true;
        }

        // ---------- activation and the lifecycle ----------
        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.go.activeInHierarchy) return;
            var msg = Messages.For(mb.GetType());
            if (!mb.awoken) { mb.awoken = true; Call(mb, msg.Awake); }
            if (mb.enabledFlag && !mb.isOn && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.isOn = true;
                Call(mb, msg.OnEnable);
                QueueStart(mb);
            }
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startQueued) return;
            mb.startQueued = true;
            pendingStarts.Add(mb);
        }

        /// <summary>Start for every enabled, active script that has not started yet (loops until none are left).</summary>
        internal static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                var batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (var mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started || !mb.isOn) continue;
                    mb.started = true;
                    Call(mb, Messages.For(mb.GetType()).Start);
                }
            }
        }

        internal static void Call(MonoBehaviour mb, Action<MonoBehaviour> a)
        {
            if (a == null) return;
            try { a(mb); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void SetActive(GameObject g, bool value)
        {
            if (g.destroyed || g.selfActive == value) return;
            bool was = g.activeInHierarchy;
            g.selfActive = value;
            bool now = g.activeInHierarchy;
            if (!was && now) Activate(g);
            else if (was && !now) Deactivate(g);
        }

        /// <summary>The object just became active in the hierarchy: Awake/OnEnable on it, then its active children.</summary>
        internal static void Activate(GameObject g)
        {
            if (building) return;   // the scene build wakes everything after the builder returns
            foreach (var c in g.comps.ToArray())
            {
                if (!g.activeInHierarchy) return;
                if (c is MonoBehaviour mb) Wake(mb);
            }
            foreach (var ch in g.transform.children.ToArray())
                if (!ch.destroyed && ch.go.selfActive && ch.go.activeInHierarchy) Activate(ch.go);
        }

        /// <summary>The object just became inactive in the hierarchy: OnDisable, and its coroutines stop.</summary>
        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.comps.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                Coroutines.StopAll(mb);
                if (mb.isOn) { mb.isOn = false; Call(mb, Messages.For(mb.GetType()).OnDisable); }
            }
            foreach (var ch in g.transform.children.ToArray())
                if (!ch.destroyed && ch.go.selfActive) Deactivate(ch.go);
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value) return;
            b.enabledFlag = value;
            if (!(b is MonoBehaviour mb) || mb.destroyed || building) return;
            if (value && !mb.isOn && mb.go.activeInHierarchy) Wake(mb);
            else if (!value && mb.isOn) { mb.isOn = false; Call(mb, Messages.For(mb.GetType()).OnDisable); }
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (t.destroyed) return;
            for (var a = p; a != null; a = a.parentT)
                if (a == t) { Debug.LogError("Cannot make a Transform a child of itself or of its own children."); return; }
            Vector3 wp = t.position, ws = t.lossyScale;
            Quaternion wr = t.rotation;
            bool was = t.go.activeInHierarchy;
            Attach(t, p);
            if (worldPositionStays)
            {
                t.position = wp;
                t.rotation = wr;
                if (p != null) { var ps = p.lossyScale; t.ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z)); }
                else t.ls = ws;
            }
            bool now = t.go.activeInHierarchy;
            if (!was && now) Activate(t.go);
            else if (was && !now) Deactivate(t.go);
        }
        internal static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>Moves t under p (appended as the last child) without any callback.</summary>
        internal static void Attach(Transform t, Transform p)
        {
            if (t.parentT != null) t.parentT.children.Remove(t);
            t.parentT = p;
            if (p != null) p.children.Add(t);
        }

        // ---------- destruction ----------
        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            if (t > 0f) destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.timeD + t));
            else if (inFrame) destroyQueue.Add(new KeyValuePair<Object, double>(obj, double.NegativeInfinity));
            else DestroyNow(obj);
        }

        /// <summary>End of frame: destroys what was queued for this frame and the delayed destroys that are due.</summary>
        internal static void ProcessDestroyQueue()
        {
            if (destroyQueue.Count == 0) return;
            var due = new List<Object>();
            for (int i = 0; i < destroyQueue.Count; i++)
                if (destroyQueue[i].Value <= Time.timeD + 1e-6) { due.Add(destroyQueue[i].Key); destroyQueue.RemoveAt(i); i--; }
            foreach (var o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject g) DestroyGameObject(g);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyGameObject(GameObject g)
        {
            if (g.destroyed) return;
            if (g.activeInHierarchy) Deactivate(g);
            var all = new List<GameObject>();
            foreach (var x in Walk(g, true)) all.Add(x);
            foreach (var x in all)
                foreach (var c in x.comps.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        Coroutines.StopAll(mb);
                        if (mb.awoken) Call(mb, Messages.For(mb.GetType()).OnDestroy);
                    }
            if (g.destroyed) return;
            var t = g.transform;
            if (t.parentT != null) t.parentT.children.Remove(t);
            t.parentT = null;
            foreach (var x in all)
            {
                x.destroyed = true;
                foreach (var c in x.comps) { c.destroyed = true; if (c is MonoBehaviour mb) mb.isOn = false; }
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (mb.isOn) { mb.isOn = false; Call(mb, Messages.For(mb.GetType()).OnDisable); }
                if (mb.awoken) Call(mb, Messages.For(mb.GetType()).OnDestroy);
            }
            c.destroyed = true;
            c.go.comps.Remove(c);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            // Here a child object or a component marks its topmost parent, so the whole hierarchy
            // survives scene loads. Unity documents DontDestroyOnLoad as working only for root
            // GameObjects or for components on root GameObjects.
            var g = target as GameObject ?? (target as Component)?.go;
            if (g == null || g.destroyed) return;
            var t = g.transform;
            while (t.parentT != null) t = t.parentT;
            t.go.dontDestroyOnLoad = true;
        }

        // ---------- scenes ----------
        internal static void RequestLoad(int index)
        {
            // A load requested inside a frame runs at the end of that same frame, and one
            // requested outside a frame runs at once. Unity's SceneManager.LoadScene instead loads
            // the scene in the next frame, never immediately.
            if (inFrame) pendingScene = index;
            else LoadNow(index);
        }

        /// <summary>Destroys every scene object not kept by DontDestroyOnLoad (prefab templates are kept), then builds
        /// the scene through its registered builder, then Awake/OnEnable on the built objects in creation order.</summary>
        internal static void LoadNow(int index)
        {
            if (!scenes.TryGetValue(index, out var build))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded: no builder registered (EngineHost.RegisterScene).");
                return;
            }
            var roots = new List<GameObject>();
            foreach (var g in objects)
                if (!g.destroyed && g.transform.parentT == null && !g.dontDestroyOnLoad && !g.prefabRoot) roots.Add(g);
            foreach (var g in roots) DestroyGameObject(g);
            destroyQueue.RemoveAll(p => Object.IsNull(p.Key));
            Compact();
            int start = objects.Count;
            building = true;
            try { build(); }
            finally { building = false; }
            for (int i = start; i < objects.Count; i++)
            {
                var g = objects[i];
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (var c in g.comps.ToArray())
                    if (c is MonoBehaviour mb && (!mb.awoken || (mb.enabledFlag && !mb.isOn))) Wake(mb);
            }
        }

        internal static void ResetAll()
        {
            foreach (var g in objects)
            {
                g.destroyed = true;
                foreach (var c in g.comps) { c.destroyed = true; if (c is MonoBehaviour mb) { mb.isOn = false; mb.routines.Clear(); } }
            }
            objects.Clear(); behaviours.Clear(); colliders.Clear(); bodies.Clear(); pendingStarts.Clear();
            destroyQueue.Clear(); scenes.Clear();
            Coroutines.Clear();
            Physics.ResetContacts();
            building = false; inFrame = false; pendingScene = null;
        }
    }

    /// <summary>Per script type: the engine messages it defines (private ones too, searched up to MonoBehaviour).</summary>
    internal sealed class Messages
    {
        /// <summary>
        /// Only these twelve messages are ever called by this stub. Unity also sends others, such
        /// as OnCollisionEnter or OnApplicationPause, and this stub never calls them.
        /// </summary>
        public Action<MonoBehaviour> Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnDestroy, OnApplicationQuit;
        public Action<MonoBehaviour, Collider> OnTriggerEnter, OnTriggerStay, OnTriggerExit;
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        public static Messages For(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = Act(t, "Awake"), OnEnable = Act(t, "OnEnable"), OnDisable = Act(t, "OnDisable"),
                Update = Act(t, "Update"), FixedUpdate = Act(t, "FixedUpdate"), LateUpdate = Act(t, "LateUpdate"),
                OnDestroy = Act(t, "OnDestroy"), OnApplicationQuit = Act(t, "OnApplicationQuit"),
                Start = Act(t, "Start"),
                OnTriggerEnter = Act1(t, "OnTriggerEnter"), OnTriggerStay = Act1(t, "OnTriggerStay"), OnTriggerExit = Act1(t, "OnTriggerExit"),
            };
            cache[t] = m;
            return m;
        }

        static MethodInfo Find(Type t, string name, Type[] args)
        {
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(object); x = x.BaseType)
            {
                var mi = x.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
                if (mi != null) return mi;
            }
            return null;
        }

        static Action<MonoBehaviour> Act(Type t, string name)
        {
            var mi = Find(t, name, Type.EmptyTypes);
            if (mi == null) return null;
            var p = Expression.Parameter(typeof(MonoBehaviour));
            // A message method that returns IEnumerator, such as a coroutine Start, is only called
            // here. The returned enumerator is dropped, so its body never runs. Unity runs such a
            // Start as a coroutine.
            return Expression.Lambda<Action<MonoBehaviour>>(Expression.Call(Expression.Convert(p, t), mi), p).Compile();
        }

        /// <summary>As in the engine, the message may also be declared without its Collider parameter.</summary>
        static Action<MonoBehaviour, Collider> Act1(Type t, string name)
        {
            var mi = Find(t, name, new[] { typeof(Collider) });
            if (mi == null) { var none = Act(t, name); return none == null ? null : (m, c) => none(m); }
            var p = Expression.Parameter(typeof(MonoBehaviour));
            var a = Expression.Parameter(typeof(Collider));
            return Expression.Lambda<Action<MonoBehaviour, Collider>>(Expression.Call(Expression.Convert(p, t), mi, a), p, a).Compile();
        }
    }

    /// <summary>Object.Instantiate: clones a GameObject hierarchy with its components, copying field values by reflection.
    /// References to objects and components inside the original hierarchy point at their counterparts in the clone;
    /// arrays, List&lt;T&gt;, structs and [Serializable] classes are deep-copied (element-remapped); references outside the
    /// hierarchy are kept. Fields Unity cannot serialize (Dictionary, Queue, HashSet, delegates, multi-dimensional arrays,
    /// non-[Serializable] classes, readonly and [NonSerialized] fields) keep the value the clone's constructor gave them.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null)
            {
                var copy = original is Material mat ? new Material(mat) : original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(srcGo, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            root.name = srcGo.name + "(Clone)";
            Transform rt = root.transform, st = srcGo.transform;
            if (hasPose)
            {
                if (!Object.IsNull(parent)) Engine.Attach(rt, parent);
                rt.position = pos;
                rt.rotation = rot;
            }
            else if (!Object.IsNull(parent))
            {
                Vector3 wp = st.position, ws = st.lossyScale;
                Quaternion wr = st.rotation;
                Engine.Attach(rt, parent);
                if (worldSpace)
                {
                    rt.position = wp;
                    rt.rotation = wr;
                    var ps = parent.lossyScale;
                    rt.ls = new Vector3(Engine.Div(ws.x, ps.x), Engine.Div(ws.y, ps.y), Engine.Div(ws.z, ps.z));
                }
            }
            else
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            if (!Engine.building && root.activeInHierarchy) Engine.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = new GameObject(src.name, false) { tag = src.tag };
            g.selfActive = src.selfActive;
            map[src] = g;
            foreach (var c in src.comps)
            {
                Component d;
                if (c is Transform t)
                {
                    var nt = t is RectTransform ? new RectTransform() : Transform.Create();
                    nt.lp = t.lp; nt.lr = t.lr; nt.ls = t.ls;
                    d = nt;
                }
                else
                {
                    d = (Component)Activator.CreateInstance(c.GetType(), true);
                    if (c is Behaviour b) ((Behaviour)d).enabledFlag = b.enabledFlag;
                    pairs.Add(new KeyValuePair<Component, Component>(c, d));
                }
                Engine.AttachComponent(g, d, false);
                map[c] = d;
            }
            foreach (var ch in src.transform.children)
            {
                var cg = CloneTree(ch.go, map, pairs);
                Engine.Attach(cg.transform, g.transform);
            }
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var l = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsNotSerialized && !f.IsInitOnly) l.Add(f);
            return fieldCache[type] = l.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
                if (TryCopy(f.GetValue(src), f.FieldType, map, 0, out var v)) f.SetValue(dst, v);
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));

        static bool IsCopyableType(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && t.GetArrayRank() == 1) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            || IsSerializableClass(t);

        static bool IsElementCopyable(Type et) => et == typeof(object) || et.IsInterface || IsCopyableType(et);

        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();
        /// <summary>A value type with no reference inside (copied as is).</summary>
        static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (!t.IsValueType) return false;
            if (plainCache.TryGetValue(t, out var r)) return r;
            plainCache[t] = true;
            r = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!IsPlain(f.FieldType)) { r = false; break; }
            return plainCache[t] = r;
        }

        internal static bool TryCopy(object v, Type declared, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            if (v == null) return IsCopyableType(declared);
            if (v is Object uo) { if (map.TryGetValue(uo, out var m)) result = m; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
            if (t.IsValueType)
            {
                if (IsPlain(t)) return true;
                object box = v;   // a fresh box from FieldInfo.GetValue / array access
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (TryCopy(f.GetValue(box), f.FieldType, map, depth + 1, out var fv)) f.SetValue(box, fv);
                result = box;
                return true;
            }
            if (depth > 10) return false;
            if (v is Array arr)
            {
                var et = t.GetElementType();
                if (arr.Rank != 1 || !IsElementCopyable(et)) return false;
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    var e = arr.GetValue(i);
                    na.SetValue(TryCopy(e, et, map, depth + 1, out var ev2) ? ev2 : e, i);
                }
                result = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                if (!IsElementCopyable(et)) return false;
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src)
                    nl.Add(TryCopy(e, et, map, depth + 1, out var ev3) ? ev3 : e);
                result = nl;
                return true;
            }
            if (IsSerializableClass(t))
            {
                object o;
                try { o = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { o = RuntimeHelpers.GetUninitializedObject(t); }
                foreach (var f in Fields(t))
                    if (TryCopy(f.GetValue(v), f.FieldType, map, depth + 1, out var fv)) f.SetValue(o, fv);
                result = o;
                return true;
            }
            return false;
        }
    }

    public class YieldInstruction { }

    /// <summary>Handle of a running coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Coroutines.Wait wait;
        internal int frame;
        internal double until;
        internal Coroutine() { }
    }

    /// <summary>Suspends a coroutine for the given number of seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Suspends a coroutine for the given number of seconds of unscaled time.</summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    /// <summary>The coroutine scheduler. A coroutine's body runs at once up to its first yield; then:
    /// WaitForSeconds (scaled) / WaitForSecondsRealtime (unscaled) resume after Update on the first later frame whose
    /// time has reached the target; anything else (null) on the next frame after Update. Coroutines stop when their
    /// object is deactivated or destroyed.</summary>
    internal static class Coroutines
    {
        internal enum Wait { Frame, Seconds, Realtime }
        static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.destroyed || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine };
            all.Add(c);
            mb.routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            if (c.done) return;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.done) return;
            if (!more) { Stop(c); return; }
            c.frame = Time.frameCount;
            object y = c.routine.Current;
            switch (y)
            {
                case WaitForSeconds ws: c.wait = Wait.Seconds; c.until = Time.timeD + ws.seconds; break;
                case WaitForSecondsRealtime wr: c.wait = Wait.Realtime; c.until = Time.unscaledTimeD + wr.seconds; break;
                // Here any other yielded value waits exactly one frame, including a Coroutine or
                // an IEnumerator. Unity waits for a yielded Coroutine to finish and runs a yielded
                // IEnumerator as a nested coroutine.
                default: c.wait = Wait.Frame; break;
            }
        }

        /// <summary>After Update: resumes every coroutine whose wait is over.</summary>
        internal static void Resume()
        {
            if (all.Count == 0) return;
            var snap = all.ToArray();
            int frame = Time.frameCount;
            foreach (var c in snap)
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { Stop(c); continue; }
                bool go = frame > c.frame && (c.wait == Wait.Frame
                    || (c.wait == Wait.Seconds && Time.timeD + 1e-6 >= c.until)
                    || (c.wait == Wait.Realtime && Time.unscaledTimeD + 1e-6 >= c.until));
                if (go) Advance(c);
            }
            all.RemoveAll(c => c.done);
        }

        static void Stop(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            c.owner.routines.Remove(c);
        }

        internal static void Stop(MonoBehaviour mb, IEnumerator e)
        {
            if (e == null) return;
            foreach (var c in mb.routines.ToArray()) if (c.routine == e) Stop(c);
        }
        internal static void StopAll(MonoBehaviour mb) { foreach (var c in mb.routines.ToArray()) Stop(c); }
        internal static void Clear() { all.Clear(); }
    }
}
