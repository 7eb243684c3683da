/*
 * Adds a weapon-only inventory slot at index 3. Key 1 either draws the stored weapon into the hand
 * or puts the held weapon into the slot. BuildUI clones an existing slot and reorders the UI so
 * the new slot shows first and is numbered 1. Tick runs every frame: it finishes a pending draw
 * once the unequipped weapon reaches the grabber, refreshes the slot after holstering, and handles
 * the equip prompt, key 1, interact and the drop key, working through Wielder. In multiplayer,
 * StoreUpdate remembers a hash of each player's stored weapon name, and Restore, run on the host,
 * puts a matching weapon back into that player's slot once per level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponWieldMod;

/// <summary>
/// An expansion slot, index 3, that holds one weapon. It sits to the left of the other
/// inventory spots; key 1 draws the weapon from it or puts the held weapon into it.
/// </summary>
internal static class WeaponSlot
{
    internal const int Index = 3;
    const float KeyCooldown = 0.2f;
    /// <summary>
    /// How long SlotKey waits for an unequipped weapon to arrive in the grabber before giving up on
    /// wielding it.
    /// </summary>
    const float DrawTimeout = 1.5f;

    static float lastKeyTime = -10f;
    /// <summary>
    /// The weapon that SlotKey asked to leave the slot. Tick wields it once the grabber holds its
    /// object, or drops it from tracking when the timer expires.
    /// </summary>
    static ItemEquippable pendingDraw;
    static float pendingDrawTimer;
    /// <summary>
    /// Whether a weapon was wielded on the previous Tick. Tick uses this to spot the frame on which
    /// the weapon stops being wielded.
    /// </summary>
    static bool wasEquipped;

    internal static InventorySpot Spot
    {
        get
        {
            var inventory = Inventory.instance;
            // Returns null until the inventory has a fourth spot.
            return inventory && inventory.inventorySpots.Count > Index ? inventory.inventorySpots[Index] : null;
        }
    }

    internal static bool IsWeapon(PhysGrabObject obj) =>
        obj && (obj.GetComponent<ItemMelee>() || obj.GetComponent<ItemGun>());

    // ---- UI -----------------------------------------------------------

    /// <summary>Put a fourth slot on the left of the other three (they stay centred as a group).</summary>
    internal static void BuildUI(InventoryUI ui)
    {
        var spots = ui.GetComponentsInChildren<InventorySpot>(true);
        // This returns early unless exactly the three stock spots exist and none of them is the
        // weapon slot, so calling it again does nothing.
        if (spots.Length != 3 || spots.Any(s => s.inventorySpotIndex == Index))
            return;
        var template = spots.First(s => s.inventorySpotIndex == 2);

        var obj = UnityEngine.Object.Instantiate(template.gameObject, template.transform.parent);
        obj.name = "Inventory Spot Weapon";
        var fourth = obj.GetComponent<InventorySpot>();
        fourth.inventorySpotIndex = Index;

        // The average x of the original three slots is saved first. Centre and item width are
        // zeroed for LayoutSetup, and then the centre is put back to that average.
        var outer = spots.Average(s => s.transform.localPosition.x);
        ui.slotCenterX = 0f;
        ui.itemWidth = 0f;
        ui.LayoutSetup();
        ui.slotCenterX = outer;

        // The arrays are reordered so the weapon slot comes first, which puts it leftmost and
        // labels it 1. The stock slots become 2 to 4.
        var order = new[] { Index, 0, 1, 2 };
        ui.inventorySpots = order.Select(i => ui.inventorySpots[i]).ToArray();
        ui.bindingLabels = order.Select(i => ui.bindingLabels[i]).ToArray();
        ui.slotPositionsX = order.Select(i => ui.slotPositionsX[i]).ToArray();
        // Sized for four entries to match the reordered arrays.
        ui.previousBindings = new string[4];

        for (var i = 0; i < 4; i++)
        {
            var label = (i + 1).ToString();
            Relabel(ui.bindingLabels[i], label);
            Relabel(ui.inventorySpots[i].noItem, label);
        }
    }

    static void Relabel(TMP_Text label, string text)
    {
        if (!label)
            return;
        // A label driven by an input glyph is set through its template, so the glyph component
        // does not overwrite a plain text change.
        var glyph = label.GetComponent<InputGlyphText>();
        if (glyph)
            glyph.SetTemplate(text);
        else
            label.text = text;
    }

    /// <summary>Pre-fix half of the slot layout: draw the held weapon. True = run the original.</summary>
    internal static bool DrawnSlotState(InventorySpot spot)
    {
        // Other slots, and the weapon slot when nothing is wielded, keep the game's own behaviour.
        if (spot.inventorySpotIndex != Index || !Wielder.Equipped)
            return true;

        var attrs = Wielder.Held.GetComponent<ItemAttributes>();
        if (attrs && attrs.icon)
            spot.SetEmoji(attrs.icon);

        var viz = spot.batteryVisualLogic;
        var battery = Wielder.Held.GetComponent<ItemBattery>();
        if (viz && battery)
        {
            if (!viz.gameObject.activeSelf)
                viz.gameObject.SetActive(true);
            if (viz.targetScale == 0f)
                viz.ResetOutro();
            // The battery is reassigned, and the bars rebuilt, only when the held weapon's battery
            // changes, not on every frame.
            if (viz.itemBattery != battery)
            {
                viz.itemBattery = battery;
                viz.BatteryBarsSet();
            }
        }
        return false;
    }

    /// <summary>The three inventory keys move one digit up, past the weapon slot's 1.</summary>
    internal static Key? RemappedKey(InputKey key) => key switch
    {
        InputKey.Inventory1 => Key.Digit2,
        InputKey.Inventory2 => Key.Digit3,
        InputKey.Inventory3 => Key.Digit4,
        _ => null
    };

    // ---- per-frame ------------------------------------------------------

    /// <summary>Spot input, pick-up prompt, pending draw and the drop key, run every frame.
    /// inputOk false skips the key handling.</summary>
    internal static void Tick(PhysGrabber grabber, bool inputOk)
    {
        // This runs before the slot and input checks, so a pending draw still finishes on frames
        // where input is ignored.
        if (pendingDrawTimer > 0f)
        {
            pendingDrawTimer -= Time.deltaTime;
            if (pendingDraw && grabber.grabbed && grabber.grabbedPhysGrabObject == pendingDraw.physGrabObject)
            {
                Wielder.Equip(pendingDraw.physGrabObject);
                pendingDrawTimer = 0f;
            }
            if (pendingDrawTimer <= 0f)
                pendingDraw = null;
        }

        var spot = Spot;
        if (!spot)
            return;

        // Holstered with no item in the spot: its own empty sprite has to come back.
        if (wasEquipped && !Wielder.Equipped && !spot.IsOccupied())
            spot.UpdateUI();
        // Stored after the refresh above, so the refresh fires only on the first frame after
        // holstering.
        wasEquipped = Wielder.Equipped;

        var hovered = Hovered(grabber);
        if (hovered)
            ShowPrompt(hovered);

        if (!inputOk)
            return;

        // The 0.2 s cooldown stops a single press from swapping the weapon in and then back out.
        if (KeyPressed(Key.Digit1) && Time.time - lastKeyTime >= KeyCooldown)
        {
            lastKeyTime = Time.time;
            SlotKey(grabber, spot);
        }

        // Returning here keeps the drop key below from firing on the same frame the weapon is
        // picked up.
        if (hovered && SemiFunc.InputDown(InputKey.Interact))
        {
            Pickup(grabber, spot, hovered);
            return;
        }

        if (Wielder.Equipped && KeyPressed(WieldConfig.DropKey.Value))
            Wielder.Release(grabber);
    }

    static void SlotKey(PhysGrabber grabber, InventorySpot spot)
    {
        // With the slot occupied, key 1 empties the hand, asks the stored weapon to unequip, and
        // sets a pending draw. Tick then wields it when the grabber catches it.
        if (spot.IsOccupied())
        {
            if (Wielder.Equipped || (grabber.grabbed && grabber.grabbedPhysGrabObject))
                Wielder.Release(grabber);
            pendingDraw = spot.CurrentItem;
            pendingDrawTimer = DrawTimeout;
            spot.CurrentItem.RequestUnequip();
            return;
        }

        var held = Wielder.Equipped ? Wielder.Held : grabber.grabbed ? grabber.grabbedPhysGrabObject : null;
        // Anything other than a melee weapon or gun, or an empty hand, only pings the slot.
        if (!IsWeapon(held))
        {
            spot.Ping(5f, 5f, 0.3f);
            return;
        }

        var equippable = held.GetComponent<ItemEquippable>();
        if (!equippable)
            return;
        // The weapon is unwielded before the slot claims it for this grabber's view.
        if (Wielder.Equipped)
            Wielder.Unequip(grabber);
        equippable.RequestEquip(Index, grabber.photonView.ViewID);
    }

    static void Pickup(PhysGrabber grabber, InventorySpot spot, PhysGrabObject weapon)
    {
        if (Wielder.Equipped)
            Wielder.Release(grabber);

        // A weapon already in the slot is pushed out half a unit in front of the player's vision
        // point, to make room for the new one. The view ID is -1 in single player.
        if (spot.IsOccupied())
        {
            var player = grabber.playerAvatar;
            var from = player.PlayerVisionTarget.VisionTransform.position + player.transform.forward * 0.5f;
            spot.CurrentItem.ForceUnequip(from, SemiFunc.IsMultiplayer() ? grabber.photonView.ViewID : -1);
        }

        // The grab is forced onto the new weapon first, so that Wielder.Equip starts from a hand
        // that already holds it.
        grabber.OverrideGrab(weapon, 0.3f, false);
        Wielder.Equip(weapon);
    }

    /// <summary>The weapon under the crosshair within grab range, unless the hand already
    /// holds something other than the wielded weapon.</summary>
    static PhysGrabObject Hovered(PhysGrabber grabber)
    {
        var avatar = grabber.playerAvatar;
        if (!avatar || !avatar.localCamera || avatar.deadSet || avatar.isDisabled)
            return null;
        if (grabber.grabbed && !Wielder.Equipped)
            return null; // already holding something in the normal way
        var focus = avatar.localCamera.GetOverrideTransform();
        foreach (var hit in Physics.RaycastAll(focus.position, focus.forward, grabber.grabRange, grabber.mask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
        {
            var grabObj = hit.transform.GetComponentInParent<PhysGrabObject>();
            // The wielded weapon is skipped so it cannot hide what lies behind it.
            if (grabObj && grabObj == Wielder.Held)
                continue;
            // The nearest other hit decides the result. If it is not a usable, free weapon, the
            // method returns null rather than looking further.
            if (!hit.collider.CompareTag("Phys Grab Object") || !IsWeapon(grabObj) || grabObj.dead || grabObj.grabDisableTimer > 0f)
                return null;
            var eq = grabObj.GetComponent<ItemEquippable>();
            if (eq && (eq.isEquipped || eq.isEquipping))
                return null;
            return grabObj;
        }
        return null;
    }

    static void ShowPrompt(PhysGrabObject obj)
    {
        if (!ItemInfoUI.instance)
            return;
        var attrs = obj.GetComponent<ItemAttributes>();
        // The name falls back from the cached name to the item's own name, and then to "Weapon".
        var itemName = attrs && !string.IsNullOrEmpty(attrs.cachedItemName) ? attrs.cachedItemName
            : attrs && attrs.item ? attrs.item.itemName : "Weapon";
        var key = SemiFunc.InputDisplayReplaceTags("[interact]", "<u><b>", "</b></u>");
        ItemInfoUI.instance.ItemInfoText(null, itemName + " <color=#FFFFFF>[" + key + "] Equip</color>", false);
    }

    /// <summary>The text beside a weapon you're holding in the slot.</summary>
    internal static string HeldPrompt(string name)
    {
        // When the side controls hint is on, the prompt stays empty.
        if (WieldConfig.ControlsHint.Value)
            return "";
        return name + " <color=#FFFFFF>[1] Holster  [" + WieldConfig.DropKey.Value + "] Drop</color>";
    }

    // ---- multiplayer ----------------------------------------------------

    static readonly Dictionary<string, int> stored = new();
    /// <summary>
    /// Steam IDs whose stored weapon has already been restored, or that were recorded this level.
    /// </summary>
    static readonly HashSet<string> taken = new();

    /// <summary>
    /// An empty item name clears both entries. Otherwise the name is stored as a hash, so Restore
    /// matches items by that hash.
    /// </summary>
    internal static void StoreUpdate(string steamID, string itemName)
    {
        if (string.IsNullOrEmpty(itemName))
        {
            stored.Remove(steamID);
            taken.Remove(steamID);
        }
        else
        {
            stored[steamID] = itemName.GetHashCode();
            taken.Add(steamID);
        }
    }

    internal static bool KeyPressed(Key k)
    {
        if (k == Key.None || Keyboard.current == null)
            return false;
        // Any exception from the key lookup counts as not pressed.
        try { return Keyboard.current[k].wasPressedThisFrame; }
        catch { return false; }
    }

    /// <summary>
    /// Clearing taken lets each stored weapon be restored again in the new level.
    /// </summary>
    internal static void NewLevel() => taken.Clear();

    /// <summary>Entering the level with a stored weapon: pull it into the slot, once per player.</summary>
    internal static void Restore(string name, ItemAttributes attrs)
    {
        // Only the host or a single player equips items. The item must be an unequipped melee
        // weapon or gun.
        if (!SemiFunc.IsMasterClientOrSingleplayer() || !attrs)
            return;
        var equippable = attrs.GetComponent<ItemEquippable>();
        if (!equippable || equippable.IsEquipped() || !IsWeapon(attrs.GetComponent<PhysGrabObject>()))
            return;
        var hash = name.GetHashCode();
        foreach (var player in SemiFunc.PlayerGetList())
        {
            var id = player.steamID;
            // The weapon goes to the first player with a matching hash who has not been served
            // yet. Returning after that hands out one item to one player.
            if (taken.Contains(id) || !stored.TryGetValue(id, out var storedHash) || storedHash != hash)
                continue;
            taken.Add(id);
            // The view ID is -1 in single player.
            equippable.RequestEquip(Index, SemiFunc.IsMultiplayer() ? player.photonView.ViewID : -1);
            return;
        }
    }
}
