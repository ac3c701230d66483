/*
 * Starts the game's networking from a UI entry scene. On wake it hides the connect buttons,
 * removes itself if a NetSystem already exists, and loads config to override the Fusion app id. It
 * then either connects at once or probes for a dedicated server. The probe joins the version-named
 * server session with a throwaway runner and, based on the result, shows either the login and
 * guest buttons or the fallback button. Button handlers and auto-connect all lead into
 * TryStartRunner, which instantiates the system prefab and starts its runner, while _isConnecting
 * keeps those attempts from overlapping.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Fusion;
using Fusion.Photon.Realtime;
using UnityEngine.UI;

public class Bootstrap : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private PhotonAppSettings _appSettings;
    [SerializeField] private TextMeshProUGUI _statusText;
    [SerializeField] private GameObject _systemPrefab;
    [SerializeField] private GameObject _loginButton;
    [SerializeField] private GameObject _loginButtonStatus;
    [SerializeField] private GameObject _guestButton;
    [SerializeField] private GameObject _fallbackButton;
    [SerializeField] private GameObject _exitButton;

    [Header("Settings")]
    [SerializeField] private bool _autoStart = false;

    private const string TEMP_RUNNER_NAME = "TempNetworkRunner";
    private const string SESSION_PREFIX_SERVER = "server";
    private const string SESSION_PREFIX_ROOM = "room";
    /// <summary>
    /// Set to Application.version in Awake before any session name is built, so builds of different
    /// versions end up in different sessions.
    /// </summary>
    private string _sessionPrefix;

    private bool _isServer = false;
    private bool _isConnecting = false;

    private AuthService _authService = new AuthService();
    public bool IsServerAvailable { get; private set; }

    /// <summary>
    /// The order of steps matters: the buttons are hidden first so nothing is clickable before
    /// availability is known, and the app id is written only after ConfigLoader.Load completes so
    /// the override is in place before any connect path below runs.
    /// </summary>
    private async void Awake()
    {
        if (_loginButton != null)
        {
            _loginButton.SetActive(false);
        }
        if (_loginButtonStatus != null)
        {
            _loginButtonStatus.SetActive(false);
        }
        if (_guestButton != null)
        {
            _guestButton.SetActive(false);
        }
        if (_fallbackButton != null)
        {
            _fallbackButton.SetActive(false);
        }

        InitializeServerSettings();

        // A NetSystem already in the scene means networking is set up, so this duplicate bootstrap
        // removes itself before starting any async work.
        if (IsNetSystemAlreadyActive())
        {
            Destroy(gameObject);
            return;
        }

        _sessionPrefix = Application.version;

        SetStatus("Initializing system...");
        await CleanupExistingSystem();

        // Load configs
        await ConfigLoader.Load();
        
        // Keeps the serialized app id when no config was loaded or the config carries no
        // appIdFusion value.
        _appSettings.AppSettings.AppIdFusion = ConfigLoader.Loaded?.appIdFusion
            ?? _appSettings.AppSettings.AppIdFusion;

        if (_autoStart)
        {
            await AutoConnect();
        }
        else if (!_isServer)
        {
            await CheckServerAvailability();
        }
    }

    private void InitializeServerSettings()
    {
        _isServer = false;
    }

    private bool IsNetSystemAlreadyActive()
    {
        return FindObjectsByType<NetSystem>(FindObjectsSortMode.None).Length > 0;
    }

    /// <summary>
    /// Probes by starting a temporary runner as a client in the server session. IsServerAvailable
    /// takes result.Ok, the runner is shut down, and the buttons are switched to match. Any
    /// exception counts as unavailable, and the finally block destroys the temporary object on both
    /// paths. Server builds skip the probe and report false.
    /// </summary>
    public async Task<bool> CheckServerAvailability()
    {
        if (_isServer)
        {
            IsServerAvailable = false;
            return false;
        }

        SetStatus("Checking server availability...");

        GameObject tempRunnerObject = null;

        try
        {
            tempRunnerObject = new GameObject(TEMP_RUNNER_NAME);
            var tempRunner = tempRunnerObject.AddComponent<NetworkRunner>();

            var startArgs = new StartGameArgs
            {
                GameMode = GameMode.Client,
                SessionName = GetSessionName(GameMode.Client)
            };

            var result = await tempRunner.StartGame(startArgs);

            IsServerAvailable = result.Ok;
            await tempRunner.Shutdown();

            Debug.Log($"Server availability check: {IsServerAvailable}");

            string message = IsServerAvailable
                ? $"Server available!"
                : $"Server unavailable.\nJoin self-hosted room.";

            SetStatus(message);

            ActivateButtons(IsServerAvailable);

            return IsServerAvailable;
        }
        catch (Exception ex)
        {
            IsServerAvailable = false;
            Debug.LogWarning($"Server availability check failed: {ex.Message}");

            SetStatus($"Server unavailable.\nJoin self-hosted room.");

            // AUTH: Error path, show the fallback button
            ActivateButtons(IsServerAvailable);

            return false;
        }
        finally
        {
            if (tempRunnerObject != null)
            {
                Destroy(tempRunnerObject);
            }
        }
    }

    // AUTH: Activate or deactivate buttons according to the authentication mode.
    private void ActivateButtons(bool serverAvailable)
    {
        // Returns without changing any listener or visibility if any of the three button
        // references is missing.
        if (_loginButton == null || _guestButton == null || _fallbackButton == null)
        {
            return;
        }

        var loginBtnComponent = _loginButton.GetComponent<Button>();
        var guestBtnComponent = _guestButton.GetComponent<Button>();
        var fallbackBtnComponent = _fallbackButton.GetComponent<Button>();

        // Remove existing listeners to avoid duplicate subscriptions.
        loginBtnComponent.onClick.RemoveAllListeners();
        guestBtnComponent.onClick.RemoveAllListeners();
        fallbackBtnComponent.onClick.RemoveAllListeners();

        // Configure listeners.
        loginBtnComponent.onClick.AddListener(async () => await ConnectToOfficialServer(true));
        // Clicking login or guest hides both buttons. Because the connect handler is an async
        // lambda, the buttons hide while the connection is still being awaited.
        loginBtnComponent.onClick.AddListener(() => _loginButton.SetActive(false));
        loginBtnComponent.onClick.AddListener(() => _guestButton.SetActive(false));

        guestBtnComponent.onClick.AddListener(async () => await ConnectToOfficialServer(false));
        guestBtnComponent.onClick.AddListener(() => _guestButton.SetActive(false));
        guestBtnComponent.onClick.AddListener(() => _loginButton.SetActive(false));

        fallbackBtnComponent.onClick.AddListener(async () => await ConnectToFallback());
        fallbackBtnComponent.onClick.AddListener(() => _fallbackButton.SetActive(false));

        // Show or hide buttons.
        _loginButton.SetActive(serverAvailable);
        _guestButton.SetActive(serverAvailable);
        // Only one path is offered: login and guest when the server answered, and the fallback
        // button otherwise.
        _fallbackButton.SetActive(!serverAvailable);
    }

    // AUTH: Connect to the official server.
    public async Task ConnectToOfficialServer(bool useToken = false)
    {
        // Stays null for guest connects. With useToken it is filled from LoginAsync, and a failed
        // login returns before any runner is created.
        string token = null;

        if (useToken)
        {
            _authService.HasToken(); // Has token? => do not touch

            SetStatus("Logging in...");
            try
            {
                token = await _authService.LoginAsync(clientId: "arena");
                Debug.Log("Login successful.");
                SetStatus("Login successful!");
            }
            catch(Exception ex)
            {
                SetStatus("Login failed.");
                Debug.LogError(ex);
                return;
            }
        }

        if (!ValidateConnectionRequest())
        {
            return;
        }

        // Set only after validation and cleared in finally, so a failed or throwing attempt still
        // allows the next click.
        _isConnecting = true;
        try
        {
            SetStatus("Connecting to official server...");
            if (!await TryStartRunner(GameMode.Client, GetSessionName(GameMode.Client), token))
            {
                SetStatus("Failed to connect to official server.");
            }
        }
        finally
        {
            _isConnecting = false;
        }
    }

    // Fallback: Connect to the "fallback server".
    public async Task ConnectToFallback()
    {
        if (!ValidateConnectionRequest())
        {
            return;
        }

        _isConnecting = true;
        try
        {
            SetStatus("Connecting in fallback mode...");
            // Fallback uses AutoHostOrClient with the room-prefixed name, so players meet in a
            // separate self-hosted session rather than the dedicated server's.
            if (!await TryStartRunner(GameMode.AutoHostOrClient, GetSessionName(GameMode.AutoHostOrClient)))
            {
                SetStatus("Failed to connect in fallback mode.");
            }
        }
        finally
        {
            _isConnecting = false;
        }
    }

    // Verify whether a connection attempt is possible.
    private bool ValidateConnectionRequest()
    {
        // Rejects overlapping attempts, for example a second click while the first TryStartRunner
        // is still awaiting.
        if (_isConnecting)
        {
            Debug.LogWarning("Connection already in progress.");
            return false;
        }

        if (_isServer)
        {
            Debug.LogWarning("Cannot connect to server from server build.");
            return false;
        }
        return true;
    }

    private void SetStatus(string message)
    {
        if (_statusText != null)
        {
            _statusText.text = message;
        }
        Debug.Log(message);
    }

    private async Task CleanupExistingSystem()
    {
        // Shuts the old runner down before destroying its object immediately, so the next prefab
        // instance does not run alongside the previous system.
        if (NetSystem.Instance?.Runner != null)
        {
            await NetSystem.Instance.Runner.Shutdown();
            DestroyImmediate(NetSystem.Instance.gameObject, true);
        }
    }

    private async Task AutoConnect()
    {
        // Server builds host the server session. Clients first try that session with any stored
        // token and fall back to a self-hosted room only if that start fails.
        if (_isServer)
        {
            await TryStartRunner(GameMode.Server, GetSessionName(GameMode.Server));
        }
        else
        {
            SetStatus("Connecting to official server...");
            if (await TryStartRunner(GameMode.Client, GetSessionName(GameMode.Client), _authService.GetToken()))
            {
                return;
            }

            SetStatus("Falling back to client host mode...");
            await TryStartRunner(GameMode.AutoHostOrClient, GetSessionName(GameMode.AutoHostOrClient));
        }
    }

    private string GetSessionName(GameMode mode)
    {
        // Server and client share the server prefix so they find each other, and other modes use
        // the room prefix. With version 1.2.0, Client gives server-1.2.0 and AutoHostOrClient
        // gives room-1.2.0.
        string prefix = (mode == GameMode.Server || mode == GameMode.Client)
            ? SESSION_PREFIX_SERVER
            : SESSION_PREFIX_ROOM;

        return $"{prefix}-{_sessionPrefix}";
    }

    private async Task<bool> TryStartRunner(GameMode mode, string sessionName, string token = null)
    {
        GameObject system = null;
        try
        {
            // The next line expects NetSystem.Instance to be the system just instantiated. Success
            // is judged only by StartRunner completing without an exception.
            system = Instantiate(_systemPrefab);

            await NetSystem.Instance.StartRunner(mode, sessionName, token);

            Debug.Log($"Network runner started in {mode} mode");

            SetStatus("Connected!");
            return true;

        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to start network runner in {mode} mode: {ex.Message}");
            SetStatus("Connection failed.");

            // Destroys the failed instance so a retry instantiates a fresh prefab.
            if (system != null)
            {
                DestroyImmediate(system, true);
            }
            return false;
        }
    }

    public void Exit()
    {
        Application.Quit();
    }
}
