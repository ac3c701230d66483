using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A held weapon. An attack hits every other entity in reach once, then lasts attackDuration.
/// </summary>
public class Weapon : MonoBehaviour
{
    public WeaponData WeaponData;

    public IEnumerator AttackCoroutine(Vector2 lookDirection)
    {
        Entity owner = GetComponentInParent<Entity>();

        // Only the state authority decides hits; other peers just wait out the attack.
        if (owner != null && owner.HasStateAuthority)
        {
            // The reach is a circle of diameter range just in front of the owner.
            float radius = WeaponData.range / 2f;
            Vector2 center = (Vector2)owner.transform.position + lookDirection.normalized * radius;
            var hitEntities = new HashSet<Entity>();

            foreach (Collider2D hit in Physics2D.OverlapCircleAll(center, radius))
            {
                Entity target = hit.GetComponentInParent<Entity>();
                // An entity with several colliders is still hit once.
                if (target == null || target == owner || !hitEntities.Add(target))
                    continue;

                bool isCritical = Random.value < WeaponData.criticalChance;
                target.TakeDamage(isCritical ? WeaponData.damage * 2f : WeaponData.damage, isCritical);
                target.Knockback(lookDirection * WeaponData.knockbackForce);
            }
        }

        yield return new WaitForSeconds(WeaponData.attackDuration);
    }
}
