/*
 * Changes an entity's networked health and stamina by copying the stats struct, modifying it and
 * assigning it back. The direct setters clamp to the range 0 to max, and ConsumeStamina spends a
 * fixed cost only if it is fully affordable. ConsumeSprintStamina drains stamina per second while
 * sprinting and switches sprint off on release or exhaustion. RegenerateStats refills both pools
 * toward their max. The per-second methods expect the caller to pass the elapsed time.
 */
using Fusion;
using UnityEngine;

/// <summary>
/// Manages stat updates and regeneration
/// </summary>
public class EntityStats : MonoBehaviour
{
    private Entity _entity;

    public void Initialize(Entity entity)
    {
        _entity = entity;
    }

    public void SetHealthCurrent(float value)
    {
        if (_entity == null) return;

        var stats = _entity.NetworkedStats;
        // Clamped to the range 0 to healthMax, so 120 with a max of 100 stores 100.
        stats.healthCurrent = Mathf.Clamp(value, 0, stats.healthMax);
        _entity.NetworkedStats = stats;
    }

    public void SetStaminaCurrent(float value)
    {
        var stats = _entity.NetworkedStats;
        stats.staminaCurrent = Mathf.Clamp(value, 0, stats.staminaMax);
        _entity.NetworkedStats = stats;
    }

    public bool ConsumeStamina(float amount)
    {
        if (_entity == null) return false;
        // All or nothing: with 10 stamina, an action costing 15 fails and leaves stamina
        // unchanged.
        if (_entity.NetworkedStats.staminaCurrent < amount) return false;

        var stats = _entity.NetworkedStats;
        stats.staminaCurrent = Mathf.Max(0, stats.staminaCurrent - amount);
        _entity.NetworkedStats = stats;

        return true;
    }

    public void ConsumeSprintStamina(float deltaTime)
    {
        var state = _entity.NetworkedState;

        // Stop sprinting if not holding sprint button
        if (!state.isSprintHeld)
        {
            // Releasing the button clears sprint at once, so sprint has to be enabled again the
            // next time.
            _entity.SetSprintEnabled(false);
            return;
        }

        // No drain while sprint is off or the entity is standing still.
        if (!state.isSprintEnabled || !state.isMoving) return;

        var stats = _entity.NetworkedStats;
        // Drain is rate times time: 20 per second over a 0.1 s step removes 2.
        stats.staminaCurrent = Mathf.Max(0, stats.staminaCurrent - stats.staminaSprintConsumption * deltaTime);
        _entity.NetworkedStats = stats;

        // Auto-disable sprint when out of stamina
        if (stats.staminaCurrent <= 0)
        {
            _entity.SetSprintEnabled(false);
        }
    }

    public void RegenerateStats(float deltaTime)
    {
        var stats = _entity.NetworkedStats;
        var state = _entity.NetworkedState;
        bool isDirty = false;

        // Health regeneration
        if (CanRegenerateHealth(stats))
        {
            // For example, 2 per second over 0.5 s adds 1, capped at healthMax.
            stats.healthCurrent = Mathf.Min(stats.healthCurrent + stats.healthRegeneration * deltaTime, stats.healthMax);
            isDirty = true;
        }

        // Stamina regeneration (only when not using stamina)
        if (CanRegenerateStamina(state, stats))
        {
            stats.staminaCurrent = Mathf.Min(stats.staminaCurrent + stats.staminaRegeneration * deltaTime, stats.staminaMax);
            isDirty = true;
        }

        // Only update network state if something changed
        if (isDirty)
        {
            _entity.NetworkedStats = stats;
        }
    }

    private bool CanRegenerateHealth(EntityData.NetworkStats stats)
    {
        return stats.healthCurrent < stats.healthMax && stats.healthRegeneration > 0;
    }

    private bool CanRegenerateStamina(EntityData.NetworkState state, EntityData.NetworkStats stats)
    {
        // Cannot regenerate while using stamina (dashing, attacking, or sprinting enabled)
        if (state.isSprintEnabled || state.isDashing || state.isAttacking)
            return false;

        // Regeneration also requires a positive rate, so a zero or negative rate never changes
        // stamina here.
        return stats.staminaCurrent < stats.staminaMax && stats.staminaRegeneration > 0;
    }
}
