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
        // a body comes to rest this far above the surface it stands on (like the engine's contact offset)
        const float RestGap = 0.001f;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        // the layer collision matrix: bit l2 of ignored[l1] set = layers l1 and l2 neither touch nor trigger
        static readonly int[] ignored = new int[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored[layer1] |= 1 << layer2; ignored[layer2] |= 1 << layer1; }
            else { ignored[layer1] &= ~(1 << layer2); ignored[layer2] &= ~(1 << layer1); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignored[layer1] & (1 << layer2)) != 0;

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
            Bounds[] bnd = cols.Select(c => c.bounds).ToArray();
            impact.Clear();
            Rest(before, cols, bnd, bodyOf);
            Contacts(cols, bnd, bodyOf);
        }

        /// <summary>A falling body whose collider comes down onto a static non-trigger collider stops on top of it
        /// (bnd follows the lift).</summary>
        static void Rest(Dictionary<Rigidbody, float> before, List<Collider> cols, Bounds[] bnd, Dictionary<Collider, Rigidbody> bodyOf)
        {
            // Only an upward lift onto static or kinematic non-trigger colliders is resolved. Body
            // against body and sideways overlaps are left unresolved, unlike Unity's physics,
            // which pushes penetrating bodies apart.
            var ground = new List<(Vector3 lo, Vector3 hi, int layer)>();
            var own = new Dictionary<Rigidbody, List<int>>();
            for (int i = 0; i < cols.Count; i++)
            {
                if (cols[i].isTrigger) continue;
                Rigidbody r = bodyOf[cols[i]];
                if (r == null || r.isKinematic) ground.Add((bnd[i].min, bnd[i].max, cols[i].gameObject.layer));
                else if (r.detectCollisions && (r.constraints & RigidbodyConstraints.FreezePositionY) == 0)
                {
                    if (!own.TryGetValue(r, out List<int> l)) own[r] = l = new List<int>();
                    l.Add(i);
                }
            }
            if (ground.Count == 0) return;
            foreach (var pair in own)
            {
                Rigidbody b = pair.Key;
                float moved = before.TryGetValue(b, out float y0) ? b.transform.position.y - y0 : 0f, lift = 0f;
                foreach (int i in pair.Value)
                {
                    Vector3 lo = bnd[i].min, hi = bnd[i].max;
                    int layer = cols[i].gameObject.layer;
                    float bottom = lo.y + lift, prevBottom = bottom - moved, mid = bnd[i].center.y + lift;
                    foreach (var g in ground)
                    {
                        float top = g.hi.y;
                        bool over = hi.x > g.lo.x && lo.x < g.hi.x && hi.z > g.lo.z && lo.z < g.hi.z && !GetIgnoreLayerCollision(layer, g.layer);
                        if (over && bottom < top && (mid > top || prevBottom >= top - Skin))
                        {
                            float up = top + RestGap - bottom;
                            mid += up;
                            lift += up;
                            bottom += up;
                        }
                    }
                }
                if (lift <= 0f) continue;
                b.transform.position += new Vector3(0f, lift, 0f);
                foreach (Collider c in b.Colliders()) { int i = cols.IndexOf(c); if (i >= 0) bnd[i].center += new Vector3(0f, lift, 0f); }
                Vector3 v = b.velocity;
                impact[b] = v;
                // A landed body keeps its sideways velocity and loses only its downward part; no
                // bounce or friction from physic materials is applied, unlike Unity.
                if (v.y < 0f) { v.y = 0f; b.velocity = v; }
            }
        }

        static void Contacts(List<Collider> cols, Bounds[] bnd, Dictionary<Collider, Rigidbody> bodyOf)
        {
            // bodies resting on each other stay in contact within a small skin; triggers need a real overlap
            int n = cols.Count;
            var lo = new Vector3[n];
            var hi = new Vector3[n];
            var moving = new List<int>();
            var layers = new int[n];
            for (int i = 0; i < n; i++)
            {
                layers[i] = cols[i].gameObject.layer;
                lo[i] = bnd[i].min; hi[i] = bnd[i].max;
                if (bodyOf[cols[i]] != null) moving.Add(i);
            }
            var isMoving = new bool[n];
            foreach (int i in moving) isMoving[i] = true;
            var now = new Dictionary<(Collider, Collider), bool>();
            var old = touching;
            foreach (int i in moving)
            {
                Rigidbody ra = bodyOf[cols[i]];
                if (!ra.detectCollisions) continue;
                for (int k = 0; k < n; k++)
                {
                    if (k == i || (isMoving[k] && k < i)) continue;
                    Rigidbody rb = bodyOf[cols[k]];
                    if (ra == rb || (rb != null && !rb.detectCollisions) || GetIgnoreLayerCollision(layers[i], layers[k])) continue;
                    bool trigger = cols[i].isTrigger || cols[k].isTrigger;
                    if (!trigger && ra.isKinematic && (rb == null || rb.isKinematic)) continue;
                    float e = trigger ? 0f : Skin * 2f;
                    // Touching is judged on world bounding boxes only, so a sphere or rotated box
                    // counts as in contact wherever its box is; Unity tests the real shapes.
                    if (lo[i].x > hi[k].x + e || hi[i].x < lo[k].x - e || lo[i].y > hi[k].y + e || hi[i].y < lo[k].y - e
                        || lo[i].z > hi[k].z + e || hi[i].z < lo[k].z - e) continue;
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

        /// <summary>
        /// Each Collision carries one contact, whose normal lies along the axis where the two boxes
        /// overlap least; Unity reports the actual contact points of the shapes.
        /// </summary>
        static Collision MakeCollision(Collider self, Collider other, Rigidbody otherBody, Vector3 rel)
        {
            Bounds sb = self.bounds, ob = other.bounds;
            Vector3 p = ob.ClosestPoint(sb.center), d = sb.center - ob.center, extents = sb.extents + ob.extents;
            Vector3 overlap = new Vector3(extents.x - Math.Abs(d.x), extents.y - Math.Abs(d.y), extents.z - Math.Abs(d.z));
            int axis = overlap.x < overlap.y ? (overlap.x < overlap.z ? 0 : 2) : (overlap.y < overlap.z ? 1 : 2);
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] >= 0f ? 1f : -1f;
            var cp = new ContactPoint { point = p, normal = n, thisCollider = self, otherCollider = other };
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
            // Rays are tested against the bounding box, not the collider's shape, and the normal
            // is the box face nearest the hit point; Unity hits the real shape.
            Bounds b = c.bounds;
            Vector3 o = ray.origin, lo = b.min, hi = b.max;
            // a ray starting inside a collider does not hit it (one starting on its surface does)
            bool inside = o.x > lo.x && o.x < hi.x && o.y > lo.y && o.y < hi.y && o.z > lo.z && o.z < hi.z;
            if (inside || !b.IntersectRay(ray, out float dist) || dist > maxDistance) return false;
            Vector3 p = ray.GetPoint(dist), n = Vector3.zero;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(p[i] - lo[i]) < best) { best = Math.Abs(p[i] - lo[i]); n = Vector3.zero; n[i] = -1f; }
                if (Math.Abs(p[i] - hi[i]) < best) { best = Math.Abs(p[i] - hi[i]); n = Vector3.zero; n[i] = 1f; }
            }
            hit = new RaycastHit { point = p, normal = n, distance = dist, collider = c };
            return true;
        }

        static RaycastHit[] Hits(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in LiveColliders())
                if (InMask(c, layerMask) && RaycastCollider(c, ray, maxDistance, out RaycastHit h)) hits.Add(h);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] all = Hits(ray, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        /// <summary>Colliders whose bounds come within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            LiveColliders().Where(c => InMask(c, layerMask) && (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
