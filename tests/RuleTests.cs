using System;
using System.IO;
using System.Threading.Tasks;
using Fusion;
using Fusion.Photon.Realtime;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The rules the jobs rest on, run on the game's own classes in this process.
/// </summary>
public class RuleTests
{
    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static string Secret => Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

    [Fact]
    public void TokensPassWithinTheGraceAndWithTheirSignatureOnly()
    {
        Assert.True(MiniTokenValidator.Validate(Play.Token("alice", Now + 60, Secret), Secret, out string userId));
        Assert.Equal("alice", userId);
        Assert.True(MiniTokenValidator.Validate(Play.Token("alice", Now - 298, Secret), Secret, out _));
        Assert.False(MiniTokenValidator.Validate(Play.Token("alice", Now - 302, Secret), Secret, out userId));
        Assert.Null(userId);

        string otherSecret = Convert.ToBase64String(new byte[] { 9, 9, 9 });
        Assert.False(MiniTokenValidator.Validate(Play.Token("alice", Now + 60, otherSecret), Secret, out _));
        Assert.False(MiniTokenValidator.Validate(Play.Token("al.ice", Now + 60, Secret), Secret, out _));
        Assert.False(MiniTokenValidator.Validate("not a token!", Secret, out _));
    }

    static Entity NewEntity(EntityData.NetworkStats stats)
    {
        var entity = new GameObject("Entity").AddComponent<Entity>();
        entity.NetworkedStats = stats;
        return entity;
    }

    [Fact]
    public void StaminaIsSpentAllOrNothing()
    {
        var entity = NewEntity(new EntityData.NetworkStats { staminaMax = 100f, staminaCurrent = 20f });
        var stats = entity.GetComponent<EntityStats>();

        Assert.False(stats.ConsumeStamina(25f));
        Assert.Equal(20f, entity.NetworkedStats.staminaCurrent);
        Assert.True(stats.ConsumeStamina(20f));
        Assert.Equal(0f, entity.NetworkedStats.staminaCurrent);
    }

    [Fact]
    public void SprintDrainsPerSecondAndEndsWhenStaminaRunsOutOrIsReleased()
    {
        var entity = NewEntity(new EntityData.NetworkStats { staminaMax = 100f, staminaCurrent = 30f, staminaSprintConsumption = 20f });
        var stats = entity.GetComponent<EntityStats>();
        entity.SetSprintHeld(true);
        entity.SetSprintEnabled(true);
        entity.SetMoving(true);

        stats.ConsumeSprintStamina(1f);
        Assert.Equal(10f, entity.NetworkedStats.staminaCurrent);
        Assert.True(entity.NetworkedState.isSprintEnabled);
        stats.ConsumeSprintStamina(1f);
        Assert.Equal(0f, entity.NetworkedStats.staminaCurrent);
        Assert.False(entity.NetworkedState.isSprintEnabled);

        entity.SetSprintEnabled(true);
        entity.SetSprintHeld(false);
        stats.ConsumeSprintStamina(1f);
        Assert.False(entity.NetworkedState.isSprintEnabled);
    }

    [Fact]
    public void RegenerationStopsAtTheMaximumAndPausesStaminaWhileItIsUsed()
    {
        var entity = NewEntity(new EntityData.NetworkStats
        {
            healthMax = 100f, healthCurrent = 99f, healthRegeneration = 2f,
            staminaMax = 100f, staminaCurrent = 50f, staminaRegeneration = 10f,
        });
        var stats = entity.GetComponent<EntityStats>();

        stats.RegenerateStats(1f);
        Assert.Equal(100f, entity.NetworkedStats.healthCurrent);
        Assert.Equal(60f, entity.NetworkedStats.staminaCurrent);

        foreach (Action<bool> use in new Action<bool>[] { entity.SetSprintEnabled, entity.SetDashing, entity.SetAttacking })
        {
            use(true);
            stats.RegenerateStats(1f);
            Assert.Equal(60f, entity.NetworkedStats.staminaCurrent);
            use(false);
        }
    }

    /// <summary>A prefab with an entity, spawned by a running runner as the game spawns one.</summary>
    static async Task<Entity> SpawnEntity(EntityData.NetworkStats stats, params Type[] components)
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var prefab = new GameObject("Fighter");
        prefab.transform.SetParent(holder.transform);
        prefab.AddComponent<NetworkObject>();
        var entity = prefab.AddComponent<Entity>();
        foreach (var type in components) prefab.AddComponent(type);
        entity.WeaponMountPoint = new GameObject("WeaponMount").transform;
        entity.WeaponMountPoint.SetParent(prefab.transform);
        entity.EntityData = ScriptableObject.CreateInstance<EntityData>();
        entity.EntityData.Stats = stats;

        if (string.IsNullOrEmpty(PhotonAppSettings.Global.AppSettings.AppIdFusion)) PhotonAppSettings.Global.AppSettings.AppIdFusion = "rule-tests";
        var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
        Assert.True((await runner.StartGame(new StartGameArgs { GameMode = GameMode.Single })).Ok);
        return runner.Spawn(prefab).GetComponent<Entity>();
    }

    [Fact]
    public async Task EnemyIdlesThenPatrolsAndFleesWithTenfoldRegenerationOnce()
    {
        var entity = await SpawnEntity(new EntityData.NetworkStats
        {
            healthMax = 100f, healthCurrent = 100f, healthRegeneration = 2f,
            staminaMax = 100f, staminaCurrent = 100f, staminaRegeneration = 10f,
        }, typeof(Enemy));
        var machine = entity.GetComponent<Enemy>().StateMachine;
        Assert.Equal(EnemyStateType.Idle, machine.GetCurrentStateType());

        for (int frame = 0; frame < 3 * 60 + 1; frame++) machine.Update();
        Assert.Equal(EnemyStateType.Patrol, machine.GetCurrentStateType());

        machine.TransitionToState(EnemyStateType.Flee);
        machine.TransitionToState(EnemyStateType.Flee);
        Assert.Equal(20f, entity.NetworkedStats.healthRegeneration);
        Assert.Equal(100f, entity.NetworkedStats.staminaRegeneration);
        Assert.True(entity.NetworkedState.isSprintEnabled);

        // At its flee target (its spawn point here) and healed: back to patrol, rates restored.
        machine.Update();
        Assert.Equal(EnemyStateType.Patrol, machine.GetCurrentStateType());
        Assert.Equal(2f, entity.NetworkedStats.healthRegeneration);
        Assert.Equal(10f, entity.NetworkedStats.staminaRegeneration);
        Assert.False(entity.NetworkedState.isSprintEnabled);
    }

    [Fact]
    public void WeaponIdsAreIndexesIntoTheLibrary()
    {
        var sword = new GameObject("Sword");
        var spear = new GameObject("Spear");
        var library = new GameObject("Library").AddComponent<PrefabLibrary>();
        library.Data = ScriptableObject.CreateInstance<PrefabLibraryData>();
        library.Data.WeaponPrefabs = new[] { sword, spear };

        Assert.Same(spear, library.GetWeaponPrefabById(1));
        Assert.Null(library.GetWeaponPrefabById(2));
        Assert.Null(library.GetWeaponPrefabById(-1));
        Assert.Equal(0, library.GetWeaponIdByPrefab(sword));
        Assert.Equal(-1, library.GetWeaponIdByPrefab(new GameObject("Axe")));
    }

    [Fact]
    public async Task AWeaponReplacesTheStatsButKeepsHealthAndStaminaFractions()
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var weapon = new GameObject("Spear");
        weapon.transform.SetParent(holder.transform);
        var weaponData = ScriptableObject.CreateInstance<WeaponData>();
        weaponData.entityStats = new EntityData.NetworkStats { healthMax = 200f, staminaMax = 40f, movementSpeed = 3f };
        weapon.AddComponent<Weapon>().WeaponData = weaponData;
        var library = PrefabLibrary.Instance ?? new GameObject("PrefabLibrary").AddComponent<PrefabLibrary>();
        library.Data = ScriptableObject.CreateInstance<PrefabLibraryData>();
        library.Data.WeaponPrefabs = new[] { weapon };

        var entity = await SpawnEntity(new EntityData.NetworkStats { healthMax = 100f, healthCurrent = 50f, staminaMax = 100f, staminaCurrent = 25f });
        entity.Render();

        var stats = entity.NetworkedStats;
        Assert.Equal((200f, 100f, 40f, 10f, 3f), (stats.healthMax, stats.healthCurrent, stats.staminaMax, stats.staminaCurrent, stats.movementSpeed));
    }

    [Fact]
    public async Task ConfigLoaderWithNoFileLogsAndLoadsNothing()
    {
        string path = Path.Combine(Application.streamingAssetsPath, "config.json");
        string aside = path + ".aside";
        var console = Console.Out;
        var log = new StringWriter();
        File.Move(path, aside);
        try
        {
            Console.SetOut(log);
            await ConfigLoader.Load();
        }
        finally
        {
            Console.SetOut(console);
            File.Move(aside, path);
        }
        Assert.Null(ConfigLoader.Loaded);
        Assert.Contains("Config file not found", log.ToString());

        await ConfigLoader.Load();
        Assert.Equal("http://127.0.0.1:5187", ConfigLoader.Loaded.authBaseUrl);
    }
}
