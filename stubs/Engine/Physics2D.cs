// Stand-in for the engine's 2D physics: circle and box colliders (boxes axis-aligned, rotation ignored),
// Rigidbody2D moved by its velocity and angular velocity every fixed step (no gravity, no collisions),
// trigger messages (Enter/Stay/Exit) and the Physics2D queries (OverlapCircleAll, Raycast, RaycastAll).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        // The Rigidbody2D on this object or the nearest parent that has one.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentT)
                {
                    var body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null)
                        return body;
                }
                return null;
            }
        }

        internal Vector2 Center => (Vector2)transform.position + offset;

        internal virtual bool OverlapsCircle(Vector2 c, float r) => false;

        internal virtual bool ContainsPoint(Vector2 p) => false;

        // Distance along the unit direction d from o at which the ray enters (0 when o is inside).
        internal virtual bool Ray(Vector2 o, Vector2 d, float max, out float t)
        {
            t = 0f;
            return false;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override bool OverlapsCircle(Vector2 c, float r) => (c - Center).sqrMagnitude < (r + radius) * (r + radius);

        internal override bool ContainsPoint(Vector2 p) => (p - Center).sqrMagnitude <= radius * radius;

        internal override bool Ray(Vector2 o, Vector2 d, float max, out float t)
        {
            Vector2 m = o - Center;
            float b = Vector2.Dot(m, d), c = m.sqrMagnitude - radius * radius;
            t = 0f;
            if (c <= 0f)
                return true;
            float disc = b * b - c;
            if (b > 0f || disc < 0f)
                return false;
            t = -b - (float)Math.Sqrt(disc);
            return t <= max;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal Vector2 Half => new Vector2(Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f);

        internal override bool OverlapsCircle(Vector2 c, float r)
        {
            Vector2 center = Center, h = Half;
            float dx = Math.Max(Math.Abs(c.x - center.x) - h.x, 0f), dy = Math.Max(Math.Abs(c.y - center.y) - h.y, 0f);
            if (dx == 0f && dy == 0f)
                return true;
            return dx * dx + dy * dy < r * r;
        }

        internal override bool ContainsPoint(Vector2 p)
        {
            Vector2 c = Center, h = Half;
            return Math.Abs(p.x - c.x) <= h.x && Math.Abs(p.y - c.y) <= h.y;
        }

        internal bool OverlapsBox(BoxCollider2D other)
        {
            Vector2 a = Center, b = other.Center, ha = Half, hb = other.Half;
            return Math.Abs(a.x - b.x) < ha.x + hb.x && Math.Abs(a.y - b.y) < ha.y + hb.y;
        }

        internal override bool Ray(Vector2 o, Vector2 d, float max, out float t)
        {
            Vector2 c = Center, h = Half;
            float tmin = 0f, tmax = max;
            t = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = (axis == 0 ? c.x - h.x : c.y - h.y), hi = (axis == 0 ? c.x + h.x : c.y + h.y);
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                    return false;
            }
            t = tmin;
            return true;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;

        // Setting the position moves the transform there at once.
        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// Adds the torque straight to angularVelocity, whereas the engine's AddTorque defaults to
        /// ForceMode2D.Force and scales the torque by the body's rotational inertia and the step
        /// time.
        /// </summary>
        public void AddTorque(float torque)
        {
            angularVelocity += torque;
        }
    }

    /// <summary>
    /// Only point, distance and collider are kept, with no implicit conversion to bool, so "if
    /// (hit)" does not compile as it does against the engine, and there is no normal or fraction.
    /// </summary>
    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics2D
    {
        struct Pair : IEquatable<Pair>
        {
            public Collider2D a, b;

            public bool Equals(Pair o) => ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b);

            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) * 31 + RuntimeHelpers.GetHashCode(b);
        }

        static List<Pair> s_Touching = new List<Pair>();

        internal static void Clear() => s_Touching.Clear();

        // Live, active, enabled colliders in the scene, in hierarchy order.
        static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in Engine.SceneObjects())
                if (go.activeInHierarchy && !go.pendingDestroy)
                    foreach (Component c in go.components)
                        if (c is Collider2D col && col.enabled && !col.destroyed && !col.pendingDestroy)
                            list.Add(col);
            return list;
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            if (b is CircleCollider2D cb)
                return a.OverlapsCircle(cb.Center, cb.radius);
            if (a is CircleCollider2D ca)
                return b.OverlapsCircle(ca.Center, ca.radius);
            return a is BoxCollider2D ba && b is BoxCollider2D bb && ba.OverlapsBox(bb);
        }

        // One fixed step: move the bodies, then send the trigger messages.
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy || go.pendingDestroy)
                    continue;
                var body = go.GetComponent<Rigidbody2D>();
                if (body == null)
                    continue;
                Transform t = go.transform;
                if (body.velocity.x != 0f || body.velocity.y != 0f)
                    t.position = t.position + (Vector3)(body.velocity * dt);
                // No drag is applied, so a spin here never slows; the engine's Rigidbody2D has a
                // default angular drag of 0.05.
                if (body.angularVelocity != 0f)
                {
                    Vector3 e = t.localEulerAngles;
                    e.z += body.angularVelocity * dt;
                    t.localEulerAngles = e;
                }
            }

            List<Collider2D> cols = Colliders();
            var bodies = new Rigidbody2D[cols.Count];
            for (int i = 0; i < cols.Count; i++)
                bodies[i] = cols[i].attachedRigidbody;
            var touching = new List<Pair>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (!cols[i].isTrigger && !cols[j].isTrigger)
                        continue;
                    if (bodies[i] == null && bodies[j] == null || ReferenceEquals(bodies[i], bodies[j]))
                        continue;
                    if (Overlap(cols[i], cols[j]))
                        touching.Add(new Pair { a = cols[i], b = cols[j] });
                }
            var now = new HashSet<Pair>(touching);
            var before = new HashSet<Pair>(s_Touching);
            foreach (Pair p in s_Touching)
                if (!now.Contains(p))
                    Send(p, "OnTriggerExit2D");
            foreach (Pair p in touching)
                Send(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            s_Touching = touching;
        }

        // To the scripts on both colliders' objects (disabled scripts included, like the engine).
        static void Send(Pair p, string message)
        {
            SendTo(p.a, p.b, message);
            SendTo(p.b, p.a, message);
        }

        static void SendTo(Collider2D self, Collider2D other, string message)
        {
            GameObject go = self.gameObject;
            if (self.destroyed || go.destroyed || go.pendingDestroy || !go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Engine.Call(mb, message, other);
        }

        /// <summary>
        /// Every collider is tested with no layer mask, while the engine's default mask leaves out
        /// objects on the Ignore Raycast layer.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return Colliders().FindAll(c => c.OverlapsCircle(point, radius)).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, float.PositiveInfinity);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => RaycastAll(origin, direction, float.PositiveInfinity);

        // A zero direction gives the colliders containing the origin; otherwise the hits sorted by distance.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            var hits = new List<RaycastHit2D>();
            bool still = direction.sqrMagnitude < 1e-12f;
            Vector2 d = still ? Vector2.zero : direction.normalized;
            foreach (Collider2D c in Colliders())
            {
                float t = 0f;
                if (still ? c.ContainsPoint(origin) : c.Ray(origin, d, distance, out t))
                    hits.Add(new RaycastHit2D { point = origin + d * t, distance = t, collider = c });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
