/*
 * Covers pinging what the camera faces with the middle mouse button. It checks the on-screen
 * label, the map marker, and removal by pinging the same target again. It also checks the fallback
 * to a plain spot label when the room-side lookup can't find the target's PhotonView.
 */
using System.Linq;
using Example;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests;

public class PingTests
{
    [Fact]
    public void Pings_MarkTheEnemyOnScreenAndOnTheMap_PingingItAgainTakesItAway()
    {
        Level level = Game.Level();
        level.LookAt(level.Enemy.CenterTransform.position);
        Host.Tap(Mouse.current.middleButton);
        Assert.True(level.Shows("Grunt  100/100  2m") && level.Shows("You"));
        MapCustomEntity marker = Object.FindObjectsOfType<MapCustomEntity>().Single();
        Assert.NotNull(marker.spriteRenderer.sprite);
        Engine.Run(0.4f);
        Host.Tap(Mouse.current.middleButton);
        Assert.False(level.Shows("Grunt  100/100  2m"));
        // Unity's overloaded bool on a destroyed object is false, so this checks that the marker
        // was destroyed and not just hidden.
        Assert.False(marker);
    }

    [Fact]
    public void Pings_AValuableWhoseHandleIsGoneFallsBackToItsSpot()
    {
        Level level = Game.Level();
        ValuableObject valuable = level.Valuables[0];
        level.LookAt(valuable.transform.position);
        Host.Tap(Mouse.current.middleButton);
        Assert.True(level.Shows("$1,200  2m"));
        Engine.Run(0.4f);
        Host.Tap(Mouse.current.middleButton);
        // In a room the target is looked up by its view, which no longer exists.
        Object.Destroy(valuable.GetComponent<PhotonView>());
        // Both flags are static and shared across tests, so the finally block puts them back even
        // if the ping throws.
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;
        try
        {
            Engine.Run(0.4f);
            Host.Tap(Mouse.current.middleButton);
        }
        finally
        {
            PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        }
        Assert.True(level.Shows("Here  1m"));
    }
}
