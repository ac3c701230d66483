/*
 * Holds an entity's starting data as a ScriptableObject made of four blittable network structs:
 * state flags and directions, numeric stats, constants and equipment. Each struct fixes its byte
 * layout explicitly and declares a weaved size in 4-byte words that matches that layout. The other
 * entity components copy these structs, change fields and assign them back.
 */
using Fusion;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Entity data split into smaller network structs
/// </summary>
[CreateAssetMenu(fileName = "EntityData", menuName = "Scriptable Objects/EntityData")]
public class EntityData : ScriptableObject
{
    /// <summary>
    /// These four fields are the authored defaults for each networked struct.
    /// </summary>
    public NetworkState State;
    public NetworkStats Stats;
    public NetworkConstants Constants;
    public NetworkEquipment Equipment;

    /// <summary>
    /// Each bool gets its own 4-byte slot and each Vector2 takes 8 bytes, ending with
    /// colliderDisabled at offset 68. That makes 72 bytes, equal to the 18 weaved words (18 × 4).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    [NetworkStructWeaved(18)]
    public struct NetworkState : INetworkStruct
    {
        [FieldOffset(0)]
        public bool isMoving;
        [FieldOffset(4)]
        public bool isSprintHeld;
        [FieldOffset(8)]
        public bool isSprintEnabled;
        [FieldOffset(12)]
        public bool isDashing;
        [FieldOffset(16)]
        public bool isAttacking;
        [FieldOffset(20)]
        public bool isDying;
        [FieldOffset(24)]
        public bool isKnockedBack;
        
        [FieldOffset(28)]  // 8 bytes
        public Vector2 movementDirection;
        [FieldOffset(36)]  // 8 bytes
        public Vector2 lookDirection;
        
        /// <summary>
        /// Tick-based end markers let dash and knockback end on an exact simulation tick rather
        /// than on elapsed float time.
        /// </summary>
        [FieldOffset(44)]  // 4 bytes
        public int dashEndTick;

        [FieldOffset(48)]  // 8 bytes
        public Vector2 dashDirection;

        [FieldOffset(56)]  // 4 bytes
        public int knockbackEndTick;
        
        [FieldOffset(60)]  // 8 bytes
        public Vector2 knockbackVelocity;

        [FieldOffset(68)]
        public bool colliderDisabled;
    }

    /// <summary>
    /// Thirteen 4-byte floats give 52 bytes, matching the 13 weaved words. Adding a field means
    /// updating the Size, the offset and the word count together.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 52)]
    [NetworkStructWeaved(13)]
    public struct NetworkStats : INetworkStruct
    {
        [FieldOffset(0)]
        public float movementSpeed;
        [FieldOffset(4)]
        public float sprintMultiplier;
        [FieldOffset(8)]
        public float dashSpeed;
        [FieldOffset(12)]
        public float dashDuration;
        [FieldOffset(16)]
        public float healthMax;
        [FieldOffset(20)]
        public float healthCurrent;
        [FieldOffset(24)]
        public float healthRegeneration;
        [FieldOffset(28)]
        public float staminaMax;
        [FieldOffset(32)]
        public float staminaCurrent;
        [FieldOffset(36)]
        public float staminaRegeneration;
        [FieldOffset(40)]
        public float staminaAttackConsumption;
        [FieldOffset(44)]
        public float staminaSprintConsumption;
        [FieldOffset(48)]
        public float staminaDashConsumption;
    }

    /// <summary>
    /// Two 4-byte floats give 8 bytes, matching the 2 weaved words.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    [NetworkStructWeaved(2)]
    public struct NetworkConstants : INetworkStruct
    {
        /// <summary>
        /// deathTime is in seconds and is read both for the networked death timer and for the
        /// respawn wait.
        /// </summary>
        [FieldOffset(0)]
        public float deathTime;
        [FieldOffset(4)]
        public float pickupRange;
    }

    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    [NetworkStructWeaved(1)]
    public struct NetworkEquipment : INetworkStruct
    {
        /// <summary>
        /// weaponID is the key looked up in the prefab library when the weapon model is rebuilt.
        /// </summary>
        [FieldOffset(0)]
        public int weaponID;
    }
}
