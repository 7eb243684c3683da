/*
 * Starts the mod: stores the logger, binds the config, applies the Harmony patches and sets up the
 * network events. It then creates one hidden controller object that survives scene loads and adds
 * every feature component to it.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using REPOLib.Modules;
using UnityEngine;

namespace WeaponWieldMod
{
// Entry point: binds the config, applies the Harmony patches, sets up networking and
// adds the components that run the mod to a persistent controller object.
[BepInDependency("REPOLib", "4.3.0")]
[BepInPlugin(ModId, ModName, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string ModId = "com.ralreno.repo.bettercombatqol", ModName = "Better Combat + Random QoL", Version = "1.0.0";
    internal static ManualLogSource Log;

    void Awake()
    {
        Log = Logger;
        WieldConfig.Bind(Config);

        // A patch failure is logged and loading continues with the other features.
        try { new Harmony(ModId).PatchAll(); }
        catch (Exception e) { Log.LogError("Harmony patches failed, weapons can't be equipped: " + e); }
        WieldNet.Init();
        Pings.Init();

        var host = new GameObject("Better Combat Controller");
        // Hidden and kept across scene loads so the components run for the whole session.
        host.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(host);
        host.AddComponent<TestKeys>();
        host.AddComponent<Pings>();
        host.AddComponent<Combat>();
        host.AddComponent<ValuePeek>();
        host.AddComponent<ControlsHint>();
        host.AddComponent<Teammates>();
        host.AddComponent<Zoom>();
        host.AddComponent<LevelStats>();
        host.AddComponent<DeathRecap>();
        host.AddComponent<LootInfo>();
        host.AddComponent<Vitals>();
        host.AddComponent<HudDriver>();
        Log.LogInfo(ModName + " " + Version + " loaded.");
    }
}
}
