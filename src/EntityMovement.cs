/*
 * Moves the entity's rigidbody from input and runs dashes as tick-bounded networked state. Move
 * sets walk or sprint velocity and the moving flags, but does nothing during a dash or knockback.
 * StartDash records the direction, end tick and a disabled-collider flag. UpdateDash must then be
 * called each tick to hold dash velocity until the end tick, when EndDash clears the state on the
 * authority and stops the body.
 */
using Fusion;
using UnityEngine;

/// <summary>
/// Handles entity movement, dashing, and physics
/// </summary>
public class EntityMovement : MonoBehaviour
{
    private Entity _entity;
    private Rigidbody2D _rigidbody2D;

    public void Initialize(Entity entity, Rigidbody2D rigidbody2D)
    {
        _entity = entity;
        _rigidbody2D = rigidbody2D;
    }

    public void Move(Vector2 direction)
    {
        if (_entity == null || _rigidbody2D == null) return;
        
        // Cannot move while dashing or knocked back
        if (_entity.NetworkedState.isDashing || _entity.NetworkedState.isKnockedBack) return;

        // Handle stop movement
        if (direction == Vector2.zero)
        {
            _entity.SetMoving(false);
            _rigidbody2D.linearVelocity = Vector2.zero;
            return;
        }

        // Apply movement
        _entity.SetMovementDirection(direction);
        _entity.SetMoving(true);
        
        float speed = CalculateCurrentSpeed();
        // Direction is normalized so diagonal input isn't faster: (1, 1) at speed 5 gives a
        // velocity of about (3.54, 3.54).
        _rigidbody2D.linearVelocity = speed * direction.normalized;
    }

    private float CalculateCurrentSpeed()
    {
        float speed = _entity.NetworkedStats.movementSpeed;

        if (_entity.NetworkedState.isSprintEnabled && _entity.NetworkedState.isSprintHeld)
        {
            speed *= _entity.NetworkedStats.sprintMultiplier;
        }

        return speed;
    }

    public void DashToMoveDirection()
    {
        // Dashing along movementDirection uses the last nonzero move input, since Move only stores
        // a direction when the input isn't zero.
        StartDash(_entity.NetworkedState.movementDirection);
    }

    public void DashToLookDirection()
    {
        StartDash(_entity.NetworkedState.lookDirection);
    }

    public void StartDash(Vector2 direction)
    {
        if (_entity.NetworkedState.isDashing || _entity.NetworkedState.isKnockedBack) 
        {
            return;
        }
        // A zero direction can't be normalized, so no dash starts, for example a look-direction
        // dash before any aim.
        if (direction == Vector2.zero)
        {
            return;
        }

        var networkState = _entity.NetworkedState;
        networkState.isDashing = true;
        networkState.dashDirection = direction.normalized;
        networkState.isMoving = true;
        
        // Calculate end tick in fixed ticks rather than floating time
        int durationTicks = Mathf.RoundToInt(_entity.NetworkedStats.dashDuration / _entity.Runner.DeltaTime);
        // For example, dashDuration 0.2 s at a 1/60 s tick rounds to an end 12 ticks after the
        // current one.
        networkState.dashEndTick = (int)_entity.Runner.Tick + durationTicks;
        networkState.colliderDisabled = true;
        
        _entity.NetworkedState = networkState;
    }

    public void UpdateDash()
    {
        if (!_entity.NetworkedState.isDashing) return;

        if (_entity.Runner.Tick >= _entity.NetworkedState.dashEndTick)
        {
            EndDash();
            return;
        }

        // Velocity is re-applied every tick so the dash keeps full speed until its end tick.
        _rigidbody2D.linearVelocity = _entity.NetworkedStats.dashSpeed * _entity.NetworkedState.dashDirection;
    }

    private void EndDash()
    {
        if (_entity.HasStateAuthority)
        {
            var networkState = _entity.NetworkedState;
            networkState.isDashing = false;
            networkState.dashEndTick = 0;
            networkState.dashDirection = Vector2.zero;
            networkState.colliderDisabled = false;
            networkState.isMoving = false;
            _entity.NetworkedState = networkState;
        }

        // Velocity is zeroed on every peer, leaving the next Move call to set walking velocity
        // again.
        _rigidbody2D.linearVelocity = Vector2.zero;
    }
}
