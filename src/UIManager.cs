using UnityEngine;

/// <summary>
/// Shows and hides the in-game HUD.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    [SerializeField] private GameObject _hud;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void Activate()
    {
        _hud.SetActive(true);
    }

    public void Deactivate()
    {
        _hud.SetActive(false);
    }
}
