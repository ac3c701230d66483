/*
 * Writes the application version, prefixed with "v", into a text label when the object wakes.
 */
using TMPro;
using UnityEngine;

public class VersionDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _versionText;
    
    private void Awake()
    {
        if (_versionText != null)
        {
            _versionText.text = $"v{Application.version}";
        }
    }
}
