// Stand-in for Photon Fusion's NetworkRunner, its scene manager, the Photon cloud (sessions that a
// dedicated server hosts are named in FUSION_SERVER_SESSIONS) and the official server: one peer in
// this process holds state authority in every mode, so the server-side code runs here. Remote
// clients join and leave through ConnectClient and DisconnectClient (the example's join and leave).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fusion.Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public INetworkSceneManager SceneManager;
        public SceneRef? Scene;
        public int? PlayerCount;
        public byte[] ConnectionToken;
    }

    public class StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
    }

    public interface INetworkSceneManager
    {
        Task LoadScene(SceneRef scene);
    }

    public class NetworkSceneManagerDefault : MonoBehaviour, INetworkSceneManager
    {
        public Task LoadScene(SceneRef scene)
        {
            var loaded = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            UnityAction<Scene, LoadSceneMode> onLoaded = null;
            onLoaded = (_, _) =>
            {
                SceneManager.sceneLoaded -= onLoaded;
                loaded.SetResult();
            };
            SceneManager.sceneLoaded += onLoaded;
            SceneManager.LoadScene(scene.AsIndex);
            return loaded.Task;
        }
    }

    public class NetworkRunner : MonoBehaviour
    {
        public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

        private static readonly List<IDictionary> _collections = new();

        private readonly List<INetworkRunnerCallbacks> _callbacks = new();
        private readonly List<SimulationBehaviour> _simulation = new();
        private readonly List<NetworkObject> _objects = new();
        private readonly Dictionary<PlayerRef, byte[]> _players = new();
        private NetworkInput _localInput;
        private int _tick;
        private int _nextPlayer = 1;
        private int _playerCount = int.MaxValue;
        private bool _shutDown;

        public bool ProvideInput { get; set; }
        public bool IsRunning { get; private set; }
        public PlayerRef LocalPlayer { get; private set; }
        public Tick Tick => new(_tick);
        public float DeltaTime => 1f / 60f;
        public IEnumerable<PlayerRef> ActivePlayers => _players.Keys.ToList();

        internal static T TrackCollection<T>(T collection) where T : IDictionary
        {
            _collections.Add(collection);
            return collection;
        }

        public async Task<StartGameResult> StartGame(StartGameArgs args)
        {
            await Task.Yield();
            var hosted = (Environment.GetEnvironmentVariable("FUSION_SERVER_SESSIONS") ?? "")
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            if (string.IsNullOrEmpty(PhotonAppSettings.Global.AppSettings.AppIdFusion))
            {
                return Refused(ShutdownReason.InvalidAuthentication, "No App Id");
            }
            bool listed = hosted.Contains(args.SessionName);
            if (args.GameMode == GameMode.Client && !listed)
            {
                return Refused(ShutdownReason.GameNotFound, $"Session '{args.SessionName}' not found");
            }

            var mode = args.GameMode == GameMode.AutoHostOrClient ? (listed ? GameMode.Client : GameMode.Host) : args.GameMode;
            _playerCount = args.PlayerCount ?? int.MaxValue;
            IsRunning = true;
            Debug.Log($"Fusion: session '{args.SessionName}' started as {mode}");
            AddCallbacks(GetComponents<INetworkRunnerCallbacks>());
            foreach (var behaviour in GetComponents<SimulationBehaviour>())
            {
                behaviour.Runner = this;
                _simulation.Add(behaviour);
            }

            if (args.SceneManager != null && args.Scene is { IsValid: true } scene)
            {
                await args.SceneManager.LoadScene(scene);
                var sceneObjects = FindObjectsByType<NetworkObject>(FindObjectsSortMode.None).Where(o => !o.IsValid).ToList();
                sceneObjects.ForEach(o => Attach(o, PlayerRef.None));
                sceneObjects.ForEach(SpawnedAll);
            }

            if (mode != GameMode.Server)
            {
                LocalPlayer = PlayerRef.FromIndex(_nextPlayer++);
                AddPlayer(LocalPlayer, args.ConnectionToken);
            }
            return new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok };
        }

        private static StartGameResult Refused(ShutdownReason reason, string message)
        {
            Debug.LogWarning($"Fusion: {message}");
            return new StartGameResult { Ok = false, ShutdownReason = reason };
        }

        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            _callbacks.AddRange(callbacks.Where(c => !_callbacks.Contains(c)));
        }

        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            if (!_shutDown)
            {
                _shutDown = true;
                _callbacks.ToList().ForEach(c => c.OnShutdown(this, shutdownReason));
                _objects.ToList().ForEach(Despawn);
                foreach (var collection in _collections) collection.Clear();
                _players.Clear();
                IsRunning = false;
            }
            if (destroyGameObject) Destroy(gameObject);
            return Task.CompletedTask;
        }

        public NetworkObject Spawn(NetworkPrefabRef prefabRef, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) =>
            Spawn(prefabRef.Prefab, position, rotation, inputAuthority, onBeforeSpawned);

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) =>
            Spawn(prefab.gameObject, position, rotation, inputAuthority, onBeforeSpawned);

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            var instance = Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            var obj = instance.GetComponent<NetworkObject>();
            Attach(obj, inputAuthority ?? PlayerRef.None);
            onBeforeSpawned?.Invoke(this, obj);
            SpawnedAll(obj);
            return obj;
        }

        public void Despawn(NetworkObject obj)
        {
            if (obj == null || !obj.IsValid) return;
            foreach (var behaviour in obj.GetComponents<NetworkBehaviour>()) behaviour.Despawned(this, false);
            obj.IsValid = false;
            _objects.Remove(obj);
            Destroy(obj.gameObject);
        }

        public byte[] GetPlayerConnectionToken(PlayerRef player) => _players.TryGetValue(player, out var token) ? token : null;

        /// <summary>No network lies between the peers here.</summary>
        public double GetPlayerRtt(PlayerRef player) => 0;

        public void SetIsSimulated(NetworkObject obj, bool simulate) => obj.IsSimulated = simulate;

        /// <summary>The cloud's part: another client connects with its connection token. None when
        /// the session is full or no OnConnectRequest callback accepts it.</summary>
        public PlayerRef ConnectClient(byte[] token)
        {
            if (!IsRunning || _players.Count >= _playerCount) return PlayerRef.None;
            var request = new NetworkRunnerCallbackArgs.ConnectRequest();
            _callbacks.ToList().ForEach(c => c.OnConnectRequest(this, request, token));
            if (!request.Accepted) return PlayerRef.None;
            var player = PlayerRef.FromIndex(_nextPlayer++);
            AddPlayer(player, token);
            return player;
        }

        /// <summary>The cloud's part: a remote client leaves.</summary>
        public bool DisconnectClient(PlayerRef player)
        {
            if (player == LocalPlayer || !_players.Remove(player)) return false;
            _callbacks.ToList().ForEach(c => c.OnPlayerLeft(this, player));
            foreach (var behaviour in Behaviours<IPlayerLeft>()) behaviour.PlayerLeft(player);
            return true;
        }

        internal bool TryGetLocalInput<T>(out T input) where T : struct, INetworkInput
        {
            input = default;
            return _localInput != null && _localInput.TryGet(out input);
        }

        private void AddPlayer(PlayerRef player, byte[] token)
        {
            _players[player] = token;
            _callbacks.ToList().ForEach(c => c.OnPlayerJoined(this, player));
            foreach (var behaviour in Behaviours<IPlayerJoined>()) behaviour.PlayerJoined(player);
        }

        private void Attach(NetworkObject obj, PlayerRef inputAuthority)
        {
            obj.Runner = this;
            obj.InputAuthority = inputAuthority;
            obj.IsValid = true;
            foreach (var behaviour in obj.GetComponents<NetworkBehaviour>())
            {
                behaviour.Object = obj;
                behaviour.Runner = this;
            }
            _objects.Add(obj);
        }

        private static void SpawnedAll(NetworkObject obj)
        {
            foreach (var behaviour in obj.GetComponents<NetworkBehaviour>()) behaviour.Spawned();
        }

        private List<T> Behaviours<T>() =>
            _simulation.Concat(_objects.SelectMany(o => o.GetComponents<NetworkBehaviour>())).OfType<T>().ToList();

        /// <summary>Each active simulation behaviour; one despawned meanwhile is skipped.</summary>
        private void ForEachSimulated(Action<SimulationBehaviour> step)
        {
            var behaviours = _simulation.Concat(_objects.SelectMany(o => o.GetComponents<NetworkBehaviour>()))
                .Where(b => b && b.enabled && b.gameObject.activeInHierarchy).ToList();
            foreach (var behaviour in behaviours)
            {
                if (behaviour is not NetworkBehaviour nb || nb.Object.IsValid) step(behaviour);
            }
        }

        /// <summary>One tick a frame: BeforeUpdate, input, FixedUpdateNetwork, the physics step, Render.</summary>
        private void Update()
        {
            if (!IsRunning) return;
            _tick++;
            foreach (var behaviour in Behaviours<IBeforeUpdate>()) behaviour.BeforeUpdate();
            _localInput = null;
            if (ProvideInput && LocalPlayer != PlayerRef.None)
            {
                _localInput = new NetworkInput();
                _callbacks.ToList().ForEach(c => c.OnInput(this, _localInput));
            }
            ForEachSimulated(b => b.FixedUpdateNetwork());
            Physics2D.Simulate(DeltaTime);
            ForEachSimulated(b => b.Render());
        }
    }
}
