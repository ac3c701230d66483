public enum EnemyStateType
{
    Idle,
    Patrol,
    Chase,
    Attack,
    Flee
}
