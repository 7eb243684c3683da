/*
 * Keeps per-level tallies of combat, damage and breakage, fed through its static counter methods
 * by the damage patches and LootInfo, and shows them as a panel while the map is open. Update
 * watches for the moment a generated level becomes active and zeroes everything at that edge, so
 * the counts cover one level only. DrawHud reads the same static fields every GUI pass and builds
 * the rows from them.
 */
using UnityEngine;

namespace WeaponWieldMod;

internal sealed class LevelStats : MonoBehaviour, IHudDrawer
{
    static readonly Color Title = new(1f, 0.82f, 0.25f);
    static readonly Color Text = new(0.92f, 0.92f, 0.92f);
    static readonly Color Bad = new(1f, 0.45f, 0.35f);

    /// <summary>
    /// Static so the counter methods can be called without an instance; they keep adding even
    /// between levels and are only cleared on entering the next one.
    /// </summary>
    static int kills, yourKills, damageDealt, yourHits, damageTaken, deaths;
    static float valueLost, levelStart;
    static bool inLevel;

    // --- counters ---

    internal static void EnemyDamaged(int damage, bool mine) { damageDealt += damage; if (mine) yourHits++; }
    internal static void EnemyKilled(bool mine) { kills++; if (mine) yourKills++; }
    internal static void ValueLost(float amount) => valueLost += amount;
    internal static void DamageTaken(int damage) => damageTaken += damage;
    internal static void Died() => deaths++;

    // --- reset on a new level ---

    void Update()
    {
        bool active = LevelGenerator.Instance && LevelGenerator.Instance.Generated && SemiFunc.RunIsLevel();
        // Resets only on the rising edge: active is true while inLevel is still false from the
        // previous frame. Once a level finishes generating, the first frame zeroes the counters
        // and stamps levelStart, and later frames skip this.
        if (active && !inLevel)
            kills = yourKills = damageDealt = yourHits = damageTaken = deaths = 0;
        if (active && !inLevel)
        {
            valueLost = 0f;
            levelStart = Time.time;
        }
        inLevel = active;
    }

    public void DrawHud()
    {
        // The panel appears only while the map is open, because it is tied to Map.Instance.Active.
        if (!WieldConfig.LevelStats.Value || !inLevel || !Map.Instance || !Map.Instance.Active
            || ScreenSpace.HudHidden()) return;

        Rect view = ScreenSpace.GameView();
        float scale = ScreenSpace.Scale(view);
        float width = 210f * scale, lineH = 17f * scale;
        float x = view.x + 30f * scale;
        float y = view.y + view.height * 0.30f;

        // One rows array drives both the backdrop height and the lines, so they
        // can't drift apart when a row is added.
        string[] labels = { "Time in level", "Enemies killed", "Damage to enemies", "Your hits", "Damage taken", "Deaths", "Lost to breakage" };
        string[] values =
        {
            Clock(Time.time - levelStart),
            kills + (yourKills > 0 ? "  (" + yourKills + " yours)" : ""),
            damageDealt.ToString(), yourHits.ToString(), damageTaken.ToString(), deaths.ToString(),
            "$" + SemiFunc.DollarGetString(Mathf.RoundToInt(valueLost)),
        };

        // With 7 rows the backdrop is 8.9 lines tall, starting 1.6 lines above the first row. That
        // covers the title at 1.3 lines above and ends 0.3 lines below the last row.
        ScreenSpace.Box(new Rect(x - 10f * scale, y - lineH * 1.6f, width + 20f * scale, lineH * (labels.Length + 1.9f)),
                        new Color(0f, 0f, 0f, 0.55f));

        GUIStyle title = ScreenSpace.Label(scale, 13f);
        title.alignment = TextAnchor.MiddleLeft;
        ScreenSpace.Shadowed(new Rect(x, y - lineH * 1.3f, width, lineH), "THIS LEVEL", title, Title);

        GUIStyle row = ScreenSpace.Small(scale, 11f);
        for (int i = 0; i < labels.Length; i++)
        {
            Rect line = new(x, y + i * lineH, width, lineH);
            row.alignment = TextAnchor.MiddleLeft;
            ScreenSpace.Shadowed(line, labels[i], row, Text);

            // Red only when it's actually a problem, so a clean level stays calm.
            bool bad = (i == 4 && damageTaken > 0) || (i == 5 && deaths > 0) || (i == 6 && valueLost >= 1f);
            row.alignment = TextAnchor.MiddleRight;
            ScreenSpace.Shadowed(line, values[i], row, bad ? Bad : Text);
        }

        // The shared styles are put back to centred, so later users of the same style
        // objects aren't left with this panel's alignment.
        row.alignment = TextAnchor.MiddleCenter;
        title.alignment = TextAnchor.MiddleCenter;
    }

    static string Clock(float seconds)
    {
        // A negative span clamps to zero. For example, 125.7 seconds floors to 125 and becomes
        // "2:05".
        int total = Mathf.Max(0, Mathf.FloorToInt(seconds));
        return (total / 60) + ":" + (total % 60).ToString("00");
    }
}
