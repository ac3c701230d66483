/*
 * Scene singleton exposing the current SettingsData asset; SetSettingsData swaps the reference, so
 * later GetSettingsData calls return the new asset.
 */
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
	public static SettingsManager Instance { get; private set; }
	[SerializeField] private SettingsData _settingsData;

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
	}

	public SettingsData GetSettingsData()
	{
		return _settingsData;
	}

	public void SetSettingsData(SettingsData newSettingsData)
	{
		_settingsData = newSettingsData;
	}
}
