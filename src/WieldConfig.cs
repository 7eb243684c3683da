/*
 * Declares every setting the mod reads and binds each one to a section and key in a BepInEx config
 * file, with a default and a description. Bind must run before any entry is read, since the fields
 * stay null until then. Other code reads each entry's Value live each time it needs it, for
 * example EnemyHealthBars in both Vitals.Update and DrawHud, and DropKey both in the drop check
 * and in the holster prompt text.
 */
using BepInEx.Configuration;
using UnityEngine.InputSystem;

namespace WeaponWieldMod;

internal static class WieldConfig
{
    /// <summary>
    /// Checked with WeaponSlot.KeyPressed while a weapon is wielded, and printed in the held-weapon
    /// prompt.
    /// </summary>
    internal static ConfigEntry<Key> DropKey;
    internal static ConfigEntry<bool> AutoEquipFromInventory;
    internal static ConfigEntry<bool> HideBeam;
    internal static ConfigEntry<bool> TestKeys;
    /// <summary>
    /// When true, WeaponSlot.HeldPrompt returns an empty string, so the controls appear only in the
    /// hint.
    /// </summary>
    internal static ConfigEntry<bool> ControlsHint;
    internal static ConfigEntry<bool> DamageNumbers;
    internal static ConfigEntry<bool> ValuePeek;
    internal static ConfigEntry<bool> DownedMarkers;
    /// <summary>
    /// Key.None disables zoom, because KeyPressed reports None as never pressed.
    /// </summary>
    internal static ConfigEntry<Key> ZoomKey;
    /// <summary>
    /// Limited to the range 10 to 60 by the acceptable-value range given when it is bound.
    /// </summary>
    internal static ConfigEntry<float> ZoomFov;
    internal static ConfigEntry<bool> LevelStats;
    internal static ConfigEntry<bool> DeathRecap;
    internal static ConfigEntry<bool> LootCounter;
    internal static ConfigEntry<bool> ValueLossPopups;
    /// <summary>
    /// Gates both the look tracking in Vitals.Update and the bar drawing.
    /// </summary>
    internal static ConfigEntry<bool> EnemyHealthBars;
    internal static ConfigEntry<bool> StaminaBar;
    internal static ConfigEntry<bool> LowHealthWarning;
    /// <summary>
    /// Controls both the arrow and the short directionless vignette flash for hits with no known
    /// source.
    /// </summary>
    internal static ConfigEntry<bool> DamageDirection;
    internal static ConfigEntry<bool> Pings;
    internal static ConfigEntry<bool> PingWithMiddleMouse;
    /// <summary>
    /// Defaults to None, which leaves pinging on the middle mouse button alone.
    /// </summary>
    internal static ConfigEntry<Key> PingKey;

    internal static void Bind(ConfigFile cfg)
    {
        // Bindings are grouped into the sections Keys, General, Interface, Quality of Life, Pings
        // and Testing. Each key name is what appears in the config file.
        DropKey = cfg.Bind("Keys", "Drop", Key.Q,
            "Drop the weapon in your hand. While a weapon is equipped this press doesn't also tumble you (Q is the game's tumble key).");
        AutoEquipFromInventory = cfg.Bind("General", "AutoEquipFromInventory", true,
            "Taking a melee weapon or gun out of inventory slot 2, 3 or 4 equips it straight away (the weapon slot, 1, always does).");
        HideBeam = cfg.Bind("General", "HideBeam", true,
            "Hide your own grab beam while a weapon is equipped (other players still see it).");
        ControlsHint = cfg.Bind("Interface", "ControlsHint", true,
            "Show the weapon controls on the left of the screen while a weapon is equipped.");
        DamageNumbers = cfg.Bind("Interface", "DamageNumbers", true,
            "Damage numbers float off hurt enemies, KILL pops when one dies, and a hit marker flashes on your crosshair for your hits.");
        ValuePeek = cfg.Bind("Interface", "ValuePeek", true,
            "Look at a valuable within reach to see its current value without picking it up.");
        DownedMarkers = cfg.Bind("Quality of Life", "DownedTeammateMarkers", true,
            "A marker (and edge arrow) on dead teammates' heads so you can carry them back.");
        ZoomKey = cfg.Bind("Quality of Life", "ZoomKey", Key.Z, "Hold to zoom in (None turns zoom off).");
        // A ConfigDescription is used here instead of a plain string so the range can be attached.
        ZoomFov = cfg.Bind("Quality of Life", "ZoomFov", 28f,
            new ConfigDescription("Field of view while zoomed (the game's is about 70).",
                new AcceptableValueRange<float>(10f, 60f)));
        LevelStats = cfg.Bind("Quality of Life", "LevelStats", true,
            "Open the map (Tab) to see this level's stats: kills, damage dealt and taken, money lost to breakage, time.");
        DeathRecap = cfg.Bind("Quality of Life", "DeathRecap", true,
            "When you die, show what killed you and the hits that led up to it.");
        LootCounter = cfg.Bind("Quality of Life", "LootLeftCounter", true,
            "How many valuables are left in the level and their total value.");
        ValueLossPopups = cfg.Bind("Quality of Life", "ValueLossPopups", true,
            "A red \"-$123\" off nearby valuables when they lose value.");
        EnemyHealthBars = cfg.Bind("Quality of Life", "EnemyHealthBars", true,
            "A health bar over the enemy you're looking at.");
        StaminaBar = cfg.Bind("Quality of Life", "StaminaBar", true,
            "A stamina bar under the stamina number while it isn't full.");
        LowHealthWarning = cfg.Bind("Quality of Life", "LowHealthWarning", true,
            "A red pulse around the screen when your health is low.");
        DamageDirection = cfg.Bind("Quality of Life", "DamageDirection", true,
            "Arrows around the crosshair pointing at whatever just hurt you.");
        Pings = cfg.Bind("Pings", "Enabled", true,
            "Squad pings: mark an enemy, valuable, item or spot for everyone. Players without the mod don't see them.");
        PingWithMiddleMouse = cfg.Bind("Pings", "MiddleMouse", true, "Ping with the middle mouse button.");
        PingKey = cfg.Bind("Pings", "Key", Key.None, "An extra keyboard key to ping with (None for just the mouse).");
        // Off by default. The description limits these spawn shortcuts to the host.
        TestKeys = cfg.Bind("Testing", "TestKeys", false,
            "Shortcuts for trying the mod out (host only). F6: spawn a sword in front of you. F7: spawn a gun. Leave off for normal games.");
    }
}
