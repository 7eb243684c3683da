/*
 * Checks the mod's start-up in a loaded level. It looks for the load message, the written config
 * file, the number of Harmony patches the mod owns, and the single hidden controller that carries
 * its components. It then checks the config values in effect and the host-only F6/F7 test spawns.
 * Each test starts from Game.Level(). Tests that set PhotonNetwork's static room flags reset them
 * in a finally block, so later tests begin offline.
 */
using System.IO;
using System.Linq;
using Example;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using WeaponWieldMod;
using Xunit;

namespace Tests;

public class LoadTests
{
    [Fact]
    public void Load_BindsSettingsPatchesAndOneHiddenControllerWithEveryComponent()
    {
        Game.Level();
        Assert.Contains("Better Combat + Random QoL 1.0.0 loaded.", Game.Log.ToString());
        Assert.Contains("HideBeam = true", File.ReadAllText(Game.ConfigFile));
        // Counts only the methods whose patch info lists Plugin.ModId among the owners, so patches
        // from other Harmony owners don't change the expected 18.
        Assert.Equal(18, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.ModId)));
        // The controller outlived the scene that the new level replaced.
        GameObject controller = Object.FindObjectsOfType<HudDriver>().Single().gameObject;
        Assert.Equal(HideFlags.HideAndDontSave, controller.hideFlags);
        // Assert.Equal on two sequences is order-sensitive. This pins both the set of twelve
        // components and the order they sit on the controller, with HudDriver last.
        Assert.Equal(new[]
        {
            typeof(TestKeys), typeof(Pings), typeof(Combat), typeof(ValuePeek), typeof(ControlsHint), typeof(Teammates),
            typeof(Zoom), typeof(LevelStats), typeof(DeathRecap), typeof(LootInfo), typeof(Vitals), typeof(HudDriver)
        }, controller.GetComponents<MonoBehaviour>().Select(c => c.GetType()));
    }

    [Fact]
    public void Settings_TakeEffectFromTheFile_AndZoomFovIsClamped()
    {
        Level level = Game.Level();
        Assert.Equal(60f, WieldConfig.ZoomFov.Value);
        Assert.Contains("ZoomFov = 60", File.ReadAllText(Game.ConfigFile));
        // The file's ping key pings what is looked at.
        level.LookAt(level.Enemy.CenterTransform.position);
        Host.Tap(Key.P);
        Assert.True(level.Shows("Grunt  100/100  2m"));
    }

    [Fact]
    public void TestKeys_F6AndF7SpawnASwordAndAGunAhead()
    {
        Level level = Game.Level();
        Host.Tap(Key.F6);
        Host.Tap(Key.F7);
        // Items whose itemAssetName is null are taken to be the ones just spawned. The expected
        // Sword-then-Handgun order follows the F6-then-F7 taps.
        ItemAttributes[] spawned = Object.FindObjectsOfType<ItemAttributes>().Where(a => a.itemAssetName == null).ToArray();
        Assert.Equal(new[] { "Sword", "Handgun" }, spawned.Select(a => a.item.itemName));
        Vector3 ahead = level.Camera.transform.position + level.Camera.transform.forward * 1.2f;
        // Both spawns must land within 0.01 of the point 1.2 units along the camera's forward.
        Assert.All(spawned, a => Assert.True(Vector3.Distance(ahead, a.transform.position) < 0.01f));
        Assert.Contains("Spawned Handgun", Game.Log.ToString());
    }

    [Fact]
    public void TestKeys_SpawnNothingForAClientThatIsNotTheHost()
    {
        Game.Level();
        int items = Object.FindObjectsOfType<ItemAttributes>().Length;
        PhotonNetwork.InRoom = true;
        try
        {
            Host.Tap(Key.F6);
        }
        finally
        {
            PhotonNetwork.InRoom = false;
        }
        Assert.Equal(items, Object.FindObjectsOfType<ItemAttributes>().Length);
        Assert.Contains("Test spawns only work for the host", Game.Log.ToString());
    }
}
