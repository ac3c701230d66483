/*
 * Chase behaviour. It sprints toward the nearest living player, re-picked every frame, and gives
 * up to Idle when none remain or the target is beyond 1.5×DetectionRange. It hands over to Attack
 * once the target is within AttackRange.
 */
using UnityEngine;

public class EnemyChaseState : EnemyStateBase
{
    private Player _targetPlayer;

    public EnemyChaseState(Enemy enemy, Entity entity) : base(enemy, entity) { }

    public override void Enter()
    {
        _targetPlayer = enemy.FindNearestPlayer();
        entity.SetSprintHeld(true);
        entity.SetSprintEnabled(true);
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

        // With DetectionRange 10, Idle and Patrol start a chase at 10, but Chase holds on until
        // 15.
        if (distance > enemy.DetectionRange * 1.5f)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Idle);
            return;
        }

        if (distance <= enemy.AttackRange)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Attack);
            return;
        }
    }

    public override void FixedUpdate()
    {
        // Steers toward the target cached by the latest Update, or the one picked in Enter before
        // any Update has run.
        if (_targetPlayer == null)
        {
            return;
        }

        Vector2 direction = (_targetPlayer.transform.position - enemy.transform.position).normalized;

        entity.SetMovementDirection(direction);
        entity.SetLookDirection(direction);
        entity.Move(direction);
    }

    public override void Exit()
    {
        // Clears the sprint flags set in Enter so they do not carry into the next state.
        entity.SetSprintHeld(false);
        entity.SetSprintEnabled(false);
        entity.SetMovementDirection(Vector2.zero);
    }

    public override EnemyStateType GetStateType()
    {
        return EnemyStateType.Chase;
    }
}
