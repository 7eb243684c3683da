/*
 * Draws a fading key-hint panel at the left of the game view while a weapon is wielded and the
 * option is on. Update moves fade toward 1 or 0, and DrawHud uses that value both for alpha and
 * for a short slide in from the left. The panel shows the weapon name, a battery gauge above it
 * when the held item has an ItemBattery, then one row per entry from Lines. Each row has a key
 * chip and action text. Rows that carry a Charge get a lit chip and a progress bar. Lines picks
 * the melee or the other set from Wielder state on every frame.
 */
using HarmonyLib;
using UnityEngine;

namespace WeaponWieldMod;

/// <summary>
/// A small key-hint panel at the left edge of the HUD, shown while a weapon is wielded,
/// so the extra controls do not have to be discovered by guessing.
/// Fades out when you put the weapon away.
/// </summary>
internal sealed class ControlsHint : MonoBehaviour, IHudDrawer
{
    /// <summary>
    /// One hint row: the key label, the action text, and an optional charge.
    /// </summary>
    private readonly struct Line
    {
        public readonly string Key, Action;
        /// <summary>
        /// Fills a gauge shown under the action text (0..1, where 1 is
        /// charged), or -1 for no gauge.
        /// </summary>
        public readonly float Charge;
        /// <summary>
        /// The default of -1 marks a plain row with no highlight or gauge.
        /// </summary>
        public Line(string key, string action, float charge = -1f)
        {
            Key = key; Action = action; Charge = charge;
        }
    }

    private static readonly Color Accent = new(1f, 0.82f, 0.25f);
    private static readonly Color Text = new(0.92f, 0.92f, 0.92f);
    private static readonly Color Chip = new(0f, 0f, 0f, 0.55f);
    private static readonly Color ChipLit = new(1f, 0.82f, 0.25f, 0.85f);
    private static readonly Color BatteryColor = new(1f, 0.88f, 0.1f);
    private static readonly Color BatteryLow = new(1f, 0.25f, 0.15f);
    /// <summary>
    /// Ranges from 0 to 1. At 5 per second, a full fade in or out takes about 0.2 s.
    /// </summary>
    private float fade;
    private GUIStyle keyStyle, actionStyle;

    private void Update()
    {
        bool show = WieldConfig.ControlsHint.Value && Wielder.Equipped;
        fade = Mathf.MoveTowards(fade, show ? 1f : 0f, Time.deltaTime * 5f);
    }

    public void DrawHud()
    {
        // Nothing is drawn once fully faded out.
        if (fade <= 0f || ScreenSpace.HudHidden()) return;
        if (Map.Instance && Map.Instance.Active) return;
        keyStyle ??= new GUIStyle
        {
            alignment = TextAnchor.MiddleCenter,
            fontStyle = FontStyle.Bold
        };
        // Copies keyStyle, so the action text is also bold but left aligned.
        actionStyle ??= new GUIStyle(keyStyle) { alignment = TextAnchor.MiddleLeft };

        Rect view = HudCanvas.View;
        float scale = view.height / 720f;
        // Font sizes are recomputed every frame from the current view height, with a floor of 9.
        keyStyle.fontSize = Mathf.Max(9, Mathf.RoundToInt(12f * scale));
        actionStyle.fontSize = Mathf.Max(9, Mathf.RoundToInt(13f * scale));

        Line[] lines = Lines();
        float rowH = 24f * scale;
        float gap = 6f * scale;
        float x = view.x + 24f * scale;
        // Rows start at 42% of the view height; the title sits 1.1 rows above them.
        float y = view.y + view.height * 0.42f;
        // Slide in from the left while the weapon is wielded.
        x -= (1f - fade) * 30f * scale;

        string weapon = WeaponName();
        float titleY = y - rowH * 1.1f;
        ScreenSpace.Shadowed(new Rect(x, titleY, 300f * scale, rowH), weapon,
            actionStyle, new Color(Accent.r, Accent.g, Accent.b, fade));
        // Battery gauge for a held battery item, above the weapon name.
        float batteryWidth = Mathf.Max(HudCanvas.Measure(weapon, actionStyle.fontSize), 70f * scale);
        DrawBattery(new Rect(x, titleY - 14f * scale, batteryWidth, 12f * scale), scale);

        foreach (Line line in lines)
        {
            // A Charge of 0 still counts as lit; only negative values give a plain row.
            bool lit = line.Charge >= 0f;
            // The chip is at least square and wide enough for the key text plus 12 × scale of
            // padding, which matters for "HOLD LMB".
            float chipW = Mathf.Max(rowH,
                HudCanvas.Measure(line.Key, keyStyle.fontSize) + 12f * scale);
            ScreenSpace.Box(new Rect(x, y, chipW, rowH),
                Faded(lit ? ChipLit : Chip));
            ScreenSpace.Shadowed(new Rect(x, y, chipW, rowH),
                line.Key, keyStyle, Faded(lit ? Color.black : Text));
            Rect actionRect = new Rect(x + chipW + 8f * scale, y, 260f * scale, rowH);
            ScreenSpace.Shadowed(actionRect, line.Action, actionStyle,
                Faded(lit ? Accent : Text));
            if (lit)
            {
                float barW = 90f * scale;
                float barH = Mathf.Max(2f, 3f * scale);
                // The bar is centred on the row's bottom edge, so half of it reaches into the gap
                // below.
                Rect bar = new Rect(actionRect.x, y + rowH - barH * 0.5f, barW, barH);
                ScreenSpace.Box(bar, Faded(new Color(0f, 0f, 0f, 0.6f)));
                // The fill covers Charge × barW and turns white once Charge reaches 1.
                ScreenSpace.Box(new Rect(bar.x, bar.y, barW * line.Charge, barH),
                    Faded(line.Charge >= 1f ? Color.white : Accent));
            }
            y += rowH + gap;
        }
    }

    /// <summary>
    /// Scales alpha by fade, so every part of the panel fades together.
    /// </summary>
    private Color Faded(Color c) => new(c.r, c.g, c.b, c.a * fade);

    private void DrawBattery(Rect r, float scale)
    {
        PhysGrabObject held = Wielder.Held;
        ItemBattery battery = held ? held.GetComponent<ItemBattery>() : null;
        // Returns when there is no held item, no battery, or zero bars, which also keeps segW from
        // dividing by zero.
        if (!battery || battery.batteryBars <= 0) return;
        int bars = battery.batteryBars;
        int lit = Mathf.Clamp(battery.currentBars, 0, bars);
        // Low colour when lit bars ≤ max(1, bars / 4) in integer division. For example, 6 bars
        // turn low at 1, and 8 bars at 2.
        Color color = lit <= Mathf.Max(1, bars / 4) ? BatteryLow : BatteryColor;
        // Border thickness, at least 1 pixel.
        float t = Mathf.Max(1f, 1.5f * scale);
        Color col = Faded(color);
        ScreenSpace.Box(r, Faded(new Color(0f, 0f, 0f, 0.6f)));
        ScreenSpace.Box(new Rect(r.x, r.y, r.width, t), col);
        ScreenSpace.Box(new Rect(r.x, r.yMax - t, r.width, t), col);
        ScreenSpace.Box(new Rect(r.x, r.y, t, r.height), col);
        ScreenSpace.Box(new Rect(r.xMax - t, r.y, t, r.height), col);
        float pad = t * 2f;
        float inner = r.width - pad * 2f;
        float gap = Mathf.Max(1f, scale);
        // Example: width 70, t 1.5, pad 3, inner 64, gap 1, 4 bars gives (64 − 3) / 4 = 15.25 per
        // segment.
        float segW = (inner - gap * (bars - 1)) / bars;
        for (int i = 0; i < lit; i++)
            ScreenSpace.Box(new Rect(r.x + pad + i * (segW + gap),
                r.y + pad, segW, r.height - pad * 2f), col);
    }

    private static string WeaponName()
    {
        PhysGrabObject held = Wielder.Held;
        ItemAttributes att = held ? held.GetComponent<ItemAttributes>() : null;
        // Prefers the cached item name, then the item asset's name, then "Weapon".
        string name = att && !string.IsNullOrEmpty(att.cachedItemName)
            ? att.cachedItemName
            : att && att.item ? att.item.itemName : "Weapon";
        return name.ToUpperInvariant();
    }

    private static Line[] Lines()
    {
        string drop = WieldConfig.DropKey.Value.ToString().ToUpperInvariant();
        if (Wielder.HoldingMelee)
        {
            // Once SwingCharge reaches 1, the charge row text changes to the release prompt.
            float swing = Wielder.SwingCharge;
            return new[]
            {
                new Line("LMB", "SWING"),
                new Line("HOLD LMB", swing >= 1f ? "CHARGED - RELEASE!" : "CHARGE SWING", swing),
                new Line("HOLD RMB", "THROW", Wielder.ThrowChargeLevel),
                new Line("1", "HOLSTER"),
                new Line(drop, "DROP")
            };
        }
        return new[]
        {
            new Line("LMB", "FIRE"),
            new Line("HOLD RMB", "THROW", Wielder.ThrowChargeLevel),
            new Line("1", "HOLSTER"),
            new Line(drop, "DROP")
        };
    }
}
