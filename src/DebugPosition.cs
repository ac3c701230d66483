/*
 * Shows the local player's x and y position in a text field at a fixed interval. Start caches the
 * runner, the player registry and the local player reference, and the player's transform is
 * fetched from the registry until it is found.
 */
using UnityEngine;
using TMPro;
using Fusion;

public class DebugPosition : MonoBehaviour
{
    public TextMeshProUGUI positionText;
    public float refreshRate = 0.2f;
    private float timer;
    private Transform playerTransform;
    private NetworkRunner runner;
    private NetPlayers netPlayers;
    private PlayerRef localPlayer;

    void Start()
    {
        runner = NetSystem.Instance != null ? NetSystem.Instance.Runner : null;
        netPlayers = NetPlayers.Instance;
        localPlayer = runner != null && runner.IsRunning ? runner.LocalPlayer : default;
        timer = 0f;
        playerTransform = GetPlayerTransform();
    }

    private Transform GetPlayerTransform()
    {
        var player = netPlayers.GetPlayerEntity(localPlayer);
        if (player != null)
            return player.transform;
        return null;
    }

    void Update()
    {
        timer += Time.unscaledDeltaTime;
        // While the transform is still missing, the timer is not reset, so once the interval has
        // passed the lookup is retried on every frame.
        if (timer >= refreshRate)
        {
            if (playerTransform == null)
            {
                playerTransform = GetPlayerTransform();
                return;
            }
            timer = 0f;
            UpdatePositionDisplay();
        }
    }

    private void UpdatePositionDisplay()
    {
        if (positionText != null)
        {
            Vector3 pos = playerTransform.position;
            // Two decimals per axis; for example, position (3.14159, -2.5) shows "3.14, -2.50".
            positionText.text = $"{pos.x:F2}, {pos.y:F2}";
        }
    }
}
