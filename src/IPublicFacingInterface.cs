/// <summary>
/// Marks the network system's public-facing components (NetSystem, NetPlayers, NetInputManager).
/// </summary>
public interface IPublicFacingInterface
{
}
