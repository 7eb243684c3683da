/*
 * Draws four optional heads-up elements and keeps the state they need: a health bar over the enemy
 * under the crosshair, a stamina bar, a red screen-edge vignette, and an arrow pointing toward
 * whatever last hurt the local player. OnLocalHurt records when and where the player was hurt in
 * static fields that both the vignette and the arrow read. Update runs every frame and moves the
 * stamina fade and the look-linger timer. DrawHud, called through IHudDrawer, only reads that
 * state and each config toggle decides which elements it draws.
 */
using System;
using System.Linq;
using UnityEngine;

namespace WeaponWieldMod;

internal sealed class Vitals : MonoBehaviour, IHudDrawer
{
    const float LookRange = 40f;
    const float LookLinger = 1.5f;
    const float HurtLife = 1.6f;
    /// <summary>
    /// Health fraction at or below which the low-health pulse starts. LookedAtEnemy also uses this
    /// value as its sphere-cast radius.
    /// </summary>
    const float LowHealth = 0.3f;

    static readonly Color EnemyColor = new(1f, 0.30f, 0.25f);
    static readonly Color StaminaColor = new(1f, 0.85f, 0.30f);
    static readonly Color StaminaLow = new(1f, 0.35f, 0.20f);

    Enemy lookEnemy;
    float lookTimer;
    /// <summary>
    /// Opacity of the stamina bar, 0 to 1. Update moves it toward 1 while stamina is draining and
    /// toward 0 otherwise.
    /// </summary>
    float staminaFade;
    Texture2D vignette;

    // ---- damage sources -----------------------------------------------

    static float hurtTime = -10f;
    /// <summary>
    /// World position the last hit came from. Null means no enemy could be found, so DrawHurt shows
    /// no arrow and DrawLowHealth shows a short directionless flash instead.
    /// </summary>
    static Vector3? hurtFrom;

    /// <summary>
    /// A negative index, or a lookup that finds nothing, falls back to the nearest enemy within 12
    /// units of the avatar. If there is still no enemy, hurtFrom stays null but hurtTime is still
    /// stamped.
    /// </summary>
    internal static void OnLocalHurt(int enemyIndex)
    {
        hurtTime = Time.time;
        hurtFrom = null;

        var enemy = enemyIndex >= 0 ? SemiFunc.EnemyGetFromIndex(enemyIndex) : null;
        var avatar = PlayerAvatar.instance;
        if (!enemy && avatar)
            enemy = SemiFunc.EnemyGetNearest(avatar.transform.position, 12f, false);
        if (enemy)
            hurtFrom = enemy.CenterTransform ? enemy.CenterTransform.position : enemy.transform.position;
    }

    // ---- per-frame ------------------------------------------------------

    void Update()
    {
        // Nothing is tracked until the level exists, so stamina and look state freeze between
        // levels.
        if (!LevelGenerator.Instance || !LevelGenerator.Instance.Generated)
            return;

        var player = PlayerController.instance;
        // The 0.5 margin stops tiny dips below a full bar from counting as draining. The fade
        // rises at 6 per second, about 0.17 s to full, and falls at 1.5 per second, about 0.67 s
        // to hide.
        var draining = player && player.EnergyStart > 0f && player.EnergyCurrent < player.EnergyStart - 0.5f;
        staminaFade = Mathf.MoveTowards(staminaFade, draining ? 1f : 0f, Time.deltaTime * (draining ? 6f : 1.5f));

        // Stamina is updated above this check, so the stamina bar keeps working when enemy bars
        // are turned off.
        if (!WieldConfig.EnemyHealthBars.Value)
            return;

        var look = LookedAtEnemy();
        // Seeing an enemy resets the linger to 1.5 s. Once the player looks away the timer counts
        // down, and DrawEnemyBar hides the bar when it reaches zero.
        if (look)
        {
            lookEnemy = look;
            lookTimer = LookLinger;
        }
        else
            lookTimer -= Time.deltaTime;
    }

    static Enemy LookedAtEnemy()
    {
        var avatar = PlayerAvatar.instance;
        var cam = ScreenSpace.GameCamera();
        if (!avatar || !cam || avatar.deadSet)
            return null;
        var t = cam.transform;
        var max = LookRange;
        // The first vision-blocking hit shortens the search so enemies behind walls are ignored.
        // The extra 0.5 lets an enemy touching that wall still be hit.
        if (Physics.Raycast(t.position, t.forward, out var wall, LookRange, SemiFunc.LayerMaskGetVisionObstruct(), QueryTriggerInteraction.Ignore))
            max = wall.distance;
        var mask = LayerMask.GetMask("Enemy", "PhysGrabObject");
        // Hits are sorted nearest first. A hit that resolves to no enemy, such as a loose object,
        // does not stop the search, and the loop moves on to the next hit.
        foreach (var hit in Physics.SphereCastAll(t.position, LowHealth, t.forward, max + 0.5f, mask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
        {
            var rig = hit.collider.GetComponentInParent<EnemyRigidbody>();
            var enemy = rig ? rig.enemy : null;
            if (!enemy)
            {
                var parent = hit.collider.GetComponentInParent<EnemyParent>();
                enemy = parent ? parent.Enemy : null;
            }
            if (enemy && enemy.HasHealth && enemy.Health)
                return enemy;
        }
        return null;
    }

    // ---- drawing --------------------------------------------------------

    public void DrawHud()
    {
        if (ScreenSpace.WorldHudHidden())
            return;
        var cam = ScreenSpace.GameCamera();
        if (!cam)
            return;
        var view = ScreenSpace.GameView();
        var scale = ScreenSpace.Scale(view);

        // The vignette is drawn first, so the bars and the arrow go on top of it.
        if (WieldConfig.LowHealthWarning.Value)
            DrawLowHealth(view);
        if (WieldConfig.EnemyHealthBars.Value)
            DrawEnemyBar(cam, view, scale);
        if (WieldConfig.StaminaBar.Value)
            DrawStamina(view, scale);
        if (WieldConfig.DamageDirection.Value)
            DrawHurt(cam, view, scale);
    }

    void DrawEnemyBar(Camera cam, Rect view, float scale)
    {
        var enemy = lookEnemy;
        // The bar is hidden if the linger has run out or if the remembered enemy has been
        // destroyed, disabled, killed or despawned since it was looked at.
        if (lookTimer <= 0f || !enemy || !enemy.isActiveAndEnabled || !enemy.Health || enemy.Health.dead)
            return;
        if (enemy.EnemyParent && !enemy.EnemyParent.Spawned)
            return;
        var world = (enemy.CenterTransform ? enemy.CenterTransform.position : enemy.transform.position) + Vector3.up * 1.1f;
        if (!ScreenSpace.Project(cam, view, world, out var pos) || !view.Contains(pos))
            return;

        // The bar stays fully opaque until the last 0.4 s of the linger, then fades. For example,
        // at lookTimer 0.2 the fade is 0.5.
        var fade = Mathf.Clamp01(lookTimer / 0.4f);
        var health = Mathf.Max(0, enemy.Health.healthCurrent);
        // Current health is clamped to 0 and maximum health to at least 1, so the fraction stays
        // between 0 and 1 and never divides by zero.
        var max = Mathf.Max(1, enemy.Health.health);

        var width = 70f * scale;
        var height = Mathf.Max(3f, 5f * scale);
        ScreenSpace.Bar(new Rect(pos.x - width * 0.5f, pos.y, width, height), (float)health / max, EnemyColor, fade);

        var name = enemy.EnemyParent ? enemy.EnemyParent.enemyName : "Enemy";
        var rect = new Rect(pos.x - 150f * scale, pos.y - 16f * scale - 1f * scale, 300f * scale, 16f * scale);
        ScreenSpace.Shadowed(rect, name + "  " + health + "/" + max, ScreenSpace.Label(scale, 11f), new Color(1f, 1f, 1f, fade));
    }

    void DrawStamina(Rect view, float scale)
    {
        var player = PlayerController.instance;
        if (staminaFade <= 0f || !player || player.EnergyStart <= 0f)
            return;
        var fraction = player.EnergyCurrent / player.EnergyStart;
        // The bar's position and size are all fractions of the view height, so the bar scales with
        // resolution rather than with the UI scale.
        var shortSide = view.height;
        ScreenSpace.Bar(new Rect(view.x + shortSide * 0.08f, view.y + shortSide * 0.188f, shortSide * 0.22f, Mathf.Max(2f, 4f * scale)),
            fraction, fraction < 0.2f ? StaminaLow : StaminaColor, staminaFade * 0.9f);
    }

    void DrawLowHealth(Rect view)
    {
        var avatar = PlayerAvatar.instance;
        var health = avatar ? avatar.playerHealth : null;
        if (!health || avatar.deadSet || health.maxHealth <= 0)
            return;
        var fraction = (float)health.health / health.maxHealth;
        // The directionless flash happens only when the hit had no source. It starts at 0.5 alpha
        // and falls to 0 over 0.5 s. For example, 0.25 s after the hit it is 0.25.
        var directional = !hurtFrom.HasValue && WieldConfig.DamageDirection.Value
            ? Mathf.Clamp01(1f - (Time.time - hurtTime) / 0.5f) * 0.5f : 0f;
        // At 15% health, which is half of LowHealth, the lerp gives 0.4. The sine pulse then
        // scales that by 0.5 to 1.0, so alpha swings between 0.2 and 0.4. At 0 health the pulse
        // stops.
        var low = fraction <= LowHealth && health.health > 0
            ? Mathf.Lerp(0.55f, 0.25f, fraction / LowHealth) * (0.75f + 0.25f * Mathf.Sin(Time.time * 5f)) : 0f;
        var alpha = Mathf.Max(directional, low);
        if (alpha <= 0.01f)
            return;
        // The texture is built once, on first use, and then reused.
        if (!vignette)
            vignette = MakeVignette(128);
        ScreenSpace.Icon(view, vignette, new Color(1f, 0.10f, 0.05f, alpha), 0f);
    }

    void DrawHurt(Camera cam, Rect view, float scale)
    {
        var age = Time.time - hurtTime;
        if (age > HurtLife || !hurtFrom.HasValue)
            return;
        var delta = hurtFrom.Value - cam.transform.position;
        // Height is flattened out so that only horizontal direction matters. A source almost
        // directly above or below the camera gives no arrow.
        delta.y = 0f;
        if (delta.sqrMagnitude < 0.01f)
            return;
        // Atan2(x, z) gives a world yaw measured the same way as eulerAngles.y. DeltaAngle turns
        // the difference into a signed angle between -180 and 180. For example, with the camera
        // facing +z and the source at +x, relative is 90.
        var angle = Mathf.Atan2(delta.x, delta.z) * Mathf.Rad2Deg;
        var relative = Mathf.DeltaAngle(cam.transform.eulerAngles.y, angle);
        var alpha = 1f - age / HurtLife;

        var radius = 70f * scale;
        var size = 22f * scale;
        var center = view.center;
        var radians = relative * Mathf.Deg2Rad;
        // A relative angle of 0 (straight ahead) puts the arrow at center.y minus radius, and 90
        // puts it at center.x plus radius. The icon is also rotated by the same angle.
        var position = new Vector2(center.x + Mathf.Sin(radians) * radius, center.y - Mathf.Cos(radians) * radius);
        ScreenSpace.Icon(new Rect(position.x - size * 0.5f, position.y - size * 0.5f, size, size), ScreenSpace.Arrow, new Color(1f, 0.15f, 0.10f, alpha), relative);
    }

    /// <summary>White, with a radial fade, for tinting with the red above.</summary>
    static Texture2D MakeVignette(int size)
    {
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            hideFlags = HideFlags.HideAndDontSave,
            wrapMode = TextureWrapMode.Clamp
        };
        for (var y = 0; y < size; y++)
        {
            var v = (y + 0.5f) / size * 2f - 1f;
            for (var x = 0; x < size; x++)
            {
                var u = (x + 0.5f) / size * 2f - 1f;
                // Dividing by 1.41 maps the corners to about 1. Alpha is 0 inside 0.45 and ramps
                // to 1 at the corners, then is squared to soften it. A pixel at an edge midpoint
                // ends up near 0.22.
                var distance = Mathf.Sqrt(u * u + v * v) / 1.41f;
                var alpha = Mathf.Clamp01((distance - 0.45f) / 0.55f);
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha * alpha));
            }
        }
        tex.Apply();
        return tex;
    }
}
