/*
 * Idle behaviour. It stands still for a random 1 to 3 seconds while facing the nearest player,
 * then switches to Patrol, or to Chase as soon as a player is within DetectionRange.
 */
using UnityEngine;

public class EnemyIdleState : EnemyStateBase
{
    private float _idleTimer;
    private float _idleDuration;

    public EnemyIdleState(Enemy enemy, Entity entity) : base(enemy, entity) { }

    public override void Enter()
    {
        // A fresh duration on each entry makes pauses vary; the float overload of Random.Range may
        // return either bound.
        _idleDuration = Random.Range(1f, 3f);
        _idleTimer = 0f;
        // Move(zero) also stops the body, which otherwise keeps the last patrol velocity.
        entity.Move(Vector2.zero);
        entity.SetMovementDirection(Vector2.zero);
    }

    public override void Update()
    {
        _idleTimer += Time.deltaTime;

        Player nearestPlayer = enemy.FindNearestPlayer();

        // Checked before the timer, so a player in range wins even on the frame the pause ends.
        if (nearestPlayer != null && Vector2.Distance(enemy.transform.position, nearestPlayer.transform.position) <= enemy.DetectionRange)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Chase);
            return;
        }

        if (_idleTimer >= _idleDuration)
        {
            enemy.StateMachine.TransitionToState(EnemyStateType.Patrol);
        }
    }

    public override void FixedUpdate()
    {
        // Facing follows the nearest player at any distance, not only within DetectionRange.
        Player nearestPlayer = enemy.FindNearestPlayer();
        if (nearestPlayer != null)
        {
            Vector2 direction = (nearestPlayer.transform.position - enemy.transform.position).normalized;
            entity.SetLookDirection(direction);
        }
    }

    public override EnemyStateType GetStateType()
    {
        return EnemyStateType.Idle;
    }
}
