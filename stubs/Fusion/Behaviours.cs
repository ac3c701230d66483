// Stand-in for Photon Fusion's behaviours and network objects. This peer holds state authority
// over every network object; input authority belongs to the player an object was spawned for.
using UnityEngine;

namespace Fusion
{
    public class SimulationBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner { get; internal set; }

        public virtual void FixedUpdateNetwork() { }
        public virtual void Render() { }
    }

    public class NetworkBehaviour : SimulationBehaviour
    {
        public NetworkObject Object { get; internal set; }
        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }

        /// <summary>The local player's input, only for the object it has input authority over.</summary>
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            input = default;
            return HasInputAuthority && Runner.TryGetLocalInput(out input);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public NetworkRunner Runner { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; }
        public bool IsValid { get; internal set; }
        public bool HasStateAuthority => IsValid;
        public bool HasInputAuthority => IsValid && InputAuthority != PlayerRef.None && InputAuthority == Runner.LocalPlayer;
        internal bool IsSimulated { get; set; }
    }
}
