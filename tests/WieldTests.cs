/*
 * Walks through wielding. It covers equipping a looked-at item with Interact, dropping with Q,
 * swinging and charged melee, and firing a gun both locally and through the master-client path. It
 * also covers throwing, auto-wielding from a native spot, hiding the grab beam, and the controls
 * hint. Lmb and Rmb are shorthand for the mouse buttons. Wielder's static Equipped, Held,
 * SwingCharge and ThrowChargeLevel expose the mod's state directly.
 */
using System.Linq;
using Example;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using WeaponWieldMod;
using Xunit;

namespace Tests;

public class WieldTests
{
    private static ButtonControl Lmb => Mouse.current.leftButton;
    private static ButtonControl Rmb => Mouse.current.rightButton;

    [Fact]
    public void Equip_PromptThenInteractWields_RenamesThePrompt_AndHoldsBackToggleAndBattery()
    {
        Level level = Game.Level();
        level.LookAt(level.Gun.transform.position);
        Engine.Step();
        Assert.Equal("Handgun <color=#FFFFFF>[<u><b>E</b></u>] Equip</color>", level.ItemInfo.text);
        ItemToggle toggle = level.Gun.GetComponent<ItemToggle>();
        Host.Tap(Key.E);
        Assert.True(Wielder.Equipped && Wielder.Held == level.Gun);
        // Once the gun is wielded its promptName is emptied. The Interact taps that equip it and
        // follow don't reach the gun's toggle or show its battery UI.
        Assert.Equal("", level.Gun.GetComponent<ItemAttributes>().promptName);
        Assert.False(toggle.toggleState);
        Host.Tap(Key.E);
        Assert.False(toggle.toggleState);
        Assert.False(level.Gun.GetComponent<ItemBattery>().batteryUIShown);
    }

    [Fact]
    public void Drop_LetsGo_BlocksTheToggleBriefly_AndHoldsBackTheInventoryToggle()
    {
        Level level = Game.Level();
        level.Wield(level.Gun);
        ItemToggle toggle = level.Gun.GetComponent<ItemToggle>();
        bool on = toggle.toggleState;
        Keyboard.current[Key.Q].Press();
        Engine.Step();
        Assert.False(Wielder.Equipped);
        Assert.Empty(level.Gun.playerGrabbing);
        // While Q is down and dropping the weapon, InventoryToggle (also on Q) reads false, so the
        // drop doesn't open the inventory too.
        Assert.False(InputManager.instance.KeyHold(InputKey.InventoryToggle));
        Keyboard.current[Key.Q].Release();
        // Grabbed straight back, Interact doesn't switch the gun within 0.25 s of the drop; it does after.
        Lmb.Press();
        Engine.Step();
        Host.Tap(Key.E);
        Assert.True(level.Grabber.grabbed);
        Assert.Equal(on, toggle.toggleState);
        Engine.Run(0.3f);
        Host.Tap(Key.E);
        Assert.NotEqual(on, toggle.toggleState);
    }

    [Fact]
    public void MeleeSwing_HurtsWhatItMeets_AndAChargedSwingHitsHarder_ThenTheValuesGoBack()
    {
        Level level = Game.Level();
        level.Wield(level.Sword);
        level.LookAt(level.Enemy.CenterTransform.position);
        Host.Tap(Lmb);
        Engine.Run(0.5f);
        // A quick tapped swing deals the base 20, taking 100 to 80.
        Assert.Equal(80, level.Enemy.Health.healthCurrent);
        Lmb.Press();
        Engine.Run(1f);
        Assert.Equal(1f, Wielder.SwingCharge);
        Lmb.Release();
        Engine.Run(0.2f);
        // After a 1 s hold SwingCharge is full at 1, and the swing deals 32, which is 1.6 times
        // the base 20. Then 0.5 s later the collider is back at 20, and both hits count as yours.
        Assert.Equal(80 - 32, level.Enemy.Health.healthCurrent);
        Engine.Run(0.5f);
        Assert.Equal(20, level.Sword.GetComponentInChildren<HurtCollider>(true).enemyDamage);
        Assert.Equal("2", level.Stat("Your hits"));
    }

    [Fact]
    public void FireGun_ShootsWhatIsAimedAt_AsYourAttack()
    {
        Level level = Game.Level();
        level.Wield(level.Gun);
        level.LookAt(level.Enemy.CenterTransform.position);
        Engine.Step();
        Host.Tap(Lmb);
        // One shot takes 25, from 100 to 75. The open menu page below blocks the next shot, and
        // the room path then takes it to 50.
        Assert.Equal(75, level.Enemy.Health.healthCurrent);
        Assert.Equal("1", level.Stat("Your hits"));
        // Not while a menu page is open.
        MenuManager.instance.currentMenuPage = Host.Make("Menu Page").Part<MenuPage>();
        Engine.Run(0.3f);
        Host.Tap(Lmb);
        Assert.Equal(75, level.Enemy.Health.healthCurrent);
        // In a room as the master client, the shot comes through the event and fires the gun in hand.
        MenuManager.instance.currentMenuPage = null;
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;
        try
        {
            Host.Tap(Lmb);
        }
        finally
        {
            PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        }
        Assert.Equal(50, level.Enemy.Health.healthCurrent);
    }

    [Fact]
    public void Throw_ChargesWhileHeld_ThenLaunchesTheWeaponSwingingBoosted()
    {
        Level level = Game.Level();
        level.Wield(level.Sword);
        Rmb.Press();
        Engine.Run(0.5f);
        // Half a second of holding gives about half a charge, so the full 1.1 s hold passes a full
        // charge before release.
        Assert.InRange(Wielder.ThrowChargeLevel, 0.45f, 0.55f);
        Engine.Run(0.6f);
        Rmb.Release();
        Engine.Step();
        Assert.False(Wielder.Equipped);
        // One step after release the weapon has left the hand. The next step checks the launch: 18
        // along the camera's forward, spinning at 30 about its right, using Unity's approximate ==
        // on both vectors.
        Engine.Step();
        Transform aim = level.Camera.transform;
        Assert.True(aim.forward * 18f == level.Sword.rb.linearVelocity);
        Assert.True(aim.right * 30f == level.Sword.rb.angularVelocity);
        HurtCollider hurt = level.Sword.GetComponentInChildren<HurtCollider>();
        // The thrown weapon carries 32 enemy damage, the same as a fully charged swing.
        Assert.Equal(32, hurt.enemyDamage);
    }

    [Fact]
    public void AutoEquip_AWeaponTakenOutOfANativeSpotIsWielded()
    {
        Level level = Game.Level();
        level.Wield(level.Sword);
        Host.Tap(Key.Digit2);
        Assert.False(Wielder.Equipped);
        // Key 2 answers native spot 0, so the first tap stores the sword there. Tapped again, it
        // takes the sword out and wields it.
        Assert.Same(level.Sword.GetComponent<ItemEquippable>(), Inventory.instance.inventorySpots[0].CurrentItem);
        Host.Tap(Key.Digit2);
        Assert.True(Wielder.Equipped && Wielder.Held == level.Sword);
    }

    [Fact]
    public void HideBeam_YourGrabBeamIsHiddenWhileWielding_AndShownAfter()
    {
        Level level = Game.Level();
        Renderer beam = level.Grabber.physGrabBeam.GetComponent<Renderer>();
        level.Wield(level.Sword);
        Assert.False(beam.enabled);
        Host.Tap(Key.Q);
        Assert.True(beam.enabled);
    }

    [Fact]
    public void ControlsHint_NameAndKeyLinesForMeleeAndGun_FadingInAndOut()
    {
        Level level = Game.Level();
        level.Wield(level.Sword);
        Engine.Run(0.3f);
        string[] melee = { "SWORD", "LMB", "SWING", "HOLD LMB", "CHARGE SWING", "HOLD RMB", "THROW", "1", "HOLSTER", "Q", "DROP" };
        Assert.All(melee, t => Assert.True(level.Shows(t), t));
        Lmb.Press();
        Engine.Run(1f);
        Assert.True(level.Shows("CHARGED - RELEASE!"));
        Lmb.Release();
        Host.Tap(Key.Q);
        Engine.Run(0.3f);
        // After the drop and a 0.3 s fade, the name line is gone. The gun's hint then shows FIRE
        // in place of the melee lines.
        Assert.False(level.Shows("SWORD"));
        level.Wield(level.Gun);
        Engine.Run(0.3f);
        Assert.True(level.Shows("HANDGUN") && level.Shows("FIRE"));
    }
}
