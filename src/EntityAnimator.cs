/*
 * Drives the feet mount rotations and the animator's movement parameters from the entity's
 * networked state and stats. Nothing runs until Initialize has stored the entity and animator.
 * After that, each UpdateAnimatorParameters call first points both feet toward the dash or
 * movement direction. It then sets the moving flag and a move-speed value taken either from dash
 * speed or from walk speed with sprint applied. It only reads networked data and never writes it
 * back.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Manages animator parameters with network synchronization
/// </summary>
public class EntityAnimator : MonoBehaviour
{
    private Entity _entity;
    private Animator _animator;
    private Transform _backFootMountPoint;
    private Transform _frontFootMountPoint;

    public void Initialize(Entity entity, Animator animator, Transform backFootMountPoint, Transform frontFootMountPoint)
    {
        _entity = entity;
        _animator = animator;
        _backFootMountPoint = backFootMountPoint;
        _frontFootMountPoint = frontFootMountPoint;
    }

    public void UpdateAnimatorParameters()
    {
        if (_entity == null || _animator == null) return;

        UpdateFootRotations();
        UpdateMovementAnimation();
    }

    private void UpdateFootRotations()
    {
        var networkState = _entity.NetworkedState;
        // While dashing, the dash direction wins, so the feet face where the dash goes even if
        // movement input points elsewhere.
        Vector2 relevantDirection = networkState.isDashing ? networkState.dashDirection : networkState.movementDirection;

        // Calculate target rotation
        var targetRotation =
            relevantDirection.x > 0 ? Quaternion.identity :
            relevantDirection.x < 0 ? Quaternion.Euler(0, 180, 0) :
            (Quaternion?)null;

        // Only the sign of x matters: x = 0.3 gives identity and x = -0.3 gives a 180° turn about
        // Y. When x = 0 (pure vertical or no input) the result is null, so the feet keep their
        // last facing instead of snapping back.
        if (targetRotation != null)
        {
            SetFootRotation(targetRotation.Value);
        }
    }

    private void SetFootRotation(Quaternion rotation)
    {
        if (_backFootMountPoint != null)
            _backFootMountPoint.rotation = rotation;

        if (_frontFootMountPoint != null)
            _frontFootMountPoint.rotation = rotation;
    }

    private void UpdateMovementAnimation()
    {
        var state = _entity.NetworkedState;
        var stats = _entity.NetworkedStats;

        _animator.SetBool("IsMoving", state.isMoving);

        // Dashing reports the raw dashSpeed. Otherwise walk speed is used, with sprint applied
        // only when sprint is both enabled and held; for example, movementSpeed 5 with
        // sprintMultiplier 1.5 gives 7.5.
        float animationSpeed = state.isDashing
            ? stats.dashSpeed
            : CalculateMoveAnimationSpeed(state, stats);

        _animator.SetFloat("MoveSpeed", animationSpeed);
    }

    private float CalculateMoveAnimationSpeed(EntityData.NetworkState state, EntityData.NetworkStats stats)
    {
        float animationSpeed = stats.movementSpeed;

        if (state.isSprintEnabled && state.isSprintHeld)
        {
            animationSpeed *= stats.sprintMultiplier;
        }

        return animationSpeed;
    }
}
