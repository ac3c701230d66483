using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// One test a job of shared/JOBS.md, played through the example as a player would.
/// </summary>
public class JobTests
{
    const string Fallback = "wait 1; click FallbackButton; wait 1";

    [Fact]
    public void StartupCheckOffersFallbackOfflineAndLoginOnline()
    {
        var offline = Play.Screens(Play.Run("wait 1; show"))[0];
        Assert.Contains("StatusText: Server unavailable.\\nJoin self-hosted room.", offline);
        Assert.Contains("FallbackButton [button]", offline);
        Assert.Contains("ExitButton [button]", offline);
        Assert.DoesNotContain("LoginButton", offline);
        Assert.DoesNotContain("GuestButton", offline);

        var online = Play.Screens(Play.Run("wait 1; show", online: true))[0];
        Assert.Contains("StatusText: Server available!", online);
        Assert.Contains("LoginButton [button]", online);
        Assert.Contains("GuestButton [button]", online);
        Assert.DoesNotContain("FallbackButton", online);
    }

    [Fact]
    public void SelfHostedRoomSpawnsTheGuestWithTheHud()
    {
        var output = Play.Run("wait 1; click FallbackButton; wait 2.5; show");
        var screen = Play.Screens(output)[0];
        Assert.Contains("Connecting in fallback mode...", output);
        Assert.Contains("session 'room-1.0' started as Host", output);
        Assert.Contains("entity Guest_1 at (0.00, 0.00)", screen);
        Assert.Contains("camera at (0.00, 0.00)", screen);
        Assert.Contains("FPSText: 60fps", screen);
        Assert.Contains("PingText: 0ms", screen);
        Assert.Contains("PositionText: 0.00, 0.00", screen);
        Assert.Contains("VersionText: v1.0", screen);
    }

    [Fact]
    public void GuestJoinsTheOfficialServerUnauthenticated()
    {
        var output = Play.Run("wait 1; click GuestButton; wait 1; show", online: true);
        Assert.Contains("Network runner started in Client mode", output);
        var guest = Play.Entity(Play.Screens(output)[0], "Guest_1");
        Assert.NotEmpty(guest);
        Assert.DoesNotContain("authenticated", guest);
    }

    [Fact]
    public void LoginAuthenticatesAndKeepsTheTokenForTheNextRun()
    {
        string data = Play.NewFolder();
        using (new SignInService())
        {
            var output = Play.Run("wait 1; click LoginButton; wait 3; show", online: true, data: data);
            Assert.Contains("Logging in...", output);
            Assert.Contains("Login successful!", output);
            var screen = Play.Screens(output)[0];
            Assert.Contains("authenticated", Play.Entity(screen, "Guest_1"));
            Assert.Contains("UsernameInput [input]", screen);
            Assert.DoesNotContain("ChatButton", screen);
        }
        Assert.Contains("arena_token", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));

        var nextRun = Play.Run("wait 2; show", online: true, data: data, args: "--auto-start");
        Assert.Contains("authenticated", Play.Entity(Play.Screens(nextRun)[0], "Guest_1"));

        var serviceDown = Play.Run("wait 1; click LoginButton; wait 1; show", online: true);
        Assert.Contains("StatusText: Login failed.", Play.Screens(serviceDown)[0]);
        Assert.DoesNotContain("Connecting to official server", serviceDown);
    }

    [Fact]
    public void UsernameIsCheckedThenSetAndTheFormHides()
    {
        using var signIn = new SignInService();
        var screens = Play.Screens(Play.Run(
            "wait 1; click LoginButton; wait 3; click SubmitButton; show; type UsernameInput abcdefghijklmnopq; click SubmitButton; wait 0.1; show;" +
            "type UsernameInput alice_w; click SubmitButton; wait 0.1; show; wait 1.6; show", online: true));
        Assert.Contains("UsernameStatus: Username cannot be empty!", screens[0]);
        Assert.Contains("UsernameStatus: Username must be 16 characters or fewer.", screens[1]);
        Assert.Contains("UsernameStatus: Username set successfully!", screens[2]);
        Assert.Contains("UserNameText: alice_w", screens[2]);
        Assert.NotEmpty(Play.Entity(screens[2], "alice_w"));
        Assert.DoesNotContain("UsernameInput", screens[3]);
        Assert.Contains("ChatButton [button]", screens[3]);

        var cancel = Play.Screens(Play.Run("wait 1; click LoginButton; wait 3; click CancelButton; show; wait 1.5; show", online: true));
        Assert.Contains("UsernameStatus: Disconnecting...", cancel[0]);
        Assert.Contains("StatusText: Server available!", cancel[1]);
    }

    [Fact]
    public void AutoStartFallsBackToAHostedRoomOffline()
    {
        var output = Play.Run("wait 2; show", args: "--auto-start");
        Assert.Contains("Falling back to client host mode...", output);
        Assert.Contains("session 'room-1.0' started as Host", output);
        Assert.NotEmpty(Play.Entity(Play.Screens(output)[0], "Guest_1"));
    }

    [Fact]
    public void MoveSprintAndLook()
    {
        var screens = Play.Screens(Play.Run(Fallback + "; move -1 0; wait 1; show; hold Sprint; wait 1; show; release Sprint; move 0 0; point 1500 540; wait 0.2; show"));
        Assert.Equal(-4f, Play.X(screens[0], "Guest_1"), 0.2f);
        Assert.Equal(Play.X(screens[0], "Guest_1"), Play.CameraX(screens[0]), 0.01f);
        Assert.Contains("sprinting", Play.Entity(screens[1], "Guest_1"));
        Assert.Equal(-12f, Play.X(screens[1], "Guest_1"), 0.3f);
        Assert.Equal(80f, Play.Stamina(screens[1], "Guest_1"), 1f);
        Assert.Contains("look (1.00, 0.00) face (0.10, 0.00)", Play.Entity(screens[2], "Guest_1"));
    }

    [Fact]
    public void DashMovesFastWithoutItsColliderAndNeedsADirection()
    {
        var screens = Play.Screens(Play.Run(Fallback + "; hold DashToMoveDirection; wait 0.1; show; release DashToMoveDirection;" +
            "move -1 0; wait 0.1; move 0 0; wait 0.1; hold DashToMoveDirection; wait 0.05; show; wait 0.5; show"));
        Assert.DoesNotContain("dashing", Play.Entity(screens[0], "Guest_1"));
        Assert.Contains("dashing collider-off", Play.Entity(screens[1], "Guest_1"));
        Assert.Equal(-0.4f - 3f, Play.X(screens[2], "Guest_1"), 0.3f);
        Assert.DoesNotContain("dashing", Play.Entity(screens[2], "Guest_1"));
    }

    [Fact]
    public void AttackHurtsKillsAndRespawns()
    {
        string attack = "hold Attack; wait 0.1; release Attack;";
        var screens = Play.Screens(Play.Run("seed 3;" + Fallback + "; join; point 1500 540; wait 0.2;" + attack + "show; wait 0.3;" +
            string.Concat(Enumerable.Repeat(attack + "wait 0.3;", 5)) + "show; wait 3; show"));
        Assert.Contains("DamageText: 20 (size 4)", screens[0]);
        Assert.Equal(80f, Play.Health(screens[0], "Guest_2"), 0.5f);
        Assert.Contains("knocked-back", Play.Entity(screens[0], "Guest_2"));
        Assert.Contains("DamageText: <color=red>40</color> (size 6)", screens[1]);
        Assert.Contains("dying", Play.Entity(screens[1], "Guest_2"));
        Assert.Matches(@"DeathTimerText: [123]", screens[1]);
        Assert.Contains("Guest_2 at (0.00, 0.00) weapon 0 health 100.0/100", screens[2]);
        Assert.DoesNotContain("DamageText", screens[2]);
    }

    [Fact]
    public void WeaponPickupTakesTheGroundWeaponInRangeOnly()
    {
        var screens = Play.Screens(Play.Run(Fallback + "; hold WeaponPickup; wait 0.1; release WeaponPickup; wait 0.1; show;" +
            "move 1 -0.5; wait 0.3; move 0 0; hold WeaponPickup; wait 0.1; show"));
        Assert.Contains("ground weapon 1", screens[0]);
        Assert.Contains("weapon 0 health 100.0/100", Play.Entity(screens[0], "Guest_1"));
        Assert.DoesNotContain("ground weapon", screens[1]);
        Assert.Contains("weapon 1 health 150.0/150", Play.Entity(screens[1], "Guest_1"));
    }

    [Fact]
    public void HealthAndStaminaRegenerate()
    {
        var screens = Play.Screens(Play.Run("seed 3;" + Fallback + "; join; point 1500 540; wait 0.2; hold Attack; wait 0.05; show; wait 1; show; wait 2; show"));
        Assert.Equal(80f, Play.Health(screens[0], "Guest_2"), 0.5f);
        Assert.Equal(90f, Play.Stamina(screens[0], "Guest_1"), 0.5f);
        Assert.Equal(82f, Play.Health(screens[1], "Guest_2"), 0.5f);
        Assert.Equal(97.5f, Play.Stamina(screens[1], "Guest_1"), 1f);
        Assert.Equal(100f, Play.Stamina(screens[2], "Guest_1"));
    }

    [Fact]
    public void EnemiesChaseAttackAndFleeBeyondTheirLeash()
    {
        var screens = Play.Screens(Play.Run("seed 5;" + Fallback + "; show; move 1 0; wait 1.3; move 0 0; show; wait 1; show;" +
            "move -1 0; hold Sprint; wait 0.4; show; wait 1.2; show"));
        Assert.Matches(@"entity Enemy2 at \((7|8|9|1[0-3])\.\d+, -?[0-3]\.\d+\).* state (Idle|Patrol)", screens[0]);
        Assert.Matches(@"state Chase \[moving sprint-held sprinting\]", Play.Entity(screens[1], "Enemy2"));
        Assert.Contains("state Attack", Play.Entity(screens[2], "Enemy2"));
        Assert.Contains("state Flee", Play.Entity(screens[3], "Enemy2"));
        Assert.Matches(@"state (Patrol|Idle)", Play.Entity(screens[4], "Enemy2"));
    }

    [Fact]
    public void ChatSendsForAuthenticatedPlayersOnly()
    {
        var guest = Play.Screens(Play.Run(Fallback + "; click ChatButton; show"))[0];
        Assert.DoesNotContain("ChatInput", guest);

        using var signIn = new SignInService();
        string messages = string.Concat(Enumerable.Range(1, 26).Select(i => $"click ChatButton; type ChatInput message {i}; click ChatButton;"));
        var screens = Play.Screens(Play.Run("wait 1; click LoginButton; wait 3; type UsernameInput alice; click SubmitButton; wait 2;" +
            "click ChatButton; show; type ChatInput " + new string('x', 300) + "; click ChatButton; click ChatButton; type ChatInput    ; click ChatButton; show;" +
            messages + "show", online: true));
        Assert.Contains("ChatInput [input]", screens[0]);
        Assert.Contains($"ChatText: [alice]:  {new string('x', 256)}\n", screens[1]);
        Assert.DoesNotContain("ChatInput", screens[1]);
        Assert.StartsWith("ChatText: [alice]:  message 2\\n", screens[2].Split('\n').First(l => l.StartsWith("ChatText")));
        Assert.Contains("[alice]:  message 26\n", screens[2]);
    }

    [Fact]
    public void SettingsSmoothTheCameraAndShowFullBars()
    {
        var screens = Play.Screens(Play.Run(Fallback + "; toggle SmoothCameraToggle; toggle BarsAlwaysOnToggle; move -1 0; wait 0.5; show"));
        Assert.True(Play.CameraX(screens[0]) > Play.X(screens[0], "Guest_1") + 0.3f);
        Assert.Contains("HealthBar [slider 100.0/100]", screens[0]);
    }

    [Fact]
    public void ExitReturnsToTheStartupScreenWhichQuits()
    {
        var output = Play.Run(Fallback + "; click ExitButton; wait 1.5; show; click ExitButton; wait 1; show");
        Assert.Contains("NetSystem destroyed - shutting down network runner", output);
        var screens = Play.Screens(output);
        Assert.Single(screens);
        Assert.Contains("StatusText: Server unavailable.\\nJoin self-hosted room.", screens[0]);
        Assert.DoesNotContain("entity", screens[0]);
    }

    [Fact]
    public void OtherPlayersJoinAuthenticatedByTheirTokenAndLeave()
    {
        string token = Play.Token("bob", DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600);
        var output = Play.Run(Fallback + $"; join; join {token}; join; join; wait 0.1; show; leave 3; leave 5; wait 0.1; show");
        var screens = Play.Screens(output);
        Assert.Contains("player 2 joined", output);
        Assert.DoesNotContain("authenticated", Play.Entity(screens[0], "Guest_2"));
        Assert.Contains("authenticated", Play.Entity(screens[0], "Guest_3"));
        Assert.NotEmpty(Play.Entity(screens[0], "Guest_5"));
        Assert.Contains("ChatButton [button]", screens[0]);
        Assert.DoesNotContain("UsernameInput", screens[0]);
        Assert.Contains("Player 3 (bob) left the game.", output);
        Assert.Empty(Play.Entity(screens[1], "Guest_3"));
        Assert.Empty(Play.Entity(screens[1], "Guest_5"));
    }

    [Fact]
    public void ButtonsFadeInAndScaleOnHover()
    {
        var screens = Play.Screens(Play.Run("wait 0.5; show; wait 1.2; show; click FallbackButton; wait 1; click ChatButton; wait 1; show"));
        Assert.Matches(@"FallbackButton \[button\] scale 0\.\d+ alpha 0\.[1-7]", screens[0]);
        Assert.Contains("FallbackButton [button]\n", screens[1]);
        Assert.Matches(@"ChatButton \[button\] scale 1\.(09|10)", screens[2]);
    }
}
