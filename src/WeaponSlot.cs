/*
 * Adds a fourth inventory slot, index 3, reserved for weapons. BuildUI clones the third slot's UI
 * and reorders the UI arrays so the weapon slot comes first, labelled 1, and RemappedKey maps the
 * three native inventory inputs to digits 2 to 4. Tick runs each frame with the grabber: it
 * finishes pending draws, refreshes the slot when wielding ends, prompts for a hovered weapon, and
 * handles key 1, Interact and the drop key. StoreUpdate, NewLevel and Restore keep one weapon-name
 * hash per player so the host can re-equip a matching item into the slot.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponWieldMod;

internal static class WeaponSlot
{
    internal const int Index = 3;

    /// <summary>
    /// Minimum gap between accepted presses of key 1.
    /// </summary>
    private const float KeyCooldown = 0.2f;
    /// <summary>
    /// How long a draw waits for the grabber to take hold of the unequipped item before the draw is
    /// dropped.
    /// </summary>
    private const float DrawTimeout = 1.5f;
    private static float lastKeyTime = -10f;
    /// <summary>
    /// Item being taken out of the slot. Wielder.Equip runs on it once the grabber holds its
    /// physics object.
    /// </summary>
    private static ItemEquippable pendingDraw;
    private static float pendingDrawTimer;
    /// <summary>
    /// Keyed by steamID: the hash of the slotted weapon's name.
    /// </summary>
    private static readonly Dictionary<string, int> stored = new();
    /// <summary>
    /// Players that already hold, or have been given, their stored weapon this level. NewLevel
    /// empties it.
    /// </summary>
    private static readonly HashSet<string> taken = new();
    /// <summary>
    /// Wielder.Equipped from the previous Tick, used to catch the frame it turns false.
    /// </summary>
    private static bool wasEquipped;
    internal static InventorySpot Spot
    {
        get
        {
            var inv = Inventory.instance;
            // Null when there is no inventory or it has fewer than four spots.
            return inv && inv.inventorySpots.Count > Index ? inv.inventorySpots[Index] : null;
        }
    }
    internal static bool IsWeapon(PhysGrabObject obj) => Weapons.IsWeapon(obj);

    internal static void BuildUI(InventoryUI ui)
    {
        var spots = ui.GetComponentsInChildren<InventorySpot>(true);
        // Runs only while exactly three spots exist and none has the weapon index, so a repeat
        // call adds no second copy.
        if (spots.Length != Index || spots.Any(s => s.inventorySpotIndex == Index)) return;

        var template = spots.First(s => s.inventorySpotIndex == Index - 1);
        var spot = Object.Instantiate(template.gameObject, template.transform.parent)
            .GetComponent<InventorySpot>();

        spot.gameObject.name = "Inventory Spot Weapon";
        spot.inventorySpotIndex = Index;

        // Average of the three original spot positions, taken before the layout changes.
        float centerX = spots.Average(s => s.transform.localPosition.x);

        // LayoutSetup runs with centre and width zeroed, then the centre is set back to the
        // original average.
        ui.slotCenterX = 0f;
        ui.itemWidth = 0;
        ui.LayoutSetup();
        ui.slotCenterX = centerX;
        // Entry k of each new array is old entry toNative[k], so the weapon spot moves to the
        // front and native spots 0 to 2 shift right. Each array needs four entries at this point.
        int[] toNative = { 3, 0, 1, 2 };
        ui.inventorySpots = toNative.Select(i => ui.inventorySpots[i]).ToArray();
        ui.bindingLabels = toNative.Select(i => ui.bindingLabels[i]).ToArray();
        ui.slotPositionsX = toNative.Select(i => ui.slotPositionsX[i]).ToArray();
        ui.previousBindings = new string[ui.inventorySpots.Length];

        // Numbers 1 to 4 in display order, on both the binding label and the empty-slot text.
        for (int i = 0; i <= Index; i++)
        {
            string number = (i + 1).ToString();

            Relabel(ui.bindingLabels[i], number);
            Relabel(ui.inventorySpots[i].noItem, number);
        }
    }
    private static void Relabel(TMP_Text label, string text)
    {
        // A label with an InputGlyphText is set through its template. Any other label gets plain
        // text, and a missing label is skipped.
        if (!label) return;

        var glyph = label.GetComponent<InputGlyphText>();

        if (glyph)
        {
            glyph.SetTemplate(text);
        }
        else
        {
            label.text = text;
        }
    }

    internal static bool DrawnSlotState(InventorySpot spot)
    {
        // Returns true for any other spot, or when nothing is wielded. Otherwise it shows the
        // wielded weapon's icon and battery and returns false.
        if (spot.inventorySpotIndex != Index || !Wielder.Equipped) 
            return true;

        var attrs = Wielder.Held.GetComponent<ItemAttributes>();
        if (attrs && attrs.icon) spot.SetEmoji(attrs.icon);

        var bar = spot.batteryVisualLogic;
        var battery = Wielder.Held.GetComponent<ItemBattery>();

        if (bar && battery)
        {
            if (!bar.gameObject.activeSelf)
                bar.gameObject.SetActive(true);

            // The bar is reactivated, ResetOutro is called when its target scale is zero, and it
            // is rebound only when it points at a different battery.
            if (bar.targetScale == 0f)
                bar.ResetOutro();

            if (bar.itemBattery != battery)
            {
                bar.itemBattery = battery;
                bar.BatteryBarsSet();
            }
        }

        return false;
    }

    /// <summary>
    /// Frees digit 1 for the weapon slot. Any other input gives null.
    /// </summary>
    internal static Key? RemappedKey(InputKey key) => key switch
    {
        InputKey.Inventory1 => Key.Digit2,
        InputKey.Inventory2 => Key.Digit3,
        InputKey.Inventory3 => Key.Digit4,
        _ => null
    };

    internal static void Tick(PhysGrabber grabber, bool inputOk)
    {
        // Example: key 1 on an occupied slot sets a 1.5 s timer. Each frame counts it down, and
        // once the grabber holds that item the weapon is wielded and the timer zeroed. If time
        // runs out first, the draw is forgotten.
        if (pendingDrawTimer > 0f)
        {
            pendingDrawTimer -= Time.deltaTime;

            if (pendingDraw && grabber.grabbed && grabber.grabbedPhysGrabObject == pendingDraw.physGrabObject)
            {
                Wielder.Equip(pendingDraw.physGrabObject);
                pendingDrawTimer = 0f;
            }
            if (pendingDrawTimer <= 0f) pendingDraw = null;
        }

        var spot = Spot;
        
        if (!spot)
        {
            return;
        }

        // Refreshes the spot once, on the frame wielding ends with the slot empty.
        if (wasEquipped && !Wielder.Equipped && !spot.IsOccupied())
        {
            spot.UpdateUI();
        }

        wasEquipped = Wielder.Equipped;
        var hovered = Hovered(grabber);
        // The prompt shows even on frames where input is blocked.
        if (hovered) ShowPrompt(hovered);

        if (!inputOk) return;

        // Debounced: a second press within 0.2 s is ignored.
        if (KeyPressed(Key.Digit1) && Time.time - lastKeyTime >= KeyCooldown)
        {
            lastKeyTime = Time.time;
            SlotKey(grabber, spot);
        }

        // Interact over a weapon wins over the drop key in the same frame.
        if (hovered && SemiFunc.InputDown(InputKey.Interact))
        {
            Pickup(grabber, spot, hovered);
        }
        else if (Wielder.Equipped && KeyPressed(WieldConfig.DropKey.Value))
        {
            Wielder.Release(grabber);
        }
    }

    private static void SlotKey(PhysGrabber grabber, InventorySpot spot)
    {
        // Occupied slot: release whatever is held, queue the draw, and ask the slotted item to
        // unequip. Tick completes the draw.
        if (spot.IsOccupied())
        {
            if (Wielder.Equipped || (grabber.grabbed && grabber.grabbedPhysGrabObject))
            {
                Wielder.Release(grabber);
            }
            
            pendingDraw = spot.CurrentItem;
            pendingDrawTimer = DrawTimeout;
            spot.CurrentItem.RequestUnequip();
            return;
        }

        // A wielded item is preferred over one that is merely grabbed. A non-weapon makes the spot
        // ping.
        var held = Wielder.Equipped ? Wielder.Held
            : grabber.grabbed ? grabber.grabbedPhysGrabObject : null;

        if (!IsWeapon(held))
        {
            spot.Ping(5f, 5f, 0.3f);
            return;
        }

        var eq = held.GetComponent<ItemEquippable>();
        if (!eq) return;

        if (Wielder.Equipped)
        {
            Wielder.Unequip(grabber);
        }

        // Stashes the weapon into the weapon slot under the grabber's view ID, after Wielder lets
        // go of it.
        eq.RequestEquip(Index, grabber.photonView.ViewID);
    }

    private static void Pickup(PhysGrabber grabber, InventorySpot spot, PhysGrabObject weapon)
    {
        if (Wielder.Equipped)
        {
            Wielder.Release(grabber);
        }

        // A slotted item is ejected half a unit ahead of the player's vision point. The owner is
        // -1 in single player.
        if (spot.IsOccupied())
        {
            var avatar = grabber.playerAvatar;
            var dropTo = avatar.PlayerVisionTarget.VisionTransform.position + avatar.transform.forward * 0.5f;

            spot.CurrentItem.ForceUnequip(dropTo, SemiFunc.IsMultiplayer() ? grabber.photonView.ViewID : -1);
        }

        // Grabs the new weapon for 0.3 and wields it at once.
        grabber.OverrideGrab(weapon, 0.3f);
        Wielder.Equip(weapon);
    }

    private static PhysGrabObject Hovered(PhysGrabber grabber)
    {
        var avatar = grabber.playerAvatar;
        
        if (!avatar || !avatar.localCamera || avatar.deadSet || avatar.isDisabled)
        {
            return null;
        }
        
        // Grabbing something that is not wielded blocks hovering.
        if (grabber.grabbed && !Wielder.Equipped)
        {
            return null;
        }

        var tf = avatar.localCamera.GetOverrideTransform();
        var hits = Physics.RaycastAll(tf.position, tf.forward, grabber.grabRange, grabber.mask, QueryTriggerInteraction.Ignore)
            .OrderBy(h => h.distance);

        // Hits are checked nearest-first, and the wielded item's own colliders are skipped. The
        // first other hit decides the result, so a wall or non-weapon in front hides any weapon
        // behind it.
        foreach (var hit in hits)
        {
            var obj = hit.transform.GetComponentInParent<PhysGrabObject>();
            
            if (obj && obj == Wielder.Held)
            {
                continue;
            }

            if (!hit.collider.CompareTag("Phys Grab Object"))
                return null;

            if (!IsWeapon(obj) || obj.dead || obj.grabDisableTimer > 0f)
                return null;

            var eq = obj.GetComponent<ItemEquippable>();
            
            // A weapon that is equipped or mid-equip is not offered.
            if (eq && (eq.isEquipped || eq.isEquipping))
            {
                return null;
            }
            return obj;
        }
        return null;
    }

    private static void ShowPrompt(PhysGrabObject obj)
    {
        if (!ItemInfoUI.instance)
        {
            return;
        }

        string name = Weapons.DisplayName(obj);
        
        var valuable = obj.GetComponent<ValuableObject>();
        
        if (valuable)
        {
            // Valuables get their current dollar value appended in gold.
            name += " <color=#FFD24A>$" + SemiFunc.DollarGetString(Mathf.RoundToInt(valuable.dollarValueCurrent)) + "</color>";
        }

        string key = SemiFunc.InputDisplayReplaceTags("[interact]", "<u><b>", "</b></u>");

        ItemInfoUI.instance.ItemInfoText(null, $"{name} <color=#FFFFFF>[{key}] Equip</color>", false);
    }

    internal static string HeldPrompt(string name)
    {
        // Gives an empty prompt while ControlsHint is on. Otherwise it lists the holster and drop
        // keys.
        if (WieldConfig.ControlsHint.Value)
        {
            return "";
        }

        return name + " <color=#FFFFFF>[1] Holster  [" + WieldConfig.DropKey.Value + "] Drop</color>";
    }

    internal static bool KeyPressed(Key k)
    {
        // Key.None, a missing keyboard, or a key the indexer rejects all count as not pressed.
        if (k == Key.None || Keyboard.current == null)
        {
            return false;
        }

        try
        {
            return Keyboard.current[k].wasPressedThisFrame;
        }
        catch
        {
            return false;
        }
    }
    internal static void StoreUpdate(string steamID, string itemName)
    {
        // An empty name clears both the record and the taken mark.
        if (string.IsNullOrEmpty(itemName))
        {
            stored.Remove(steamID); taken.Remove(steamID);
            return;
        }
        // Only the name's hash is kept, and Restore compares hashes. Marking the player taken
        // stops Restore from giving them a second copy this level.
        stored[steamID] = itemName.GetHashCode();
        taken.Add(steamID);
    }

    /// <summary>
    /// Lets every stored record be claimed again.
    /// </summary>
    internal static void NewLevel() => taken.Clear();
    /// <summary>
    /// Host or single player only. Items that are already equipped or are not weapons are skipped.
    /// The first listed player with an unclaimed matching hash gets the item in the weapon slot, so
    /// at most one player per call.
    /// </summary>
    internal static void Restore(string name, ItemAttributes attrs)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer() || !attrs) 
            return;

        var equippable = attrs.GetComponent<ItemEquippable>();
        if (!equippable || equippable.IsEquipped()) return;
        if (!IsWeapon(attrs.GetComponent<PhysGrabObject>())) return;

        int wanted = name.GetHashCode();
        foreach (var avatar in SemiFunc.PlayerGetList())
        {
            string id = avatar.steamID;
            if (taken.Contains(id) || !stored.TryGetValue(id, out int have) || have != wanted) continue;

            taken.Add(id);
            equippable.RequestEquip(Index, SemiFunc.IsMultiplayer() ? avatar.photonView.ViewID : -1);
            return;
        }
    }
}
