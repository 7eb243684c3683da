using ExitGames.Client.Photon;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace WeaponWieldMod;

/// <summary>
/// Carries the local player's swing, shot and throw to the master client, which owns the items' physics
/// and runs them on its copy. Offline or in singleplayer the event comes straight back and the item is the
/// local one.
/// </summary>
internal static class WieldNet
{
    /// <summary>
    /// How long a swing's hurt collider stays active.
    /// </summary>
    internal const float SwingTime = 0.4f;

    private enum Act : byte { Swing, Shoot, Throw }

    private static NetworkedEvent actionEvent;
    /// <summary>
    /// Offline the event comes straight back, so the objects themselves are handed over; the view IDs
    /// are only handles for the master client.
    /// </summary>
    private static PhysGrabObject localItem;
    private static PhysGrabber localGrabber;

    internal static void Init() => actionEvent = new NetworkedEvent("WeaponWield Action", OnAction);

    internal static void Swing(PhysGrabber grabber, PhysGrabObject item, float power) =>
        Raise(Act.Swing, grabber, item, power, Vector3.zero, Vector3.zero);

    internal static void Shoot(PhysGrabber grabber, PhysGrabObject item) =>
        Raise(Act.Shoot, grabber, item, 1f, Vector3.zero, Vector3.zero);

    internal static void Throw(PhysGrabber grabber, PhysGrabObject item, Vector3 velocity, Vector3 spin, float power) =>
        Raise(Act.Throw, grabber, item, power, velocity, spin);

    private static void Raise(Act act, PhysGrabber grabber, PhysGrabObject item, float power, Vector3 velocity, Vector3 spin)
    {
        if (actionEvent == null) return;
        localItem = item;
        localGrabber = grabber;
        // The payload order is action, grabber view ID, item view ID, power, velocity and spin; OnAction
        // reads the same six slots in the same order and types.
        actionEvent.RaiseEvent(new object[] { (byte)act, ViewId(grabber.photonView), ViewId(item.photonView), power, velocity, spin },
            NetworkingEvents.RaiseMasterClient, SendOptions.SendReliable);
        localItem = null;
        localGrabber = null;
    }

    private static int ViewId(PhotonView view) => view ? view.ViewID : -1;

    private static void OnAction(EventData e)
    {
        // Malformed or short payloads are ignored rather than throwing on the casts below.
        if (!(e.CustomData is object[] d) || d.Length < 6) return;
        PhysGrabObject item = localItem;
        PhysGrabber grabber = localGrabber;
        if (SemiFunc.IsMultiplayer())
        {
            PhotonView itemView = PhotonView.Find((int)d[2]), grabberView = PhotonView.Find((int)d[1]);
            item = itemView ? itemView.GetComponent<PhysGrabObject>() : null;
            grabber = grabberView ? grabberView.GetComponentInChildren<PhysGrabber>() : null;
        }
        if (!item) return;

        float power = (float)d[3];
        switch ((Act)(byte)d[0])
        {
            case Act.Swing:
                ItemMelee melee = item.GetComponent<ItemMelee>();
                if (!melee) return;
                // A charged swing hits harder for as long as the swing lasts.
                if (power > 1.01f) SwingBoost.Apply(melee, power, SwingTime + 0.1f);
                melee.ForceSwing(SwingTime);
                break;
            case Act.Shoot:
                Shoot(item);
                break;
            case Act.Throw:
                ThrowFlight.Launch(item, grabber, (Vector3)d[4], (Vector3)d[5], power);
                break;
        }
    }

    private static void Shoot(PhysGrabObject item)
    {
        Weapons.Info info = Weapons.Get(item);
        switch (info.Kind)
        {
            case Weapons.Kind.VanillaGun:
                item.GetComponent<ItemGun>().Shoot();
                break;
            case Weapons.Kind.ScriptGun:
                Weapons.Fire(info);
                break;
            case Weapons.Kind.ToggleGun:
                // The toggle patch only blocks the game's own key, so switching it here still fires.
                ItemToggle toggle = item.GetComponent<ItemToggle>();
                toggle.ToggleItem(!toggle.toggleState);
                break;
        }
    }
}
