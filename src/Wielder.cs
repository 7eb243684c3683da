using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace WeaponWieldMod;

/// <summary>
/// The local player's wielded weapon. PhysGrabberUpdatePatch ticks it after every update of the local
/// grabber: it keeps the weapon in hand and turns the mouse into swings, shots and throws, which
/// WieldNet carries to the master client.
/// </summary>
internal static class Wielder
{
    /// <summary>
    /// A press of LMB shorter than TapTime is a plain swing. Held longer, the swing charges to full over
    /// ChargeTime.
    /// </summary>
    private const float TapTime = 0.2f;
    private const float ChargeTime = 0.6f;
    private const float ThrowChargeTime = 1f;
    /// <summary>
    /// A full charge makes a swing or throw hit 1.6 times as hard.
    /// </summary>
    private const float MaxPower = 1.6f;
    private const float ThrowSpeed = 6f;
    private const float ChargedThrowSpeed = 18f;
    private const float ThrowSpin = 15f;
    /// <summary>
    /// The grab is renewed for this long every frame, so the grab button needn't be held.
    /// </summary>
    private const float GrabHold = 0.2f;
    /// <summary>
    /// Hits within these windows after a shot or throw count as yours.
    /// </summary>
    private const float ShotWindow = 0.5f;
    private const float ThrowWindow = 2f;

    private static PhysGrabObject held;
    private static float lmbHeld;
    private static float lastShot = -10f;
    private static bool beamHidden;
    /// <summary>
    /// What each native inventory spot held at the last tick, to see a weapon come out of it.
    /// </summary>
    private static readonly PhysGrabObject[] inSpots = new PhysGrabObject[3];

    internal static bool Equipped => held;
    internal static PhysGrabObject Held => held;
    internal static PhysGrabObject LastReleased { get; private set; }
    internal static float LastReleaseTime { get; private set; } = -10f;
    internal static float SwingCharge { get; private set; }
    internal static float ThrowChargeLevel { get; private set; }
    internal static bool HoldingMelee => Equipped && Weapons.Get(held).IsMelee;

    /// <summary>
    /// The object, already in the grabber's hand, becomes the wielded weapon.
    /// </summary>
    internal static void Equip(PhysGrabObject obj)
    {
        Forget();
        held = obj;
    }

    /// <summary>
    /// Drops whatever is in hand.
    /// </summary>
    internal static void Release(PhysGrabber grabber)
    {
        LastReleased = grabber.grabbedPhysGrabObject;
        LastReleaseTime = Time.time;
        Unequip(grabber);
    }

    /// <summary>
    /// Stops wielding without a drop, as when the weapon goes into the slot.
    /// </summary>
    internal static void Unequip(PhysGrabber grabber)
    {
        grabber.ReleaseObject();
        Forget();
    }

    private static void Forget()
    {
        held = null;
        ResetCharge();
    }

    private static void ResetCharge()
    {
        lmbHeld = 0f;
        SwingCharge = 0f;
        ThrowChargeLevel = 0f;
    }

    internal static void Tick(PhysGrabber grabber)
    {
        // The weapon is forgotten once it is destroyed, out of the hand or put into an inventory spot;
        // otherwise the grab is renewed.
        ItemEquippable equippable = held ? held.GetComponent<ItemEquippable>() : null;
        if (!held || !grabber.grabbed || grabber.grabbedPhysGrabObject != held || (equippable && equippable.isEquipped))
            Forget();
        else grabber.OverrideGrab(held, GrabHold);

        AutoEquip(grabber);

        PlayerAvatar avatar = grabber.playerAvatar;
        bool inputOk = avatar && !avatar.deadSet && !avatar.isDisabled && SemiFunc.NoTextInputsActive()
            && !(MenuManager.instance && MenuManager.instance.currentMenuPage);
        WeaponSlot.Tick(grabber, inputOk);
        if (Equipped && inputOk && Mouse.current != null) Attack(grabber, Mouse.current);
        else ResetCharge();

        // Only the beam's renderer is hidden, so the game's own beam state is left as it is.
        Renderer beam = grabber.physGrabBeam ? grabber.physGrabBeam.GetComponent<Renderer>() : null;
        bool hide = WieldConfig.HideBeam.Value && Equipped;
        if (beam && (hide || beamHidden))
        {
            beam.enabled = !hide;
            beamHidden = hide;
        }
    }

    // Wields a weapon that has just come out of native spot 0, 1 or 2 into the grabber's hand.
    private static void AutoEquip(PhysGrabber grabber)
    {
        Inventory inventory = Inventory.instance;
        for (int i = 0; i < inSpots.Length; i++)
        {
            InventorySpot spot = inventory && inventory.inventorySpots.Count > i ? inventory.inventorySpots[i] : null;
            PhysGrabObject was = inSpots[i];
            inSpots[i] = spot && spot.CurrentItem ? spot.CurrentItem.physGrabObject : null;
            if (WieldConfig.AutoEquipFromInventory.Value && !Equipped && was && was != inSpots[i]
                && grabber.grabbed && grabber.grabbedPhysGrabObject == was && Weapons.IsWeapon(was))
                Equip(was);
        }
    }

    private static void Attack(PhysGrabber grabber, Mouse mouse)
    {
        Weapons.Info info = Weapons.Get(held);
        ButtonControl lmb = mouse.leftButton, rmb = mouse.rightButton;
        if (info.IsMelee)
        {
            if (lmb.isPressed)
            {
                lmbHeld += Time.deltaTime;
                SwingCharge = Mathf.Clamp01((lmbHeld - TapTime) / ChargeTime);
            }
            else if (lmb.wasReleasedThisFrame && lmbHeld > 0f)
            {
                // The swing's power rises with the charge: 1 for a tap, MaxPower when full.
                Combat.LocalAttack(WieldNet.SwingTime + 0.2f);
                WieldNet.Swing(grabber, held, Mathf.Lerp(1f, MaxPower, SwingCharge));
                lmbHeld = 0f;
                SwingCharge = 0f;
            }
        }
        else if (info.IsGun && lmb.wasPressedThisFrame && Time.time - lastShot >= info.Cooldown)
        {
            // The attack is marked first: a shot hurts what it hits at once.
            lastShot = Time.time;
            Combat.LocalAttack(ShotWindow);
            WieldNet.Shoot(grabber, held);
        }

        if (rmb.isPressed) ThrowChargeLevel = Mathf.Min(1f, ThrowChargeLevel + Time.deltaTime / ThrowChargeTime);
        else if (rmb.wasReleasedThisFrame && ThrowChargeLevel > 0f) Throw(grabber);
    }

    // Lets go as a drop does, then sends the weapon along the camera's aim, faster and spinning harder
    // the longer RMB was held.
    private static void Throw(PhysGrabber grabber)
    {
        float charge = ThrowChargeLevel;
        PhysGrabObject body = held;
        Transform aim = grabber.playerAvatar.localCamera.GetOverrideTransform();
        Vector3 velocity = aim.forward * Mathf.Lerp(ThrowSpeed, ChargedThrowSpeed, charge);
        Vector3 spin = aim.right * (ThrowSpin * (1f + charge));
        Release(grabber);
        Combat.LocalAttack(ThrowWindow);
        WieldNet.Throw(grabber, body, velocity, spin, Mathf.Lerp(1f, MaxPower, charge));
    }
}
