/*
 * Runs a shared chat log over Fusion RPCs. A first local toggle opens the input field and pauses
 * game input. A second toggle sends the trimmed, length-capped text to the state authority, which
 * prefixes the sender's username and rebroadcasts the line to every peer. Each peer appends the
 * line to its own capped history and redraws the whole log.
 */
using System.Collections.Generic;
using TMPro;
using Fusion;
using UnityEngine;

/// <summary>
/// Handles network-synced chat system with support for multiple messages and username display.
/// Provides input handling with message length and history limits.
/// </summary>
public class ChatHandler : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject _inputPanel;
    [SerializeField] private TMP_InputField _inputField;
    [SerializeField] private GameObject _messagePanel;
    [SerializeField] private TextMeshProUGUI _messageDisplay;

    private readonly List<string> _chatMessages = new();
    private readonly int _maxMessages = 25;
    private readonly int _maxMessageLength = 256;
    
    public static ChatHandler Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
    }

    public void ToggleChatInput()
    {
        // Keeps chat closed until this object is spawned on the network and the local player has
        // authenticated.
        if (Object == null || !Object.IsValid) 
            return;
            
        if (!NetPlayers.Instance.IsLocalPlayerAuthenticated()) 
            return;

        bool wasActive = _inputField.gameObject.activeSelf;
        _inputField.gameObject.SetActive(!wasActive);
        
        if (!wasActive)
        {
            NetInputManager.Instance.IsInputEnabled = false;
            _inputPanel.SetActive(true);
            _inputField.Select();
        }
        else
        {
            SendChatMessage();
            _inputPanel.SetActive(false);
            NetInputManager.Instance.IsInputEnabled = true;
        }
    }

    private void SendChatMessage()
    {
        var message = _inputField.text.Trim();
        _inputField.text = string.Empty;

        if (string.IsNullOrWhiteSpace(message)) 
            return;

        // The text is clamped here and again on the authority, because that RPC accepts calls from
        // any source; a 300-character message keeps its first 256 characters.
        message = message.Length > _maxMessageLength ? message.Substring(0, _maxMessageLength) : message;
        RPC_SendChatMessage(message);
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    private void RPC_SendChatMessage(string message, RpcInfo info = default)
    {
        message = message.Trim();
        if (string.IsNullOrWhiteSpace(message)) 
            return;
            
        message = message.Length > _maxMessageLength ? message.Substring(0, _maxMessageLength) : message;
        // The sender's name is looked up by the authority from the player who sent the RPC.
        string username = NetPlayers.Instance.GetPlayerUsername(info.Source);
        string formattedMessage = $"[{username}]:  {message}";
        
        Debug.Log($"[CHAT] {formattedMessage}");
        RPC_BroadcastChatMessage(formattedMessage);
    }

    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    private void RPC_BroadcastChatMessage(string message)
    {
        _chatMessages.Add(message);
        // Keeps the newest 25 lines, so the 26th line drops the oldest.
        if (_chatMessages.Count > _maxMessages)
        {
            _chatMessages.RemoveAt(0);
        }
        
        // With rich text off, TextMeshPro shows tags typed in a message as plain characters
        // instead of applying them.
        _messageDisplay.richText = false;
        _messageDisplay.text = string.Join("\n", _chatMessages);
    }
}
