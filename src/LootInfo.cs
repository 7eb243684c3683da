/*
 * Every 0.1 seconds during a generated level, scans the valuable list to count the active
 * valuables and sum their current dollar value. Each value is compared with the one recorded at
 * the previous scan. A drop of at least one dollar is added to LevelStats, and if popups are on
 * and the item is within 25 units of the camera, it also shows a red floating loss.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeaponWieldMod;

// Remaining dollar value of everything you haven't cashed in yet, and a popup when a
// piece of it gets damaged or crushed - so it's obvious which hits actually cost you.
internal sealed class LootInfo : MonoBehaviour, IHudDrawer
{
    const float ScanInterval = 0.1f;
    const float LossRange = 25f;
    static readonly Color LossColor = new(1f, 0.30f, 0.25f);
    static readonly Color CounterColor = new(1f, 0.85f, 0.35f);

    readonly Dictionary<ValuableObject, float> lastValue = new();
    readonly List<ValuableObject> gone = new();
    float scanTimer;

    int count;
    float total;

    void Update()
    {
        if (!LevelGenerator.Instance || !LevelGenerator.Instance.Generated || !ValuableDirector.instance
            || !SemiFunc.RunIsLevel())
        {
            // Clearing the history outside a level means valuables from the next level are first
            // recorded, not reported as losses.
            lastValue.Clear();
            count = 0;
            return;
        }
        scanTimer -= Time.deltaTime;
        if (scanTimer > 0f) return;
        scanTimer = ScanInterval;

        Camera cam = ScreenSpace.GameCamera();
        Vector3 camPos = cam ? cam.transform.position : Vector3.zero;

        count = 0;
        total = 0f;
        foreach (ValuableObject valuable in ValuableDirector.instance.valuableList)
        {
            if (!valuable || !valuable.isActiveAndEnabled) continue;
            count++;
            total += valuable.dollarValueCurrent;

            // A valuable seen for the first time is only recorded. For example, if its value was
            // 500 and is now 350, the loss is 150 and the popup reads "-$150". Losses of 1000 or
            // more are drawn at 1.3 scale.
            if (lastValue.TryGetValue(valuable, out float previous))
            {
                float lost = previous - valuable.dollarValueCurrent;
                if (lost >= 1f) LevelStats.ValueLost(lost);
                if (lost >= 1f && WieldConfig.ValueLossPopups.Value && Vector3.Distance(camPos, valuable.transform.position) < LossRange)
                    Combat.AddPopup(valuable.transform.position + Vector3.up * 0.4f,
                                    "-$" + SemiFunc.DollarGetString(Mathf.RoundToInt(lost)),
                                    LossColor, 1.1f, lost >= 1000f ? 1.3f : 1f);
            }
            lastValue[valuable] = valuable.dollarValueCurrent;
        }

        // Forget anything that's been cashed in or despawned. Collect first, then
        // remove, because Unity objects overload == and Dictionary can't safely drop
        // destroyed keys during its own iteration.
        gone.Clear();
        foreach (ValuableObject tracked in lastValue.Keys)
            if (!tracked) gone.Add(tracked);
        foreach (ValuableObject dead in gone) lastValue.Remove(dead);
    }

    public void DrawHud()
    {
        // Because Update zeroes count outside a level, this also hides the counter there, even
        // though total keeps its last value.
        if (!WieldConfig.LootCounter.Value || count == 0) return;
        if (ScreenSpace.WorldHudHidden()) return;

        Rect view = ScreenSpace.GameView();
        float scale = ScreenSpace.Scale(view);
        Rect box = new(view.xMax - 320f * scale, view.y + view.height * 0.245f, 300f * scale, 20f * scale);
        GUIStyle style = ScreenSpace.Label(scale, 12f);
        style.alignment = TextAnchor.MiddleRight;
        ScreenSpace.Shadowed(box, "LOOT LEFT  " + count + "  ·  $" + SemiFunc.DollarGetString(Mathf.RoundToInt(total)), style, CounterColor);
        style.alignment = TextAnchor.MiddleCenter;
    }
}
