/*
 * Networked player that turns per-tick input into actions on its Entity and runs the username
 * handshake. On spawn, the state authority gives an unauthenticated player a guest name, and the
 * input-authority client points the camera at it. A username goes from client to server by RPC, is
 * validated there, and is applied on the next FixedUpdateNetwork, which also sends the success
 * result back.
 */
using System;
using System.Linq;
using Fusion;
using UnityEngine;

public class Player : NetworkBehaviour
{
	private Entity _entity;
	private string _pendingUsername;
	private bool _sendUsernameSuccess;
	/// <summary>
	/// Last tick's buttons, used to detect fresh presses so one-shot actions fire once per press
	/// rather than on every tick the button is held.
	/// </summary>
	[Networked] private NetworkButtons PreviousButtons { get; set; }
	[Networked] public NetworkBool IsAuthenticated { get; set; }
	[Networked, Capacity(16)] public string Username { get; set; }

	private void Awake()
	{
		_entity = GetComponent<Entity>();
	}

	public override void Spawned()
	{
		base.Spawned();
		if (HasStateAuthority)
		{
			if (!IsAuthenticated)
			{
				// PlayerId 3 gives Guest_3.
				Username = $"Guest_{Object.InputAuthority.PlayerId}";
			}
		}
		
		Runner.SetIsSimulated(Object, true);
		if (Object.HasInputAuthority && CameraFollow.Instance)
		{
			CameraFollow.Instance.SetTarget(transform);
		}
	}

	public override void FixedUpdateNetwork()
	{
		// Dying players skip input entirely, so PreviousButtons is not updated while dying.
		if (_entity.NetworkedState.isDying == false)
		{
			if (GetInput(out NetInput input))
			{
				ProcessInput(input);
			}
		}
		
		if (HasStateAuthority)
		{
			// Success flagged by RPC_SubmitUsername is applied here in the tick: the client is
			// told first, then the networked Username takes the pending value.
			if (_sendUsernameSuccess)
			{
				_sendUsernameSuccess = false;
				RPC_UsernameSubmissionResult(true, string.Empty);
				Username = _pendingUsername;
				_pendingUsername = null;
			}
		}
		
		base.FixedUpdateNetwork();
	}

	private void ProcessInput(NetInput input)
	{
		// LookDirection is a world point, so subtracting this position gives the aim vector, which
		// is then normalized to unit length.
		_entity.SetLookDirection((input.LookDirection - (Vector2)transform.position).normalized);
		
		// Sprint follows the held state on every tick, whereas SprintToggle only enables sprint on
		// the tick it is first pressed.
		_entity.SetSprintHeld(input.Buttons.IsSet(InputButton.Sprint));
		if (input.Buttons.IsSet(InputButton.SprintToggle) && PreviousButtons.IsSet(InputButton.SprintToggle) == false)
		{
			_entity.SetSprintEnabled(true);
		}
		
		if (input.Buttons.IsSet(InputButton.DashToMoveDirection) && PreviousButtons.IsSet(InputButton.DashToMoveDirection) == false)
		{
			_entity.DashToMoveDirection();
		}
		
		if (input.Buttons.IsSet(InputButton.DashToLookDirection) && PreviousButtons.IsSet(InputButton.DashToLookDirection) == false)
		{
			_entity.DashToLookDirection();
		}
		
		if (input.Buttons.IsSet(InputButton.Attack) && PreviousButtons.IsSet(InputButton.Attack) == false)
		{
			_entity.Attack();
		}
		
		if (input.Buttons.IsSet(InputButton.WeaponPickup) && PreviousButtons.IsSet(InputButton.WeaponPickup) == false)
		{
			_entity.WeaponPickup();
		}
		
		_entity.Move(input.MoveDirection);
		
		// Must come after all the press checks, because they compare against the previous tick's
		// buttons.
		PreviousButtons = input.Buttons;
	}
	
	public override void Despawned(NetworkRunner runner, bool hasState)
	{
		if (Object.HasInputAuthority && CameraFollow.Instance != null)
		{
			CameraFollow.Instance.SetTarget(null);
		}
		base.Despawned(runner, hasState);
	}
	
	public void SetIsAuthenticated(bool isAuthenticated)
	{
		// Only the state authority may change this networked flag; other peers log a warning and
		// return.
		if (!HasStateAuthority)
		{
			Debug.LogWarning("Only server can set IsAuthenticated");
			return;
		}
		IsAuthenticated = isAuthenticated;
	}

	public void InitializePlayerData(string userId)
	{
		RPC_RequestUsernameSetup();
	}
	
	[Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
	private void RPC_ShowKickMessage(string reason)
	{
		Debug.LogError($"[Player] Kicked from server: {reason}");
		if (SetUsername.Instance != null)
		{
			SetUsername.Instance.SetStatus($"Disconnected: {reason}", Color.red);
		}
	}
	
	[Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
	public void RPC_RequestUsernameSetup()
	{
		if (SetUsername.Instance != null)
		{
			SetUsername.Instance.Show();
		}
		else
		{
			Debug.LogWarning("[Player] SetUsername.Instance is null, cannot show username setup UI");
		}
	}
	
	[Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
	public void RPC_SubmitUsername(string username, RpcInfo info = default)
	{
		if (HasStateAuthority)
		{
			// Trimmed before the checks, so "  Bob  " is stored as "Bob". Null and whitespace-only
			// names are rejected, and the 16-character limit matches the Username capacity.
			string trimmed = username?.Trim();
			if (string.IsNullOrWhiteSpace(trimmed))
			{
				RPC_UsernameSubmissionResult(false, "Username cannot be empty.");
				return;
			}
			if (trimmed.Length > 16)
			{
				RPC_UsernameSubmissionResult(false, "Username must be 16 characters or fewer.");
				return;
			}
			// Only queues the name; FixedUpdateNetwork applies it and reports success.
			_pendingUsername = trimmed;
			_sendUsernameSuccess = true;
		}
	}
	
	[Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
	public void RPC_UsernameSubmissionResult(bool success, string error)
	{
		if (SetUsername.Instance != null)
		{
			SetUsername.Instance.OnSubmissionResult(success, error);
		}
		else
		{
			Debug.LogWarning("[Player] SetUsername.Instance is null when receiving submission result");
		}
	}
}
