/*
 * Runs one networked enemy's AI. On the peer with state authority it builds an EnemyStateMachine,
 * runs its transition logic from Unity's per-frame Update and its movement from Fusion's
 * FixedUpdateNetwork tick, and skips both while the entity is dying. An optional EnemyZone on the
 * parent supplies leash and patrol bounds: leaving the leash forces Flee, and positions inside the
 * patrol zone are remembered as the place to flee back to. The states call back into it to find
 * the nearest living player.
 */
using Fusion;
using UnityEngine;

public class Enemy : NetworkBehaviour
{
    [Header("AI Configuration")]
    [Tooltip("Range at which the enemy can detect players")]
    public float DetectionRange = 10f;

    [Tooltip("Range at which the enemy will attack")]
    public float AttackRange = 2f;

    [Tooltip("Weapon the enemy uses to attack")]
    public int WeaponID;

    private Entity _entity;
    private EnemyStateMachine _stateMachine;
    private EnemyZone _enemyZone;
    /// <summary>
    /// Last position seen inside the patrol zone, refreshed each tick while inside; Vector2.zero
    /// means nothing has been recorded yet, which GetLastPatrolPosition relies on.
    /// </summary>
    private Vector2 _lastPatrolPosition;

    public EnemyStateMachine StateMachine => _stateMachine;
    public EnemyZone Zone => _enemyZone;

    private void Awake()
    {
        _entity = GetComponent<Entity>();
    }

    public override void Spawned()
    {
        base.Spawned();

        // The zone is looked up only on the direct parent; without one, leash checks are skipped
        // and patrol targets fall back to a circle around the enemy.
        if (transform.parent != null)
        {
            _enemyZone = transform.parent.GetComponent<EnemyZone>();
        }

        // Only the state authority gets a state machine, weapon and spawn position; other peers
        // never build one and return early from both update methods.
        if (HasStateAuthority)
        {
            _stateMachine = new EnemyStateMachine(this, _entity);
            _entity.GetComponent<EntityEquipment>().SetWeapon(WeaponID);
            _entity.SpawnPosition = transform.position;
        }
    }

    private void Update()
    {
        if (!HasStateAuthority)
        {
            return;
        }

        if (_entity.NetworkedState.isDying)
        {
            return;
        }

        _stateMachine?.Update();
    }

    public override void FixedUpdateNetwork()
    {
        base.FixedUpdateNetwork();

        if (!HasStateAuthority)
        {
            return;
        }

        if (_entity.NetworkedState.isDying)
        {
            return;
        }

        // Checked every tick; EnemyResetState does nothing while already fleeing, so staying
        // outside the leash does not restart Flee.
        if (_enemyZone != null && !_enemyZone.IsInLeashZone(transform.position))
        {
            EnemyResetState();
        }

        if (_enemyZone != null && _enemyZone.IsInPatrolZone(transform.position))
        {
            _lastPatrolPosition = transform.position;
        }

        _stateMachine?.FixedUpdate();
    }

    public Player FindNearestPlayer()
    {
        if (NetPlayers.Instance == null)
        {
            return null;
        }

        Player nearest = null;
        float nearestDistance = float.MaxValue;

        // Linear scan that skips players with no player entity or whose Entity is dying; the
        // strict comparison keeps the first one found on a tie.
        foreach (PlayerRef playerRef in Runner.ActivePlayers)
        {
            Player player = NetPlayers.Instance.GetPlayerEntity(playerRef);
            if (player == null)
            {
                continue;
            }

            Entity playerEntity = player.GetComponent<Entity>();
            if (playerEntity != null && playerEntity.NetworkedState.isDying)
            {
                continue;
            }

            float distance = Vector2.Distance(transform.position, player.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = player;
            }
        }

        return nearest;
    }

    public void OnTakeDamage()
    {
        if (!HasStateAuthority)
        {
            return;
        }
    }

    public Vector2 GetLastPatrolPosition()
    {
        // Fallback chain: remembered patrol position, else the patrol polygon's vertex average,
        // else the spawn position. A remembered position exactly at the origin counts as unset.
        if (_lastPatrolPosition != Vector2.zero)
        {
            return _lastPatrolPosition;
        }

        if (_enemyZone != null)
        {
            return _enemyZone.GetPatrolZoneCenter();
        }

        return _entity.SpawnPosition;
    }

    private void EnemyResetState()
    {
        if (!HasStateAuthority)
        {
            return;
        }

        if (_stateMachine != null && _stateMachine.GetCurrentStateType() != EnemyStateType.Flee)
        {
            _stateMachine.TransitionToState(EnemyStateType.Flee);
        }
    }
}
