using UnityEngine;

/// <summary>
/// A weapon's stats: the entity stats its holder gets, and what one attack does.
/// </summary>
[CreateAssetMenu(fileName = "WeaponData", menuName = "Scriptable Objects/WeaponData")]
public class WeaponData : ScriptableObject
{
    public EntityData.NetworkStats entityStats;
    public float damage;
    public float criticalChance;
    public float range;
    public float knockbackForce;
    public float attackDuration;
}
