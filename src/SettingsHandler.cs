using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the settings menu UI and syncs with SettingsManager.
/// Manages various game settings including camera follow type and entity display options.
/// </summary>
public class SettingsHandler : MonoBehaviour
{
    [SerializeField] private Toggle _smoothCameraFollowToggle;
    [SerializeField] private Toggle _entityDisplayAlwaysOnToggle;
    
    private SettingsManager _settingsManager;

    private void Start()
    {
        // Read in Start: every Awake, SettingsManager's included, has run by then.
        _settingsManager = SettingsManager.Instance;
        // The toggles are set before the listeners are added, so this initial sync writes nothing
        // back to the settings.
        _smoothCameraFollowToggle.isOn = IsSmoothCameraFollow();
        _entityDisplayAlwaysOnToggle.isOn = IsEntityDisplayAlwaysOn();
        
        _smoothCameraFollowToggle.onValueChanged.AddListener(SetSmoothCameraFollow);
        _entityDisplayAlwaysOnToggle.onValueChanged.AddListener(SetEntityDisplayAlwaysOn);
    }

    public bool IsSmoothCameraFollow()
    {
        return _settingsManager.GetSettingsData().SmoothCameraFollow;
    }

    public void SetSmoothCameraFollow(bool isEnabled)
    {
        // Only one field changes, and the whole object goes back through SetSettingsData so the
        // other settings keep their values.
        SettingsData settings = _settingsManager.GetSettingsData();
        settings.SmoothCameraFollow = isEnabled;
        _settingsManager.SetSettingsData(settings);
    }

    public bool IsEntityDisplayAlwaysOn()
    {
        return _settingsManager.GetSettingsData().EntityDisplayAlwaysOn;
    }

    public void SetEntityDisplayAlwaysOn(bool isEnabled)
    {
        SettingsData settings = _settingsManager.GetSettingsData();
        settings.EntityDisplayAlwaysOn = isEnabled;
        _settingsManager.SetSettingsData(settings);
    }
}
