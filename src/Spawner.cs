/*
 * Creates and replaces game objects through a singleton reached via Instance. Damage popups are
 * plain local instances, while respawns and ground weapons go through the Fusion runner on the
 * state-authority peer only. A respawn swaps a player's old object for a new one and re-registers
 * it with NetPlayers.
 */
using Fusion;
using UnityEngine;

public class Spawner : NetworkBehaviour
{
    public static Spawner Instance { get; private set; }

    private void Awake()
    {
        // A second copy destroys its own GameObject, so Instance keeps pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }

    public void DamagePopup(Vector2 position, float damage, bool isCritical)
    {
        // Not networked, so the popup appears only on the peer that calls this.
        GameObject popupObject = Instantiate(PrefabLibrary.Instance.Data.DamagePopupPrefab, (Vector3)position, Quaternion.identity);
        if (popupObject.TryGetComponent<DamagePopup>(out DamagePopup damagePopup))
        {
            damagePopup.Initialize(damage, isCritical);
        }
    }

    public void RespawnEntity(Entity entity)
    {
        if (!HasStateAuthority) return;

        NetworkPrefabRef prefab = entity.PrefabRef;
        // Everything needed is read before Despawn, after which the old object can't be relied on.
        NetworkObject oldNob = entity.Object;
        Vector3 spawnPosition = (Vector3)entity.SpawnPosition;
        PlayerRef inputAuthority = oldNob.InputAuthority;

        Player player = entity.GetComponent<Player>();
        bool isPlayer = player != null;
        bool preserveAuth = isPlayer && player.IsAuthenticated;
        string username = isPlayer ? player.Username : null;

        Transform parentTransform = entity.transform.parent;
        Runner.Despawn(oldNob);

        // Parenting happens in the pre-spawn callback, before the spawn completes.
        NetworkObject newObj = Runner.Spawn(prefab, spawnPosition, Quaternion.identity, inputAuthority, (runner, obj) =>
        {
            if (parentTransform != null)
            {
                obj.transform.SetParent(parentTransform);
            }
        });

        if (isPlayer && NetPlayers.Instance != null)
        {
            Player newPlayer = newObj.GetComponent<Player>();

            // The new Player starts fresh, so the saved login state and username are copied over.
            newPlayer.SetIsAuthenticated(preserveAuth);
            newPlayer.Username = username;

            NetPlayers.Instance.UpdatePlayerEntity(inputAuthority, newPlayer);
        }
    }

    public void SpawnWeaponOnGround(int weaponID, Vector2 position)
    {
        if (!HasStateAuthority) return;

        Runner.Spawn(PrefabLibrary.Instance.Data.WeaponOnGroundPrefab, (Vector3)position, Quaternion.identity, null, (runner, obj) =>
        {
            WeaponOnGround weapon = obj.GetComponent<WeaponOnGround>();
            // The weapon ID is set before spawning finishes.
            weapon.NetworkedWeaponPrefabId = weaponID;
        });
    }
}
