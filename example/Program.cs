// The engine's part: registers the build's two scenes, loads the start-up scene, then reads
// commands from standard input (keyboard, mouse, time, the cloud's other clients) and prints the
// screen on "show". Commands are listed in README.md.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

static class Program
{
    static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.version = "1.0";
        bool autoStart = args.Contains("--auto-start");
        Scenes.BuildPrefabs();
        SceneManager.AddToBuild("Bootstrap", () => Scenes.Bootstrap(autoStart));
        SceneManager.AddToBuild("Game", Scenes.Game);
        Engine.Start("Bootstrap");

        string line;
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                Run(words, line);
            }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException)
            {
                Console.WriteLine($"? {line}");
            }
        }
        if (!Engine.HasQuit) Application.Quit();
        return 0;
    }

    static void Run(string[] words, string line)
    {
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "wait": Engine.Run(Number(1)); break;
            case "click": Click(words[1]); break;
            case "type": Active<TMP_InputField>(words[1]).text = line.Split(' ', 3).ElementAtOrDefault(2) ?? ""; break;
            case "toggle": var toggle = Active<Toggle>(words[1]); toggle.isOn = !toggle.isOn; break;
            case "hold": Scenes.Input[words[1]].SetPressed(true); break;
            case "release": Scenes.Input[words[1]].SetPressed(false); break;
            case "move": Scenes.Input["Move"].SetValue(new Vector2(Number(1), Number(2))); break;
            case "point": Scenes.Input["Look"].SetValue(new Vector2(Number(1), Number(2))); break;
            case "join": Join(words.ElementAtOrDefault(1)); break;
            case "leave": Leave(int.Parse(words[1])); break;
            case "seed": Random.InitState(int.Parse(words[1])); break;
            case "show": Console.Write(Screen()); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine($"? {line}"); break;
        }
    }

    static T Active<T>(string name) where T : Component =>
        Object.FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(c => c.name == name)
        ?? throw new FormatException();

    /// <summary>The pointer enters the button, presses and releases it: a click.</summary>
    static void Click(string name)
    {
        var button = Active<Button>(name);
        var data = new PointerEventData(EventSystem.current);
        foreach (var handler in button.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(data);
        foreach (var handler in button.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(data);
        foreach (var handler in button.GetComponents<IPointerUpHandler>()) handler.OnPointerUp(data);
        button.onClick.Invoke();
    }

    static NetworkRunner Runner => Object.FindObjectsByType<NetworkRunner>(FindObjectsSortMode.None).FirstOrDefault(r => r.IsRunning);

    static void Join(string token)
    {
        var player = Runner?.ConnectClient(token == null ? null : Encoding.UTF8.GetBytes(token)) ?? PlayerRef.None;
        Console.WriteLine(player == PlayerRef.None ? "join refused" : $"player {player.PlayerId} joined");
    }

    static void Leave(int id)
    {
        bool left = Runner?.DisconnectClient(PlayerRef.FromIndex(id)) ?? false;
        Console.WriteLine(left ? $"player {id} left" : $"no player {id}");
    }

    /// <summary>Every active text, button, input field, toggle and slider by its object's name,
    /// then the camera, the entities and the weapons on the ground.</summary>
    static string Screen()
    {
        var screen = new StringBuilder("--- screen\n");
        var roots = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.parent == null);
        foreach (var root in roots) Describe(root, screen);

        if (Camera.main != null) screen.AppendLine($"camera at {Position(Camera.main.transform.position)}");
        foreach (var entity in Object.FindObjectsByType<Entity>(FindObjectsSortMode.None).Where(e => e.Object != null && e.Object.IsValid))
        {
            var stats = entity.NetworkedStats;
            var state = entity.NetworkedState;
            var player = entity.GetComponent<Player>();
            var enemy = entity.GetComponent<Enemy>();
            var flags = new[]
            {
                (state.isMoving, "moving"), (state.isSprintHeld, "sprint-held"), (state.isSprintEnabled, "sprinting"),
                (state.isDashing, "dashing"), (state.isAttacking, "attacking"), (state.isDying, "dying"),
                (state.isKnockedBack, "knocked-back"), (state.colliderDisabled, "collider-off"),
                (player != null && player.IsAuthenticated, "authenticated"),
            }.Where(f => f.Item1).Select(f => f.Item2);
            screen.Append($"entity {(player != null ? player.Username : entity.name)} at {Position(entity.transform.position)}");
            screen.Append($" weapon {entity.NetworkedEquipment.weaponID} health {stats.healthCurrent:F1}/{stats.healthMax:F0} stamina {stats.staminaCurrent:F1}/{stats.staminaMax:F0}");
            screen.Append($" look {Position(state.lookDirection)}");
            if (entity.GetComponentInChildren<EntityFace>() is { } face) screen.Append($" face {Position(face.transform.localPosition)}");
            if (enemy != null && enemy.StateMachine != null) screen.Append($" state {enemy.StateMachine.GetCurrentStateType()}");
            screen.AppendLine($" [{string.Join(' ', flags)}]");
        }
        foreach (var weapon in Object.FindObjectsByType<WeaponOnGround>(FindObjectsSortMode.None).Where(w => w.Object != null && w.Object.IsValid))
        {
            screen.AppendLine($"ground weapon {weapon.NetworkedWeaponPrefabId} at {Position(weapon.transform.position)}");
        }
        return screen.ToString();
    }

    static void Describe(Transform node, StringBuilder screen)
    {
        if (!node.gameObject.activeInHierarchy) return;
        string name = node.name;
        if (node.GetComponent<TMP_Text>() is { } text)
        {
            screen.Append($"{name}: {text.text.Replace("\n", "\\n")}");
            screen.AppendLine(text is TextMeshPro ? $" (size {text.fontSize:0.#})" : "");
        }
        if (node.GetComponent<Button>() != null)
        {
            float scale = node.localScale.x, alpha = node.GetComponent<CanvasGroup>()?.alpha ?? 1f;
            screen.Append($"{name} [button]");
            if (MathF.Abs(scale - 1f) > 0.005f) screen.Append($" scale {scale:F2}");
            if (alpha < 0.995f) screen.Append($" alpha {alpha:F2}");
            screen.AppendLine();
        }
        if (node.GetComponent<TMP_InputField>() is { } input) screen.AppendLine($"{name} [input] {input.text}");
        if (node.GetComponent<Toggle>() is { } toggle) screen.AppendLine($"{name} [toggle {(toggle.isOn ? "on" : "off")}]");
        if (node.GetComponent<Slider>() is { } slider) screen.AppendLine($"{name} [slider {slider.value:F1}/{slider.maxValue:F0}]");
        foreach (Transform child in node) Describe(child, screen);
    }

    static string Position(Vector2 p) => $"({p.x:F2}, {p.y:F2})";
}
