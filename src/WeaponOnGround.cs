using Fusion;
using UnityEngine;

/// <summary>
/// A weapon lying on the ground; the entity that picks it up takes its weapon id.
/// </summary>
public class WeaponOnGround : NetworkBehaviour
{
    [Networked] public int NetworkedWeaponPrefabId { get; set; }

    public void Pickup(PlayerRef player, EntityEquipment equipment)
    {
        if (!HasStateAuthority)
            return;

        equipment.SetWeapon(NetworkedWeaponPrefabId);
        Runner.Despawn(Object);
    }
}
