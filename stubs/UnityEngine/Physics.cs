// Stand-in for the engine's Physics (plain: trigger pairs, falling bodies and raycasts over world axis-aligned bounds).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Approximates physics with world axis-aligned bounds instead of collider shapes. Simulate
    /// drops every awake, non-kinematic body under gravity. A body that moves down into a solid
    /// collider is put to sleep where it is, and OnCollisionEnter goes to both objects. Unlike the
    /// engine, nothing pushes it out, bounces it or stops sideways contact.
    /// </summary>
    public class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);   // all but "Ignore Raycast"
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        // Trigger pairs that overlapped in the last step, by the colliders' instance ids.
        static Dictionary<(int, int), Collider[]> touching = new Dictionary<(int, int), Collider[]>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            RaycastHit hitInfo;
            return Raycast(origin, direction, out hitInfo, distance, layerMask);
        }

        /// <summary>Nearest collider (solid or trigger) in the mask along the ray; one the ray starts inside is not hit, as in the engine.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float length = direction.magnitude;
            if (length == 0) return false;
            Vector3 dir = direction / length;
            foreach (Collider c in LiveColliders()) {
                Vector3 min, max;
                float t;
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.GetBounds(out min, out max)) continue;
                // Each box is a collider's world bounds, so a rotated or round collider is hit at
                // its bounding box and not at its surface as in the engine.
                if (RayBox(origin, dir, min, max, out t) && t <= distance && (hitInfo.collider == null || t < hitInfo.distance)) {
                    hitInfo.collider = c;
                    hitInfo.distance = t;
                }
            }
            return hitInfo.collider != null;
        }

        /// <summary>One fixed step: falling bodies move and land, then trigger enter/stay/exit messages.</summary>
        public static void Simulate(float dt)
        {
            List<Collider> colliders = LiveColliders();
            int n = colliders.Count;
            Rigidbody[] bodies = new Rigidbody[n];
            for (int i = 0; i < n; i++) bodies[i] = colliders[i].AttachedRigidbody();

            foreach (Rigidbody body in Object.FindObjectsOfType(typeof(Rigidbody)))
                if (!body.isKinematic && !body.IsSleeping()) Fall(body, dt, colliders, bodies);

            Vector3[] min = new Vector3[n], max = new Vector3[n];
            List<int> order = new List<int>();
            HashSet<int> live = new HashSet<int>();
            for (int i = 0; i < n; i++) {
                live.Add(colliders[i].GetInstanceID());
                if (colliders[i].GetBounds(out min[i], out max[i])) order.Add(i);
            }
            // Sweep along x: only colliders whose x ranges meet are tested further.
            order.Sort((i, j) => min[i].x.CompareTo(min[j].x));
            Dictionary<(int, int), Collider[]> now = new Dictionary<(int, int), Collider[]>();
            for (int oi = 0; oi < order.Count; oi++) {
                int i = order[oi];
                Collider a = colliders[i];
                for (int oj = oi + 1; oj < order.Count && min[order[oj]].x < max[i].x; oj++) {
                    int j = order[oj];
                    Collider b = colliders[j];
                    // Unlike the engine, a trigger pair needs no Rigidbody on either side; only
                    // two colliders on the same object or the same body are skipped.
                    if ((!a.isTrigger && !b.isTrigger) || a.gameObject == b.gameObject
                        || (bodies[i] != null && bodies[i] == bodies[j]) || !Overlap(min[i], max[i], min[j], max[j])) continue;
                    int ida = a.GetInstanceID(), idb = b.GetInstanceID();
                    now[ida < idb ? (ida, idb) : (idb, ida)] = ida < idb ? new Collider[] { a, b } : new Collider[] { b, a };
                }
            }
            Dictionary<(int, int), Collider[]> before = touching;
            touching = now;
            foreach (KeyValuePair<(int, int), Collider[]> pair in now)
                Send(before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter", pair.Value[0], pair.Value[1]);
            // A pair that ended because a collider was destroyed, deactivated or disabled sends nothing.
            foreach (KeyValuePair<(int, int), Collider[]> pair in before)
                if (!now.ContainsKey(pair.Key) && live.Contains(pair.Key.Item1) && live.Contains(pair.Key.Item2))
                    Send("OnTriggerExit", pair.Value[0], pair.Value[1]);
        }

        static void Fall(Rigidbody body, float dt, List<Collider> colliders, Rigidbody[] bodies)
        {
            body.velocity += gravity * dt;
            body.transform.position += body.velocity * dt;
            if (body.velocity.y >= 0) return;
            // The body's bounds: its solid colliders, or its position when it has none.
            Vector3 min = body.transform.position, max = min, cmin, cmax;
            bool first = true;
            for (int i = 0; i < colliders.Count; i++) {
                if (bodies[i] != body || colliders[i].isTrigger || !colliders[i].GetBounds(out cmin, out cmax)) continue;
                if (first) { min = cmin; max = cmax; first = false; }
                min = new Vector3(Mathf.Min(min.x, cmin.x), Mathf.Min(min.y, cmin.y), Mathf.Min(min.z, cmin.z));
                max = new Vector3(Mathf.Max(max.x, cmax.x), Mathf.Max(max.y, cmax.y), Mathf.Max(max.z, cmax.z));
            }
            for (int i = 0; i < colliders.Count; i++) {
                Collider other = colliders[i];
                if (bodies[i] == body || other.isTrigger || !other.GetBounds(out cmin, out cmax) || !Overlap(min, max, cmin, cmax)) continue;
                Vector3 impact = body.velocity;
                body.Sleep();
                body.gameObject.SendMessage("OnCollisionEnter", new Collision(impact), SendMessageOptions.DontRequireReceiver);
                other.gameObject.SendMessage("OnCollisionEnter", new Collision(impact), SendMessageOptions.DontRequireReceiver);
                return;
            }
        }

        static void Send(string message, Collider a, Collider b)
        {
            a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
            b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
        }

        static List<Collider> found = new List<Collider>();
        static int foundFrame = -1, foundChanges = -1;

        /// <summary>The enabled colliders of live, active objects; the search is kept while the frame lasts and nothing new was made.</summary>
        static List<Collider> LiveColliders()
        {
            if (foundFrame != Time.frameCount || foundChanges != Engine.changes) {
                found.Clear();
                foreach (Collider c in Object.FindObjectsOfType(typeof(Collider))) found.Add(c);
                foundFrame = Time.frameCount;
                foundChanges = Engine.changes;
            }
            List<Collider> list = new List<Collider>();
            foreach (Collider c in found)
                if (c && c.enabled && c.gameObject.active) list.Add(c);
            return list;
        }

        static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
        {
            return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
        }

        static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        /// <summary>Slab test: distance to where the ray enters the box; false when it misses or starts inside.</summary>
        static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float tNear)
        {
            tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            for (int i = 0; i < 3; i++) {
                float o = Axis(origin, i), d = Axis(dir, i), lo = Axis(min, i), hi = Axis(max, i);
                if (d == 0) {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tNear = Mathf.Max(tNear, t1);
                tFar = Mathf.Min(tFar, t2);
            }
            return tNear >= 0 && tNear <= tFar;
        }
    }
}
