using Fusion;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the networked mapping from PlayerRef to spawned Player. Only the state authority changes
/// it.
/// </summary>
public class NetPlayers : NetworkBehaviour, IPlayerJoined, IPublicFacingInterface, IPlayerLeft
{
    public static NetPlayers Instance { get; private set; }

    [SerializeField] private NetworkPrefabRef _playerPrefab;
    /// <summary>
    /// The capacity matches the session's player count (NetSystem's 100 players).
    /// </summary>
    [Networked, Capacity(100)]
    private NetworkDictionary<PlayerRef, Player> Players => default;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void PlayerJoined(PlayerRef player)
    {
        if (!HasStateAuthority)
            return;

        // The joining player is given input authority over their own spawned avatar.
        Player newPlayer = Runner.Spawn(_playerPrefab, Vector3.zero, Quaternion.identity, player)
            .GetComponent<Player>();

        // Manage the authentication status.
        if (NetSystem.Instance != null)
        {
            bool isAuthenticated = NetSystem.Instance.IsPlayerAuthenticated(player);
            string userId = null;
            if(isAuthenticated)
            {
                NetSystem.Instance.TryGetUserId(player, out userId);
            }

            newPlayer.SetIsAuthenticated(isAuthenticated);

            // Player data is loaded only for authenticated players with a non-empty user id.
            // Guests stay unauthenticated with default data.
            if (isAuthenticated && !string.IsNullOrEmpty(userId))
            {
                // Initialize the player data with the user id.
                newPlayer.InitializePlayerData(userId);
            }
        }
        Players.Add(player, newPlayer);
    }

    public void PlayerLeft(PlayerRef player)
    {
        if (!HasStateAuthority)
            return;

        // The entry is removed before despawning, so a lookup never returns a despawned object.
        if (Players.TryGet(player, out Player playerEntity))
        {
            Players.Remove(player);

            Runner.Despawn(playerEntity.Object);
        }
    }

    // Get the number of connected players.
    public int GetPlayerCount()
        => Players.Count;

    // Get a player's ping.
    public double GetPlayerPing(PlayerRef player)
    {
        // Verify whether the runner is active.
        if (Runner == null || !Runner.IsRunning)
            return -1;

        // This is Fusion's round-trip time for the player. -1 marks "no runner".
        return Runner.GetPlayerRtt(player);
    }

    // Get the player entity associated with a player.
    public Player GetPlayerEntity(PlayerRef player)
    {
        // Verify whether the runner is active.
        if (Runner == null || !Runner.IsRunning)
            return null;

        if (Players.TryGet(player, out Player playerEntity))
        {
            return playerEntity;
        }
        return null;
    }

    // Update a specific player's entity (e.g., to fetch authenticated player data).
    public void UpdatePlayerEntity(PlayerRef player, Player newPlayerEntity)
    {
        if (!HasStateAuthority)
            return;

        if (Players.ContainsKey(player))
        {
            // Only players already present are updated, and unknown refs are ignored.
            Players.Set(player, newPlayerEntity);
        }
    }

    // Get a player's name.
    public string GetPlayerUsername(PlayerRef player)
    {
        // Verify whether the runner is active.
        if (Runner == null || !Runner.IsRunning)
            return "Unknown"; // Fallback when the runner is unavailable

        if (Players.TryGet(player, out Player playerEntity))
        {
            return playerEntity.Username;
        }
        return "Unknown";
    }

    // Check the local player's authentication status.
    public bool IsLocalPlayerAuthenticated()
    {
        // Verify whether the runner is active.
        if (Runner == null || !Runner.IsRunning)
            return false;

        // Check the authentication status for the local player.
        Player localPlayerEntity = GetPlayerEntity(Runner.LocalPlayer);
        return localPlayerEntity != null && localPlayerEntity.IsAuthenticated;
    }
}
