/*
 * Gathers local player input across render frames and hands it to Fusion once per tick.
 * BeforeUpdate reads the input actions every frame into one accumulated NetInput, keeping the
 * strongest move vector and latching any button pressed since the last tick. OnInput normalizes
 * the move vector, submits the struct and flags it for clearing at the start of the next
 * BeforeUpdate. The other runner callbacks have empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class NetInputManager : SimulationBehaviour, IBeforeUpdate, IPublicFacingInterface, INetworkRunnerCallbacks
{
    public bool IsInputEnabled { get; set; } = true;
    public static NetInputManager Instance { get; private set; }

    private InputActionAsset _inputActions;
    private NetInput _accumulatedInput;
    /// <summary>
    /// Set by OnInput and consumed by BeforeUpdate, so clearing happens only after a tick has taken
    /// the input, and frames between ticks keep adding to the same struct.
    /// </summary>
    private bool _resetInput;

    /// <summary>
    /// Keeps one instance: a later copy destroys its whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// The action asset arrives in Start. Until then BeforeUpdate returns early, and ticks send
    /// whatever is accumulated, which is initially default.
    /// </summary>
    private void Start()
    {
        _inputActions = InputManager.Instance.GetInputAction();
    }

    void IBeforeUpdate.BeforeUpdate()
    {
        if (_resetInput)
        {
            _accumulatedInput = default;
            _resetInput = false;
        }

        // While input is disabled the method stops right after the reset, so each tick after the
        // first sends default input.
        if (!IsInputEnabled || _inputActions == null)
            return;

        var buttons = new NetworkButtons();

        // Move
        Vector2 moveInput = _inputActions["Move"].ReadValue<Vector2>();
        // The largest magnitude since the last tick wins. For example, frames reading (0.3, 0) and
        // then (0, 0) leave (0.3, 0), so a brief stick release does not drop movement.
        if (moveInput.magnitude > _accumulatedInput.MoveDirection.magnitude)
            _accumulatedInput.MoveDirection = moveInput;

        // Sprint
        buttons.Set(InputButton.Sprint, _inputActions["Sprint"].IsPressed());
        // Sprint mirrors the held state, while SprintToggle is raised only on the frame the key
        // goes down.
        if (_inputActions["Sprint"].WasPressedThisFrame())
            buttons.Set(InputButton.SprintToggle, true);

        // Dash
        if (_inputActions["DashToMoveDirection"].WasPressedThisFrame())
            buttons.Set(InputButton.DashToMoveDirection, true);
        if (_inputActions["DashToLookDirection"].WasPressedThisFrame())
            buttons.Set(InputButton.DashToLookDirection, true);

        // Attack
        if (_inputActions["Attack"].WasPressedThisFrame())
        {
            var action = _inputActions["Attack"];
            // A mouse click over a UI element is not sent as an attack, and presses from non-mouse
            // devices are not filtered by this check.
            bool isMouseDevice = action.activeControl != null && action.activeControl.device is Mouse;
            bool isPointerOverGameObject = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            bool overUI = isMouseDevice && isPointerOverGameObject;
            if (!overUI)
            {
                buttons.Set(InputButton.Attack, true);
            }
        }

        // Weapon Pickup
        if (_inputActions["WeaponPickup"].WasPressedThisFrame())
            buttons.Set(InputButton.WeaponPickup, true);

        // LookDirection
        Vector3 lookInput = (Vector2)_inputActions["Look"].ReadValue<Vector2>();
        // The depth passed to ScreenToWorldPoint is the camera's distance from z = 0. A camera at
        // z = -10 gives depth 10, which places the point on the z = 0 plane when the camera faces
        // +z. Unlike movement, the latest frame's look point overwrites earlier ones.
        lookInput.z = Mathf.Abs(Camera.main.transform.position.z);
        _accumulatedInput.LookDirection = Camera.main.ScreenToWorldPoint(lookInput);

        // Buttons are only ever set here and never cleared, so a press seen in any frame between
        // ticks survives until OnInput sends it.
        NetworkButtons combinedButtons = _accumulatedInput.Buttons;

        if (buttons.IsSet(InputButton.Sprint))
            combinedButtons.Set(InputButton.Sprint, true);
        if (buttons.IsSet(InputButton.SprintToggle))
            combinedButtons.Set(InputButton.SprintToggle, true);
        if (buttons.IsSet(InputButton.DashToMoveDirection))
            combinedButtons.Set(InputButton.DashToMoveDirection, true);
        if (buttons.IsSet(InputButton.DashToLookDirection))
            combinedButtons.Set(InputButton.DashToLookDirection, true);
        if (buttons.IsSet(InputButton.Attack))
            combinedButtons.Set(InputButton.Attack, true);
        if (buttons.IsSet(InputButton.WeaponPickup))
            combinedButtons.Set(InputButton.WeaponPickup, true);

        _accumulatedInput.Buttons = combinedButtons;
    }

    void INetworkRunnerCallbacks.OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    void INetworkRunnerCallbacks.OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
    void INetworkRunnerCallbacks.OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
    void INetworkRunnerCallbacks.OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
    void INetworkRunnerCallbacks.OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) { }
    void INetworkRunnerCallbacks.OnDisconnectedFromServer(NetworkRunner runner, Fusion.Sockets.NetDisconnectReason reason) { }
    void INetworkRunnerCallbacks.OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
    void INetworkRunnerCallbacks.OnConnectFailed(NetworkRunner runner, Fusion.Sockets.NetAddress remoteAddress, Fusion.Sockets.NetConnectFailedReason reason) { }
    void INetworkRunnerCallbacks.OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
    void INetworkRunnerCallbacks.OnReliableDataReceived(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, System.ArraySegment<byte> data) { }
    void INetworkRunnerCallbacks.OnReliableDataProgress(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, float progress) { }

    void INetworkRunnerCallbacks.OnInput(NetworkRunner runner, NetworkInput input)
    {
        // Input above the threshold is scaled to unit length, so (0.3, 0) becomes (1, 0).
        // Magnitudes of 0.01 or below pass through unchanged, which keeps near-zero stick noise
        // from becoming full-length movement.
        if (_accumulatedInput.MoveDirection.magnitude > 0.01f)
        {
            _accumulatedInput.MoveDirection = _accumulatedInput.MoveDirection.normalized;
        }
        input.Set(_accumulatedInput);
        _resetInput = true;
    }

    void INetworkRunnerCallbacks.OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }
    void INetworkRunnerCallbacks.OnConnectedToServer(NetworkRunner runner) { }
    void INetworkRunnerCallbacks.OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList) { }
    void INetworkRunnerCallbacks.OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data) { }
    void INetworkRunnerCallbacks.OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }
    void INetworkRunnerCallbacks.OnSceneLoadDone(NetworkRunner runner) { }
    void INetworkRunnerCallbacks.OnSceneLoadStart(NetworkRunner runner) { }

}
