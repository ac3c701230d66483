/*
 * Base for the enemy AI states. It holds the owning Enemy and its Entity, with empty Enter,
 * Update, FixedUpdate and Exit hooks that each state overrides as needed.
 */
using UnityEngine;

public abstract class EnemyStateBase
{
    protected Enemy enemy;
    protected Entity entity;

    public abstract EnemyStateType GetStateType();

    public EnemyStateBase(Enemy enemy, Entity entity)
    {
        this.enemy = enemy;
        this.entity = entity;
    }

    public virtual void Enter() { }
    public virtual void Update() { }
    public virtual void FixedUpdate() { }
    public virtual void Exit() { }
}
