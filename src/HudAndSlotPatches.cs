using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace WeaponWieldMod;

// Damage feedback: every enemy hit and death is passed on to Combat.

[HarmonyPatch(typeof(EnemyHealth), nameof(EnemyHealth.HurtRPC))]
internal static class EnemyHurtPatch
{
    [HarmonyPostfix]
    private static void Postfix(EnemyHealth __instance, int _damage) => Combat.OnHurt(__instance, _damage);
}

[HarmonyPatch(typeof(EnemyHealth), nameof(EnemyHealth.DeathRPC))]
internal static class EnemyDeathPatch
{
    [HarmonyPostfix]
    private static void Postfix(EnemyHealth __instance) => Combat.OnDeath(__instance);
}

// Damage to the local player, measured as the health drop across Hurt, with the
// source index.
[HarmonyPatch(typeof(PlayerHealth), nameof(PlayerHealth.Hurt))]
internal static class PlayerHurtPatch
{
    [HarmonyPrefix]
    private static void Prefix(PlayerHealth __instance, out int __state) => __state = __instance.health;

    [HarmonyPostfix]
    private static void Postfix(PlayerHealth __instance, int __state, int enemyIndex)
    {
        // Only a real health drop on the local avatar counts, so blocked or zero hits and other
        // players' damage are skipped. For example, 100 before and 75 after records 25.
        if (__instance.health >= __state || !__instance.playerAvatar || !__instance.playerAvatar.isLocal) return;
        int damage = __state - __instance.health;
        Vitals.OnLocalHurt(enemyIndex);
        DeathRecap.OnLocalHurt(damage, enemyIndex);
        LevelStats.DamageTaken(damage);
    }
}

// The weapon spot itself: the local inventory's three spots get a fourth, empty
// entry that the weapon slot fills in.
[HarmonyPatch(typeof(Inventory), nameof(Inventory.Awake))]
internal static class InventoryAwakePatch
{
    [HarmonyPostfix]
    private static void Postfix(Inventory __instance)
    {
        // The count check makes this add the fourth spot only once and only to the base three-spot
        // layout. The null entry is filled in later by the weapon slot.
        if (Inventory.instance == __instance && __instance.inventorySpots.Count == 3)
            __instance.inventorySpots.Add(null);
    }
}

[HarmonyPatch(typeof(InventorySpot), nameof(InventorySpot.StateEmpty))]
internal static class InventorySpotStateEmptyPatch
{
    /// <summary>
    /// The return value decides whether the game's own empty-state code runs for this spot.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(InventorySpot __instance) => WeaponSlot.DrawnSlotState(__instance);
}

// The weapon spot reads empty while its item is held in hand, so count it as
// occupied then.
[HarmonyPatch(typeof(Inventory), nameof(Inventory.InventorySpotsOccupied))]
internal static class InventorySpotsOccupiedPatch
{
    [HarmonyPostfix]
    private static void Postfix(ref int __result)
    {
        InventorySpot spot = WeaponSlot.Spot;
        // Only adds one when the weapon spot itself reads empty, so a held weapon is never counted
        // twice.
        if (Wielder.Equipped && spot && !spot.IsOccupied()) __result++;
    }
}

// Adds the weapon slot to the inventory UI.
[HarmonyPatch(typeof(InventoryUI), nameof(InventoryUI.Awake))]
internal static class InventoryUIAwakePatch
{
    [HarmonyPostfix]
    private static void Postfix(InventoryUI __instance)
    {
        try
        {
            // UI construction depends on the game's UI layout. A failure is logged and the rest of
            // the inventory UI still loads.
            WeaponSlot.BuildUI(__instance);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Couldn't add the weapon slot: " + e);
        }
    }
}

// Inventory keys remapped by the weapon slot are answered here from the keyboard,
// and the inventory toggle is held back while the drop key is in use.
[HarmonyPatch(typeof(InputManager), nameof(InputManager.KeyDown))]
internal static class InputKeyDownPatch
{
    [HarmonyPrefix]
    private static bool Prefix(InputManager __instance, InputKey key, bool allowWhenDisabled, ref bool __result)
        => InventoryKeys.Remap(__instance, key, allowWhenDisabled, k => k.wasPressedThisFrame, ref __result);
}

[HarmonyPatch(typeof(InputManager), nameof(InputManager.KeyUp))]
internal static class InputKeyUpPatch
{
    [HarmonyPrefix]
    private static bool Prefix(InputManager __instance, InputKey key, bool allowWhenDisabled, ref bool __result)
        => InventoryKeys.Remap(__instance, key, allowWhenDisabled, k => k.wasReleasedThisFrame, ref __result);
}

[HarmonyPatch(typeof(InputManager), nameof(InputManager.KeyHold))]
internal static class InputKeyHoldPatch
{
    [HarmonyPrefix]
    private static bool Prefix(InputManager __instance, InputKey key, bool allowWhenDisabled, ref bool __result)
        => InventoryKeys.Remap(__instance, key, allowWhenDisabled, k => k.isPressed, ref __result);
}

internal static class InventoryKeys
{
    // Returns true to let the game answer the key itself. For a key the weapon slot
    // remaps, the answer comes from the keyboard, still honouring the game's
    // input-blocking timers.
    internal static bool Remap(InputManager input, InputKey key, bool allowWhenDisabled,
        Func<KeyControl, bool> state, ref bool result)
    {
        // While an item is wielded, or up to 0.3 s after release, the inventory toggle is held
        // back whenever the drop key is down or was just released, so dropping doesn't also open
        // the inventory.
        if (key == InputKey.InventoryToggle)
        {
            if (!Wielder.Equipped && Time.time - Wielder.LastReleaseTime > 0.3f)
                return true;
            Key drop = WieldConfig.DropKey.Value;
            if (drop == Key.None || Keyboard.current == null) return true;
            KeyControl keyDrop = Keyboard.current[drop];
            if (!keyDrop.isPressed && !keyDrop.wasReleasedThisFrame) return true;
            result = false;
            return false;
        }

        Key? keyValue = WeaponSlot.RemappedKey(key);
        // Keys are remapped only in keyboard/mouse mode, so gamepad input always goes through the
        // game's own handling.
        if (keyValue is not {} k || input.CurrentMode != InputModes.KeyboardMouse
            || Keyboard.current == null) return true;

        // From here on the game's handler is skipped, so every early return must leave a defined
        // result, which defaults to not pressed.
        result = false;

        // These checks apply the game's input-blocking timers and lists, so a remapped key stays
        // blocked whenever the original would be.
        if (input.gamepadTextInputBlockTimer > 0f) return false;
        if (!allowWhenDisabled)
        {
            if (input.disableMovementTimer > 0f) return false;
            if (input.disableControlsExceptTimer > 0f && !input.disableControlsExceptList.Contains(key)) return false;
            if (input.disableControlsIncludeTimer > 0f && input.disableControlsIncludeList.Contains(key)) return false;
        }

        result = state(Keyboard.current[k]);
        return false;
    }
}

// Stores the item in the weapon spot (index 3) whenever the game updates a player's
// inventory; only the master client or singleplayer writes it.
[HarmonyPatch(typeof(StatsManager), nameof(StatsManager.PlayerInventoryUpdate))]
internal static class PlayerInventoryUpdatePatch
{
    [HarmonyPostfix]
    private static void Postfix(string _steamID, string itemName, int spot)
    {
        // Only the master client or singleplayer records spot 3, so one authority keeps the stored
        // weapon item.
        if (spot == 3 && SemiFunc.IsMasterClientOrSingleplayer())
            WeaponSlot.StoreUpdate(_steamID, itemName);
    }
}

// Once an item's name is set, let the weapon slot restore it.
[HarmonyPatch(typeof(PunManager), "SetItemNameLOGIC")]
internal static class SetItemNamePatch
{
    [HarmonyPostfix]
    private static void Postfix(string _name, int photonViewID, ItemAttributes _itemAttributes)
    {
        ItemAttributes itemAttributes = _itemAttributes;
        // In multiplayer the passed attributes are replaced by the ones found through the photon
        // view, and become null when the view isn't found.
        if (SemiFunc.IsMultiplayer())
        {
            PhotonView view = PhotonView.Find(photonViewID);
            itemAttributes = view ? view.GetComponent<ItemAttributes>() : null;
        }
        WeaponSlot.Restore(_name, itemAttributes);
    }
}

// End of a scene: clear the weapon slot.
[HarmonyPatch(typeof(StatsManager), nameof(StatsManager.StuffNeedingResetAtTheEndOfAScene))]
internal static class SceneResetPatch
{
    [HarmonyPostfix]
    private static void Postfix() => WeaponSlot.NewLevel();
}

// The truck's item volumes were repopulated: clear the weapon slot as well.
[HarmonyPatch(typeof(PunManager), nameof(PunManager.TruckPopulateItemVolumes), new[] { typeof(List<PunManager.ItemSpawn>) })]
internal static class TruckPopulatePatch
{
    [HarmonyPostfix]
    private static void Postfix() => WeaponSlot.NewLevel();
}
