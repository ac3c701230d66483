// Stand-in for the Unity engine's 2D physics (no solver: bodies move by their velocity, colliders
// answer overlap queries in world space), the Animator's parameters and the orthographic Camera.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
    }

    public abstract class Collider2D : Behaviour
    {
        internal abstract bool Overlaps(Vector2 center, float radius);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public Vector2 offset;

        internal override bool Overlaps(Vector2 center, float radius)
        {
            Vector2 own = transform.TransformPoint(offset);
            // The world radius follows the transformed x axis alone, whereas Unity scales a circle
            // collider's radius by the larger of the absolute x and y scale.
            float worldRadius = ((Vector2)transform.TransformPoint(offset + new Vector2(this.radius, 0f)) - own).magnitude;
            return Vector2.Distance(own, center) <= worldRadius + radius;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = Array.Empty<Vector2>();

        private Vector2[] WorldPoints => points.Select(p => (Vector2)transform.TransformPoint(p)).ToArray();

        public Bounds bounds
        {
            get
            {
                var world = WorldPoints;
                return new Bounds
                {
                    min = new Vector2(world.Min(p => p.x), world.Min(p => p.y)),
                    max = new Vector2(world.Max(p => p.x), world.Max(p => p.y)),
                };
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            var world = WorldPoints;
            bool inside = false;
            for (int i = 0, j = world.Length - 1; i < world.Length; j = i++)
            {
                if ((world[i].y > point.y) != (world[j].y > point.y)
                    && point.x < (world[j].x - world[i].x) * (point.y - world[i].y) / (world[j].y - world[i].y) + world[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        internal override bool Overlaps(Vector2 center, float radius)
        {
            if (OverlapPoint(center)) return true;
            var world = WorldPoints;
            for (int i = 0, j = world.Length - 1; i < world.Length; j = i++)
            {
                Vector2 edge = world[i] - world[j];
                float t = Mathf.Clamp01(Vector3.Dot(center - world[j], edge) / Mathf.Max(edge.sqrMagnitude, 1e-6f));
                if (Vector2.Distance(world[j] + edge * t, center) <= radius) return true;
            }
            return false;
        }
    }

    public static class Physics2D
    {
        /// <summary>Enabled colliders of active objects that reach the circle.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None).Where(c => c.enabled && c.Overlaps(point, radius)).ToArray();

        /// <summary>Moves each active body by its velocity over the step.</summary>
        public static void Simulate(float deltaTime)
        {
            // Velocity itself never changes: no gravity, drag or contacts act on it, unlike
            // Unity's Physics2D.Simulate.
            foreach (var body in Object.FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None))
            {
                body.transform.position += (Vector3)(body.linearVelocity * deltaTime);
            }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new();

        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public void SetTrigger(string name) => _parameters[name] = true;
    }

    public class Camera : Behaviour
    {
        public const int ScreenWidth = 1920, ScreenHeight = 1080;
        public float orthographicSize = 5f;

        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>A screen pixel (z: distance from the camera) to the world, for a 1920x1080 screen.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / ScreenHeight;
            var offset = new Vector3((position.x - ScreenWidth / 2f) * unitsPerPixel, (position.y - ScreenHeight / 2f) * unitsPerPixel, position.z);
            return transform.position + transform.rotation * offset;
        }
    }
}
