// Stand-in for the Unity engine's physics queries: rays against the box colliders of the live
// objects in the scene. There are no layers or trigger colliders here, so the layer mask and the
// trigger setting select nothing.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        /// <summary>Distance along the unit direction to where the ray enters the collider.</summary>
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    /// <summary>An axis-aligned box around the transform's position plus center.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            Vector3 c = transform.position + center;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            bool hit = Slab(origin.x, direction.x, c.x, size.x, ref enter, ref exit)
                && Slab(origin.y, direction.y, c.y, size.y, ref enter, ref exit)
                && Slab(origin.z, direction.z, c.z, size.z, ref enter, ref exit);
            distance = enter;
            // A ray that starts inside the box does not hit it, as in the engine.
            return hit && enter >= 0f && enter <= maxDistance;
        }

        // Narrows [enter, exit] to where the ray is between the two faces on one axis.
        private static bool Slab(float origin, float direction, float center, float size, ref float enter, ref float exit)
        {
            float min = center - size / 2f;
            float max = center + size / 2f;
            if (direction == 0f) { return origin >= min && origin <= max; }
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }

    public static class Physics
    {
        /// <summary>Fills results with the hits of the ray, in no set order, and returns their
        /// number.</summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            float length = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z);
            Vector3 unit = new Vector3(direction.x / length, direction.y / length, direction.z / length);
            int count = 0;
            foreach (GameObject obj in Engine.Objects)
            {
                foreach (Component component in obj.Components)
                {
                    Collider collider = component as Collider;
                    float distance;
                    if (collider == null || count == results.Length) { continue; }
                    if (!collider.Raycast(origin, unit, maxDistance, out distance)) { continue; }
                    results[count++] = new RaycastHit { collider = collider, distance = distance };
                }
            }
            return count;
        }
    }
}
