/*
 * Drives the username prompt. Show hides the main UI and blocks game input. OnSubmit sends the
 * trimmed name through the local player's entity RPC, and the reply arrives later through
 * OnSubmissionResult. On success, that method hides the panel after 1.5 seconds and restores UI
 * and input. _state lets only one submit or cancel run at a time.
 */
using Fusion;
using UnityEngine;
using TMPro;

/// <summary>
/// Handles the login menu interactions including username submission and error display.
/// Manages input field validation and provides visual feedback for various states.
/// </summary>
public class SetUsername : MonoBehaviour
{
    public static SetUsername Instance { get; private set; }

    [SerializeField] private TextMeshProUGUI _statusText;
    [SerializeField] private TMP_InputField _usernameInputField;

    /// <summary>
    /// Idle is the only state that accepts submit or cancel. Local errors and failed results return
    /// here, and Reset or disabling the panel clears Cancelling.
    /// </summary>
    private SubmissionState _state = SubmissionState.Idle;
    
    private enum SubmissionState
    {
        Idle,
        Submitting,
        Cancelling
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        
        // Instance is set before hiding, so Show can still reach the inactive panel.
        gameObject.SetActive(false);
    }

    private void OnEnable() => Reset();
    private void OnDisable() => _state = SubmissionState.Idle;

    private void Reset()
    {
        _state = SubmissionState.Idle;
        _statusText.text = string.Empty;
        _usernameInputField.text = string.Empty;
    }

    public void Show()
    {
        if (NetInputManager.Instance != null)
        {
            NetInputManager.Instance.IsInputEnabled = false;
        }
        
        if (UIManager.Instance != null)
        {
            UIManager.Instance.Deactivate();
        }
        
        gameObject.SetActive(true);
        // OnEnable already resets a hidden panel. This second Reset also clears the text when Show
        // is called on a visible panel, where OnEnable does not fire.
        Reset();
    }

    public void OnSubmit()
    {
        if (_state != SubmissionState.Idle) return;
        _state = SubmissionState.Submitting;

        string username = _usernameInputField.text.Trim();
        if (string.IsNullOrWhiteSpace(username))
        {
            SetStatus("Username cannot be empty!", Color.red);
            _state = SubmissionState.Idle;
            return;
        }

        SetStatus("Submitting...", Color.white);

        if (NetPlayers.Instance != null && NetPlayers.Instance.Runner != null)
        {
            PlayerRef localPlayer = NetPlayers.Instance.Runner.LocalPlayer;
            Player playerEntity = NetPlayers.Instance.GetPlayerEntity(localPlayer);
            
            if (playerEntity != null)
            {
                playerEntity.RPC_SubmitUsername(username);
            }
            else
            {
                SetStatus("Error: Player entity not found!", Color.red);
                _state = SubmissionState.Idle;
            }
        }
        else
        {
            SetStatus("Error: Network not ready!", Color.red);
            _state = SubmissionState.Idle;
        }
    }

    public void OnSubmissionResult(bool success, string error)
    {
        // On success _state stays Submitting until Hide resets it, so clicks during the 1.5-second
        // delay are ignored.
        if (success)
        {
            SetStatus("Username set successfully!", Color.green);
            Invoke(nameof(Hide), 1.5f);
        }
        else
        {
            _state = SubmissionState.Idle;
            SetStatus(string.IsNullOrEmpty(error) ? "Unknown error occurred" : error, Color.red);
        }
    }

    public void OnCancel()
    {
        if (_state != SubmissionState.Idle) return;
        // The state stays Cancelling while exiting, so a late submit can't start; only Reset or
        // OnDisable returns the panel to Idle.
        _state = SubmissionState.Cancelling;
        SetStatus("Disconnecting...", Color.yellow);
        
        if (GameManager.Instance != null)
        {
            GameManager.Instance.Exit();
        }
    }

    private void Hide()
    {
        Reset();
        gameObject.SetActive(false);
        if (UIManager.Instance != null)
        {
            UIManager.Instance.Activate();
        }
        if (NetInputManager.Instance != null)
        {
            NetInputManager.Instance.IsInputEnabled = true;
        }
    }

    public void SetStatus(string status, Color color)
    {
        _statusText.text = status;
        _statusText.color = color;
    }
}
