/*
 * Keeps an entity's overhead UI in step with its networked data every frame: username text, health
 * and stamina sliders, and a death countdown. Awake finds the owning entity and, if present, its
 * Player; Update does nothing until the entity's network object is valid. Each bar is hidden while
 * dying, or when full unless the always-on setting is enabled. Cached values skip slider writes
 * when nothing has changed. LateUpdate cancels the parent's horizontal flip so the text reads
 * correctly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages entity UI elements (health bar, stamina bar, username)
/// </summary>
public class EntityDisplay : MonoBehaviour
{
    [Header("Configuration")]
    public TextMeshProUGUI UserNameText;
    public Slider HealthBar;
    public Slider StaminaBar;
    public TextMeshPro DeathTimerText;

    private Entity _entity;
    private Player _player;

    // Cache for change detection
    private string _cachedUsername;
    private float _cachedHealthMax;
    private float _cachedHealthCurrent;
    private float _cachedStaminaMax;
    private float _cachedStaminaCurrent;

    private void Awake()
    {
        _entity = GetComponentInParent<Entity>();
        // Player is optional; entities without one never get a username written.
        _entity.TryGetComponent(out _player);
    }

    private void Update()
    {
        if (_entity == null || _entity.Object == null || !_entity.Object.IsValid) return;
        
        UpdateUsername();
        UpdateHealthBar();
        UpdateStaminaBar();
        
        if (_entity.NetworkedState.isDying)
        {
            DeathTimer();
        }
    }

    private void UpdateUsername()
    {
        if (_player != null)
        {
            string username = _player.Username;
            // Compared against the cache so the text is only rewritten when the name changes; a
            // null name shows as empty.
            if (username != _cachedUsername)
            {
                UserNameText.text = username ?? "";
                _cachedUsername = username;
            }
        }
    }

    private void UpdateHealthBar()
    {
        float healthMax = _entity.NetworkedStats.healthMax;
        float healthCurrent = _entity.NetworkedStats.healthCurrent;

        // The bar hides when dying, or when full with the always-on setting off; for example,
        // 100/100 health hides it and 99/100 shows it.
        bool hideBar = _entity.NetworkedState.isDying || 
                       (!SettingsManager.Instance.GetSettingsData().EntityDisplayAlwaysOn && healthCurrent == healthMax);
        
        HealthBar.gameObject.SetActive(!hideBar);

        // Only update UI if values changed
        if (!hideBar && (healthMax != _cachedHealthMax || healthCurrent != _cachedHealthCurrent))
        {
            HealthBar.maxValue = healthMax;
            HealthBar.value = healthCurrent;
            _cachedHealthMax = healthMax;
            _cachedHealthCurrent = healthCurrent;
        }
    }

    private void UpdateStaminaBar()
    {
        float staminaMax = _entity.NetworkedStats.staminaMax;
        float staminaCurrent = _entity.NetworkedStats.staminaCurrent;
        
        // Same hiding rule as the health bar, applied to stamina.
        bool hideBar = _entity.NetworkedState.isDying || 
                       (!SettingsManager.Instance.GetSettingsData().EntityDisplayAlwaysOn && staminaCurrent == staminaMax);
        
        StaminaBar.gameObject.SetActive(!hideBar);

        // Only update UI if values changed
        if (!hideBar && (staminaMax != _cachedStaminaMax || staminaCurrent != _cachedStaminaCurrent))
        {
            StaminaBar.maxValue = staminaMax;
            StaminaBar.value = staminaCurrent;
            _cachedStaminaMax = staminaMax;
            _cachedStaminaCurrent = staminaCurrent;
        }
    }

    private void DeathTimer()
    {
        if (!DeathTimerText.gameObject.activeSelf)
        {
            DeathTimerText.gameObject.SetActive(true);
        }

        // A null remaining time counts as 0, which hides the countdown in the same frame.
        float timeRemaining = _entity.DeathTimer.RemainingTime(_entity.Runner) ?? 0f;
        // Rounded up, so 2.3 s remaining shows "3" and the text reads "1" until the timer actually
        // runs out.
        DeathTimerText.text = Mathf.Ceil(timeRemaining).ToString("F0");

        if (timeRemaining <= 0)
        {
            DeathTimerText.gameObject.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        // Counter the parent's horizontal flip so the UI stays unmirrored
        transform.localScale = transform.parent.localScale.x > 0 
            ? new Vector3(1, 1, 1) 
            : new Vector3(-1, 1, 1);
    }
}
