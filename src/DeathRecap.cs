/*
 * Keeps a rolling list of damage taken by the local player. On the frame the avatar becomes dead,
 * it snapshots the last Window seconds of that list into a recap for the death screen. OnLocalHurt
 * appends each hit with a resolved source name. Update detects the change to dead, records the
 * death in LevelStats, names the killer from the newest hit, keeps the last MaxLines hits and
 * clears the list. DrawHud then shows the recap for ShowFor seconds, fading in and out.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WeaponWieldMod;

/// <summary>
/// Remembers who hurt you recently, so the death screen can say
/// who killed you and for how much.
/// </summary>
internal sealed class DeathRecap : MonoBehaviour, IHudDrawer
{
    /// <summary>
    /// Hits within this many seconds before death go into the recap; the value is also printed in
    /// the total line.
    /// </summary>
    private const float Window = 10f;
    private const float ShowFor = 9f;
    private const int MaxLines = 5;

    private struct Hit
    {
        public float Time;
        public int Damage;
        public string Source;
    }

    private static readonly List<Hit> hits = [];
    /// <summary>
    /// Far in the past, so age exceeds ShowFor until a death sets it.
    /// </summary>
    private static float diedAt = -100f;
    private static string killer;
    private static readonly Color Title = new(1f, 0.3f, 0.25f);
    /// <summary>
    /// Null until the first death, which keeps DrawHud from drawing anything.
    /// </summary>
    private static List<Hit> recap;

    internal static void OnLocalHurt(int damage, int enemyIndex)
    {
        hits.Add(new Hit
        {
            Time = Time.time,
            Damage = damage,
            Source = SourceName(enemyIndex)
        });
        // Keeps at most 30 hits, dropping the oldest first.
        if (hits.Count > 30) hits.RemoveAt(0);
    }

    private static string SourceName(int enemyIndex)
    {
        // A negative index means no enemy. An index that resolves to no enemy reads "something",
        // while an enemy without a parent reads "an enemy".
        Enemy enemy = enemyIndex >= 0 ? SemiFunc.EnemyGetFromIndex(enemyIndex) : null;
        if (enemy && enemy.EnemyParent) return enemy.EnemyParent.enemyName;
        return enemy ? "an enemy" : "something";
    }

    private bool wasDead;

    private void Update()
    {
        PlayerAvatar avatar = PlayerAvatar.instance;
        bool dead = avatar && avatar.deadSet;
        // Runs only on the change from alive to dead, so stats and the snapshot happen once per
        // death.
        if (dead && !wasDead)
        {
            LevelStats.Died();
            diedAt = Time.time;
            recap = hits.FindAll(h => Time.time - h.Time <= Window);
            // The newest hit in the window names the killer; with no hits in the window it is
            // "something".
            killer = recap.Count > 0 ? recap[recap.Count - 1].Source : "something";
            // Removing from the front keeps the newest MaxLines hits, so the killer's hit stays.
            if (recap.Count > MaxLines)
                recap.RemoveRange(0, recap.Count - MaxLines);
            // Cleared so damage from before this death does not appear in the next recap.
            hits.Clear();
        }
        wasDead = dead;
    }

    public void DrawHud()
    {
        if (!WieldConfig.DeathRecap.Value || recap == null) return;
        float age = Time.time - diedAt;
        if (age > ShowFor || ScreenSpace.HudHidden()) return;
        Rect view = ScreenSpace.GameView();
        float scale = ScreenSpace.Scale(view);
        // Fades in over about 0.33 s and out over the last second; for example, at age 8.5 the
        // fade is 0.5.
        float fade = Mathf.Clamp01(age * 3f) * Mathf.Clamp01(ShowFor - age);
        float width = 320f * scale;
        float lineH = 16f * scale;
        float x = view.center.x - width * 0.5f;
        float y = view.y + view.height * 0.18f;
        GUIStyle big = ScreenSpace.Label(scale, 16f);
        ScreenSpace.Shadowed(new Rect(x, y, width, lineH * 1.5f),
            "KILLED BY " + killer.ToUpperInvariant(), big,
            new Color(Title.r, Title.g, Title.b, fade));
        GUIStyle small = ScreenSpace.Small(scale, 11f);
        y += lineH * 1.7f;
        int total = 0;
        foreach (Hit h in recap)
        {
            total += h.Damage;
            // Time from the hit to death, such as "3.2s before".
            string when = (diedAt - h.Time).ToString("0.0") + "s before";
            ScreenSpace.Shadowed(new Rect(x, y, width, lineH),
                "-" + h.Damage + "  " + h.Source + "   " + when, small,
                new Color(1f, 0.85f, 0.8f, fade * 0.9f));
            y += lineH;
        }
        // The total line appears only when there is more than one hit.
        if (recap.Count > 1)
            ScreenSpace.Shadowed(new Rect(x, y + 2f * scale, width, lineH),
                total + " damage in " + Window + "s", small,
                new Color(1f, 1f, 1f, fade * 0.7f));
    }
}
