/*
 * These tests check the WeaponWieldMod HUD: damage numbers and hit markers, level stats, the death
 * recap, loot and value-loss popups, the enemy health bar, the stamina bar, the low-health
 * vignette, zoom and the damage-direction arrow. Each test builds a fresh level with Game.Level()
 * and changes game state directly through health fields, Hurt calls, key presses and positions. It
 * then advances time with Engine.Step or Engine.Run before reading the screen through Shows, Stat,
 * Images and HudTexts. Screen checks always follow a step or run, which lets the HUD update before
 * it is read.
 */
using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WeaponWieldMod;
using Xunit;

namespace Tests;

public class HudTests
{
    // The hit marker: four bars on the diagonals around the crosshair.
    private static Image[] Markers(Level level) =>
        level.Images().Where(i => Math.Abs(i.rectTransform.localEulerAngles.z % 90f - 45f) < 0.5f).ToArray();

    /// <summary>
    /// Equips the sword, aims at the enemy's centre and taps the left mouse button, then steps one
    /// frame so the swing and its HUD feedback are in place before the caller asserts.
    /// </summary>
    private static void SwingAt(Level level, Enemy enemy)
    {
        level.Wield(level.Sword);
        level.LookAt(enemy.CenterTransform.position);
        Host.Tap(Mouse.current.leftButton);
        Engine.Step();
    }

    [Fact]
    public void DamageNumbers_FloatOffHurtEnemies_KillOnADeath_AndAHitMarkerForYourHitsOnly()
    {
        Level level = Game.Level();
        // The sword swing deals 20, which appears as a floating number along with four diagonal
        // hit-marker bars.
        SwingAt(level, level.Enemy);
        Assert.True(level.Shows("20"));
        Assert.Equal(4, Markers(level).Length);
        Engine.Run(1f);
        // After a second the swing's markers have gone; this 60 comes from a Hurt call rather than
        // your swing, so it shows a number but draws no marker.
        level.Enemy.Health.Hurt(60, Vector3.zero);
        Engine.Step();
        Assert.True(level.Shows("60"));
        Assert.Empty(Markers(level));
        // Your own swing kills: the marker is the red kill marker, not the plain white one.
        Host.Tap(Mouse.current.leftButton);
        Engine.Step();
        Assert.True(level.Shows("KILL"));
        // A green channel of 0.2 is what separates the kill marker from the white one, whose green
        // is 1.
        Assert.All(Markers(level), i => Assert.Equal(0.2f, i.color.g, 3));
    }

    [Fact]
    public void Combat_ResistanceLowersTheNumber_WhichIsAtLeast1_AndFrom50Bigger()
    {
        Level level = Game.Level();
        EnemyHealth health = level.Enemy.Health;
        health.damageResistance = 0.25f;
        health.Hurt(40, Vector3.zero);
        health.damageResistance = 0f;
        health.Hurt(50, Vector3.zero);
        // Resistance scales the damage, as 40 at 0.25 shows 30; at 3 the result would be 40 × (1 −
        // 3) = −80, so the number shown is the floor of 1.
        health.damageResistance = 3f;
        health.Hurt(40, Vector3.zero);
        Engine.Step();
        var labels = level.Canvas.GetComponentsInChildren<TMPro.TMP_Text>();
        float Size(string text) => labels.Single(t => t.text == text).fontSize;
        // The 50 label must be drawn between 1.25 and 1.35 times the size of the 30 label.
        Assert.InRange(Size("50") / Size("30"), 1.25f, 1.35f);
        Assert.True(level.Shows("1"));
    }

    [Fact]
    public void YourHits_OnlyWithinTheAttacksWindowAndInFrontOfYou()
    {
        Level level = Game.Level();
        // Placed 3 units behind the origin, so it is outside the player's front.
        Enemy behind = level.SpawnEnemy("Lurker", new Vector3(0f, 0f, -3f));
        SwingAt(level, level.Enemy);
        behind.Health.Hurt(20, Vector3.zero);
        Engine.Run(1f);
        level.Enemy.Health.Hurt(20, Vector3.zero);
        // Damage totals 20 from the swing, 20 to the enemy behind and 20 a second later, giving
        // 60; only the swing inside its window and in front counts as yours.
        Assert.Equal("60", level.Stat("Damage to enemies"));
        Assert.Equal("1", level.Stat("Your hits"));
    }

    [Fact]
    public void ValuePeek_ALookedAtValuableShowsItsValue()
    {
        Level level = Game.Level();
        level.LookAt(level.Valuables[0].transform.position);
        Engine.Step();
        // The value is formatted with a thousands separator and wrapped in a TextMeshPro rich-text
        // color tag.
        Assert.Equal("<color=#FFD24A>$1,200</color>", level.ItemInfo.text);
    }

    [Fact]
    public void DownedTeammates_AMarkerWithNameDistanceAndWhatToDo_UntilTheHeadIsInTheTruck()
    {
        Level level = Game.Level();
        GameObject mate = Host.Make("Teammate");
        GameObject head = Host.Make("Head", mate.transform, new Vector3(2f, 0.3f, 4f));
        head.SetActive(true);
        PlayerDeathHead deathHead = head.Part<PlayerDeathHead>();
        // isLocal false and deadSet true make this a downed teammate rather than the local player,
        // with its death head linked for the distance.
        mate.Part<PlayerAvatar>(a => { a.isLocal = false; a.deadSet = true; a.playerName = "Ann"; a.playerDeathHead = deathHead; });
        mate.SetActive(true);
        Engine.Step();
        Assert.True(level.Shows("Ann DOWN  5m") && level.Shows("carry to truck or extraction"));
        // Once the head is in the truck, the marker is gone after the next step.
        deathHead.inTruck = true;
        Engine.Step();
        Assert.False(level.Shows("Ann DOWN  5m"));
    }

    [Fact]
    public void Zoom_HoldingTheKeyNarrowsTheFieldOfView_ReleasingPutsItBack()
    {
        Level level = Game.Level();
        // Holding Z narrows the view to 60 degrees, and releasing it restores 70.
        Keyboard.current[Key.Z].Press();
        Engine.Step();
        Assert.Equal(60f, level.Camera.fieldOfView);
        Keyboard.current[Key.Z].Release();
        Engine.Step();
        Assert.Equal(70f, level.Camera.fieldOfView);
    }

    [Fact]
    public void LevelStats_OnTheMap_ResetOnANewLevel()
    {
        Level level = Game.Level();
        // With 20 health left, the sword's 20-point swing kills, so the kill is counted as yours.
        level.Enemy.Health.healthCurrent = 20;
        SwingAt(level, level.Enemy);
        level.Health.Hurt(10, false, 0);
        Assert.Equal("1  (1 yours)", level.Stat("Enemies killed"));
        Assert.Equal("20", level.Stat("Damage to enemies"));
        Assert.Equal("1", level.Stat("Your hits"));
        Assert.Equal("10", level.Stat("Damage taken"));
        Assert.Equal("0", level.Stat("Deaths"));
        Assert.Equal("$0", level.Stat("Lost to breakage"));
        // Time is shown as minutes:seconds, and the pattern accepts only 0:00 to 0:09 because
        // little time has passed.
        Assert.Matches(@"^0:0\d$", level.Stat("Time in level"));
        // Building a new level resets every stat.
        level = Game.Level();
        Assert.Equal("0", level.Stat("Damage to enemies"));
    }

    [Fact]
    public void DeathRecap_TheKillerAndTheLastFiveHitsWithTheirTotal()
    {
        Level level = Game.Level();
        // Seven hits of 15 are made, but the recap lists the last five: four full −15 hits and a
        // final −10, the health that was left, totalling 4 × 15 + 10 = 70.
        for (int i = 0; i < 7; i++) level.Health.Hurt(15, false, 0);
        Engine.Run(0.5f);
        Assert.True(level.Shows("KILLED BY GRUNT"));
        Assert.Equal(4, level.HudTexts().Count(t => t == "-15  Grunt   0.0s before"));
        Assert.True(level.Shows("-10  Grunt   0.0s before"));
        Assert.True(level.Shows("70 damage in 10s"));
    }

    [Fact]
    public void DeathRecap_HitsOlderThanTenSecondsAreLeftOut()
    {
        Level level = Game.Level();
        level.Health.Hurt(10, false, 0);
        Engine.Run(10.5f);
        // A source of −1 names no attacker, so the recap reads SOMETHING; 95 against the 90 left
        // is shown as −90.
        level.Health.Hurt(95, false, -1);
        Engine.Run(0.5f);
        Assert.True(level.Shows("KILLED BY SOMETHING"));
        // The −10 taken 10.5 s earlier is outside the ten-second window, which leaves a single
        // line.
        Assert.Equal(new[] { "-90  something   0.0s before" }, level.HudTexts().Where(t => t.StartsWith("-")));
    }

    [Fact]
    public void LootLeft_CountAndValueOfTheValuablesLeft()
    {
        Level level = Game.Level();
        Assert.True(level.Shows("LOOT LEFT  2  ·  $1,650"));
    }

    [Fact]
    public void ValueLoss_ARedPopupOffANearbyValuable_CountedInTheStats()
    {
        Level level = Game.Level();
        // Cutting the value by 300 gives a −$300 popup and adds $300 to the breakage stat.
        level.Valuables[0].dollarValueCurrent -= 300f;
        Engine.Run(0.2f);
        Assert.True(level.Shows("-$300"));
        Assert.Equal("$300", level.Stat("Lost to breakage"));
    }

    [Fact]
    public void EnemyHealthBar_OverTheLookedAtEnemy_LingeringBriefly()
    {
        Level level = Game.Level();
        level.Enemy.Health.healthCurrent = 64;
        level.LookAt(level.Enemy.CenterTransform.position);
        Engine.Step();
        Assert.True(level.Shows("Grunt  64/100"));
        // The crosshair leaves the enemy, which stays in view.
        level.LookAt(level.Enemy.CenterTransform.position + new Vector3(1.5f, 0f, 0f));
        Engine.Run(1f);
        Assert.True(level.Shows("Grunt  64/100"));
        // The bar is still shown 1 s after the crosshair leaves and is gone by 1.6 s, so it
        // lingers for a time between those.
        Engine.Run(0.6f);
        Assert.False(level.Shows("Grunt  64/100"));
    }

    [Fact]
    public void StaminaBar_UnderTheStaminaNumberWhileNotFull()
    {
        Level level = Game.Level();
        // The full bar width is 22% of the screen height, and Bar looks for an image whose width
        // is that width times fill.
        float width = Screen.height * 0.22f;
        bool Bar(float fill) => level.Images().Any(i => Math.Abs(i.rectTransform.sizeDelta.x - width * fill) < 0.5f);
        // At full stamina no bar is drawn at all.
        Assert.False(Bar(1f));
        level.Stamina.EnergyCurrent = 10f;
        Engine.Run(0.5f);
        // Stamina 10 gives a quarter-width fill over the full-width background, so 10 is a quarter
        // of the maximum here.
        Assert.True(Bar(1f) && Bar(0.25f));
    }

    // The red vignette over the whole view.
    private static Image Vignette(Level level) =>
        level.Images().SingleOrDefault(i => i.rectTransform.sizeDelta.x == Screen.width && i.color.r == 1f && i.color.g < 0.2f);

    [Fact]
    public void LowHealthWarning_APulsingRedVignetteAtOrUnder30Percent()
    {
        Level level = Game.Level();
        level.Health.health = 31;
        Engine.Step();
        Assert.Null(Vignette(level));
        // 31 shows no vignette and 30 does, and its alpha then pulses between 0.125 and 0.25.
        level.Health.health = 30;
        Engine.Step();
        Assert.InRange(Vignette(level).color.a, 0.125f, 0.25f);
    }

    [Fact]
    public void DamageDirection_AnArrowTowardTheAttacker_OrAFlashWithoutOne()
    {
        Level level = Game.Level();
        level.Enemy.transform.position = new Vector3(3f, 0f, 0f);
        level.Health.Hurt(10, false, 0);
        Engine.Step();
        Image arrow = level.Images().Single(i => i.sprite.texture == ScreenSpace.Arrow);
        // With the attacker 3 units along +x, the arrow is turned 270 degrees and sits 105 pixels
        // right of the screen centre.
        Assert.Equal(270f, arrow.rectTransform.localEulerAngles.z, 2);
        Assert.Equal(Screen.width / 2f + 105f, arrow.rectTransform.anchoredPosition.x, 2);
        // Two seconds pass so that the first arrow has faded before the second hit.
        Engine.Run(2f);
        level.Enemy.transform.position = new Vector3(30f, 0f, 0f);
        // A hit from source −1 has no attacker to point at, so no arrow is drawn and the vignette
        // flashes with alpha 0.45 to 0.5 instead.
        level.Health.Hurt(10, false, -1);
        Engine.Step();
        Assert.DoesNotContain(level.Images(), i => i.sprite.texture == ScreenSpace.Arrow);
        Assert.InRange(Vignette(level).color.a, 0.45f, 0.5f);
    }
}
