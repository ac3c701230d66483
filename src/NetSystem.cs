/*
 * Owns the Fusion NetworkRunner for the process and tracks which connected players proved their
 * identity. One instance survives scene loads. StartRunner adds a runner and a scene manager to
 * this GameObject and starts the session on build scene 1 with an optional connection token. It
 * registers this object for runner callbacks only after the start succeeds. When a player joins,
 * their token is checked against the loaded config's secret and the result is stored per
 * PlayerRef; IsPlayerAuthenticated and TryGetUserId read those maps, and a leaving player's
 * entries are removed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion;
using Fusion.Sockets;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// NetSystem acts as a singleton manager for networking in a Fusion-based game.
/// Handles NetworkRunner lifecycle, player leave events, and player authentication lookups.
/// </summary>
public class NetSystem : MonoBehaviour, INetworkRunnerCallbacks, IPublicFacingInterface
{
    [Header("Network Settings")]
    [SerializeField] private int _maxPlayers = 100;
    
    public static NetSystem Instance { get; private set; }
    public NetworkRunner Runner { get; private set; }

    /// <summary>
    /// Both maps hold entries only for players whose token validated, and they are filled and
    /// emptied together.
    /// </summary>
    private Dictionary<PlayerRef, bool> _authenticatedPlayers = new();
    private Dictionary<PlayerRef, string> _playerUserIds = new();
    private bool _isShuttingDown = false;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// When StartGame reports failure, this shuts the new runner down and throws with the shutdown
    /// reason as the message, so callers see the failure through the awaited task.
    /// </summary>
    public async Task StartRunner(GameMode mode, string sessionName, string token = null)
    {
        // Create NetworkRunner
        Runner = gameObject.AddComponent<NetworkRunner>();
        Runner.ProvideInput = true;

        if (Runner == null)
        {
            Debug.LogError("NetworkRunner is not initialized.");
            return;
        }

        // Ensure there is a scene manager ref on gameobject
        var snm = gameObject.GetComponent<NetworkSceneManagerDefault>();
        if (snm == null)
        {
            snm = gameObject.AddComponent<NetworkSceneManagerDefault>();
        }

        // Start the game
        var startArgs = new StartGameArgs
        {
            GameMode = mode,
            SessionName = sessionName,
            SceneManager = snm,
            Scene = SceneRef.FromIndex(1),
            PlayerCount = _maxPlayers
        };
        
        // Add connection token if provided
        if (!string.IsNullOrEmpty(token))
        {
            // The token is sent as UTF-8 bytes, matching how OnPlayerJoined decodes it on the
            // receiving side.
            startArgs.ConnectionToken = System.Text.Encoding.UTF8.GetBytes(token);
        }
        
        var result = await Runner.StartGame(startArgs);

        if (!result.Ok)
        {
            await Runner.Shutdown(true);
            throw new System.Exception(result.ShutdownReason.ToString());
        }
        
        // Registering after the result check means a failed start leaves no callbacks pointing at
        // this object.
        Runner.AddCallbacks(this);
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pausing or losing focus only logs; the runner keeps running.
        if (pauseStatus && Runner != null)
        {
            Debug.Log("Application paused - maintaining connection");
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && Runner != null)
        {
            Debug.Log("Application lost focus - maintaining connection");
        }
    }

    private void OnApplicationQuit()
    {
        // The flag keeps OnApplicationQuit and OnDestroy, which can both run while the app exits,
        // from calling Shutdown twice.
        if (Runner != null && !_isShuttingDown)
        {
            _isShuttingDown = true;
            Debug.Log("Application quitting - shutting down network runner");
            Runner.Shutdown();
        }
    }

    private void OnDestroy()
    {
        // Ensure proper cleanup if NetSystem is destroyed while runner exists
        if (Runner != null && !_isShuttingDown)
        {
            _isShuttingDown = true;
            Debug.Log("NetSystem destroyed - shutting down network runner");
            Runner.Shutdown();
        }
    }

    public bool IsPlayerAuthenticated(PlayerRef player)
	{
	    // Returns false for a player with no entry, such as a guest or someone who has left.
	    return _authenticatedPlayers.TryGetValue(player, out bool authenticated) && authenticated;
	}

    public bool TryGetUserId(PlayerRef player, out string userId)
    {
        // Returns false, with userId null, for players without a validated token.
        return _playerUserIds.TryGetValue(player, out userId);
    }

    #region INetworkRunnerCallbacks Interface
    void INetworkRunnerCallbacks.OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) {}
    void INetworkRunnerCallbacks.OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) {}
    void INetworkRunnerCallbacks.OnPlayerJoined(NetworkRunner runner, PlayerRef player)
    {
        // Only a connection token that the server's secret validates marks the player as
        // authenticated; guests and bad tokens record nothing.
        byte[] token = runner.GetPlayerConnectionToken(player);
        if (token != null && ConfigLoader.Loaded != null
            && MiniTokenValidator.Validate(System.Text.Encoding.UTF8.GetString(token), ConfigLoader.Loaded.tokenSecret, out string userId))
        {
            _authenticatedPlayers[player] = true;
            _playerUserIds[player] = userId;
        }
    }

    void INetworkRunnerCallbacks.OnPlayerLeft(NetworkRunner runner, PlayerRef player)
    {
        // Logging happens before removal so the user ID is still available; guests show as
        // "<unknown>".
        Debug.Log($"Player {player.PlayerId} ({_playerUserIds.GetValueOrDefault(player, "<unknown>")}) left the game.");
        
        _authenticatedPlayers.Remove(player);
        _playerUserIds.Remove(player);
    }
    void INetworkRunnerCallbacks.OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) {}
    void INetworkRunnerCallbacks.OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason) {}
    /// <summary>
    /// Every connection request is accepted; identity is checked only after joining, and players
    /// without a valid token are simply not recorded.
    /// </summary>
    void INetworkRunnerCallbacks.OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) => request.Accept();
    void INetworkRunnerCallbacks.OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason) {}
    void INetworkRunnerCallbacks.OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) {}
    void INetworkRunnerCallbacks.OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, System.ArraySegment<byte> data) {}
    void INetworkRunnerCallbacks.OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress) {}
    void INetworkRunnerCallbacks.OnInput(NetworkRunner runner, NetworkInput input) {}
    void INetworkRunnerCallbacks.OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) {}
    void INetworkRunnerCallbacks.OnConnectedToServer(NetworkRunner runner) {}
    void INetworkRunnerCallbacks.OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList) {}
    void INetworkRunnerCallbacks.OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) {}
    void INetworkRunnerCallbacks.OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) {}
    void INetworkRunnerCallbacks.OnSceneLoadDone(NetworkRunner runner) {}
    void INetworkRunnerCallbacks.OnSceneLoadStart(NetworkRunner runner) {}
    #endregion
}
