/*
 * Exercises the extra weapon spot at WeaponSlot.Index. It covers the spot's place first in the
 * inventory bar with the native spots relabelled, holstering and drawing with key 1, and dropping
 * a stored weapon when another is wielded. It also covers keeping the weapon across levels,
 * restoring it only for the host, and the remapped inventory keys. WeaponSpot reads the spot
 * straight from Inventory.instance, so assertions see the inventory's own state.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using WeaponWieldMod;
using Xunit;

namespace Tests;

public class SlotTests
{
    private static InventorySpot WeaponSpot => Inventory.instance.inventorySpots[WeaponSlot.Index];

    [Fact]
    public void WeaponSlot_AFourthSpotFirstAndLabelled1_NativeKeysMovedTo2To4_ShowingTheWieldedWeapon()
    {
        Level level = Game.Level();
        InventoryUI ui = level.InventoryUI;
        // The UI lists spot 3 first, so the bar shows the weapon spot on the left, then native
        // spots 0, 1 and 2, labelled 1 to 4 in that order.
        Assert.Equal(new[] { 3, 0, 1, 2 }, ui.inventorySpots.Select(s => s.inventorySpotIndex));
        Assert.Equal(new[] { "1", "2", "3", "4" }, ui.bindingLabels.Select(l => l.text));
        Assert.Equal(new[] { "1", "2", "3", "4" }, ui.inventorySpots.Select(s => s.noItem.text));
        Assert.True(ui.inventorySpots[0].transform.localPosition.x < ui.inventorySpots[1].transform.localPosition.x);
        Assert.Same(ui.inventorySpots[0], WeaponSpot);

        level.Wield(level.Sword);
        Assert.Same(level.Sword.GetComponent<ItemAttributes>().icon, WeaponSpot.emoji);
        // While wielded, the sword's icon shows in the weapon spot and the occupied count is 1.
        // After key 3 moves it to native spot 1 the count stays 1, so it is never counted in two
        // spots.
        Assert.Equal(1, Inventory.instance.InventorySpotsOccupied());
        // Key 3 answers the second native spot.
        Host.Tap(Key.Digit3);
        Assert.Same(level.Sword.GetComponent<ItemEquippable>(), Inventory.instance.inventorySpots[1].CurrentItem);
        Assert.Null(WeaponSpot.emoji);
        Assert.Equal(1, Inventory.instance.InventorySpotsOccupied());
    }

    [Fact]
    public void HolsterAndDraw_Key1StoresAndDraws_ANonWeaponFlashes_APickupDropsTheStoredOneAhead()
    {
        Level level = Game.Level();
        level.LookAt(level.Valuables[0].transform.position);
        Mouse.current.leftButton.Press();
        Engine.Step();
        Host.Tap(Key.Digit1);
        // Key 1 pressed while holding a non-weapon valuable doesn't store it. It only flashes the
        // spot, which shows as a positive pingTimer.
        Assert.True(WeaponSpot.pingTimer > 0f);
        Mouse.current.leftButton.Release();
        Engine.Run(0.25f);

        level.Wield(level.Sword);
        Host.Tap(Key.Digit1);
        Assert.False(Wielder.Equipped);
        Assert.Same(level.Sword.GetComponent<ItemEquippable>(), WeaponSpot.CurrentItem);
        Engine.Run(0.25f);
        Host.Tap(Key.Digit1);
        Assert.True(Wielder.Equipped && Wielder.Held == level.Sword);
        Engine.Run(0.25f);
        Host.Tap(Key.Digit1);

        level.Wield(level.Gun);
        // Wielding the gun while the sword is stored empties the weapon spot. The sword is
        // re-enabled and dropped ahead.
        Assert.False(WeaponSpot.IsOccupied());
        Assert.True(level.Sword.gameObject.activeSelf);
        // Unity's Vector3 == compares approximately, so this is a near match for the drop
        // position.
        Assert.True(new Vector3(0f, 1.6f, 0.5f) == level.Sword.transform.position);
    }

    [Fact]
    public void SlotKeptAcrossLevels_RestoredOncePerPlayerPerLevel()
    {
        Level level = Game.Level();
        level.Wield(level.Sword);
        Host.Tap(Key.Digit1);
        // Level.Load replaces the level, and the holstered sword comes back in the new level's
        // weapon spot.
        level = Level.Load();
        Assert.Same(level.Sword.GetComponent<ItemEquippable>(), WeaponSpot.CurrentItem);
        Host.Tap(Key.Digit1);
        PhysGrabObject second = Host.Spawn(Host.Sword, new Vector3(2f, 1f, 2f));
        // After one restore this level, a second sword spawned for the same player stays
        // unequipped.
        Assert.False(second.GetComponent<ItemEquippable>().isEquipped);
    }

    [Fact]
    public void Restore_WaitsForATruckRepopulationOrSceneReset_AndIsTheHostsOnly()
    {
        Level level = Game.Level();
        // Recorded this level: the sword already in the slot is not restored again.
        StatsManager.instance.PlayerInventoryUpdate(Game.SteamID, Host.Sword.name, WeaponSlot.Index);
        Assert.False(Host.Spawn(Host.Sword, Vector3.one).GetComponent<ItemEquippable>().isEquipped);
        // Repopulating the truck, even with an empty spawn list, opens the restore. As a non-host
        // in a room, the spawned sword is still not slotted.
        PunManager.instance.TruckPopulateItemVolumes(new List<PunManager.ItemSpawn>());
        PhotonNetwork.InRoom = true;
        try
        {
            Assert.False(Host.Spawn(Host.Sword, Vector3.one).GetComponent<ItemEquippable>().isEquipped);
            // As the host in a room, the spawned weapon is found by its own view and goes into the slot.
            PhotonNetwork.IsMasterClient = true;
            PhysGrabObject sword = Host.Spawn(Host.Sword, Vector3.one);
            Assert.Same(sword.GetComponent<ItemEquippable>(), WeaponSpot.CurrentItem);
        }
        finally
        {
            PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        }
    }

    [Fact]
    public void InventoryKeys_RemappedForKeyboardAndMouseOnly_HonouringTheGamesInputBlocks()
    {
        Game.Level();
        InputManager input = InputManager.instance;
        Keyboard.current[Key.Digit2].Press();
        Assert.True(input.KeyDown(InputKey.Inventory1));
        Assert.False(input.KeyDown(InputKey.Inventory2));
        input.disableMovementTimer = 1f;
        // disableMovementTimer blocks the remapped key unless the second argument is true. The
        // except list lets a key through disableControlsExceptTimer, the include list blocks it
        // again, and gamepadTextInputBlockTimer blocks it even with the override.
        Assert.False(input.KeyHold(InputKey.Inventory1));
        Assert.True(input.KeyHold(InputKey.Inventory1, true));
        input.disableMovementTimer = 0f;
        input.disableControlsExceptTimer = 1f;
        Assert.False(input.KeyHold(InputKey.Inventory1));
        input.disableControlsExceptList.Add(InputKey.Inventory1);
        Assert.True(input.KeyHold(InputKey.Inventory1));
        input.disableControlsIncludeTimer = 1f;
        input.disableControlsIncludeList.Add(InputKey.Inventory1);
        Assert.False(input.KeyHold(InputKey.Inventory1));
        input.disableControlsIncludeTimer = input.disableControlsExceptTimer = 0f;
        input.gamepadTextInputBlockTimer = 1f;
        Assert.False(input.KeyHold(InputKey.Inventory1, true));
        input.gamepadTextInputBlockTimer = 0f;
        // A gamepad keeps the game's own bindings.
        input.CurrentMode = InputModes.Controller;
        // Digit2 is still held. In keyboard mode it reads as Inventory1, but in controller mode
        // Inventory2 answers through the game's own bindings.
        Assert.True(input.KeyHold(InputKey.Inventory2));
        // Away from a drop, the inventory toggle answers as the game does.
        Keyboard.current[Key.Q].Press();
        Assert.True(input.KeyHold(InputKey.InventoryToggle));
    }
}
