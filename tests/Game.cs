using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using WeaponWieldMod;
using Xunit;

// The tests share the game's statics, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// The plug-in is loaded once per run, as the game loads it once per session, from a config file that the
// tests wrote beforehand: ZoomFov out of range, a ping key, and the test keys on.
internal static class Game
{
    internal static readonly StringWriter Log = new();
    internal static readonly string ConfigFile;

    static Game()
    {
        string folder = Path.Combine(Path.GetTempPath(), "weaponwield-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        ConfigFile = Path.Combine(folder, Plugin.ModId + ".cfg");
        File.WriteAllText(ConfigFile, "[Quality of Life]\nZoomFov = 90\n\n[Pings]\nKey = P\n\n[Testing]\nTestKeys = true\n");
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(folder, true);
        Console.SetOut(Log);
        Host.LoadPlugin(folder);
    }

    // A new level, with no key or button left down and no weapon recorded in the player's weapon slot.
    internal static Level Level()
    {
        foreach (Key key in Enum.GetValues<Key>()) Keyboard.current[key].Release();
        foreach (ButtonControl b in new[] { Mouse.current.leftButton, Mouse.current.rightButton, Mouse.current.middleButton }) b.Release();
        if (StatsManager.instance) StatsManager.instance.PlayerInventoryUpdate(SteamID, "", WeaponSlot.Index);
        return Example.Level.Load();
    }

    internal const string SteamID = "76561190000000001";

    // A level stat, read off the map's panel while the map key is held.
    internal static string Stat(this Level level, string name)
    {
        Keyboard.current[Key.Tab].Press();
        Engine.Step();
        Keyboard.current[Key.Tab].Release();
        string value = level.After(name);
        Engine.Step();
        return value;
    }

    // Holds the button down for the given time, then lets go for a frame.
    internal static void Hold(ButtonControl button, float seconds)
    {
        button.Press();
        Engine.Run(seconds);
        button.Release();
        Engine.Step();
    }

    internal static bool Shows(this Level level, string text) => level.HudTexts().Contains(text);

    // The label that follows another on the HUD, as a stat's value follows its name.
    internal static string After(this Level level, string label)
    {
        List<string> texts = level.HudTexts();
        int i = texts.IndexOf(label);
        return i >= 0 && i + 1 < texts.Count ? texts[i + 1] : null;
    }

    internal static Image[] Images(this Level level) => level.Canvas.GetComponentsInChildren<Image>();

    // Looks at a weapon in the world and presses Interact, which wields it.
    internal static void Wield(this Level level, PhysGrabObject weapon)
    {
        level.LookAt(weapon.transform.position);
        Engine.Step();
        Host.Tap(Key.E);
        Assert.True(Wielder.Equipped && Wielder.Held == weapon);
    }
}
