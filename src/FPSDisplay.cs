/*
 * Counts frames over a fixed span of unscaled time and shows the average rate as an integer
 * followed by "fps". The text is rewritten only when the rounded value changes, and the
 * StringBuilder is reused on each rewrite.
 */
using UnityEngine;
using TMPro;
using System.Text;

public class FPSDisplay : MonoBehaviour
{
    public TextMeshProUGUI fpsText;
    public float refreshRate = 0.5f; // Updates every half second
    
    private float timer;
    private int frameCount = 0;
    private int lastFPSInt = -1;
    private StringBuilder stringBuilder = new StringBuilder(8);
    private const string FPS_SUFFIX = "fps";
    
    void Start()
    {
        timer = 0f;
        frameCount = 0;
        
        // Shows "-1fps" until the first interval completes.
        UpdateFPSDisplay(-1);
    }
    
    void Update()
    {
        if (fpsText == null)
            return;
            
        frameCount++;
        // Unscaled time keeps the rate correct when Time.timeScale is changed or set to zero.
        timer += Time.unscaledDeltaTime;
        
        if (timer >= refreshRate)
        {
            // Average over the interval; for example, 31 frames in 0.52 s gives 59.6, which rounds
            // to 60.
            int fps = Mathf.RoundToInt(frameCount / timer);
            
            // Only update if FPS changed
            if (fps != lastFPSInt)
            {
                lastFPSInt = fps;
                UpdateFPSDisplay(fps);
            }
            
            // The timer restarts at zero rather than subtracting refreshRate, so the time past the
            // interval is dropped.
            timer = 0f;
            frameCount = 0;
        }
    }
    
    private void UpdateFPSDisplay(int fps)
    {
        if (fpsText == null)
            return;
        
        // Use StringBuilder for efficient string concatenation
        stringBuilder.Clear();
        stringBuilder.Append(fps);
        stringBuilder.Append(FPS_SUFFIX);
        
        fpsText.text = stringBuilder.ToString();
    }
}
