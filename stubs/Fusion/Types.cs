// Stand-in for Photon Fusion's value types, attributes and interfaces. [Networked] properties stay
// plain properties and [Rpc] methods run where they are called, except that the weaver (Weaver/, run
// on Game's assembly as it builds) makes one whose targets are exactly RpcTargets.InputAuthority
// return at once on a peer without input authority over its object, and fills an RpcInfo parameter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fusion
{
    public enum GameMode { Single, Shared, Server, Host, Client, AutoHostOrClient }
    public enum ShutdownReason { Ok, Error, GameNotFound, InvalidAuthentication }

    [Flags] public enum RpcSources { StateAuthority = 1, InputAuthority = 2, All = 7 }
    [Flags] public enum RpcTargets { StateAuthority = 1, InputAuthority = 2, All = 7 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute { public RpcAttribute(RpcSources sources, RpcTargets targets) { } }

    [AttributeUsage(AttributeTargets.Property)] public sealed class NetworkedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public sealed class CapacityAttribute : Attribute { public CapacityAttribute(int length) => Length = length; public int Length { get; } }
    [AttributeUsage(AttributeTargets.Struct)] public sealed class NetworkStructWeavedAttribute : Attribute { public NetworkStructWeavedAttribute(int wordCount) { } }

    public interface INetworkStruct { }
    public interface INetworkInput { }
    public interface IPlayerJoined { void PlayerJoined(PlayerRef player); }
    public interface IPlayerLeft { void PlayerLeft(PlayerRef player); }
    public interface IBeforeUpdate { void BeforeUpdate(); }

    /// <summary>Who sent an RPC; the weaver fills it in, and every RPC here is sent by the local player.</summary>
    public struct RpcInfo
    {
        public PlayerRef Source { get; private set; }

        public static RpcInfo FromLocal(NetworkRunner runner) => new() { Source = runner.LocalPlayer };
    }
    public struct SimulationMessagePtr { }
    public class SessionInfo { }
    public class HostMigrationToken { }

    public readonly struct PlayerRef : IEquatable<PlayerRef>
    {
        private readonly int _id;
        private PlayerRef(int id) => _id = id;

        public static PlayerRef None => default;
        public static PlayerRef FromIndex(int id) => new(id);
        public int PlayerId => _id;

        public bool Equals(PlayerRef other) => _id == other._id;
        public override bool Equals(object obj) => obj is PlayerRef other && Equals(other);
        public override int GetHashCode() => _id;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a._id == b._id;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a._id != b._id;
    }

    public readonly struct SceneRef
    {
        private readonly int _index;
        private SceneRef(int index) => _index = index + 1;

        public static SceneRef FromIndex(int index) => new(index);
        public bool IsValid => _index > 0;
        public int AsIndex => _index - 1;
    }

    /// <summary>Stand-in for the prefab table of the network project config: a prefab's id.</summary>
    [Serializable]
    public struct NetworkPrefabRef
    {
        private static readonly List<GameObject> _table = new();
        [SerializeField] private int _id;

        public static NetworkPrefabRef Register(GameObject prefab)
        {
            _table.Add(prefab);
            return new NetworkPrefabRef { _id = _table.Count };
        }

        internal GameObject Prefab => _id > 0 ? _table[_id - 1] : null;
    }

    public readonly struct Tick
    {
        private readonly int _raw;
        internal Tick(int raw) => _raw = raw;
        public static implicit operator int(Tick tick) => tick._raw;
    }

    public struct TickTimer
    {
        private int _target;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds) =>
            new() { _target = runner.Tick + Mathf.RoundToInt(delayInSeconds / runner.DeltaTime) };

        /// <summary>Null when the timer is unset or expired.</summary>
        public float? RemainingTime(NetworkRunner runner) =>
            _target == 0 || runner.Tick >= _target ? null : (_target - runner.Tick) * runner.DeltaTime;
    }

    [Serializable]
    public struct NetworkBool
    {
        [SerializeField] private int _value;

        public static implicit operator bool(NetworkBool value) => value._value != 0;
        public static implicit operator NetworkBool(bool value) => new() { _value = value ? 1 : 0 };
    }

    public struct NetworkButtons
    {
        private int _bits;

        public void Set<T>(T button, bool state) where T : struct, Enum
        {
            int bit = 1 << Convert.ToInt32(button);
            _bits = state ? _bits | bit : _bits & ~bit;
        }

        public bool IsSet<T>(T button) where T : struct, Enum => (_bits & (1 << Convert.ToInt32(button))) != 0;
    }

    public sealed class NetworkInput
    {
        private object _input;

        public void Set<T>(T input) where T : struct, INetworkInput => _input = input;

        internal bool TryGet<T>(out T input) where T : struct, INetworkInput
        {
            input = _input is T value ? value : default;
            return _input is T;
        }
    }

    /// <summary>A networked dictionary declared "=> default": the weaver's storage is one per
    /// type for the running runner, emptied when it shuts down, and holds at most the [Capacity]
    /// of the property that declares it.</summary>
    public struct NetworkDictionary<TKey, TValue>
    {
        private static readonly Dictionary<TKey, TValue> _store = NetworkRunner.TrackCollection(new Dictionary<TKey, TValue>());
        private static readonly int _capacity = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == "Fusion"))
            .SelectMany(assembly => assembly.GetTypes())
            .SelectMany(type => type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(property => property.PropertyType == typeof(NetworkDictionary<TKey, TValue>))
            .Select(property => property.GetCustomAttribute<CapacityAttribute>()?.Length)
            .FirstOrDefault() ?? int.MaxValue;

        public int Count => _store.Count;
        public bool Add(TKey key, TValue value)
        {
            if (_store.Count >= _capacity) return false;
            _store.Add(key, value);
            return true;
        }
        public bool Remove(TKey key) => _store.Remove(key);
        public bool ContainsKey(TKey key) => _store.ContainsKey(key);
        public bool TryGet(TKey key, out TValue value) => _store.TryGetValue(key, out value);
        public void Set(TKey key, TValue value) => _store[key] = value;
    }

    public static class NetworkRunnerCallbackArgs
    {
        public sealed class ConnectRequest
        {
            internal bool Accepted { get; private set; }
            public void Accept() => Accepted = true;
        }
    }

    public interface INetworkRunnerCallbacks
    {
        void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player);
        void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player);
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
        void OnDisconnectedFromServer(NetworkRunner runner, Sockets.NetDisconnectReason reason);
        void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token);
        void OnConnectFailed(NetworkRunner runner, Sockets.NetAddress remoteAddress, Sockets.NetConnectFailedReason reason);
        void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message);
        void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, Sockets.ReliableKey key, ArraySegment<byte> data);
        void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, Sockets.ReliableKey key, float progress);
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input);
        void OnConnectedToServer(NetworkRunner runner);
        void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList);
        void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data);
        void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken);
        void OnSceneLoadDone(NetworkRunner runner);
        void OnSceneLoadStart(NetworkRunner runner);
    }
}

namespace Fusion.Sockets
{
    public enum NetDisconnectReason { Unknown }
    public enum NetConnectFailedReason { Timeout }
    public struct NetAddress { }
    public struct ReliableKey { }
}

namespace Fusion.Photon.Realtime
{
    [Serializable]
    public class FusionAppSettings
    {
        public string AppIdFusion;
    }

    public class PhotonAppSettings : ScriptableObject
    {
        private static PhotonAppSettings _global;

        public FusionAppSettings AppSettings = new();

        public static PhotonAppSettings Global => _global ??= CreateInstance<PhotonAppSettings>();
    }
}
