// Stand-in for Unity's physics simulation step: moves 2D bodies and sends trigger messages each fixed step.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// The shared physics state and the work done once per fixed step (after all FixedUpdates):
    /// Rigidbody2D bodies move, then the trigger pairs of 2D and of 3D colliders are compared with
    /// the last step's and OnTriggerEnter/Stay/Exit(2D) are sent to both objects (and to the
    /// object of each collider's Rigidbody2D when it is another). A pair needs one trigger, live
    /// colliders on different objects and bodies, and overlapping bounds; no Rigidbody2D is needed.
    /// </summary>
    internal static class PhysicsWorld
    {
        private static readonly Vector2 DefaultGravity2D = new Vector2(0f, -9.81f);
        private static readonly Vector3 DefaultGravity3D = new Vector3(0f, -9.81f, 0f);

        private static readonly HashSet<(Collider2D, Collider2D)> ignored2D = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider2D, Collider2D)> touching2D = new HashSet<(Collider2D, Collider2D)>();
        private static HashSet<(Collider, Collider)> touching3D = new HashSet<(Collider, Collider)>();

        internal static Vector2 Gravity2D = DefaultGravity2D;
        internal static Vector3 Gravity3D = DefaultGravity3D;

        static PhysicsWorld()
        {
            Player.FixedStep += Step;
            Player.Resetting += Reset;
        }

        /// <summary>Runs the static constructor, which hooks the step; called by the collider and body types.</summary>
        internal static void EnsureStarted()
        {
        }

        private static void Reset()
        {
            ignored2D.Clear();
            touching2D = new HashSet<(Collider2D, Collider2D)>();
            touching3D = new HashSet<(Collider, Collider)>();
            Gravity2D = DefaultGravity2D;
            Gravity3D = DefaultGravity3D;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body != null && body.gameObject.activeInHierarchy)
                {
                    body.Step(dt);
                }
            }
            StepTriggers2D();
            StepTriggers3D();
        }

        // ---- 2D ----

        /// <summary>The enabled 2D colliders on active objects.</summary>
        internal static List<Collider2D> LiveColliders2D()
        {
            List<Collider2D> live = new List<Collider2D>();
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (collider.IsLive)
                {
                    live.Add(collider);
                }
            }
            return live;
        }

        private static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        internal static void SetIgnored2D(Collider2D a, Collider2D b, bool ignore)
        {
            if (ignore)
            {
                ignored2D.Add(Key(a, b));
            }
            else
            {
                ignored2D.Remove(Key(a, b));
            }
        }

        /// <summary>Whether two colliders can touch: other objects, other bodies, pair not ignored.</summary>
        internal static bool CanInteract2D(Collider2D a, Collider2D b)
        {
            if (ReferenceEquals(a.gameObject, b.gameObject) || ignored2D.Contains(Key(a, b)))
            {
                return false;
            }
            Rigidbody2D bodyA = a.AttachedBody;
            return bodyA == null || !ReferenceEquals(bodyA, b.AttachedBody);
        }

        /// <summary>Whether two boxes overlap or touch in x and y.</summary>
        internal static bool Overlaps2D(Bounds a, Bounds b)
        {
            Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
            return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y;
        }

        /// <summary>Whether the point lies in the box in x and y (edges included).</summary>
        internal static bool Contains2D(Bounds box, Vector2 point)
        {
            Vector3 min = box.min, max = box.max;
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        /// <summary>
        /// Sweeps a box of the half extents (zero for a ray, the radius for a circle) from the
        /// origin along the direction and answers every live collider on the layers that it meets
        /// within the distance, nearest first. Each collider is taken as its bounds grown by the
        /// half extents; one the cast starts in is met at distance 0.
        /// </summary>
        internal static List<RaycastHit2D> CastAll2D(Vector2 origin, Vector2 halfExtents, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            if (distance < 0f)
            {
                distance = 0f;
            }
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in LiveColliders2D())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                Bounds box = collider.bounds;
                Vector2 min = (Vector2)box.min - halfExtents;
                Vector2 max = (Vector2)box.max + halfExtents;
                float t;
                Vector2 normal;
                if (!RayBox2D(origin, dir, min, max, out t, out normal) || t > distance)
                {
                    continue;
                }
                Vector2 point = t == 0f ? origin : origin + dir * t - Vector2.Scale(normal, halfExtents);
                float fraction = float.IsInfinity(distance) || distance == 0f ? 0f : t / distance;
                hits.Add(new RaycastHit2D(collider, point, normal, t, fraction));
            }
            // A stable sort keeps equal distances in collider order.
            List<RaycastHit2D> sorted = new List<RaycastHit2D>(hits.Count);
            foreach (RaycastHit2D hit in hits)
            {
                int at = sorted.Count;
                while (at > 0 && sorted[at - 1].distance > hit.distance)
                {
                    at--;
                }
                sorted.Insert(at, hit);
            }
            return sorted;
        }

        /// <summary>The nearest hit of CastAll2D, or an empty hit.</summary>
        internal static RaycastHit2D Cast2D(Vector2 origin, Vector2 halfExtents, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = CastAll2D(origin, halfExtents, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        /// <summary>Slab test of a ray against a 2D box; a start inside hits at 0 facing back along the ray.</summary>
        private static bool RayBox2D(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y)
            {
                t = 0f;
                normal = -dir;
                return true;
            }
            Bounds box = new Bounds();
            box.SetMinMax(min, max);
            Vector3 normal3;
            bool hit = RayBox3D(origin, dir, box, out t, out normal3);
            normal = normal3;
            return hit;
        }

        private static void StepTriggers2D()
        {
            List<Collider2D> live = LiveColliders2D();
            List<Bounds> boxes = new List<Bounds>(live.Count);
            foreach (Collider2D collider in live)
            {
                boxes.Add(collider.bounds);
            }
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i];
                    Collider2D b = live[j];
                    if ((a.isTrigger || b.isTrigger) && Overlaps2D(boxes[i], boxes[j]) && CanInteract2D(a, b))
                    {
                        now.Add(Key(a, b));
                    }
                }
            }
            HashSet<(Collider2D, Collider2D)> before = touching2D;
            touching2D = now;

            List<(Collider2D, Collider2D)> exits = new List<(Collider2D, Collider2D)>();
            foreach ((Collider2D, Collider2D) pair in before)
            {
                if (!now.Contains(pair))
                {
                    exits.Add(pair);
                }
            }
            List<(Collider2D, Collider2D)> stays = new List<(Collider2D, Collider2D)>();
            List<(Collider2D, Collider2D)> enters = new List<(Collider2D, Collider2D)>();
            foreach ((Collider2D, Collider2D) pair in now)
            {
                (before.Contains(pair) ? stays : enters).Add(pair);
            }
            SendPairs2D(exits, "OnTriggerExit2D");
            SendPairs2D(enters, "OnTriggerEnter2D");
            SendPairs2D(stays, "OnTriggerStay2D");
        }

        private static void SendPairs2D(List<(Collider2D, Collider2D)> pairs, string message)
        {
            foreach ((Collider2D a, Collider2D b) in pairs)
            {
                Send2D(a, b, message);
                Send2D(b, a, message);
            }
        }

        /// <summary>Sends the message about other to the collider's object and to its body's object.</summary>
        private static void Send2D(Collider2D receiver, Collider2D other, string message)
        {
            GameObject target = receiver.gameObject;
            if (target == null)
            {
                return;
            }
            target.SendEngineMessage(message, other);
            Rigidbody2D body = receiver.AttachedBody;
            if (body != null && !ReferenceEquals(body.gameObject, target))
            {
                body.gameObject.SendEngineMessage(message, other);
            }
        }

        // ---- 3D ----

        /// <summary>The enabled 3D colliders (character controllers too) on active objects.</summary>
        internal static List<Collider> LiveColliders3D()
        {
            List<Collider> live = new List<Collider>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.IsLive)
                {
                    live.Add(collider);
                }
            }
            return live;
        }

        private static (Collider, Collider) Key(Collider a, Collider b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        /// <summary>Whether two boxes overlap or touch.</summary>
        internal static bool Overlaps3D(Bounds a, Bounds b)
        {
            Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
            return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y
                && aMin.z <= bMax.z && bMin.z <= aMax.z;
        }

        /// <summary>
        /// The nearest live collider on the layers that a ray enters within the distance. As in
        /// Unity's 3D physics, colliders the ray starts inside are not hit.
        /// </summary>
        internal static bool Cast3D(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            bool found = false;
            float bestT = float.PositiveInfinity;
            foreach (Collider collider in LiveColliders3D())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float t;
                Vector3 normal;
                if (!RayBox3D(origin, dir, collider.bounds, out t, out normal) || t > distance || t >= bestT)
                {
                    continue;
                }
                bestT = t;
                found = true;
                hit = new RaycastHit(collider, origin + dir * t, normal, t);
            }
            return found;
        }

        /// <summary>Slab test of a ray against a box from outside it.</summary>
        private static bool RayBox3D(Vector3 origin, Vector3 dir, Bounds box, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 min = box.min;
            Vector3 max = box.max;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = dir[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min[axis] || o > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o) / d;
                float t2 = (max[axis] - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = Vector3.zero;
                    normal[axis] = d > 0f ? -1f : 1f;
                }
                exit = Mathf.Min(exit, t2);
            }
            if (enter > exit || enter < 0f)
            {
                return false;
            }
            t = enter;
            return true;
        }

        private static void StepTriggers3D()
        {
            List<Collider> live = LiveColliders3D();
            List<Bounds> boxes = new List<Bounds>(live.Count);
            foreach (Collider collider in live)
            {
                boxes.Add(collider.bounds);
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i];
                    Collider b = live[j];
                    if ((a.isTrigger || b.isTrigger) && !ReferenceEquals(a.gameObject, b.gameObject)
                        && Overlaps3D(boxes[i], boxes[j]))
                    {
                        now.Add(Key(a, b));
                    }
                }
            }
            HashSet<(Collider, Collider)> before = touching3D;
            touching3D = now;

            List<(Collider, Collider)> exits = new List<(Collider, Collider)>();
            foreach ((Collider, Collider) pair in before)
            {
                if (!now.Contains(pair))
                {
                    exits.Add(pair);
                }
            }
            List<(Collider, Collider)> stays = new List<(Collider, Collider)>();
            List<(Collider, Collider)> enters = new List<(Collider, Collider)>();
            foreach ((Collider, Collider) pair in now)
            {
                (before.Contains(pair) ? stays : enters).Add(pair);
            }
            SendPairs3D(exits, "OnTriggerExit");
            SendPairs3D(enters, "OnTriggerEnter");
            SendPairs3D(stays, "OnTriggerStay");
        }

        private static void SendPairs3D(List<(Collider, Collider)> pairs, string message)
        {
            foreach ((Collider a, Collider b) in pairs)
            {
                if (a.gameObject != null)
                {
                    a.gameObject.SendEngineMessage(message, b);
                }
                if (b.gameObject != null)
                {
                    b.gameObject.SendEngineMessage(message, a);
                }
            }
        }
    }
}
