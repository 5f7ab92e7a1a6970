// Stand-in for the engine's 2D physics: ray casts against axis-aligned box colliders, with layer
// masks. The physics sees each collider where its object stood at the last fixed step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class BoxCollider2D : Component
    {
        public Vector2 size;
        internal Vector3 physicsPosition;
    }

    public struct RaycastHit2D
    {
        public Transform transform;
        internal float distance;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.transform != null;
        }
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "Static", 7 } };

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Aggregate(0, (mask, name) => mask | 1 << layers[name]);
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// The nearest hit; a box that holds the origin is hit at distance 0.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }

        /// <summary>
        /// Every hit, nearest first.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float length = direction.magnitude;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (GameObject obj in Engine.objects)
            {
                if (!obj.activeInHierarchy || (layerMask & 1 << obj.layer) == 0)
                {
                    continue;
                }
                foreach (BoxCollider2D box in obj.components.OfType<BoxCollider2D>())
                {
                    float near = 0;
                    float far = distance;
                    if (Slab(origin.x, direction.x / length, box.physicsPosition.x, box.size.x / 2, ref near, ref far)
                        && Slab(origin.y, direction.y / length, box.physicsPosition.y, box.size.y / 2, ref near, ref far))
                    {
                        hits.Add(new RaycastHit2D { transform = obj.transform, distance = near });
                    }
                }
            }
            return hits.OrderBy(hit => hit.distance).ToArray();
        }

        /// <summary>
        /// Narrows [near, far] to the part of the ray inside the box along one axis; false when
        /// nothing is left.
        /// </summary>
        static bool Slab(float origin, float direction, float centre, float half, ref float near, ref float far)
        {
            if (direction == 0)
            {
                return Math.Abs(origin - centre) <= half;
            }
            float t1 = (centre - half - origin) / direction;
            float t2 = (centre + half - origin) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }
}
