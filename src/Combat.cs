/*
 * Turns enemy hurt and death events into HUD feedback. OnHurt and OnDeath work out the shown
 * damage, credit damage and kills to LevelStats, and queue world-space popups. They also set a hit
 * marker when the hit looks like the local player's, which Mine judges from the window opened by
 * LocalAttack plus camera distance and angle. Update drops expired popups, and DrawHud projects
 * each popup to the screen with drift, a size pop and a fade, then draws the marker. Popups and
 * marker state are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WeaponWieldMod;

/// <summary>
/// Hit feedback: floating damage and kill popups and a hit marker.
/// </summary>
internal sealed class Combat : MonoBehaviour, IHudDrawer
{
    private static readonly Color DamageColor = new(1f, 0.9f, 0.35f);
    /// <summary>
    /// Used for hits of 50 or more damage, which also draw at 1.3 times the normal size.
    /// </summary>
    private static readonly Color BigDamageColor = new(1f, 0.45f, 0.15f);
    private static readonly Color KillColor = new(1f, 0.2f, 0.2f);
    /// <summary>
    /// Lifetimes in seconds; the marker lasts twice MarkerLife after a kill.
    /// </summary>
    private const float NumberLife = 0.9f;
    private const float KillLife = 1.3f;
    private const float MarkerLife = 0.22f;

    private sealed class Popup
    {
        /// <summary>
        /// World is the jittered spawn point. DrawHud adds Drift scaled by 0.6 over the lifetime,
        /// so a popup rises about 0.6 units by the time it expires.
        /// </summary>
        public Vector3 World, Drift;
        public string Text;
        public Color Color;
        public float Born, Life, Size;
    }

    private static readonly List<Popup> popups = [];
    /// <summary>
    /// Starting far in the past keeps the marker hidden until the first Marker call.
    /// </summary>
    private static float markerTime = -10f;
    private static bool markerKill;

    /// <summary>
    /// Hits shortly after your own attack count as yours, so damage
    /// dealt by others gets no marker.
    /// </summary>
    private static float attackTime = -10f;
    /// <summary>
    /// Seconds after LocalAttack during which hits are counted as the local player's.
    /// </summary>
    private static float attackWindow;

    internal static void LocalAttack(float window)
    {
        attackTime = Time.time;
        attackWindow = window;
    }

    private GUIStyle style;

    internal static void OnHurt(EnemyHealth health, int rawDamage)
    {
        // Example: 40 raw damage with resistance 0.25 gives (int)(40 × 0.75) = 30. A resistance of
        // 1 or more gives 0, which is raised to 1.
        int damage = Mathf.Max(1,
            (int)(rawDamage * (1f - Mathf.Min(health.damageResistance, 1f))));
        // On non-master clients the local copy of health is lowered but kept at 1 or above; only
        // OnDeath sets it to 0 there.
        if (!SemiFunc.IsMasterClientOrSingleplayer())
            health.healthCurrent = Mathf.Max(1, health.healthCurrent - damage);
        Vector3 at = EnemyPoint(health);
        bool mine = Mine(at);
        // Stats are recorded even with damage numbers turned off, because the config check comes
        // after.
        LevelStats.EnemyDamaged(damage, mine);
        if (!WieldConfig.DamageNumbers.Value) return;
        // Example: 50 damage draws orange at size 1.3, while 49 draws yellow at size 1.
        AddPopup(at, damage.ToString(), damage >= 50 ? BigDamageColor : DamageColor,
            NumberLife, damage >= 50 ? 1.3f : 1f);
        if (mine) Marker(false);
    }

    internal static void OnDeath(EnemyHealth health)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer())
            health.healthCurrent = 0;
        Vector3 at = EnemyPoint(health);
        bool mine = Mine(at);
        LevelStats.EnemyKilled(mine);
        if (!WieldConfig.DamageNumbers.Value) return;
        // Raised 0.3 units so the KILL text sits above the damage numbers from the same point.
        AddPopup(at + Vector3.up * 0.3f, "KILL", KillColor, KillLife, 1.6f);
        if (mine) Marker(true);
    }

    private static Vector3 EnemyPoint(EnemyHealth health)
    {
        Enemy enemy = health.enemy;
        // Falls back to the health component's own transform when there is no enemy or no center
        // transform, then lifts the point 0.5 units.
        return (enemy && enemy.CenterTransform ? enemy.CenterTransform : health.transform).position
               + Vector3.up * 0.5f;
    }

    /// <summary>
    /// Soon after your last attack and roughly in front of the camera.
    /// </summary>
    private static bool Mine(Vector3 at)
    {
        // Before any LocalAttack call, attackWindow is 0 and attackTime is -10, so this returns
        // false.
        if (Time.time - attackTime > attackWindow) return false;
        Camera cam = ScreenSpace.GameCamera();
        if (!cam) return false;
        Vector3 toHit = at - cam.transform.position;
        // Example: an enemy directly behind the camera is at 180 degrees and fails; one 70 units
        // ahead fails the distance check.
        return toHit.magnitude < 60f && Vector3.Angle(cam.transform.forward, toHit) < 50f;
    }

    private static void Marker(bool kill)
    {
        markerTime = Time.time;
        markerKill = kill;
    }

    internal static void AddPopup(Vector3 at, string text, Color color,
        float life, float size)
    {
        // The oldest popup is dropped once there are more than 40, so the list peaks at 41.
        if (popups.Count > 40) popups.RemoveAt(0);
        // Jitter within a 0.15 radius separates repeated hits on one spot. Drift is mostly upward
        // with a small random sideways part.
        popups.Add(new Popup
        {
            World = at + UnityEngine.Random.insideUnitSphere * 0.15f,
            Drift = new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 1f,
                UnityEngine.Random.Range(-0.3f, 0.3f)),
            Text = text,
            Color = color,
            Born = Time.time,
            Life = life,
            Size = size
        });
    }


    private void Update()
    {
        // Clears all popups while no level is generated, so stale ones do not carry into the next
        // level.
        if (!LevelGenerator.Instance || !LevelGenerator.Instance.Generated)
            popups.Clear();
        // Popups keep aging here even while DrawHud returns early, so hidden frames still count
        // toward expiry.
        popups.RemoveAll(p => Time.time - p.Born > p.Life);
    }

    public void DrawHud()
    {
        if (ScreenSpace.HudHidden()) return;
        if (Map.Instance && Map.Instance.Active) return;
        Camera cam = ScreenSpace.GameCamera();
        if (!cam) return;
        style ??= new GUIStyle
        {
            alignment = TextAnchor.MiddleCenter,
            fontStyle = FontStyle.Bold,
            wordWrap = false
        };
        Rect view = ScreenSpace.GameView();
        // Sizes are relative to a 720-pixel-tall view; for example, 1080 gives a scale of 1.5.
        float scale = view.height / 720f;

        foreach (Popup p in popups)
        {
            // Normalised age, from 0 at spawn to 1 at expiry.
            float t = (Time.time - p.Born) / p.Life;
            Vector3 point = p.World + p.Drift * (0.6f * t);
            if (!ScreenSpace.Project(cam, view, point, out Vector2 pos)) continue;
            // Starts at 1.6 times size at t = 0 and shrinks linearly to 1 by t = 0.15.
            float pop = 1f + Mathf.Max(0f, 0.15f - t) * 4f;
            style.fontSize = Mathf.Max(10,
                Mathf.RoundToInt(20f * scale * p.Size * pop));
            // Fully opaque for the first half of the life, then fades linearly; at t = 0.75 alpha
            // is 0.5.
            float alpha = Mathf.Clamp01((1f - t) * 2f);
            // A 300 by 60 box centred on the projected point.
            ScreenSpace.Shadowed(new Rect(pos.x - 150f, pos.y - 30f, 300f, 60f),
                p.Text, style, new Color(p.Color.r, p.Color.g, p.Color.b, alpha));
        }

        DrawMarker(view, scale);
    }

    private static void DrawMarker(Rect view, float scale)
    {
        float age = Time.time - markerTime;
        // Example: a normal hit shows for 0.22 s and a kill for 0.44 s.
        float life = markerKill ? MarkerLife * 2f : MarkerLife;
        if (!WieldConfig.DamageNumbers.Value || age > life) return;
        float fade = 1f - age / life;
        Color c = markerKill ? KillColor : Color.white;
        Color col = new(c.r, c.g, c.b, fade);
        Vector2 center = view.center;
        float gap = 7f * scale;
        float len = 9f * scale;
        float thick = Mathf.Max(2f, 2.5f * scale);
        // Four short bars around the crosshair point.
        for (int k = 0; k < 4; k++)
        {
            // Angles 45, 135, 225 and 315 give four diagonal bars, each rotated to point away from
            // the centre. With scale 1, each bar's centre sits 11.5 pixels out.
            float angle = 45f + 90f * k;
            float a = angle * Mathf.Deg2Rad;
            Vector2 offset = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * (gap + len * 0.5f);
            ScreenSpace.Icon(new Rect(offset.x - len * 0.5f, offset.y - thick * 0.5f,
                len, thick), ScreenSpace.White, col, angle);
        }
    }

}
