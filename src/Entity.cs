/*
 * A networked character that splits movement, combat, equipment, stats and animation into helper
 * components it adds at runtime. Awake clones the assigned EntityData and creates the helpers, and
 * Spawned copies that data into networked properties and selects weapon 0. Each tick advances dash
 * and knockback on every peer, while the state authority also drains sprint stamina and
 * regenerates stats. Attacks and damage go as RPCs to the state authority, which validates or
 * applies them and broadcasts results to all peers.
 */
using UnityEngine;
using Fusion;
using System;
using UnityEngine.Events;

public class Entity : NetworkBehaviour
{
    [Networked] public EntityData.NetworkState NetworkedState { get; set; }
    [Networked] public EntityData.NetworkStats NetworkedStats { get; set; }
    [Networked] public EntityData.NetworkConstants NetworkedConstants { get; set; }
    [Networked] public EntityData.NetworkEquipment NetworkedEquipment { get; set; }
    [Networked] public TickTimer DeathTimer { get; set; }

    [Header("Entity References")]
    public EntityData EntityData;
    public Transform WeaponMountPoint;
    public Transform BackFootMountPoint;
    public Transform FrontFootMountPoint;
    public GameObject BodyCollider;
    public NetworkPrefabRef PrefabRef;

    [Header("Entity Settings")]
    public Vector2 SpawnPosition;
    public bool DropWeaponOnDeath;
    public float DropWeaponChance = 0.25f;

    private Animator _animator;
    private Rigidbody2D _rigidbody2D;

    // Component references
    private EntityMovement _movement;
    private EntityCombat _combat;
    private EntityEquipment _equipment;
    private EntityStats _stats;
    private EntityAnimator _entityAnimator;

    void Awake()
    {
        // Create runtime instance of EntityData to avoid shared references
        if (EntityData != null)
        {
            // Each entity works on its own copy of the assigned asset, so runtime changes never
            // reach other entities that use the same asset.
            EntityData = Instantiate(EntityData);
        }

        _animator = GetComponent<Animator>();
        _rigidbody2D = GetComponent<Rigidbody2D>();

        // Initialize components
        InitializeComponents();
    }

    /// <summary>
    /// The helpers are created in Awake, so they exist before Spawned calls SetWeapon on _equipment
    /// and before the first tick or render uses them.
    /// </summary>
    private void InitializeComponents()
    {
        // Add component scripts dynamically
        _movement = gameObject.AddComponent<EntityMovement>();
        _movement.Initialize(this, _rigidbody2D);

        _combat = gameObject.AddComponent<EntityCombat>();
        _combat.Initialize(this, _animator, _rigidbody2D);

        _equipment = gameObject.AddComponent<EntityEquipment>();
        _equipment.Initialize(this, WeaponMountPoint);

        _stats = gameObject.AddComponent<EntityStats>();
        _stats.Initialize(this);

        _entityAnimator = gameObject.AddComponent<EntityAnimator>();
        _entityAnimator.Initialize(this, _animator, BackFootMountPoint, FrontFootMountPoint);
    }

    public override void Spawned()
    {
        // Networked properties can be written only once the object is spawned, which is why the
        // EntityData values are copied here rather than in Awake.
        base.Spawned();

        // Initialize networked properties
        NetworkedStats = EntityData.Stats;
        NetworkedConstants = EntityData.Constants;
        NetworkedEquipment = EntityData.Equipment;

        // Initialize first weapon
        _equipment.SetWeapon(0);
    }

    public override void FixedUpdateNetwork()
    {
        // Dash and knockback advance on every peer each tick; stamina use and regeneration run
        // only on the state authority and stop once isDying is set.
        _movement.UpdateDash();
        _combat.UpdateKnockback();
        
        // Handle sprint stamina consumption and stat regeneration only when alive
        if (HasStateAuthority && !NetworkedState.isDying)
        {
            _stats.ConsumeSprintStamina(Runner.DeltaTime);
            _stats.RegenerateStats(Runner.DeltaTime);
        }
        
        base.FixedUpdateNetwork();
    }

    public override void Render() 
    {
        base.Render();
        
        // Runs per rendered frame, so weapon visuals, animator parameters and the collider follow
        // the latest networked values.
        _equipment.UpdateWeapon();

        _entityAnimator.UpdateAnimatorParameters();

        // Toggle body collider based on colliderDisabled state
        if (BodyCollider != null)
        {
            BodyCollider.SetActive(!NetworkedState.colliderDisabled);
        }
    }

    // Networked state setters
    public void SetMoving(bool value)
    {
        // Each setter copies the networked state, changes one field and writes the whole value
        // back, because changing a field on the property's returned copy would not update the
        // networked value.
        var state = NetworkedState;
        state.isMoving = value;
        NetworkedState = state;
    }

    public void SetSprintHeld(bool value)
    {
        var state = NetworkedState;
        state.isSprintHeld = value;
        NetworkedState = state;
    }

    public void SetSprintEnabled(bool value)
    {
        var state = NetworkedState;
        state.isSprintEnabled = value;
        NetworkedState = state;
    }

    public void SetDashing(bool value)
    {
        var state = NetworkedState;
        state.isDashing = value;
        NetworkedState = state;
    }

    public void SetAttacking(bool value)
    {
        var state = NetworkedState;
        state.isAttacking = value;
        NetworkedState = state;
    }

    public void SetDying(bool value)
    {
        var state = NetworkedState;
        state.isDying = value;
        NetworkedState = state;
    }

    public void SetMovementDirection(Vector2 direction)
    {
        var state = NetworkedState;
        state.movementDirection = direction;
        NetworkedState = state;
    }

    public void SetLookDirection(Vector2 direction)
    {
        var state = NetworkedState;
        state.lookDirection = direction;
        NetworkedState = state;
    }

    public void SetHealthCurrent(float value)
    {
        _stats.SetHealthCurrent(value);
    }

    public void SetKnockedBack(bool value)
    {
        var state = NetworkedState;
        state.isKnockedBack = value;
        NetworkedState = state;
    }

    // Action methods
    public void Move(Vector2 direction)
    {
        _movement.Move(direction);
    }

    public void DashToMoveDirection()
    {
        // CanDash is checked before spending stamina, so a blocked dash costs nothing, and if
        // ConsumeStamina returns false no dash happens.
        if (!CanDash())
            return;
        if (!_stats.ConsumeStamina(NetworkedStats.staminaDashConsumption))
            return;

        _movement.DashToMoveDirection();
    }

    public void DashToLookDirection()
    {
        if (!CanDash())
            return;
        if (!_stats.ConsumeStamina(NetworkedStats.staminaDashConsumption))
            return;

        _movement.DashToLookDirection();
    }
    
    private bool CanDash()
    {
        // A dash is refused while one is already running or while the entity is being knocked
        // back.
        return !NetworkedState.isDashing && !NetworkedState.isKnockedBack;
    }

    public void Attack()
    {
        // The attack always goes through the state authority, which checks CanAttack and spends
        // staminaAttackConsumption, and sends RPC_OnAttack to every peer only if both pass.
        RPC_Attack();
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_Attack()
    {
        if (!_combat.CanAttack())
            return;
        if (!_stats.ConsumeStamina(NetworkedStats.staminaAttackConsumption))
            return;
        RPC_OnAttack();
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_OnAttack()
    {
        // Each peer marks the entity as attacking and runs the attack coroutine locally with the
        // weapon it currently has equipped.
        SetAttacking(true);

        StartCoroutine(_combat.AttackCoroutine(_equipment.CurrentWeapon));
    }

    public void TakeDamage(float damage, bool isCritical)
    {
        RPC_TakeDamage(damage, isCritical);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_TakeDamage(float damage, bool isCritical)
    {
        // Damage sent from any peer is applied on the state authority, and an Enemy component on
        // the same object is notified only after EntityCombat has handled the hit.
        _combat.TakeDamage(damage, isCritical);

        Enemy enemy = GetComponent<Enemy>();
        if (enemy != null)
        {
            enemy.OnTakeDamage();
        }
    }

    /// <summary>
    /// Only the state authority can send this RPC and RPC_OnDeath; both run on all peers and
    /// forward to EntityCombat.
    /// </summary>
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_OnDamageReceived(float damage, bool isCritical)
    {
        _combat.OnDamageReceived(damage, isCritical);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_OnDeath()
    {
        _combat.OnDeath();
    }

    public void Knockback(Vector2 force)
    {
        _combat.Knockback(force);
    }

    public void WeaponPickup()
    {
        _equipment.WeaponPickup();
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_WeaponPickup(WeaponOnGround closestWeapon)
    {
        _equipment.ExecuteWeaponPickup(closestWeapon);
    }
}
