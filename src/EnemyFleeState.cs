/*
 * Flee behaviour, entered when the enemy leaves its leash zone. It multiplies regeneration,
 * sprints back to the last patrol position, and after arriving waits there. It returns to Patrol
 * once health and stamina are full, or chases a player who comes within DetectionRange. The
 * original regeneration values are saved on Enter and restored on Exit.
 */
using UnityEngine;

public class EnemyFleeState : EnemyStateBase
{
    private Vector2 _fleeTarget;
    /// <summary>
    /// Saved in Enter for Exit to restore. The machine never re-enters Flee while already in it, so
    /// these are never overwritten with already boosted values.
    /// </summary>
    private float _originalHealthRegen;
    private float _originalStaminaRegen;
    private bool _hasReachedTarget = false;

    private const float ARRIVAL_THRESHOLD = 0.5f;
    private const float REGEN_MULTIPLIER = 10f;

    public EnemyFleeState(Enemy enemy, Entity entity) : base(enemy, entity) { }

    public override void Enter()
    {
        EntityData.NetworkStats stats = entity.NetworkedStats;
        _originalHealthRegen = stats.healthRegeneration;
        _originalStaminaRegen = stats.staminaRegeneration;

        // Stats are read, changed and assigned back to NetworkedStats as a whole; a
        // healthRegeneration of 2 becomes 20 until Exit.
        stats.healthRegeneration *= REGEN_MULTIPLIER;
        stats.staminaRegeneration *= REGEN_MULTIPLIER;
        entity.NetworkedStats = stats;

        _fleeTarget = enemy.GetLastPatrolPosition();
        _hasReachedTarget = false;

        entity.SetSprintHeld(true);
        entity.SetSprintEnabled(true);
        entity.SetMoving(true);
    }

    public override void Update()
    {
        // Arrival within 0.5 units is latched once. After that, steering stops and sprint stays
        // released even if the body later drifts past the threshold.
        if (Vector2.Distance(enemy.transform.position, _fleeTarget) <= ARRIVAL_THRESHOLD && !_hasReachedTarget)
        {
            _hasReachedTarget = true;
            entity.SetSprintHeld(false);
            entity.SetSprintEnabled(false);
            entity.Move(Vector2.zero);
            entity.SetMovementDirection(Vector2.zero);
        }

        Player nearestPlayer = enemy.FindNearestPlayer();

        // Players are ignored until arrival, so the enemy does not turn back while heading home.
        if (_hasReachedTarget && nearestPlayer != null && Vector2.Distance(enemy.transform.position, nearestPlayer.transform.position) <= enemy.DetectionRange)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Chase);
            return;
        }

        if (_hasReachedTarget)
        {
            EntityData.NetworkStats stats = entity.NetworkedStats;
            // Using >= means a value at or above the maximum counts as full.
            bool atFullHealth = stats.healthCurrent >= stats.healthMax;
            bool atFullStamina = stats.staminaCurrent >= stats.staminaMax;

            if (atFullHealth && atFullStamina)
            {
                enemy.StateMachine.TransitionToState(EnemyStateType.Patrol);
                return;
            }
        }
    }

    public override void FixedUpdate()
    {
        // After arrival the state no longer calls Move; Update stopped the body when the flag was
        // set.
        if (_hasReachedTarget)
        {
            return;
        }

        Vector2 direction = (_fleeTarget - (Vector2)enemy.transform.position).normalized;
        entity.SetMovementDirection(direction);
        entity.SetLookDirection(direction);
        entity.Move(direction);
    }

    public override void Exit()
    {
        EntityData.NetworkStats stats = entity.NetworkedStats;
        stats.healthRegeneration = _originalHealthRegen;
        stats.staminaRegeneration = _originalStaminaRegen;
        entity.NetworkedStats = stats;

        entity.SetSprintHeld(false);
        entity.SetSprintEnabled(false);
        entity.SetMovementDirection(Vector2.zero);
    }

    public override EnemyStateType GetStateType()
    {
        return EnemyStateType.Flee;
    }
}
