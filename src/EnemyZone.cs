/*
 * Defines an enemy's patrol and leash areas with two optional polygon colliders. A missing
 * collider means no limit, so its containment test always passes. It also samples random patrol
 * points and computes a patrol-zone centre used as a fallback.
 */
using UnityEngine;

public class EnemyZone : MonoBehaviour
{
    [SerializeField] private PolygonCollider2D patrolZone;
    [SerializeField] private PolygonCollider2D leashZone;
    
    private const int MaxAttempts = 12;

    public bool IsInPatrolZone(Vector2 position)
    {
        // OverlapPoint tests against the collider's world-space shape.
        return patrolZone == null || patrolZone.OverlapPoint(position);
    }
    
    public bool IsInLeashZone(Vector2 position)
    {
        return leashZone == null || leashZone.OverlapPoint(position);
    }

    public Vector2 GetRandomPatrolPoint()
    {
        if (patrolZone == null)
        {
            return transform.position;
        }

        Bounds bounds = patrolZone.bounds;

        // Rejection sampling: random points in the bounding box are kept only if inside the
        // polygon. After 12 misses, as can happen with a thin diagonal shape, the vertex average
        // is returned instead.
        for (int i = 0; i < MaxAttempts; i++)
        {
            Vector2 randomPoint = new Vector2(
                Random.Range(bounds.min.x, bounds.max.x),
                Random.Range(bounds.min.y, bounds.max.y)
            );

            if (patrolZone.OverlapPoint(randomPoint))
            {
                return randomPoint;
            }
        }

        return GetPolygonCenter(patrolZone);
    }

    public Vector2 GetPatrolZoneCenter()
    {
        return patrolZone != null ? GetPolygonCenter(patrolZone) : (Vector2)transform.position;
    }

    /// <summary>
    /// Averages the vertices in world space rather than computing the area centroid; corners (0,0),
    /// (2,0), (2,2), (0,2) give (1,1).
    /// </summary>
    private static Vector2 GetPolygonCenter(PolygonCollider2D poly)
    {
        Vector2 sum = Vector2.zero;
        Vector2[] pts = poly.points;
        for (int i = 0; i < pts.Length; i++)
        {
            sum += (Vector2)poly.transform.TransformPoint(pts[i]);
        }
        return sum / pts.Length;
    }
}
