/// <summary>
/// Bits of NetworkButtons that NetInputManager sets and Player reads.
/// </summary>
public enum InputButton
{
    Sprint,
    SprintToggle,
    DashToMoveDirection,
    DashToLookDirection,
    Attack,
    WeaponPickup
}
