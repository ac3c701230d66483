// Stand-in for the Unity engine's runtime services: Debug (to standard output), Application,
// PlayerPrefs (a file under persistentDataPath) and JsonUtility (public fields).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
    }

    public static class Application
    {
        private static readonly HttpClient _browser = new();

        /// <summary>The player settings' version; the example sets it.</summary>
        public static string version { get; set; } = "";

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>UNITY_PERSISTENT_DATA_PATH when set (tests use their own folder).</summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is { Length: > 0 } path
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-stand-in");

        /// <summary>The system browser of a user who is already signed in: it requests the page.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log($"Browser opens {url}");
            Task.Run(async () =>
            {
                try
                {
                    var response = await _browser.GetAsync(url);
                    Debug.Log($"Browser: {url} answered {(int)response.StatusCode}");
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"Browser: {url} failed: {e.Message}");
                }
            });
        }

        public static void Quit() => Engine.Quit();
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values =>
            _values ??= File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (_values == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions _options = new() { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
    }
}
