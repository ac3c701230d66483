using Fusion;
using UnityEngine;

/// <summary>
/// One tick of local input: the buttons, the move direction and the world point being looked at.
/// </summary>
public struct NetInput : INetworkInput
{
    public NetworkButtons Buttons;
    public Vector2 MoveDirection;
    public Vector2 LookDirection;
}
