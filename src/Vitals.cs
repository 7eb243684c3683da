/*
 * Draws player-status overlays: a health bar over the enemy under the crosshair, a stamina bar, a
 * red low-health vignette and an arrow pointing toward whatever last hurt the local player. Update
 * runs each frame to pick the enemy being looked at and to ease the stamina bar's opacity. DrawHud
 * then reads that state and paints each overlay whose config toggle is on. The static OnLocalHurt
 * records the hit time and the attacker's position, and both the vignette flare and the direction
 * arrow read that record.
 */
using System.Linq;
using UnityEngine;

namespace WeaponWieldMod;

internal sealed class Vitals : MonoBehaviour, IHudDrawer
{
    /// <summary>
    /// Last enemy found under the crosshair. It is kept after the player looks away so its bar can
    /// linger until lookTimer runs out.
    /// </summary>
    private Enemy lookEnemy;
    /// <summary>
    /// Seconds left to show lookEnemy's bar. It is reset to LookLinger on every frame an enemy is
    /// seen and counts down otherwise, so it goes negative while nothing is targeted.
    /// </summary>
    private float lookTimer;
    private const float LookRange = 40f;
    private const float LookLinger = 1.5f;
    private const float LowHealth = 0.3f;
    private static readonly Color EnemyColor = new(1f, 0.3f, 0.25f);
    private static readonly Color StaminaColor = new(1f, 0.85f, 0.3f);
    private static readonly Color StaminaLow = new(1f, 0.35f, 0.2f);

    /// <summary>
    /// Static so OnLocalHurt can record hits without an instance. Starting at -10 makes every age
    /// check treat the hit as long past before any damage happens.
    /// </summary>
    private static float hurtTime = -10f;
    /// <summary>
    /// Null means no attacker position is known: the vignette flares instead and no arrow is drawn.
    /// </summary>
    private static Vector3? hurtFrom;
    private const float HurtLife = 1.6f;
    /// <summary>
    /// Stamina bar opacity from 0 to 1, eased rather than switched.
    /// </summary>
    private float staminaFade;
    private Texture2D vignette;

    private void Update()
    {
        if (!LevelGenerator.Instance || !LevelGenerator.Instance.Generated) return; 

        var pc = PlayerController.instance;
        // Tired means energy is more than half a unit below its starting value. The EnergyStart >
        // 0 check matches the division guard in DrawStamina.
        bool tired = pc && pc.EnergyStart > 0 && pc.EnergyCurrent < pc.EnergyStart - 0.5f;
        // Fades in at 6 per second (about 0.17 s) and out at 1.5 per second (about 0.67 s).
        staminaFade = Mathf.MoveTowards(staminaFade, tired ? 1f : 0f, Time.deltaTime * (tired ? 6f : 1.5f));
        // With enemy bars off, lookTimer freezes and DrawEnemyBar is never called.
        if (!WieldConfig.EnemyHealthBars.Value) return;

        var enemy = LookedAtEnemy();
        if (enemy)
        {
            lookEnemy = enemy;
            lookTimer = LookLinger;
        }
        else lookTimer -= Time.deltaTime;
    }

    /// <summary>
    /// A ray against vision-obstructing layers caps the search distance. A sphere cast of radius
    /// 0.3 over the enemy and grab-object layers is then sorted nearest-first, and the first hit
    /// that resolves to an enemy with health is returned.
    /// </summary>
    private static Enemy LookedAtEnemy()
    {
        var avatar = PlayerAvatar.instance;
        var cam = ScreenSpace.GameCamera();
        if (!avatar || !cam || avatar.deadSet)
        {
            return null;
        }
        var tf = cam.transform;
        // Example: a wall 12 units ahead limits the sphere cast to 12.5 units. With no wall it
        // reaches 40.5.
        float reach = LookRange;
        if (Physics.Raycast(tf.position, tf.forward, out var wall, LookRange,
            SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore))
        {
            reach = wall.distance;
        }
        int mask = LayerMask.GetMask("Enemy", "PhysGrabObject");
        foreach (var hit in Physics.SphereCastAll(tf.position, 0.3f, tf.forward,
            reach + 0.5f, mask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
        {
            var erb = hit.collider.GetComponentInParent<EnemyRigidbody>();
            var enemy = erb ? erb.enemy : null;

            // Colliders without an EnemyRigidbody above them fall back to an EnemyParent lookup.
            if (!enemy)
            {
                var parent = hit.collider.GetComponentInParent<EnemyParent>();
                enemy = parent ? parent.Enemy : null;
            }
            if (enemy && enemy.HasHealth && enemy.Health)
            {
                return enemy;
            }
        }
        return null;
    }

    public void DrawHud()
    {
        if (ScreenSpace.WorldHudHidden()) return;
        var cam = ScreenSpace.GameCamera();
        if (!cam) return;

        var view = ScreenSpace.GameView();
        float scale = ScreenSpace.Scale(view);

        if (WieldConfig.LowHealthWarning.Value) DrawLowHealth(view);
        if (WieldConfig.EnemyHealthBars.Value) DrawEnemyBar(cam, view, scale);
        if (WieldConfig.StaminaBar.Value) DrawStamina(view, scale);
        if (WieldConfig.DamageDirection.Value) DrawHurt(cam, view, scale);
    }

    private void DrawEnemyBar(Camera cam, Rect view, float scale)
    {
        var enemy = lookEnemy;
        if (lookTimer <= 0 || !enemy || !enemy.isActiveAndEnabled || !enemy.Health || enemy.Health.dead) return;
        if (enemy.EnemyParent && !enemy.EnemyParent.Spawned) return;
        var anchor = (enemy.CenterTransform ? enemy.CenterTransform.position
            : enemy.transform.position) + Vector3.up * 1.1f;
        if (!ScreenSpace.Project(cam, view, anchor, out var top) || !view.Contains(top)) return;

        // Fades over the last 0.4 s of the linger: lookTimer 0.2 gives alpha 0.5, and anything
        // above 0.4 is fully opaque.
        float visible = Mathf.Clamp01(lookTimer / 0.4f);

        // Clamping shows a negative health as 0 and keeps max at least 1 for the division.
        // Example: 30 of 120 fills a quarter of the bar.
        int hp = Mathf.Max(0, enemy.Health.healthCurrent), max = Mathf.Max(1, enemy.Health.health);
        float w = 70f * scale, h = Mathf.Max(3f, 5f * scale);
        ScreenSpace.Bar(new Rect(top.x - w * 0.5f, top.y, w, h), (float)hp / max, EnemyColor, visible);

        string name = enemy.EnemyParent ? enemy.EnemyParent.enemyName : "Enemy";
        float lw = 300f * scale, lh = 16f * scale;
        // The label is centred just above the bar and reads like "name  30/120".
        ScreenSpace.Shadowed(new Rect(top.x - lw * 0.5f, top.y - lh - 1f * scale, lw, lh),
            name + "  " + hp + "/" + max, ScreenSpace.Label(scale, 11), new Color(1f, 1f, 1f, visible));
    }

    private void DrawStamina(Rect view, float scale)
    {
        var pc = PlayerController.instance;
        if (staminaFade <= 0f || !pc || pc.EnergyStart <= 0) return;
        float fraction = pc.EnergyCurrent / pc.EnergyStart;
        // Sized from the view height. Example: a 1080-high view gives a bar 237.6 wide, 86.4 from
        // the left and about 203 from the top.
        float w = view.height * 0.22f;
        ScreenSpace.Bar(new Rect(view.x + view.height * 0.08f, view.y + view.height * 0.188f, w, Mathf.Max(2f, 4f * scale)),
            fraction, fraction < 0.2f ? StaminaLow : StaminaColor, staminaFade * 0.9f);
    }

    private void DrawLowHealth(Rect view)
    {
        var avatar = PlayerAvatar.instance;
        var ph = avatar ? avatar.playerHealth : null;
        if (!ph || avatar.deadSet || ph.maxHealth <= 0) return;

        float fraction = (float)ph.health / ph.maxHealth;
        // The flare appears only for hits with no known attacker. It starts at 0.5 and falls to 0
        // over 0.5 s, so 0.25 s after the hit it is 0.25.
        float flare = hurtFrom == null && WieldConfig.DamageDirection.Value
            ? Mathf.Clamp01(1f - (Time.time - hurtTime) / 0.5f) * 0.5f : 0f;
        // Pulses at or below 30% health while alive. The base runs from 0.55 at zero health to
        // 0.25 at 30%, and the sine factor swings it between half and full. Example: at 15% the
        // base is 0.4, so alpha swings between 0.2 and 0.4.
        float pulse = fraction <= LowHealth && ph.health > 0
            ? Mathf.Lerp(0.55f, 0.25f, fraction / LowHealth) * (0.75f + 0.25f * Mathf.Sin(Time.time * 5f))
            : 0f;
        float alpha = Mathf.Max(flare, pulse);
        if (alpha <= 0.01f) return;

        // Built on first need and reused afterward.
        if (!vignette) vignette = MakeVignette(128);

        ScreenSpace.Icon(view, vignette, new Color(1f, 0.1f, 0.05f, alpha));
    }

    private void DrawHurt(Camera cam, Rect view, float scale)
    {
        float age = Time.time - hurtTime;
        if (age > HurtLife || hurtFrom == null) return;

        // Flattened to the horizontal plane. An attacker within 0.1 units horizontally gives no
        // usable direction.
        var to = hurtFrom.Value - cam.transform.position;
        to.y = 0;
        if (to.sqrMagnitude < 0.01f) return;

        // Atan2(x, z) yields a heading with 0 along +z and 90 along +x, the same convention as the
        // camera's yaw. DeltaAngle turns the difference into a signed angle from -180 to 180.
        float attacker = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
        float angle = Mathf.DeltaAngle(cam.transform.eulerAngles.y, attacker);
        float alpha = 1f - age / HurtLife;
        float radius = 70f * scale;
        float size = 22f * scale;
        var center = view.center;
        float rad = angle * Mathf.Deg2Rad;
        // Places the arrow on a circle of radius 70×scale around the view centre. Angle 0 puts it
        // at centre.y − radius, and 90 at centre.x + radius. Alpha fades linearly across HurtLife.
        var at = new Vector2(center.x + Mathf.Sin(rad) * radius, center.y - Mathf.Cos(rad) * radius);
        ScreenSpace.Icon(new Rect(at.x - size * 0.5f, at.y - size * 0.5f, size, size),
            ScreenSpace.Arrow, new Color(1f, 0.15f, 0.1f, alpha), angle);
    }

    /// <summary>
    /// Builds a square white mask whose alpha is clear in the middle and rises toward the corners.
    /// </summary>
    private static Texture2D MakeVignette(int size)
    {
        // HideAndDontSave keeps the generated texture out of the hierarchy and out of scene saving
        // and unloading. Clamp stops the edges from wrapping.
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float dx = (x + 0.5f) / size * 2f - 1f, dy = (y + 0.5f) / size * 2f - 1f;
                // Dividing by 1.41 puts the corners near 1. Alpha ramps from 0 at 0.45 to 1 at
                // 1.0, then is squared. Example: a side midpoint has edge ≈0.709, ramp ≈0.47,
                // alpha ≈0.22.
                float edge = Mathf.Sqrt(dx * dx + dy * dy) / 1.41f;
                float a = Mathf.Clamp01((edge - 0.45f) / 0.55f);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, a * a));
            }
        // Uploads the SetPixel changes so the texture can be drawn.
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// A negative index skips the lookup. Without an attacker it takes the nearest enemy within 12
    /// units. If none is found, hurtFrom stays null and only the flare shows.
    /// </summary>
    internal static void OnLocalHurt(int enemyIndex)
    {
        hurtTime = Time.time;
        hurtFrom = null;
        var attacker = enemyIndex >= 0 ? SemiFunc.EnemyGetFromIndex(enemyIndex) : null;

        var avatar = PlayerAvatar.instance;
        if (!attacker && avatar) attacker = SemiFunc.EnemyGetNearest(avatar.transform.position, 12f);

        if (attacker) hurtFrom = attacker.CenterTransform ? attacker.CenterTransform.position : attacker.transform.position;
    }
}
