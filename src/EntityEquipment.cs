/*
 * Tracks the entity's networked weapon ID, rebuilds the weapon model under the mount point when
 * that ID changes, and finds and picks up weapons lying nearby. SetWeapon only writes the ID into
 * networked equipment. UpdateWeapon, called repeatedly, notices the new ID and instantiates the
 * matching prefab. On the state authority it also replaces the entity's stats with the weapon's
 * own, keeping the health and stamina fractions. Pickup searches locally and then goes through an
 * RPC, and ExecuteWeaponPickup acts only on the state authority.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Manages equipment, weapons, and item pickup
/// </summary>
public class EntityEquipment : MonoBehaviour
{
    private Entity _entity;
    private Transform _weaponMountPoint;
    private Weapon _currentWeapon;
    public Weapon CurrentWeapon => _currentWeapon;

    /// <summary>
    /// Starting at -1 makes the first UpdateWeapon after Initialize rebuild the weapon for whatever
    /// ID is current.
    /// </summary>
    private int _lastWeaponID = -1;

    public void Initialize(Entity entity, Transform weaponMountPoint)
    {
        _entity = entity;
        _weaponMountPoint = weaponMountPoint;
        _lastWeaponID = -1; // Reset cache
    }

    public void SetWeapon(int weaponID)
    {
        if (_entity == null) return;

        var equipment = _entity.NetworkedEquipment;
        equipment.weaponID = weaponID;
        _entity.NetworkedEquipment = equipment;
    }

    public void UpdateWeapon()
    {
        if (_entity == null || _weaponMountPoint == null) return;

        int currentWeaponID = _entity.NetworkedEquipment.weaponID;

        // Early exit if weapon hasn't changed
        if (_lastWeaponID == currentWeaponID) return;

        // The ID is recorded before the prefab lookup and checks, so an ID with no usable prefab
        // is not retried until the ID changes.
        _lastWeaponID = currentWeaponID;

        // Get weapon prefab
        var weaponDatabase = PrefabLibrary.Instance;
        var newWeaponPrefab = weaponDatabase?.GetWeaponPrefabById(currentWeaponID);

        if (newWeaponPrefab == null) return;

        // Validate weapon component
        var weaponComponent = newWeaponPrefab.GetComponent<Weapon>();
        if (weaponComponent == null || weaponComponent.WeaponData == null) return;

        // Clear existing weapon
        ClearWeaponMount();

        // Instantiate new weapon
        var weaponInstance = Instantiate(newWeaponPrefab, _weaponMountPoint);
        weaponInstance.transform.localPosition = Vector3.zero;
        weaponInstance.transform.localRotation = Quaternion.identity;

        _currentWeapon = weaponInstance.GetComponent<Weapon>();

        // Update stats if authority
        if (_entity.HasStateAuthority)
        {
            // Only the authority rewrites networked stats; other peers just show the model.
            UpdateStatsForWeapon();
        }
    }

    private void ClearWeaponMount()
    {
        foreach (Transform child in _weaponMountPoint)
        {
            Destroy(child.gameObject);
        }
    }

    private void UpdateStatsForWeapon()
    {
        if (_currentWeapon == null || _currentWeapon.WeaponData == null) return;

        var stats = _entity.NetworkedStats;
        var weaponStats = _currentWeapon.WeaponData.entityStats;

        // Preserve current health/stamina percentage
        float healthPercentage = stats.healthMax > 0 ? (stats.healthCurrent / stats.healthMax) : 1f;
        // A zero max counts as full, so the new weapon starts at 100% rather than dividing by
        // zero. For example, 50/100 health, on changing to a weapon with healthMax 200, becomes
        // 100.
        float staminaPercentage = stats.staminaMax > 0 ? (stats.staminaCurrent / stats.staminaMax) : 1f;

        // Apply weapon stats
        weaponStats.healthCurrent = weaponStats.healthMax * healthPercentage;
        weaponStats.staminaCurrent = weaponStats.staminaMax * staminaPercentage;

        // The whole stats struct is replaced by the weapon's entityStats, so speed, dash and
        // regeneration values all come from the weapon as well.
        _entity.NetworkedStats = weaponStats;
    }

    public void WeaponPickup()
    {
        var closestWeapon = FindClosestWeapon();
        if (closestWeapon == null) return;

        _entity.RPC_WeaponPickup(closestWeapon);
    }

    private WeaponOnGround FindClosestWeapon()
    {
        float pickupRange = _entity.NetworkedConstants.pickupRange;
        Vector2 entityPosition = _entity.transform.position;

        // Find all weapons in range
        var hits = Physics2D.OverlapCircleAll(entityPosition, pickupRange);

        WeaponOnGround closestWeapon = null;
        float closestDistance = float.MaxValue;

        foreach (var hit in hits)
        {
            if (hit == null) continue;

            // GetComponentInParent lets a hit on any child collider count for its weapon; a weapon
            // hit through several colliders is simply checked again.
            var weapon = hit.GetComponentInParent<WeaponOnGround>();
            if (weapon == null) continue;

            // Squared distance is enough for comparing and avoids a square root.
            float distance = ((Vector2)weapon.transform.position - entityPosition).sqrMagnitude;
            
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestWeapon = weapon;
            }
        }

        return closestWeapon;
    }

    public void ExecuteWeaponPickup(WeaponOnGround weapon)
    {
        if (!_entity.HasStateAuthority) return;
        
        // The pickup is credited to the object's input authority.
        weapon.Pickup(_entity.Object.InputAuthority, this);
    }
}
