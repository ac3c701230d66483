/*
 * Asset with two display toggles, both off by default.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SettingsData", menuName = "Scriptable Objects/SettingsData")]
public class SettingsData : ScriptableObject
{
	public bool SmoothCameraFollow = false;
	public bool EntityDisplayAlwaysOn = false;
}
