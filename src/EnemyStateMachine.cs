/*
 * Owns one instance of each enemy state, keyed by EnemyStateType, and forwards frame and tick
 * updates to the current one. States are created once and reused, so each Enter must reset what
 * the state needs. Every change runs the old state's Exit before the new state's Enter, and the
 * machine starts in Idle.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyStateMachine
{
    private Enemy _enemy;
    private Entity _entity;
    private Dictionary<EnemyStateType, EnemyStateBase> _states;
    private EnemyStateBase _currentState;

    public EnemyStateBase CurrentState => _currentState;

    public EnemyStateMachine(Enemy enemy, Entity entity)
    {
        _enemy = enemy;
        _entity = entity;
        _states = new Dictionary<EnemyStateType, EnemyStateBase>();
        InitializeStates();
    }

    private void InitializeStates()
    {
        _states[EnemyStateType.Idle] = new EnemyIdleState(_enemy, _entity);
        _states[EnemyStateType.Patrol] = new EnemyPatrolState(_enemy, _entity);
        _states[EnemyStateType.Chase] = new EnemyChaseState(_enemy, _entity);
        _states[EnemyStateType.Attack] = new EnemyAttackState(_enemy, _entity);
        _states[EnemyStateType.Flee] = new EnemyFleeState(_enemy, _entity);

        // The constructor enters Idle immediately, so the first Update already has a running
        // state.
        _currentState = _states[EnemyStateType.Idle];
        _currentState.Enter();
    }

    public void Update()
    {
        if (_currentState != null)
        {
            _currentState.Update();
        }
    }

    public void FixedUpdate()
    {
        if (_currentState != null)
        {
            _currentState.FixedUpdate();
        }
    }

    public void TransitionToState(EnemyStateType newStateType)
    {
        // Requesting the current state does nothing: neither Exit nor Enter runs, so setup such as
        // Flee's saved regeneration is not repeated.
        if (_currentState != null && _currentState.GetStateType() == newStateType)
        {
            return;
        }

        if (_currentState != null)
        {
            // Exit runs before the next Enter, so cleanup such as clearing sprint happens before
            // the new state sets its own flags.
            _currentState.Exit();
        }

        // A state type that was never registered here throws KeyNotFoundException.
        _currentState = _states[newStateType];
        _currentState.Enter();
    }

    public EnemyStateType GetCurrentStateType()
    {
        // Reports Idle when no state is set.
        return _currentState?.GetStateType() ?? EnemyStateType.Idle;
    }
}
