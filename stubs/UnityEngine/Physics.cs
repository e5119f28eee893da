// Stand-in for Unity's physics queries: Collider, BoxCollider, RaycastHit and Physics.Raycast, which tests
// a ray against the enabled box colliders of the active objects, in world space through their transforms.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // The distance along the ray to where it enters the box, or -1 when it misses or starts inside.
        internal float Intersect(Ray ray)
        {
            // In the collider's own space the ray is still a line with the same parameter, so the local
            // parameter of the entry point is its world distance.
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            if (!Slab(o.x, d.x, min.x, max.x, ref tNear, ref tFar)) return -1f;
            if (!Slab(o.y, d.y, min.y, max.y, ref tNear, ref tFar)) return -1f;
            if (!Slab(o.z, d.z, min.z, max.z, ref tNear, ref tFar)) return -1f;
            return tNear >= 0f ? tNear : -1f;
        }

        private static bool Slab(float o, float d, float min, float max, ref float tNear, ref float tFar)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            if (t1 > tNear) tNear = t1;
            if (t2 < tFar) tFar = t2;
            return tNear <= tFar;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        // The nearest hit within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled) continue;
                float t = box.Intersect(ray);
                if (t < 0f || t > maxDistance || (found && t >= hitInfo.distance)) continue;
                hitInfo.collider = box;
                hitInfo.distance = t;
                hitInfo.point = ray.GetPoint(t);
                found = true;
            }
            return found;
        }
    }
}
