/*
 * Patrol behaviour. On Enter it picks one random target, from the zone or from a 10-unit circle
 * around the enemy, and walks toward it. It goes Idle on arrival or after 3 to 6 seconds, and a
 * later return to Patrol picks a new target.
 */
using UnityEngine;

public class EnemyPatrolState : EnemyStateBase
{
    private Vector2 _patrolTarget;
    private float _patrolTimer;
    private float _patrolDuration;

    private const float PATROL_RADIUS = 10f;
    private const float ARRIVAL_THRESHOLD = 0.5f;

    public EnemyPatrolState(Enemy enemy, Entity entity) : base(enemy, entity) { }

    public override void Enter()
    {
        SetNewPatrolTarget();
        _patrolDuration = Random.Range(3f, 6f);
        _patrolTimer = 0f;
    }

    public override void Update()
    {
        _patrolTimer += Time.deltaTime;

        Player nearestPlayer = enemy.FindNearestPlayer();

        if (nearestPlayer != null && Vector2.Distance(enemy.transform.position, nearestPlayer.transform.position) <= enemy.DetectionRange)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Chase);
            return;
        }

        // The timer ends the walk even when the target is never reached within 0.5 units.
        if (Vector2.Distance(enemy.transform.position, _patrolTarget) <= ARRIVAL_THRESHOLD || _patrolTimer >= _patrolDuration)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Idle);
        }
    }

    public override void FixedUpdate()
    {
        // Direction is recomputed from the current position every tick, so any drift off the line
        // is corrected.
        Vector2 direction = (_patrolTarget - (Vector2)enemy.transform.position).normalized;
        entity.SetMovementDirection(direction);
        entity.SetLookDirection(direction);
        entity.Move(direction);
    }

    /// <summary>
    /// Only the movement direction is cleared here; Idle's Enter also calls Move with zero to stop
    /// the body.
    /// </summary>
    public override void Exit()
    {
        entity.SetMovementDirection(Vector2.zero);
    }

    private void SetNewPatrolTarget()
    {
        if (enemy.Zone != null)
        {
            _patrolTarget = enemy.Zone.GetRandomPatrolPoint();
        }
        else
        {
            // Without a zone, the target lies within 10 units of where this patrol starts, not of
            // the spawn point.
            Vector2 randomOffset = Random.insideUnitCircle * PATROL_RADIUS;
            _patrolTarget = (Vector2)enemy.transform.position + randomOffset;
        }
    }

    public override EnemyStateType GetStateType()
    {
        return EnemyStateType.Patrol;
    }
}
