/*
 * Inspector settings for visualising an enemy: toggles for detection range, attack range, current
 * state and target line, plus colours. Awake caches the Enemy and Entity on the same object, and
 * RequireComponent guarantees the Enemy exists.
 */
using UnityEngine;

[RequireComponent(typeof(Enemy))]
public class EnemyDebugVisualizer : MonoBehaviour
{
    private Enemy _enemy;
    private Entity _entity;

    private void Awake()
    {
        _enemy = GetComponent<Enemy>();
        _entity = GetComponent<Entity>();
    }

    [Header("Debug Settings")]
    public bool ShowDetectionRange = true;
    public bool ShowAttackRange = true;
    public bool ShowCurrentState = true;
    public bool ShowTargetLine = true;

    [Header("Colors")]
    public Color DetectionRangeColor = new Color(1f, 1f, 0f, 0.3f);
    public Color AttackRangeColor = new Color(1f, 0f, 0f, 0.3f);
    public Color TargetLineColor = Color.green;
}
