/*
 * Scene singleton whose Exit tears down the NetSystem object and returns to the Bootstrap scene,
 * while any second instance destroys itself in Awake.
 */
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void Exit()
    {
        if (NetSystem.Instance != null)
        {
            Destroy(NetSystem.Instance.gameObject);
        }
        
        SceneManager.LoadScene("Bootstrap");
    }
}
