using System;
using HarmonyLib;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Object = UnityEngine.Object;

namespace WeaponWieldMod;

// Drives wielding/dropping each frame. Deliberately a postfix, not a replacement for
// PhysGrabber.Update - grab physics and everything else stay untouched.
[HarmonyPatch(typeof(PhysGrabber), nameof(PhysGrabber.Update))]
internal static class PhysGrabberUpdatePatch
{
    [HarmonyPostfix]
    private static void Postfix(PhysGrabber __instance)
    {
        // Only the local player's own grabber drives wielding, so remote players' grabbers never
        // tick the local weapon state.
        if (!__instance.isLocal || __instance != PhysGrabber.instance) return;
        Wielder.Tick(__instance);
    }
}

// Stop the toggle from firing while an item is equipped in the weapon slot, or just
// after it was released - otherwise the same key would also switch the item on/off.
[HarmonyPatch(typeof(ItemToggle), nameof(ItemToggle.Update))]
internal static class ItemToggleUpdatePatch
{
    [HarmonyPrefix]
    private static void Prefix(ItemToggle __instance, out bool __state)
    {
        // The original disabled flag is saved and restored in the postfix, so blocking the toggle
        // lasts for this one Update only.
        __state = __instance.disabled;
        PhysGrabObject pgo = __instance.physGrabObject;
        // A 0.25 s grace after release keeps the key press that dropped the item from also
        // switching it.
        if ((Wielder.Equipped && pgo == Wielder.Held)
            || (pgo && pgo == Wielder.LastReleased && Time.time - Wielder.LastReleaseTime < 0.25f))
            __instance.disabled = true;
    }

    [HarmonyPostfix]
    private static void Postfix(ItemToggle __instance, bool __state) => __instance.disabled = __state;
}

// Renames the hover prompt of the equipped item.
[HarmonyPatch(typeof(ItemAttributes), nameof(ItemAttributes.ShowingInfo))]
internal static class ItemAttributesShowingInfoPatch
{
    [HarmonyPostfix]
    private static void Postfix(ItemAttributes __instance)
    {
        if (Wielder.Equipped && Wielder.Held == __instance.physGrabObject)
            __instance.promptName = WeaponSlot.HeldPrompt(__instance.cachedItemName);
    }
}

// Hides the battery charge display of the equipped item while the controls hint is on.
[HarmonyPatch(typeof(ItemBattery), nameof(ItemBattery.Update))]
internal static class ItemBatteryUpdatePatch
{
    [HarmonyPrefix]
    private static void Prefix(ItemBattery __instance, out bool __state)
    {
        // Like the toggle patch, this suppression is undone after Update, so the game's own
        // suppressBatteryUI value is left unchanged.
        __state = __instance.suppressBatteryUI;
        if (WieldConfig.ControlsHint.Value && Wielder.Equipped && Wielder.Held == __instance.physGrabObject)
            __instance.suppressBatteryUI = true;
    }

    [HarmonyPostfix]
    private static void Postfix(ItemBattery __instance, bool __state) => __instance.suppressBatteryUI = __state;
}
