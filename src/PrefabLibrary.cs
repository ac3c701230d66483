/*
 * Scene singleton that maps weapon prefabs to integer ids, where an id is simply the prefab's
 * index in Data.WeaponPrefabs.
 */
using Fusion;
using UnityEngine;

public class PrefabLibrary : MonoBehaviour
{
    public static PrefabLibrary Instance { get; private set; }
    
    public PrefabLibraryData Data;
    
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public GameObject GetWeaponPrefabById(int weaponId)
    {
        // Out-of-range ids log an error and return null; with three prefabs, the valid ids are 0
        // to 2.
        if (weaponId < 0 || weaponId >= Data.WeaponPrefabs.Length)
        {
            Debug.LogError($"Invalid weaponId: {weaponId}");
            return null;
        }
        return Data.WeaponPrefabs[weaponId];
    }
    
    public int GetWeaponIdByPrefab(GameObject weaponPrefab)
    {
        // Linear search that returns the first matching index, or -1 after logging when the prefab
        // is absent.
        for (int i = 0; i < Data.WeaponPrefabs.Length; i++)
        {
            if (Data.WeaponPrefabs[i] == weaponPrefab)
            {
                return i;
            }
        }
        Debug.LogError($"Weapon prefab not found in library: {weaponPrefab.name}");
        return -1;
    }
}
