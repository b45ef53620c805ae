/*
 * Stand-in for the Unity engine's 2D physics (UnityEngine): box colliders as oriented boxes from
 * their transforms, rigidbodies, the overlap, line and ray queries over the enabled colliders of
 * active objects, and a fixed step that moves dynamic bodies by their velocity and sends
 * OnCollisionEnter2D when two colliders begin to overlap. No gravity, no collision response.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        private Vector2? _movePosition;
        private float? _moveRotation;

        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool simulated = true;
        public bool useFullKinematicContacts;
        public RigidbodyInterpolation2D interpolation;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0f, 0f, value);
        }

        // The centre of the body's colliders, or its position without any
        public Vector2 worldCenterOfMass
        {
            get
            {
                BoxCollider2D box = GetComponent<BoxCollider2D>();
                return box != null ? (Vector2)transform.TransformPoint(box.offset) : position;
            }
        }

        // Both moves take effect in the next physics step.
        public void MovePosition(Vector2 target) => _movePosition = target;

        public void MoveRotation(float angle) => _moveRotation = angle;

        internal void Step(float dt)
        {
            if (_movePosition.HasValue)
            {
                position = _movePosition.Value;
            }

            if (_moveRotation.HasValue)
            {
                rotation = _moveRotation.Value;
            }

            _movePosition = null;
            _moveRotation = null;
            // Dynamic bodies only move by their velocity here, and gravity, gravityScale and mass
            // are ignored, unlike Unity, which speeds dynamic bodies up by gravity times
            // gravityScale on each step.
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                position += velocity * dt;
            }
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                Vector2[] corners = Corners();
                Vector2 min = corners[0], max = corners[0];
                foreach (Vector2 c in corners)
                {
                    min = new Vector2(Mathf.Min(min.x, c.x), Mathf.Min(min.y, c.y));
                    max = new Vector2(Mathf.Max(max.x, c.x), Mathf.Max(max.y, c.y));
                }

                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z), max - min);
            }
        }

        // The collider as a box: centre, unit axes and half extents in world space
        internal abstract (Vector2 center, Vector2 axisX, Vector2 axisY, Vector2 half) Box();

        internal Vector2[] Corners()
        {
            var (c, ax, ay, h) = Box();
            return new[] { c - ax * h.x - ay * h.y, c + ax * h.x - ay * h.y, c + ax * h.x + ay * h.y, c - ax * h.x + ay * h.y };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        internal override (Vector2, Vector2, Vector2, Vector2) Box()
        {
            Vector3 scale = transform.lossyScale;
            return (transform.TransformPoint(offset), transform.right, transform.up,
                new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) / 2f);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public class Collision2D
    {
        public Rigidbody2D rigidbody;
        public Vector2 relativeVelocity;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        private static IEnumerable<Collider2D> Colliders() =>
            EngineLoop.roots.SelectMany(r => r.GetComponentsInChildren<Collider2D>())
                .Where(c => c.enabled && (c.attachedRigidbody == null || c.attachedRigidbody.simulated));

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle)
        {
            Quaternion rotation = Quaternion.Euler(0f, 0f, angle);
            var box = (point, (Vector2)(rotation * Vector3.right), (Vector2)(rotation * Vector3.up), size / 2f);
            return Colliders().Where(c => BoxesOverlap(c.Box(), box)).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Colliders().Where(c => Vector2.Distance(ClosestPoint(c, point), point) <= radius).ToArray();

        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Colliders().Where(c => ClosestPoint(c, point) == point).ToArray();

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end)
        {
            var hits = new List<RaycastHit2D>();
            float length = Vector2.Distance(start, end);
            foreach (Collider2D collider in Colliders())
            {
                float? entry = SegmentEntry(collider, start, end);
                if (entry.HasValue)
                {
                    hits.Add(new RaycastHit2D
                    {
                        collider = collider,
                        distance = entry.Value * length,
                    });
                }
            }

            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) =>
            LinecastAll(origin, origin + direction.normalized * distance);

        // Moves the bodies, then sends OnCollisionEnter2D for each pair that began to overlap.
        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in EngineLoop.roots.SelectMany(r => r.GetComponentsInChildren<Rigidbody2D>()).Where(b => b.simulated))
            {
                body.Step(dt);
            }

            // Overlapping colliders are only reported and never pushed apart, unlike Unity, which
            // resolves contacts so that solid bodies do not pass through one another.
            var touching = new HashSet<(Collider2D, Collider2D)>();
            // Triggers are left out, so this stub never sends OnTriggerEnter2D, which Unity sends
            // when a trigger begins to overlap another collider.
            Collider2D[] solids = Colliders().Where(c => !c.isTrigger).ToArray();
            for (int i = 0; i < solids.Length; i++)
            {
                for (int j = i + 1; j < solids.Length; j++)
                {
                    Collider2D a = solids[i], b = solids[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    // A pair needs at least one dynamic body, so two kinematic bodies never report
                    // here even with useFullKinematicContacts set; Unity honours that flag.
                    bool dynamic = bodyA?.bodyType == RigidbodyType2D.Dynamic || bodyB?.bodyType == RigidbodyType2D.Dynamic;
                    if (!dynamic || bodyA == bodyB && bodyA != null || !BoxesOverlap(a.Box(), b.Box()))
                    {
                        continue;
                    }

                    touching.Add((a, b));
                    if (!s_touching.Contains((a, b)))
                    {
                        Vector2 velocityA = bodyA != null ? bodyA.velocity : Vector2.zero;
                        Vector2 velocityB = bodyB != null ? bodyB.velocity : Vector2.zero;
                        // Only the enter message is sent; OnCollisionStay2D and OnCollisionExit2D
                        // never arrive, unlike Unity, which sends both.
                        SendCollision(a, b, velocityB - velocityA);
                        SendCollision(b, a, velocityA - velocityB);
                    }
                }
            }

            s_touching = touching;
        }

        private static void SendCollision(Collider2D self, Collider2D other, Vector2 relativeVelocity)
        {
            var collision = new Collision2D
            {
                rigidbody = other.attachedRigidbody,
                relativeVelocity = relativeVelocity,
            };
            var receivers = self.GetComponents<MonoBehaviour>().ToList();
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                receivers.AddRange(body.GetComponents<MonoBehaviour>());
            }

            foreach (MonoBehaviour receiver in receivers)
            {
                EngineLoop.Send(receiver, "OnCollisionEnter2D", collision);
            }
        }

        private static Vector2 ToLocal((Vector2 center, Vector2 axisX, Vector2 axisY, Vector2 half) box, Vector2 point) =>
            new Vector2(Vector2.Dot(point - box.center, box.axisX), Vector2.Dot(point - box.center, box.axisY));

        private static Vector2 ClosestPoint(Collider2D collider, Vector2 point)
        {
            var box = collider.Box();
            Vector2 local = ToLocal(box, point);
            if (Mathf.Abs(local.x) <= box.half.x && Mathf.Abs(local.y) <= box.half.y)
            {
                return point;
            }

            return box.center + box.axisX * Mathf.Clamp(local.x, -box.half.x, box.half.x)
                              + box.axisY * Mathf.Clamp(local.y, -box.half.y, box.half.y);
        }

        // Where along start→end (0..1) the segment first meets the box; 0 for a start inside it.
        private static float? SegmentEntry(Collider2D collider, Vector2 start, Vector2 end)
        {
            var box = collider.Box();
            Vector2 from = ToLocal(box, start), to = ToLocal(box, end), delta = to - from;
            float enter = 0f, exit = 1f;
            for (int axis = 0; axis < 2; axis++)
            {
                float origin = axis == 0 ? from.x : from.y;
                float step = axis == 0 ? delta.x : delta.y;
                float half = axis == 0 ? box.half.x : box.half.y;
                if (Mathf.Abs(step) < 1e-8f)
                {
                    if (Mathf.Abs(origin) > half)
                    {
                        return null;
                    }

                    continue;
                }

                float t1 = (-half - origin) / step, t2 = (half - origin) / step;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }

            return enter <= exit ? enter : null;
        }

        // Separating axis test of two oriented boxes
        private static bool BoxesOverlap((Vector2 center, Vector2 axisX, Vector2 axisY, Vector2 half) a,
            (Vector2 center, Vector2 axisX, Vector2 axisY, Vector2 half) b)
        {
            Vector2 between = b.center - a.center;
            foreach (Vector2 axis in new[] { a.axisX, a.axisY, b.axisX, b.axisY })
            {
                float reachA = a.half.x * Mathf.Abs(Vector2.Dot(a.axisX, axis)) + a.half.y * Mathf.Abs(Vector2.Dot(a.axisY, axis));
                float reachB = b.half.x * Mathf.Abs(Vector2.Dot(b.axisX, axis)) + b.half.y * Mathf.Abs(Vector2.Dot(b.axisY, axis));
                if (Mathf.Abs(Vector2.Dot(between, axis)) > reachA + reachB)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
