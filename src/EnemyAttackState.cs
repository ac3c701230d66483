/*
 * Attack behaviour. Each frame it re-picks the nearest living player, drops to Idle if none remain
 * or to Chase if that player is beyond 1.2×AttackRange, and otherwise faces the player and attacks
 * when no attack is already running; each tick it adjusts spacing.
 */
using UnityEngine;

public class EnemyAttackState : EnemyStateBase
{
    private Player _targetPlayer;

    public EnemyAttackState(Enemy enemy, Entity entity) : base(enemy, entity) { }

    public override void Enter()
    {
        _targetPlayer = enemy.FindNearestPlayer();
        entity.SetMovementDirection(Vector2.zero);
    }

    public override void Update()
    {
        _targetPlayer = enemy.FindNearestPlayer();

        if (_targetPlayer == null)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Idle);
            return;
        }

        float distance = Vector2.Distance(enemy.transform.position, _targetPlayer.transform.position);

        // Return to chase if player moves out of range
        if (distance > enemy.AttackRange * 1.2f)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Chase);
            return;
        }

        // Face the player
        if (!entity.NetworkedState.isAttacking)
        {
            Vector2 dirToPlayer = (_targetPlayer.transform.position - enemy.transform.position).normalized;
            entity.SetLookDirection(dirToPlayer);

            entity.Attack();
        }
    }

    public override void FixedUpdate()
    {
        if (_targetPlayer == null)
        {
            return;
        }

        Vector2 dirToPlayer = (_targetPlayer.transform.position - enemy.transform.position).normalized;
        entity.SetLookDirection(dirToPlayer);

        float distance = Vector2.Distance(enemy.transform.position, _targetPlayer.transform.position);
        
        // Move away if too close
        if (distance < enemy.AttackRange * 0.7f)
        {
            entity.Move(-dirToPlayer * 0.3f);
        }
        // Move closer if too far within attack range
        else if (distance > enemy.AttackRange * 0.9f)
        {
            entity.Move(dirToPlayer * 0.5f);
        }
    }

    public override void Exit()
    {
        entity.SetMovementDirection(Vector2.zero);
    }

    public override EnemyStateType GetStateType()
    {
        return EnemyStateType.Attack;
    }
}
