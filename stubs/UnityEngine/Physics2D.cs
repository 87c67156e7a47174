// Stand-in for the Unity engine, written for this project: 2D physics. Rigidbody2D (velocity,
// gravity, damping, forces and torque, applied in each fixed step), the colliders (circle, and the
// capsule taken as a box), Collision2D, RaycastHit2D, and Physics2D: the step that moves the bodies
// and reports the enter, stay and exit of every overlapping pair, and the queries OverlapCircleAll
// and Raycast over the same shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public enum CollisionDetectionMode2D { Discrete, Continuous }

    /// <summary>A body: its position is its transform's; Physics2D.Step moves it by its velocity.</summary>
    public class Rigidbody2D : Component
    {
        [NonSerialized] private Vector2 pendingForce;
        [NonSerialized] private float pendingTorque;
        [NonSerialized] private float? pendingRotation;

        public Vector2 linearVelocity { get; set; }
        /// <summary>Degrees per second about Z, as in Unity.</summary>
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Degrees about Z.</summary>
        public float rotation
        {
            get => transform.rotation.eulerAngles.z;
            set => SetRotation(value);
        }

        internal bool isDynamic => !isKinematic;

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        /// <summary>Force: applied over the next step; Impulse: the velocity changes at once. Kinematic bodies ignore both.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (isKinematic) return;
            if (mode == ForceMode2D.Impulse) linearVelocity += force / mass;
            else pendingForce += force;
        }

        public void AddTorque(float torque) => AddTorque(torque, ForceMode2D.Force);

        /// <summary>As AddForce, about Z; the body's rotational inertia is taken as its mass (radians turned to degrees).</summary>
        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (isKinematic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / mass * Mathf.Rad2Deg;
            else pendingTorque += torque;
        }

        /// <summary>The body turns to this angle (degrees about Z) in the next step.</summary>
        public void MoveRotation(float angle) { pendingRotation = angle; }

        private void SetRotation(float angle)
        {
            float current = transform.rotation.eulerAngles.z;
            transform.rotation = Quaternion.AngleAxis(angle - current, Vector3.forward) * transform.rotation;
        }

        /// <summary>One fixed step: forces, gravity and damping on a dynamic body, then the move.</summary>
        internal void Integrate(float dt)
        {
            if (isDynamic)
            {
                Vector2 v = linearVelocity + (Physics2D.gravity * gravityScale + pendingForce / mass) * dt;
                linearVelocity = v * (1f / (1f + dt * linearDamping));
                float w = angularVelocity + pendingTorque / mass * Mathf.Rad2Deg * dt;
                angularVelocity = w * (1f / (1f + dt * angularDamping));
            }
            pendingForce = Vector2.zero;
            pendingTorque = 0f;
            if (freezeRotation) angularVelocity = 0f;
            transform.position += (Vector3)(linearVelocity * dt);
            if (pendingRotation.HasValue)
            {
                SetRotation(pendingRotation.Value);
                pendingRotation = null;
            }
            else if (angularVelocity != 0f)
            {
                transform.rotation = Quaternion.AngleAxis(angularVelocity * dt, Vector3.forward) * transform.rotation;
            }
        }
    }

    /// <summary>A collider's shape in the world; the concrete colliders say which.</summary>
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Bounds bounds => Shape().Bounds(transform.position.z);

        internal abstract Shape2D Shape();

        /// <summary>The body that carries this collider: on its object or a parent.</summary>
        internal Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();
    }

    public class CircleCollider2D : Collider2D
    {
        internal float radius = 0.5f;

        internal override Shape2D Shape()
        {
            Vector3 s = transform.lossyScale;
            return Shape2D.Circle(transform.position, radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)));
        }
    }

    /// <summary>Taken as a box of its size, turned with its transform.</summary>
    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);

        internal override Shape2D Shape() => Shape2D.Box(transform, size);
    }

    public class Collision2D
    {
        /// <summary>The collider that was hit, and the receiver's own.</summary>
        internal readonly Collider2D collider;
        internal readonly Collider2D otherCollider;

        internal Collision2D(Collider2D collider, Collider2D otherCollider)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
        }

        /// <summary>The other object: the one of its body, as in Unity, or of its collider when it has none.</summary>
        public GameObject gameObject
        {
            get
            {
                Rigidbody2D body = collider.attachedRigidbody;
                return body != null ? body.gameObject : collider.gameObject;
            }
        }
    }

    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider2D collider { get; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        internal float distance { get; }
    }

    public static class Physics2D
    {
        private const int IgnoreRaycastLayer = 2;

        internal static Vector2 gravity = new Vector2(0f, -9.81f);

        /// <summary>The touching pairs of the last step (lower instance id first), and whether each is a trigger contact.</summary>
        private static readonly Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        /// <summary>The enabled colliders of active objects that overlap the circle (all layers but Ignore Raycast, Unity's default).</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            var found = new List<Collider2D>();
            Shape2D circle = Shape2D.Circle(point, radius);
            foreach (Collider2D c in LiveColliders())
                if (c.gameObject.layer != IgnoreRaycastLayer && Shape2D.Overlap(circle, c.Shape(), out _, out _)) found.Add(c);
            return found.ToArray();
        }

        /// <summary>The nearest hit among the colliders on the mask's layers; a ray that starts inside a collider hits it at its origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero) return best;
            float nearest = float.PositiveInfinity;
            foreach (Collider2D c in LiveColliders())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (!c.Shape().Raycast(origin, dir, distance, out float t, out Vector2 normal) || t >= nearest) continue;
                nearest = t;
                best = new RaycastHit2D(c, origin + dir * t, normal, t);
            }
            return best;
        }

        internal static IEnumerable<Collider2D> LiveColliders()
        {
            foreach (Object o in Engine.FindObjects(typeof(Collider2D)))
                if (((Collider2D)o).enabledFlag) yield return (Collider2D)o;
        }

        internal static void Reset()
        {
            contacts.Clear();
            gravity = new Vector2(0f, -9.81f);
        }

        /// <summary>One fixed step: every body on an active object moves, then contacts are found, resolved and reported.</summary>
        internal static void Step(float dt)
        {
            foreach (Object o in Engine.FindObjects(typeof(Rigidbody2D))) ((Rigidbody2D)o).Integrate(dt);
            UpdateContacts();
        }

        private sealed class Live
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public Shape2D shape;
            public Vector2 min, max;
        }

        private static void UpdateContacts()
        {
            var live = new List<Live>();
            foreach (Collider2D c in LiveColliders())
            {
                Shape2D s = c.Shape();
                Vector2 e = s.Extents;
                live.Add(new Live { collider = c, body = c.attachedRigidbody, shape = s, min = s.center - e, max = s.center + e });
            }

            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            var reports = new List<(string stage, Collider2D a, Collider2D b, bool trigger)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Live a = live[i], b = live[j];
                    if (a.body == null && b.body == null || a.body == b.body) continue;
                    if (a.max.x < b.min.x || b.max.x < a.min.x || a.max.y < b.min.y || b.max.y < a.min.y) continue;
                    if (!ProjectSettings.LayersCollide(a.collider.gameObject.layer, b.collider.gameObject.layer)) continue;
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    bool aDynamic = a.body != null && a.body.isDynamic, bDynamic = b.body != null && b.body.isDynamic;
                    if (!trigger && !aDynamic && !bDynamic) continue;
                    if (!Shape2D.Overlap(a.shape, b.shape, out Vector2 normal, out float depth)) continue;
                    if (!trigger) Separate(aDynamic ? a.body : null, bDynamic ? b.body : null, normal, depth);
                    var key = Key(a.collider, b.collider);
                    reports.Add((contacts.ContainsKey(key) ? "Stay" : "Enter", key.Item1, key.Item2, trigger));
                    now[key] = trigger;
                }
            }
            foreach (var pair in contacts)
                if (!now.ContainsKey(pair.Key)) reports.Add(("Exit", pair.Key.Item1, pair.Key.Item2, pair.Value));
            contacts.Clear();
            foreach (var pair in now) contacts[pair.Key] = pair.Value;

            foreach (var (stage, a, b, trigger) in reports)
            {
                if (trigger)
                {
                    Send(a, "OnTrigger" + stage + "2D", b);
                    Send(b, "OnTrigger" + stage + "2D", a);
                }
                else
                {
                    Send(a, "OnCollision" + stage + "2D", new Collision2D(b, a));
                    Send(b, "OnCollision" + stage + "2D", new Collision2D(a, b));
                }
            }
        }

        private static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) =>
            a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>Pushes the dynamic bodies apart along the normal (from a to b) and takes away their velocity into each other.</summary>
        private static void Separate(Rigidbody2D a, Rigidbody2D b, Vector2 normal, float depth)
        {
            float share = a != null && b != null ? 0.5f : 1f;
            if (a != null)
            {
                a.transform.position -= (Vector3)(normal * (depth * share));
                float into = Vector2.Dot(a.linearVelocity, normal);
                if (into > 0f) a.linearVelocity -= normal * into;
            }
            if (b != null)
            {
                b.transform.position += (Vector3)(normal * (depth * share));
                float into = Vector2.Dot(b.linearVelocity, normal);
                if (into < 0f) b.linearVelocity -= normal * into;
            }
        }

        /// <summary>A contact message goes to every script of the collider's object, and of its body's object when that is another
        /// (disabled scripts too, as in Unity); an object that is gone or inactive gets nothing.</summary>
        private static void Send(Collider2D self, string message, object argument)
        {
            GameObject own = self.owner;
            Rigidbody2D body = Object.IsAlive(self) ? self.attachedRigidbody : null;
            SendTo(own, message, argument);
            if (body != null && body.gameObject != own) SendTo(body.gameObject, message, argument);
        }

        private static void SendTo(GameObject go, string message, object argument)
        {
            if (!Object.IsAlive(go) || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && Object.IsAlive(mb)) Messages.Call(mb, message, argument);
        }
    }

    /// <summary>A circle, or a box turned in the XY plane, in world units, with the overlap and ray tests.</summary>
    internal struct Shape2D
    {
        internal bool isCircle;
        internal Vector2 center;
        internal float radius;
        internal Vector2 axisX, axisY;
        internal Vector2 half;

        internal static Shape2D Circle(Vector2 center, float radius) =>
            new Shape2D { isCircle = true, center = center, radius = radius };

        /// <summary>A box of the given local size on the transform: scaled by its lossy scale, turned with it.</summary>
        internal static Shape2D Box(Transform t, Vector2 size)
        {
            Vector3 s = t.lossyScale;
            Vector2 ax = t.rotation * Vector3.right;
            ax = ax.sqrMagnitude > 1E-12f ? ax.normalized : Vector2.right;
            return new Shape2D
            {
                center = t.position,
                axisX = ax,
                axisY = new Vector2(-ax.y, ax.x),
                half = new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f),
            };
        }

        /// <summary>Half the size of the axis-aligned box around the shape.</summary>
        internal Vector2 Extents => isCircle
            ? new Vector2(radius, radius)
            : new Vector2(Math.Abs(axisX.x) * half.x + Math.Abs(axisY.x) * half.y, Math.Abs(axisX.y) * half.x + Math.Abs(axisY.y) * half.y);

        internal Bounds Bounds(float z)
        {
            Vector2 e = Extents;
            return new Bounds(new Vector3(center.x, center.y, z), new Vector3(e.x * 2f, e.y * 2f, 0f));
        }

        /// <summary>Whether the shapes overlap; if so, the normal from a to b and how deep they overlap along it.</summary>
        internal static bool Overlap(Shape2D a, Shape2D b, out Vector2 normal, out float depth)
        {
            if (a.isCircle && b.isCircle)
            {
                Vector2 d = b.center - a.center;
                float dist = d.magnitude;
                normal = dist > 1E-6f ? d / dist : Vector2.up;
                depth = a.radius + b.radius - dist;
                return depth > 0f;
            }
            if (a.isCircle)
            {
                bool hit = CircleBox(a, b, out Vector2 fromBox, out depth);
                normal = -fromBox;
                return hit;
            }
            if (b.isCircle) return CircleBox(b, a, out normal, out depth);
            return BoxBox(a, b, out normal, out depth);
        }

        /// <summary>A circle against a box; the normal points from the box to the circle.</summary>
        private static bool CircleBox(Shape2D circle, Shape2D box, out Vector2 normal, out float depth)
        {
            Vector2 d = circle.center - box.center;
            float px = Vector2.Dot(d, box.axisX), py = Vector2.Dot(d, box.axisY);
            if (Math.Abs(px) <= box.half.x && Math.Abs(py) <= box.half.y)
            {
                float ox = box.half.x - Math.Abs(px), oy = box.half.y - Math.Abs(py);
                if (ox < oy) { normal = box.axisX * (px < 0f ? -1f : 1f); depth = ox + circle.radius; }
                else { normal = box.axisY * (py < 0f ? -1f : 1f); depth = oy + circle.radius; }
                return true;
            }
            float lx = px - Mathf.Clamp(px, -box.half.x, box.half.x), ly = py - Mathf.Clamp(py, -box.half.y, box.half.y);
            float dist = (float)Math.Sqrt(lx * lx + ly * ly);
            normal = (box.axisX * lx + box.axisY * ly) / dist;
            depth = circle.radius - dist;
            return depth > 0f;
        }

        /// <summary>Two turned boxes, by separating axes: the normal is the axis of least overlap, from a to b.</summary>
        private static bool BoxBox(Shape2D a, Shape2D b, out Vector2 normal, out float depth)
        {
            normal = Vector2.up;
            depth = float.PositiveInfinity;
            Vector2 d = b.center - a.center;
            foreach (Vector2 axis in new[] { a.axisX, a.axisY, b.axisX, b.axisY })
            {
                float ra = a.half.x * Math.Abs(Vector2.Dot(a.axisX, axis)) + a.half.y * Math.Abs(Vector2.Dot(a.axisY, axis));
                float rb = b.half.x * Math.Abs(Vector2.Dot(b.axisX, axis)) + b.half.y * Math.Abs(Vector2.Dot(b.axisY, axis));
                float along = Vector2.Dot(d, axis);
                float overlap = ra + rb - Math.Abs(along);
                if (overlap <= 0f) return false;
                if (overlap < depth)
                {
                    depth = overlap;
                    normal = along < 0f ? -axis : axis;
                }
            }
            return true;
        }

        /// <summary>Where a ray (unit direction) first meets the shape within the distance; from inside, at once, facing back along the ray.</summary>
        internal bool Raycast(Vector2 origin, Vector2 dir, float distance, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -dir;
            Vector2 m = origin - center;
            if (isCircle)
            {
                float c = Vector2.Dot(m, m) - radius * radius;
                if (c <= 0f) return true;
                float b = Vector2.Dot(m, dir);
                float disc = b * b - c;
                if (b > 0f || disc < 0f) return false;
                t = -b - (float)Math.Sqrt(disc);
                normal = (m + dir * t) / radius;
                return t <= distance;
            }
            float[] o = { Vector2.Dot(m, axisX), Vector2.Dot(m, axisY) };
            float[] v = { Vector2.Dot(dir, axisX), Vector2.Dot(dir, axisY) };
            float[] h = { half.x, half.y };
            if (Math.Abs(o[0]) <= h[0] && Math.Abs(o[1]) <= h[1]) return true;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(v[i]) < 1E-9f)
                {
                    if (Math.Abs(o[i]) > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / v[i], t2 = (h[i] - o[i]) / v[i];
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    normal = (i == 0 ? axisX : axisY) * (v[i] > 0f ? -1f : 1f);
                }
                exit = Math.Min(exit, far);
            }
            t = enter;
            return enter <= exit && enter >= 0f && enter <= distance;
        }
    }
}
