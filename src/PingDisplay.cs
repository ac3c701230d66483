/*
 * Shows the local player's round-trip ping in milliseconds, polled from the player registry at a
 * fixed interval. Start caches the runner, the registry and the local player reference, and the
 * text is rewritten through a reused StringBuilder only when the rounded value changes.
 */
using UnityEngine;
using TMPro;
using System.Text;
using Fusion;

public class PingDisplay : MonoBehaviour
{
    public TextMeshProUGUI pingText;
    public float refreshRate = 2f; // Updates every two seconds
    
    private float timer;
    private NetworkRunner runner;
    private NetPlayers netPlayers;
    private PlayerRef localPlayer;
    private int lastPingMs = -1;
    private StringBuilder stringBuilder = new StringBuilder(8);
    private const string MS_SUFFIX = "ms";
    
    void Start()
    {
        runner = NetSystem.Instance != null ? NetSystem.Instance.Runner : null;
        netPlayers = NetPlayers.Instance;
        // If the runner is absent or not running, localPlayer stays the default PlayerRef, and
        // that value is what gets queried later.
        localPlayer = runner != null && runner.IsRunning ? runner.LocalPlayer : default;
        timer = 0f;
        
        // Shows "-1ms" until the first reading arrives.
        UpdatePingDisplay(-1);
    }
    
    void Update()
    {
        timer += Time.unscaledDeltaTime;
        
        // Each interval, the ping in seconds is converted to rounded milliseconds; for example,
        // 0.0456 becomes 46, while -1 passes through unchanged and shows "-1ms".
        if (timer >= refreshRate)
        {
            // Get ping from Fusion using NetPlayers (client side connection info)
            double ping = netPlayers.GetPlayerPing(localPlayer);
            
            // Convert to int milliseconds
            int pingMs = ping != -1 ? Mathf.RoundToInt((float)(ping * 1000)) : -1;
            
            // Only update if ping changed
            if (pingMs != lastPingMs)
            {
                lastPingMs = pingMs;
                UpdatePingDisplay(pingMs);
            }
            
            // Restarting at zero drops any time past the interval, so polls land slightly later
            // than every refreshRate seconds.
            timer = 0f;
        }
    }
    
    private void UpdatePingDisplay(int pingMs)
    {
        if (pingText == null)
            return;
        
        // Use StringBuilder for efficient string concatenation
        stringBuilder.Clear();
        stringBuilder.Append(pingMs);
        stringBuilder.Append(MS_SUFFIX);
        
        pingText.text = stringBuilder.ToString();
    }
}
