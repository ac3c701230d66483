/*
 * Reads a JSON file from StreamingAssets into a Config object held in ConfigLoader.Loaded. Callers
 * must await Load before reading Loaded, which stays null if the file is missing or fails to read
 * or parse.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

[Serializable]
public class Config
{
    public string appIdFusion;
    public string authBaseUrl;
    public string tokenSecret;
}

public static class ConfigLoader
{
    private const string FileName = "config.json";
    public static Config Loaded { get; private set; }

    public static async Task Load()
    {
        try
        {
            // StreamingAssets must be read via Application.streamingAssetsPath
            string path = Path.Combine(Application.streamingAssetsPath, FileName);
            if (!File.Exists(path))
            {
                Debug.LogError($"Config file not found at: {path}");
                Loaded = null;
                return;
            }

            string json = await File.ReadAllTextAsync(path);
            // JsonUtility fills Config's public fields by matching JSON key names, and any key
            // absent from the file leaves its string field null.
            Loaded = JsonUtility.FromJson<Config>(json);
        }
        catch (Exception e)
        {
            Debug.LogError($"Config load/parse failed: {e.Message}");
            Loaded = null;
        }
    }
}
