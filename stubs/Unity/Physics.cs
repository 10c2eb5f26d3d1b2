// Stand-in of the Unity engine (not the engine itself), written for this project's scripts:
// Rigidbody integration on fixed steps, sphere/box colliders, trigger events and Physics.RaycastAll.
// There is no collision response between solid colliders (the scripts use triggers only).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1 }

    /// <summary>Moves its object on fixed steps: v += gravity*dt (useGravity) + pending forces; v *= max(0, 1 - drag*dt);
    /// position += v*dt; the same for angular velocity (clamped to 7 rad/s like the engine's default) and rotation.
    /// Forces added between steps are applied at the next step, as in the engine. Kinematic bodies are not moved.</summary>
    public sealed class Rigidbody : Component
    {
        Vector3 v, w, force, impulse;
        public Vector3 velocity { get => v; set => v = value; }
        public Vector3 angularVelocity { get => w; set => w = value; }
        public float drag { get; set; }
        internal float angularDrag = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (mode == ForceMode.Impulse) impulse += f;
            else force += f;
        }

        internal void Integrate(float dt)
        {
            if (isKinematic) { force = impulse = Vector3.zero; return; }
            if (useGravity) v += Physics.gravity * dt;
            v += force * dt + impulse;   // mass 1, the engine's default
            force = impulse = Vector3.zero;
            v *= Mathf.Clamp01(1f - drag * dt);
            w *= Mathf.Clamp01(1f - angularDrag * dt);
            if (w.sqrMagnitude > 49f) w = w.normalized * 7f;
            var t = transform;
            t.position += v * dt;
            float a = w.magnitude;
            if (a > 1E-7f) t.rotation = Quaternion.AngleAxis(a * dt * Mathf.Rad2Deg, w / a) * t.rotation;
        }
    }

    /// <summary>Base of the colliders. Its trigger messages go to its own object's scripts and, when it belongs to a
    /// Rigidbody on a parent, to that parent's scripts too.</summary>
    public class Collider : Component
    {
        bool trigger;
        public bool isTrigger { get => trigger; set => trigger = value; }
        /// <summary>World-space box around the collider; empty at the origin when inactive (as the engine).</summary>
        public Bounds bounds
        {
            get
            {
                if (!go.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                var s = GetShape();
                return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        internal Rigidbody AttachedBody
        {
            get
            {
                for (var t = transform; t != null; t = t.parentT)
                    foreach (var c in t.go.comps) if (c is Rigidbody rb && !rb.destroyed) return rb;
                return null;
            }
        }

        internal virtual Shape GetShape() => default;

        internal Shape BoxShape(Vector3 center, Vector3 size)
        {
            var t = transform;
            var s = t.lossyScale;
            var q = t.rotation;
            return Shape.Box(t.TransformPoint(center), q * Vector3.right, q * Vector3.up, q * Vector3.forward,
                new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f);
        }
    }

    /// <summary>Sphere of radius * the largest lossy-scale component, around its object's world position.</summary>
    public sealed class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override Shape GetShape()
        {
            var t = transform;
            var s = t.lossyScale;
            float k = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return Shape.Sphere(t.position, radius * k);
        }
    }

    /// <summary>Oriented box of size * lossy scale around the world position of center.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Shape GetShape() => BoxShape(center, size);
    }

    /// <summary>Tested as the oriented box of its mesh's bounds (the plane primitive: 10 x 0 x 10).</summary>
    public sealed class MeshCollider : Collider
    {
        internal Mesh sharedMesh { get; set; }
        internal override Shape GetShape() => sharedMesh == null ? BoxShape(Vector3.zero, Vector3.zero) : BoxShape(sharedMesh.bounds.center, sharedMesh.bounds.size);
    }

    internal struct Shape
    {
        public bool box;
        public Vector3 c, ax, ay, az, half;
        public float r;
        public Vector3 min, max;
        public static Shape Sphere(Vector3 c, float r) => new Shape { c = c, r = r, min = c - new Vector3(r, r, r), max = c + new Vector3(r, r, r) };
        public static Shape Box(Vector3 c, Vector3 ax, Vector3 ay, Vector3 az, Vector3 half)
        {
            var e = new Vector3(
                Mathf.Abs(ax.x) * half.x + Mathf.Abs(ay.x) * half.y + Mathf.Abs(az.x) * half.z,
                Mathf.Abs(ax.y) * half.x + Mathf.Abs(ay.y) * half.y + Mathf.Abs(az.y) * half.z,
                Mathf.Abs(ax.z) * half.x + Mathf.Abs(ay.z) * half.y + Mathf.Abs(az.z) * half.z);
            return new Shape { box = true, c = c, ax = ax, ay = ay, az = az, half = half, min = c - e, max = c + e };
        }
        Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;

        public static bool Overlap(in Shape a, in Shape b)
        {
            if (!a.box && !b.box) { float rr = a.r + b.r; return (a.c - b.c).sqrMagnitude <= rr * rr; }
            if (a.box && !b.box) return SphereBox(b, a);
            if (!a.box && b.box) return SphereBox(a, b);
            return BoxBox(a, b);
        }

        static bool SphereBox(in Shape s, in Shape b)
        {
            var d = s.c - b.c;
            var closest = b.c;
            for (int i = 0; i < 3; i++)
            {
                var axis = b.Axis(i);
                float h = b.half[i], dist = Mathf.Clamp(Vector3.Dot(d, axis), -h, h);
                closest += axis * dist;
            }
            return (closest - s.c).sqrMagnitude <= s.r * s.r;
        }

        // Separating-axis test of two oriented boxes (15 axes).
        static bool BoxBox(in Shape a, in Shape b)
        {
            var R = new float[3, 3];
            var AR = new float[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) { R[i, j] = Vector3.Dot(a.Axis(i), b.Axis(j)); AR[i, j] = Mathf.Abs(R[i, j]) + 1E-6f; }
            var tv = b.c - a.c;
            var t = new[] { Vector3.Dot(tv, a.ax), Vector3.Dot(tv, a.ay), Vector3.Dot(tv, a.az) };
            float[] ea = { a.half.x, a.half.y, a.half.z }, eb = { b.half.x, b.half.y, b.half.z };
            for (int i = 0; i < 3; i++)
                if (Mathf.Abs(t[i]) > ea[i] + eb[0] * AR[i, 0] + eb[1] * AR[i, 1] + eb[2] * AR[i, 2]) return false;
            for (int j = 0; j < 3; j++)
                if (Mathf.Abs(t[0] * R[0, j] + t[1] * R[1, j] + t[2] * R[2, j]) > ea[0] * AR[0, j] + ea[1] * AR[1, j] + ea[2] * AR[2, j] + eb[j]) return false;
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    int i1 = (i + 1) % 3, i2 = (i + 2) % 3, j1 = (j + 1) % 3, j2 = (j + 2) % 3;
                    float ra = ea[i1] * AR[i2, j] + ea[i2] * AR[i1, j];
                    float rb = eb[j1] * AR[i, j2] + eb[j2] * AR[i, j1];
                    if (Mathf.Abs(t[i2] * R[i1, j] - t[i1] * R[i2, j]) > ra + rb) return false;
                }
            return true;
        }

        /// <summary>Distance along the ray to the entry point; false when missed or when the origin is inside (as the engine).</summary>
        public bool Raycast(Vector3 o, Vector3 d, out float dist)
        {
            dist = 0f;
            if (!box)
            {
                var m = o - c;
                float bq = Vector3.Dot(m, d), cq = m.sqrMagnitude - r * r;
                if (cq <= 0f) return false;
                float disc = bq * bq - cq;
                if (bq > 0f || disc < 0f) return false;
                dist = -bq - Mathf.Sqrt(disc);
                return true;
            }
            var lo = o - c;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                var axis = Axis(i);
                float p = Vector3.Dot(lo, axis), dd = Vector3.Dot(d, axis), h = half[i];
                if (Mathf.Abs(p) > h) inside = false;
                if (Mathf.Abs(dd) < 1E-9f) { if (Mathf.Abs(p) > h) return false; continue; }
                float t1 = (-h - p) / dd, t2 = (h - p) / dd;
                if (t1 > t2) { var tt = t1; t1 = t2; t2 = tt; }
                tmin = Mathf.Max(tmin, t1); tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (inside || tmin < 0f) return false;
            dist = tmin;
            return true;
        }
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        /// <summary>The attached Rigidbody's transform if there is one, else the collider's (as the engine).</summary>
        public Transform transform { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Every active collider (triggers included) the ray enters within maxDistance, nearest first.
        /// Colliders containing the ray's origin are not hit, as in the engine.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Engine.colliders.ToArray())
            {
                if (c.destroyed || !c.go.activeInHierarchy) continue;
                if (c.GetShape().Raycast(ray.origin, ray.direction, out float d) && d <= maxDistance)
                {
                    var rb = c.AttachedBody;
                    hits.Add(new RaycastHit { distance = d, transform = rb != null ? rb.transform : c.transform });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        sealed class Contact { public Collider a, b; }
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        internal static void ResetContacts() { contacts = new Dictionary<long, Contact>(); gravity = new Vector3(0f, -9.81f, 0f); }

        struct Entry { public Collider c; public Rigidbody rb; public Shape s; }

        /// <summary>One fixed step: integrate bodies, then find overlapping pairs (at least one trigger, at least one
        /// Rigidbody, not the same Rigidbody) and send OnTriggerEnter / OnTriggerStay / OnTriggerExit. A pair that stops
        /// because one side was deactivated or destroyed gets OnTriggerExit on the sides still active.</summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.bodies.ToArray())
                if (!rb.destroyed && rb.go.activeInHierarchy) rb.Integrate(dt);

            var list = new List<Entry>();
            foreach (var c in Engine.colliders)
                if (!c.destroyed && c.go.activeInHierarchy)
                    list.Add(new Entry { c = c, rb = c.AttachedBody, s = c.GetShape() });
            list.Sort((x, y) => x.s.min.x.CompareTo(y.s.min.x));

            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < list.Count; i++)
            {
                var a = list[i];
                for (int j = i + 1; j < list.Count && list[j].s.min.x <= a.s.max.x; j++)
                {
                    var b = list[j];
                    if (!(a.c.isTrigger || b.c.isTrigger)) continue;
                    if (a.rb == null && b.rb == null) continue;
                    if (a.rb != null && ReferenceEquals(a.rb, b.rb)) continue;
                    if (a.s.max.y < b.s.min.y || b.s.max.y < a.s.min.y || a.s.max.z < b.s.min.z || b.s.max.z < a.s.min.z) continue;
                    if (!Shape.Overlap(a.s, b.s)) continue;
                    Collider lo = a.c, hi = b.c;
                    if (lo.instanceId > hi.instanceId) { lo = b.c; hi = a.c; }
                    now[Key(lo, hi)] = new Contact { a = lo, b = hi };
                }
            }

            var keys = new List<long>(now.Keys);
            keys.Sort();
            var old = contacts;
            contacts = now;
            foreach (var k in keys)
            {
                var p = now[k];
                bool stay = old.ContainsKey(k);
                Send(p.a, p.b, stay ? 1 : 0);
                Send(p.b, p.a, stay ? 1 : 0);
            }
            var gone = new List<long>();
            foreach (var k in old.Keys) if (!now.ContainsKey(k)) gone.Add(k);
            gone.Sort();
            foreach (var k in gone)
            {
                var p = old[k];
                Send(p.a, p.b, 2);
                Send(p.b, p.a, 2);
            }
        }

        static long Key(Collider a, Collider b) => ((long)a.instanceId << 32) | (uint)b.instanceId;

        static void Send(Collider self, Collider other, int kind)
        {
            if (self.destroyed) return;
            var g = self.go;
            Deliver(g, other, kind);
            var rb = self.AttachedBody;
            if (rb != null && rb.go != g) Deliver(rb.go, other, kind);
        }

        static void Deliver(GameObject g, Collider other, int kind)
        {
            if (g.destroyed || !g.activeInHierarchy) return;
            foreach (var c in g.comps.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                var m = mb.messages;
                var h = kind == 0 ? m.OnTriggerEnter : kind == 1 ? m.OnTriggerStay : m.OnTriggerExit;
                if (h == null) continue;
                try { h(mb, other); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
