/*
 * Asset holding the weapon prefab list, whose array order defines weapon ids, plus the
 * ground-weapon and damage-popup prefabs.
 */
using Fusion;
using UnityEngine;

[CreateAssetMenu(fileName = "PrefabLibraryData", menuName = "Scriptable Objects/PrefabLibraryData", order = 1)]
public class PrefabLibraryData : ScriptableObject
{
    public GameObject[] WeaponPrefabs;
    public GameObject WeaponOnGroundPrefab;
    public GameObject DamagePopupPrefab;
}
