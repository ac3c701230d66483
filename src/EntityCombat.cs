/*
 * Runs the entity's attack, damage, death and knockback flow on top of its networked state. Attack
 * only forwards to an RPC on the entity. TakeDamage lowers health, broadcasts the hit so
 * OnDamageReceived plays effects, and calls Die once health reaches zero. Die sets the dying
 * flags, starts the networked death timer, may drop the weapon, waits deathTime and asks the
 * spawner to respawn. Knockback stores a force and an end tick in networked state, and
 * UpdateKnockback must be called each tick to fade the rigidbody velocity until EndKnockback
 * clears it.
 */
using Fusion;
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles combat mechanics including attacking, damage, and death
/// </summary>
public class EntityCombat : MonoBehaviour
{
    private Entity _entity;
    private Animator _animator;
    private Rigidbody2D _rigidbody2D;

    public void Initialize(Entity entity, Animator animator, Rigidbody2D rigidbody2D)
    {
        _entity = entity;
        _animator = animator;
        _rigidbody2D = rigidbody2D;
    }

    public void Attack()
    {
        _entity.RPC_Attack();
    }

    public bool CanAttack()
    {
        // Attacking requires no attack in progress, a nonzero look direction to aim along, and no
        // active knockback.
        return !_entity.NetworkedState.isAttacking 
            && _entity.NetworkedState.lookDirection != Vector2.zero 
            && !_entity.NetworkedState.isKnockedBack;
    }

    public IEnumerator AttackCoroutine(Weapon weapon)
    {
        if (weapon != null)
        {
            yield return weapon.AttackCoroutine(_entity.NetworkedState.lookDirection);
        }
        // Reached whether or not a weapon existed, so the attacking flag is cleared even with
        // nothing equipped.
        _entity.SetAttacking(false);
    }

    public void TakeDamage(float damage, bool isCritical)
    {
        // Damage on a dying entity is ignored, so health can't drop further and Die isn't entered
        // twice.
        if (_entity.NetworkedState.isDying) return;

        // Health is floored at 0: 30 health taking 45 damage stores 0, not -15.
        float newHealth = Mathf.Max(0, _entity.NetworkedStats.healthCurrent - damage);
        _entity.SetHealthCurrent(newHealth);

        Debug.Log($"{_entity.gameObject.name} took {damage} damage. Health: {_entity.NetworkedStats.healthCurrent}/{_entity.NetworkedStats.healthMax}");

        _entity.RPC_OnDamageReceived(damage, isCritical);

        // Reads back the stored value after SetHealthCurrent, so death triggers on whatever that
        // setter kept.
        if (_entity.NetworkedStats.healthCurrent <= 0)
        {
            Die();
        }
    }

    public void OnDamageReceived(float damage, bool isCritical)
    {
        if (_animator != null)
        {
            _animator.SetTrigger("Hurt");
        }

        Spawner.Instance.DamagePopup((Vector2)_entity.transform.position, damage, isCritical);
    }

    private void Die()
    {
        // Second guard: Die also returns early if another path already set isDying.
        if (_entity.NetworkedState.isDying) return;

        // Set death state
        _entity.SetDying(true);
        _entity.SetMoving(false);
        
        // Start death timer
        _entity.DeathTimer = TickTimer.CreateFromSeconds(_entity.Runner, _entity.NetworkedConstants.deathTime);
        
        Debug.Log($"{_entity.gameObject.name} has died!");

        // Drop weapon if configured
        if (_entity.DropWeaponOnDeath && Random.value < _entity.DropWeaponChance)
        {
            // The drop happens when a uniform Random.value falls below DropWeaponChance, so a
            // chance of 0.25 drops the weapon on roughly one death in four. The equipped weapon ID
            // is what gets spawned on the ground.
            var weaponId = _entity.NetworkedEquipment.weaponID;
            Spawner.Instance.SpawnWeaponOnGround(weaponId, _entity.gameObject.transform.position);
        }

        // Start death coroutine
        _entity.StartCoroutine(DieCoroutine());

        // Notify clients
        _entity.RPC_OnDeath();
    }

    private IEnumerator DieCoroutine()
    {
        // Waits the same deathTime the networked DeathTimer was built from, so the respawn request
        // lines up with the countdown shown by the display.
        yield return new WaitForSeconds(_entity.NetworkedConstants.deathTime);
        
        if (Spawner.Instance != null)
        {
            Spawner.Instance.RespawnEntity(_entity);
        }
    }

    public void OnDeath()
    {
        if (_animator != null)
        {
            _animator.SetTrigger("Die");
        }
    }

    public void Knockback(Vector2 force)
    {
        // Only the state authority writes the knockback into networked state; other peers just
        // follow it in UpdateKnockback.
        if (!_entity.HasStateAuthority) return;
        if (_rigidbody2D == null) return;

        // Duration scales with force: a magnitude of 10 gives 0.5 s, and any force of magnitude 20
        // or more clamps to 1 s.
        float knockbackDuration = Mathf.Clamp(force.magnitude * 0.05f, 0f, 1f);

        var networkState = _entity.NetworkedState;
        networkState.isKnockedBack = true;
        networkState.knockbackVelocity = force;
        
        // Converted to whole ticks: 0.5 s at a 1/60 s tick is 30 ticks, so knockbackEndTick
        // becomes the current tick plus 30.
        int durationTicks = Mathf.RoundToInt(knockbackDuration / _entity.Runner.DeltaTime);
        networkState.knockbackEndTick = (int)_entity.Runner.Tick + durationTicks;
        
        // NetworkedState is a struct, so the edited copy must be assigned back for the change to
        // take effect.
        _entity.NetworkedState = networkState;
    }

    public void UpdateKnockback()
    {
        if (!_entity.NetworkedState.isKnockedBack) return;

        // Reaching the end tick zeroes velocity before any fade is applied on that tick.
        if (_entity.Runner.Tick >= _entity.NetworkedState.knockbackEndTick)
        {
            EndKnockback();
            return;
        }

        int remainingTicks = _entity.NetworkedState.knockbackEndTick - (int)_entity.Runner.Tick;
        // The whole knockback's ticks, from its force as Knockback computed them, so the velocity
        // fades out as t goes from 1 to 0.
        int totalTicks = Mathf.RoundToInt(Mathf.Clamp(_entity.NetworkedState.knockbackVelocity.magnitude * 0.05f, 0f, 1f) / _entity.Runner.DeltaTime);
        
        if (totalTicks > 0)
        {
            // t falls linearly from 1 toward 0; with 15 of 30 ticks left, the rigidbody moves at
            // half the stored knockback velocity.
            float t = (float)remainingTicks / totalTicks;
            _rigidbody2D.linearVelocity = _entity.NetworkedState.knockbackVelocity * t;
        }
    }

    private void EndKnockback()
    {
        if (_entity.HasStateAuthority)
        {
            var networkState = _entity.NetworkedState;
            networkState.isKnockedBack = false;
            networkState.knockbackEndTick = 0;
            networkState.knockbackVelocity = Vector2.zero;
            _entity.NetworkedState = networkState;
        }
        

        // Velocity is zeroed on every peer, authority or not, so the body stops when the knockback
        // ends.
        _rigidbody2D.linearVelocity = Vector2.zero;
    }
}
