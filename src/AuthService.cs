/*
 * Signs a player in through an external browser flow and keeps the resulting token in PlayerPrefs.
 * LoginAsync posts a client id to the init endpoint, opens the returned auth URL in the browser,
 * then polls the status endpoint with the init token once a second until it reports ok or expired.
 * On ok the token is saved under a single PlayerPrefs key, which HasToken, GetToken and ClearToken
 * read and remove.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public class AuthService
{
    private const string DefaultBaseUrl = "https://login.example";
    /// <summary>
    /// Falls back to the default whenever the loaded config is absent or its auth URL is null or
    /// empty, and is evaluated again on each access.
    /// </summary>
    private static string BaseUrl => string.IsNullOrEmpty(ConfigLoader.Loaded?.authBaseUrl)
        ? DefaultBaseUrl
        : ConfigLoader.Loaded.authBaseUrl;
	private const string Token = "arena_token";
    private readonly HttpClient _http = new();

	public bool HasToken()
	{
		return PlayerPrefs.HasKey(Token);
	}

	public string GetToken()
	{
		return PlayerPrefs.GetString(Token, "");
	}
	
	public void ClearToken()
	{
		PlayerPrefs.DeleteKey(Token);
	}

    public async Task<string> LoginAsync(string clientId = "arena")
    {
        var body = "{\"clientId\":\"" + clientId + "\"}";
        var res  = await _http.PostAsync(
            BaseUrl + "/api/external-auth/init",
            new StringContent(body, Encoding.UTF8, "application/json"));

        string json    = await res.Content.ReadAsStringAsync();
        var    init    = JsonUtility.FromJson<InitResponse>(json);

        Application.OpenURL(init.authUrl);

        while (true)
        {
            string raw    = await _http.GetStringAsync(
                BaseUrl + "/api/external-auth/status?token=" + init.token);
            var    status = JsonUtility.FromJson<StatusResponse>(raw);

            if (status.status == "ok")
            {
				PlayerPrefs.SetString(Token, status.token);
				PlayerPrefs.Save();
                return status.token;
            }

            if (status.status == "expired")
                throw new Exception("Login expired.");

            await Task.Delay(1000);
        }
    }

    [Serializable] public class InitResponse   { public string token; public string authUrl; }
    [Serializable] public class StatusResponse { public string status; public string token; }
}
