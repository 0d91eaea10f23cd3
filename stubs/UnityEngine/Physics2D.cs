// Stand-in for the Unity engine's 2D physics, kept plain: Rigidbody2D velocity and gravity; a
// falling body lands on top of non-trigger box colliders (one-way, as the game's platforms are) and
// is carried by what it stands on; OnCollisionEnter2D / Stay2D; OnTriggerEnter2D / Stay2D for
// overlapping pairs where one is a trigger and one has a body; Raycast against enabled colliders
// on the mask's layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        [NonSerialized] internal HashSet<Collider2D> _contacts = new HashSet<Collider2D>();
        [NonSerialized] internal Collider2D _support;
        [NonSerialized] internal Vector2 _supportCenter;

        public Vector2 velocity { get; set; }
        public float gravityScale { get; set; } = 1f;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var node = transform; node != null; node = node.parent)
                {
                    var body = node.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        internal bool Live => enabled && !_destroyed && !gameObject._isAsset && gameObject.activeInHierarchy;
        /// <summary>
        /// Any collider other than a box is a point here, since no other shape gives a size; Unity
        /// gives circles and polygons their own extent.
        /// </summary>
        internal virtual Vector2 HalfSize => Vector2.zero;
        internal Vector2 Center => transform.TransformPoint(offset);
        internal Vector2 Min => Center - HalfSize;
        internal Vector2 Max => Center + HalfSize;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        /// <summary>
        /// Boxes stay axis-aligned because rotation is ignored, whereas Unity turns the box with
        /// its transform.
        /// </summary>
        internal override Vector2 HalfSize
        {
            get
            {
                var scale = transform.lossyScale;
                return new Vector2(size.x * Math.Abs(scale.x) * 0.5f, size.y * Math.Abs(scale.y) * 0.5f);
            }
        }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
        public Collider2D collider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        private const float Epsilon = 1e-3f;
        // A body sunk this little into a platform's top is pushed out onto it, as Box2D resolves overlaps.
        private const float Penetration = 0.1f;
        private static HashSet<(Collider2D, Collider2D)> s_triggerPairs = new HashSet<(Collider2D, Collider2D)>();

        private static readonly Vector2 s_gravity = new Vector2(0, -9.81f);

        internal static void Reset() => s_triggerPairs.Clear();

        private static List<T> Live<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var go in Engine.Objects)
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (var component in go._components)
                {
                    if (component is T item && !component._destroyed && (!(component is Collider2D collider) || collider.enabled)) found.Add(item);
                }
            }
            return found;
        }

        internal static void Step(float deltaTime)
        {
            var colliders = Live<Collider2D>();
            var solids = colliders.Where(c => !c.isTrigger).ToList();
            // Every body moves as a dynamic one; no kinematic or static body type exists here to
            // keep a body out of gravity.
            foreach (var body in Live<Rigidbody2D>()) StepBody(body, solids, deltaTime);
            StepTriggers(colliders);
        }

        private static void StepBody(Rigidbody2D body, List<Collider2D> solids, float deltaTime)
        {
            // Carried by what it stands on.
            if (body._support != null && body._support.Live)
            {
                var moved = body._support.Center - body._supportCenter;
                if (moved.magnitude > 0f) body.transform.position += new Vector3(moved.x, moved.y, 0);
            }

            var own = solids.Where(c => c.attachedRigidbody == body).ToList();
            var bottomsBefore = own.Select(c => c.Min.y).ToList();
            var velocity = body.velocity;
            velocity += s_gravity * body.gravityScale * deltaTime;
            body.velocity = velocity;
            body.transform.position += new Vector3(velocity.x * deltaTime, velocity.y * deltaTime, 0);

            Collider2D landedOn = null, landedWith = null;
            float lift = -Epsilon;
            if (velocity.y <= 0f)
            {
                for (int i = 0; i < own.Count; i++)
                {
                    var mine = own[i];
                    float bottom = mine.Min.y;
                    foreach (var other in solids)
                    {
                        if (other.attachedRigidbody == body) continue;
                        float top = other.Max.y;
                        bool across = mine.Min.x < other.Max.x - Epsilon && mine.Max.x > other.Min.x + Epsilon;
                        if (across && top <= bottomsBefore[i] + Penetration && top >= bottom - Epsilon && top - bottom >= lift)
                        {
                            lift = top - bottom;
                            landedOn = other;
                            landedWith = mine;
                        }
                    }
                }
            }

            var contacts = new HashSet<Collider2D>();
            if (landedOn != null)
            {
                body.transform.position += new Vector3(0, lift, 0);
                // Unity keeps a landing body's horizontal velocity for friction to slow, but here
                // it stops at once; bodies also never collide side-on or from below.
                body.velocity = Vector2.zero;   // friction stops the slide on landing
                body._support = landedOn;
                body._supportCenter = landedOn.Center;
                contacts.Add(landedOn);
                string message = body._contacts.Contains(landedOn) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                // No OnCollisionExit2D is ever sent when a body leaves its support, unlike Unity.
                SendTo(body.gameObject, message, new Collision2D { gameObject = landedOn.gameObject, collider = landedOn });
                SendTo(landedOn.gameObject, message, new Collision2D { gameObject = body.gameObject, collider = landedWith });
            }
            else
            {
                body._support = null;
            }
            body._contacts = contacts;
        }

        private static void StepTriggers(List<Collider2D> colliders)
        {
            var pairs = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                var a = colliders[i];
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    var bodyA = a.attachedRigidbody;
                    var bodyB = b.attachedRigidbody;
                    if ((bodyA == null && bodyB == null) || (bodyA != null && bodyA == bodyB)) continue;
                    if (!Overlaps(a, b)) continue;
                    pairs.Add((a, b));
                }
            }
            foreach (var (a, b) in pairs)
            {
                if (!a.Live || !b.Live) continue;
                // OnTriggerExit2D is never sent when a pair stops overlapping, unlike Unity.
                string message = s_triggerPairs.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                SendTo(a.gameObject, message, b);
                if (a.Live && b.Live) SendTo(b.gameObject, message, a);
            }
            s_triggerPairs = pairs;
        }

        private static bool Overlaps(Collider2D a, Collider2D b)
        {
            Vector2 minA = a.Min, maxA = a.Max, minB = b.Min, maxB = b.Max;
            return minA.x < maxB.x && maxA.x > minB.x && minA.y < maxB.y && maxA.y > minB.y;
        }

        private static void SendTo(GameObject go, string message, object argument)
        {
            foreach (var behaviour in go._components.OfType<MonoBehaviour>().ToList())
            {
                if (behaviour._awoken && !behaviour._destroyed && go.activeInHierarchy) Engine.Send(behaviour, message, argument);
            }
        }

        /// <summary>
        /// The hit carries only the collider, not the point, normal or distance that Unity fills
        /// in; a miss leaves the collider null.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            direction = direction.normalized;
            var hit = new RaycastHit2D();
            float nearest = float.MaxValue;
            foreach (var collider in Live<Collider2D>())
            {
                if (((1 << collider.gameObject.layer) & layerMask) == 0) continue;
                if (RayHitsBox(origin, direction, distance, collider.Min, collider.Max, out float along) && along < nearest)
                {
                    nearest = along;
                    hit = new RaycastHit2D { collider = collider };
                }
            }
            return hit;
        }

        private static bool RayHitsBox(Vector2 origin, Vector2 direction, float distance, Vector2 min, Vector2 max, out float along)
        {
            float near = 0f, far = distance;
            along = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? direction.x : direction.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(d) < 1e-6f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            along = near;
            return true;
        }
    }
}
