// Stand-in for Photon (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon) and REPOLib (REPOLib.Modules):
// view IDs, the room state, networked events and the item registry. There is no network: an event reaches
// the handlers of this client when its options name this client, and other clients are not simulated.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        // Offline (singleplayer) unless the host says this client is in a room.
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }
    }

    public sealed class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> views = new();
        private int id;

        public int ViewID
        {
            get => id;
            set { views.Remove(id); id = value; views[id] = this; }
        }

        // A copy of a view (an instantiated prefab) gets an ID of its own when it awakes, from a range past
        // the scene's views, as Photon gives every networked instance its own.
        private static int lastInstanceId = 1000;

        private void Awake()
        {
            if (Find(id) != this) ViewID = ++lastInstanceId;
        }

        public static PhotonView Find(int viewID) => views.TryGetValue(viewID, out PhotonView v) && v ? v : null;
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, All, MasterClient }

    public sealed class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
    }
}

namespace ExitGames.Client.Photon
{
    public sealed class EventData
    {
        public byte Code { get; set; }
        public object CustomData { get; set; }
    }

    public struct SendOptions
    {
        public bool Reliability { get; set; }
        public static readonly SendOptions SendReliable = new() { Reliability = true };
    }
}

namespace REPOLib.Modules
{
    public static class NetworkingEvents
    {
        public static readonly RaiseEventOptions RaiseAll = new() { Receivers = ReceiverGroup.All };
        public static readonly RaiseEventOptions RaiseMasterClient = new() { Receivers = ReceiverGroup.MasterClient };
    }

    public sealed class NetworkedEvent
    {
        private static byte nextCode = 1;

        public NetworkedEvent(string name, Action<EventData> eventAction)
        {
            EventAction = eventAction;
            EventCode = nextCode++;
        }

        public byte EventCode { get; }
        public Action<EventData> EventAction { get; }

        // Offline, or raised to all, the event comes straight back; raised to the master client it
        // comes back when this client is the master.
        public void RaiseEvent(object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            bool local = !PhotonNetwork.InRoom || raiseEventOptions.Receivers == ReceiverGroup.All
                || raiseEventOptions.Receivers == ReceiverGroup.MasterClient && PhotonNetwork.IsMasterClient;
            if (local) EventAction(new EventData { Code = EventCode, CustomData = eventContent });
        }
    }

    public static class Items
    {
        // The items registered with REPOLib; the host registers the game's own.
        public static List<Item> AllItems { get; } = new();

        public static GameObject SpawnItem(Item item, Vector3 position, Quaternion rotation)
        {
            GameObject spawned = UnityEngine.Object.Instantiate(item.prefab, position, rotation);
            spawned.SetActive(true);
            return spawned;
        }
    }
}
