// Stand-in for the Unity engine's Physics (not the engine itself): the fixed-step simulation the engine loop calls
// (Simulate), raycasts and overlap queries against the colliders' world bounds, with layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        const float Skin = 0.005f;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        // contacts of the previous step: (a, b) -> is a trigger pair
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();
        // velocity of the bodies stopped on the ground this step, as they hit it
        static readonly Dictionary<Rigidbody, Vector3> impact = new Dictionary<Rigidbody, Vector3>();

        static List<Collider> LiveColliders() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();

        /// <summary>One fixed step: joints' anchors, bodies, joints, resting on static ground, then trigger and
        /// collision messages for the overlapping pairs.</summary>
        internal static void Simulate(float dt)
        {
            Joint[] joints = Object.FindObjectsOfType<Joint>().OrderBy(j => j.Depth()).ToArray();
            foreach (Joint j in joints) j.Prepare();
            Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
            var before = new Dictionary<Rigidbody, float>();
            foreach (Rigidbody b in bodies)
            {
                if (!b.isKinematic) before[b] = b.transform.position.y;
                b.Integrate(dt);
            }
            foreach (Joint j in joints) j.Apply();

            List<Collider> cols = LiveColliders();
            var bodyOf = new Dictionary<Collider, Rigidbody>();
            foreach (Collider c in cols) bodyOf[c] = c.attachedRigidbody;
            impact.Clear();
            Rest(bodies, before, cols, bodyOf);
            Contacts(cols, bodyOf);
        }

        /// <summary>A falling body whose collider comes down onto a static non-trigger collider stops on top of it.</summary>
        static void Rest(Rigidbody[] bodies, Dictionary<Rigidbody, float> before, List<Collider> cols, Dictionary<Collider, Rigidbody> bodyOf)
        {
            var ground = new List<Bounds>();
            var own = new Dictionary<Rigidbody, List<Bounds>>();
            foreach (Collider c in cols)
            {
                if (c.isTrigger) continue;
                Rigidbody r = bodyOf[c];
                if (r == null || r.isKinematic) ground.Add(c.bounds);
                else if (r.detectCollisions && (r.constraints & RigidbodyConstraints.FreezePositionY) == 0)
                {
                    if (!own.TryGetValue(r, out List<Bounds> l)) own[r] = l = new List<Bounds>();
                    l.Add(c.bounds);
                }
            }
            if (ground.Count == 0) return;
            foreach (var pair in own)
            {
                Rigidbody b = pair.Key;
                float moved = before.TryGetValue(b, out float y0) ? b.transform.position.y - y0 : 0f, lift = 0f;
                foreach (Bounds cb in pair.Value)
                {
                    float bottom = cb.min.y + lift, prevBottom = bottom - moved;
                    foreach (Bounds g in ground)
                    {
                        float top = g.max.y;
                        bool over = cb.max.x > g.min.x && cb.min.x < g.max.x && cb.max.z > g.min.z && cb.min.z < g.max.z;
                        if (over && bottom < top && (cb.center.y + lift > top || prevBottom >= top - Skin))
                        {
                            lift += top - bottom;
                            bottom = top;
                        }
                    }
                }
                if (lift <= 0f) continue;
                b.transform.position += new Vector3(0f, lift, 0f);
                Vector3 v = b.velocity;
                impact[b] = v;
                if (v.y < 0f) { v.y = 0f; b.velocity = v; }
            }
        }

        static void Contacts(List<Collider> cols, Dictionary<Collider, Rigidbody> bodyOf)
        {
            // bodies resting on each other stay in contact within a small skin; triggers need a real overlap
            var bounds = cols.Select(c => c.bounds).ToArray();
            var skinned = bounds.Select(b => { b.Expand(Skin * 2f); return b; }).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            var old = touching;
            for (int i = 0; i < cols.Count; i++)
            {
                Rigidbody ra = bodyOf[cols[i]];
                for (int k = i + 1; k < cols.Count; k++)
                {
                    Rigidbody rb = bodyOf[cols[k]];
                    if ((ra == null && rb == null) || ra == rb) continue;
                    if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
                    bool trigger = cols[i].isTrigger || cols[k].isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    if (trigger ? !bounds[i].Intersects(bounds[k]) : !skinned[i].Intersects(skinned[k])) continue;
                    now[Known(old, cols[i], cols[k]) ? (cols[k], cols[i]) : (cols[i], cols[k])] = trigger;
                }
            }
            touching = now;
            foreach (var p in now)
            {
                bool had = old.TryGetValue(p.Key, out bool wasTrigger) && wasTrigger == p.Value;
                Raise(p.Key.Item1, p.Key.Item2, p.Value, had ? "Stay" : "Enter", bodyOf);
            }
            foreach (var p in old)
            {
                if (now.TryGetValue(p.Key, out bool t) && t == p.Value) continue;
                // Unity sends no exit for a collider that was destroyed, deactivated or disabled
                if (!bodyOf.ContainsKey(p.Key.Item1) || !bodyOf.ContainsKey(p.Key.Item2)) continue;
                Raise(p.Key.Item1, p.Key.Item2, p.Value, "Exit", bodyOf);
            }
        }

        /// <summary>True when the pair was last seen as (b, a): the new entry keeps that order.</summary>
        static bool Known(Dictionary<(Collider, Collider), bool> d, Collider a, Collider b) => d.ContainsKey((b, a));

        static void Raise(Collider a, Collider b, bool trigger, string phase, Dictionary<Collider, Rigidbody> bodyOf)
        {
            Rigidbody ra = bodyOf[a], rb = bodyOf[b];
            if (trigger)
            {
                Send(a, ra, "OnTrigger" + phase, b);
                Send(b, rb, "OnTrigger" + phase, a);
                return;
            }
            Vector3 va = Velocity(ra), vb = Velocity(rb);
            Send(a, ra, "OnCollision" + phase, MakeCollision(a, b, rb, va - vb));
            Send(b, rb, "OnCollision" + phase, MakeCollision(b, a, ra, vb - va));
        }

        static Vector3 Velocity(Rigidbody r) => r == null ? Vector3.zero : impact.TryGetValue(r, out Vector3 v) ? v : r.velocity;

        static Collision MakeCollision(Collider self, Collider other, Rigidbody otherBody, Vector3 rel)
        {
            Bounds sb = self.bounds, ob = other.bounds;
            Vector3 p = ob.ClosestPoint(sb.center), d = sb.center - ob.center, pen = sb.extents + ob.extents;
            Vector3 gap = new Vector3(pen.x - Math.Abs(d.x), pen.y - Math.Abs(d.y), pen.z - Math.Abs(d.z));
            int axis = gap.x < gap.y ? (gap.x < gap.z ? 0 : 2) : (gap.y < gap.z ? 1 : 2);
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] >= 0f ? 1f : -1f;
            var cp = new ContactPoint { point = p, normal = n, thisCollider = self, otherCollider = other, separation = -gap[axis] };
            return new Collision { collider = other, rigidbody = otherBody, relativeVelocity = rel, contacts = new[] { cp } };
        }

        static void Send(Collider c, Rigidbody body, string message, object arg)
        {
            if (c == null || !c.gameObject.activeInHierarchy) return;
            c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != c.gameObject && body.gameObject.activeInHierarchy)
                body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        static bool InMask(Collider c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger);

        internal static bool RaycastCollider(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Bounds b = c.bounds;
            if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float dist) || dist > maxDistance) return false;
            Vector3 p = ray.GetPoint(dist), n = Vector3.zero, lo = b.min, hi = b.max;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(p[i] - lo[i]) < best) { best = Math.Abs(p[i] - lo[i]); n = Vector3.zero; n[i] = -1f; }
                if (Math.Abs(p[i] - hi[i]) < best) { best = Math.Abs(p[i] - hi[i]); n = Vector3.zero; n[i] = 1f; }
            }
            hit = new RaycastHit { point = p, normal = n, distance = dist, collider = c };
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
                if (InMask(c, layerMask) && RaycastCollider(c, ray, maxDistance, out RaycastHit h)) hits.Add(h);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        /// <summary>Colliders whose bounds come within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            LiveColliders().Where(c => InMask(c, layerMask) && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
