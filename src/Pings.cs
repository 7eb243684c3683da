/*
 * Lets the local player mark whatever the camera points at and shares each mark with every player
 * through one networked event, where each receiver builds its own Ping record. Records are keyed
 * by sender, so each player has at most one live ping. Each frame, Update refreshes every ping's
 * position, label and colour through Resolve, expires old or vanished ones and keeps a marker
 * object on the level map. Aim chooses the target with a sphere cast for enemies and a thin ray
 * for everything else, both stopped by the first obstruction. DrawHud projects each ping onto the
 * screen as a ring, or as an edge arrow when it is off-screen or behind, using textures drawn in
 * code.
 */
using BepInEx;
using HarmonyLib;
using REPOLib.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WeaponWieldMod
{
// Ping what you're looking at: an enemy, valuable, item or just a spot. Shown on screen and
// as a marker on the level map. Synced to everyone.
internal sealed class Pings : MonoBehaviour, IHudDrawer
{
    /// <summary>
    /// Textures are created lazily by EnsureTextures; mapDot is static because the one shared map
    /// sprite is built from it.
    /// </summary>
    Texture2D ring, dot, arrow; static Texture2D mapDot; GUIStyle labelStyle, nameStyle;
    /// <summary>
    /// Keyed by the sender avatar's PhotonView ID; static because the static event handler writes
    /// it.
    /// </summary>
    static readonly Dictionary<int, Ping> active = new Dictionary<int, Ping>();
    static NetworkedEvent pingEvent;
    /// <summary>
    /// Holds the aimed component only while RaiseEvent runs, so the offline callback can use the
    /// object itself.
    /// </summary>
    static Component localTarget;
    /// <summary>
    /// Must run before any ping is sent, since Send does nothing while the event is null.
    /// </summary>
    internal static void Init() => pingEvent = new NetworkedEvent("WeaponWield Ping", OnPingEvent);

    internal enum Kind : byte { Location, Enemy, Valuable, Item }

    sealed class Ping
    {
        /// <summary>
        /// PhotonView ID of the pinging player's avatar, also the key in active.
        /// </summary>
        public int Sender;
        public string SenderName;
        public Color SenderColor;
        public Kind Kind;
        public Vector3 Point;                // where the ping was made
        public Enemy Enemy; public ValuableObject Valuable; public ItemAttributes Item; public PhysGrabObject Body;
        public Collider[] Colliders;         // what it follows around and sits on top of
        /// <summary>
        /// Born is Time.time on receipt; Life is 10 seconds for Location pings and 15 for the rest.
        /// </summary>
        public float Born, Life;
        /// <summary>
        /// Recomputed by Resolve on every call, so it follows moving targets.
        /// </summary>
        public Vector3 World;
        /// <summary>
        /// -1 means no networked target, and repeat pings are then matched by distance instead.
        /// </summary>
        public int TargetId = -1;
        public string Label;
        public Color Color;
        public GameObject Anchor;            // carries a small map marker
        /// <summary>
        /// Set once SizeMapMarker has scaled the marker or found nothing to scale.
        /// </summary>
        public bool MapSized;
    }

    const float Range = 80f;                 // how far you can reach
    const float EnemyAimRadius = 0.6f;       // forgiving on enemies.
    const float Cooldown = 0.35f;            // between pings
    const float EdgeMargin = 40f;            // keeps an edge pointer clear of the HUD

    /// <summary>
    /// Starts at -10 so the first press is never blocked by the cooldown.
    /// </summary>
    float lastPing = -10f;
    static readonly Color EnemyColor = new Color(1f, 0.25f, 0.2f);
    static readonly Color ValuableColor = new Color(1f, 0.8f, 0.2f);
    static readonly Color ItemColor = new Color(0.35f, 0.85f, 1f);
    static readonly Color LocationColor = new Color(0.9f, 0.95f, 1f);

    // === Input ===

    void Update()
    {
        // Runs every frame while disabled or between levels, which drops all pings and their map
        // markers.
        if (!WieldConfig.Pings.Value || !LevelGenerator.Instance || !LevelGenerator.Instance.Generated)
        { ClearAll(); return; }

        UpdatePings();
        HandleInput();
    }

    static void ClearAll()
    {
        // Remove only destroys the map anchor; the dictionary is cleared afterwards, because
        // removing entries inside the foreach would throw.
        foreach (var p in active.Values) Remove(p);
        active.Clear();
    }

    static void Remove(Ping p)
    {
        if (p.Anchor) UnityEngine.Object.Destroy(p.Anchor);
    }

    // === Upkeep ===

    void UpdatePings()
    {
        // Iterates over a copy of the keys because expired entries are removed inside the loop.
        foreach (var id in active.Keys.ToList())
        {
            Ping p = active[id];
            // Resolve both checks that the target still exists and refreshes World, so it has to
            // run before the anchor is moved.
            if (Time.time - p.Born > p.Life || !Resolve(p)) { Remove(p); active.Remove(id); continue; }
            // Retried every frame until the map exists.
            if (!p.Anchor) AddToMap(p);
            if (p.Anchor)
            {
                p.Anchor.transform.position = p.World;
                if (!p.MapSized) SizeMapMarker(p);
            }
        }
    }

    // the marker's picture on the level map
    static Sprite mapSprite;

    // === Map ===

    void AddToMap(Ping p)
    {
        if (!Map.Instance) return;
        EnsureTextures();
        if (!mapSprite)
        {
            // Pivot is centred, at 100 pixels per unit, so the 64-pixel dot starts 0.64 units wide
            // before SizeMapMarker rescales it.
            mapSprite = Sprite.Create(mapDot, new Rect(0, 0, mapDot.width, mapDot.height), new Vector2(0.5f, 0.5f), 100f);
            mapSprite.hideFlags = HideFlags.HideAndDontSave;
        }
        GameObject anchor = new("Ping Marker");
        anchor.transform.position = p.World;
        MapCustom mc = anchor.AddComponent<MapCustom>();
        // Automatic adding is switched off, and Add is called only after the sprite and colour are
        // set.
        mc.autoAdd = false;
        mc.fadeAlpha = 0.5f;
        mc.sprite = mapSprite;
        mc.color = p.Color;
        p.Anchor = anchor;
        // Anchor is assigned before Add, so a failure is logged once and not retried every frame.
        try { mc.Add(); } catch (Exception e) { Plugin.Log.LogWarning("Couldn't put a ping on the map: " + e.Message); }
    }

    // once the map is open, scale the marker to about the size of the player's own icon
    static void SizeMapMarker(Ping p)
    {
        if (!Map.Instance || !Map.Instance.Active) return;
        MapCustom mc = p.Anchor.GetComponent<MapCustom>();
        SpriteRenderer sr = mc && mc.mapCustomEntity ? mc.mapCustomEntity.spriteRenderer : null;
        // Marked as sized so a marker with no renderer is not checked again.
        if (!sr) { p.MapSized = true; return; }               // nothing set up to scale - leave it

        float target = 0.2f;
        Transform player = Map.Instance.PlayerGraphicTransform;
        Renderer r = player ? player.GetComponentInChildren<Renderer>() : null;
        // For example, a player icon 0.5 wide gives a target of 0.7; without a usable renderer the
        // target stays 0.2.
        if (r && r.bounds.size.x > 0) target = Mathf.Max(r.bounds.size.x, r.bounds.size.z) * 1.4f;

        float size = Mathf.Max(sr.bounds.size.x, sr.bounds.size.z);
        // Returns without setting MapSized, so it is retried next frame.
        if (size <= 0) return;                                 // not set up yet, try again
        // Scale is relative, e.g. size 0.64 and target 0.7 multiply the current scale by about
        // 1.09.
        sr.transform.localScale *= target / size;
        p.MapSized = true;
    }

    // === Pinging ===

    void HandleInput()
    {
        PlayerAvatar me = PlayerAvatar.instance;
        if (!me || me.deadSet || me.isDisabled || !PingPressed()) return;
        if (!SemiFunc.NoTextInputsActive() || MenuManager.instance && MenuManager.instance.currentMenuPage) return;
        // lastPing is stamped before aiming, so a press that hits nothing still starts the
        // cooldown.
        if (Time.time - lastPing < Cooldown) return;

        lastPing = Time.time;
        Camera cam = GameDirector.instance ? GameDirector.instance.MainCamera : Camera.main;
        if (!cam) return;

        if (Aim(me, cam.transform, out Kind kind, out Vector3 point, out int targetId, out Component target))
            Send(me, kind, point, targetId, target);
    }

    static bool PingPressed()
    {
        // Middle mouse is optional; the configured key always works.
        if (WieldConfig.PingWithMiddleMouse.Value && Mouse.current != null && Mouse.current.middleButton.wasPressedThisFrame) return true;
        if (WeaponSlot.KeyPressed(WieldConfig.PingKey.Value)) return true;
        return false;
    }

    // enemies by a wider ray, things by where they are, nothing through walls
    static bool Aim(PlayerAvatar me, Transform cam, out Kind kind, out Vector3 point,
        out int targetId, out Component target)
    {
        kind = Kind.Location; point = Vector3.zero; targetId = -1; target = null;
        int obstruct = SemiFunc.LayerMaskGetVisionObstruct();
        int pings = LayerMask.GetMask("Enemy", "PhysGrabObject");

        Vector3 o = cam.position;
        // Includes the pingable layers, so an enemy or object in front counts as the first hit,
        // not only walls.
        RaycastHit[] wall = Physics.RaycastAll(o, cam.forward, Range, obstruct | pings, QueryTriggerInteraction.Ignore);
        // RaycastAll is unordered, hence the sort; casting to nullable makes FirstOrDefault return
        // null when every hit is ignored.
        RaycastHit? first = wall.OrderBy(h => h.distance).Cast<RaycastHit?>().FirstOrDefault(h => !Ignore(me, h.Value.collider));
        // The sphere cast is cut off at this distance, so enemies behind the first hit can't be
        // pinged.
        float wallDist = first.HasValue ? first.Value.distance : Range;

        // a fat ray at enemies first: forgiving without reaching through walls
        foreach (RaycastHit h in Physics.SphereCastAll(o, EnemyAimRadius, cam.forward, wallDist, pings, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
        {
            if (Ignore(me, h.collider)) continue;
            Enemy e = EnemyOf(h.collider);
            // Enemies are pinged at their centre when it exists, otherwise at the sphere's contact
            // point.
            if (e) { kind = Kind.Enemy; point = e.CenterTransform ? e.CenterTransform.position : h.point; targetId = e.PhotonView ? e.PhotonView.ViewID : -1; target = e; return true; }
        }

        // Nothing hit within Range and no enemy found: no ping at all.
        if (!first.HasValue) return false;

        RaycastHit hit = first.Value;
        // Pushed 0.1 out along the surface normal so the point sits just in front of what was hit.
        point = hit.point + hit.normal * 0.1f;

        // If the thin ray's first hit is an enemy, it is pinged at the surface point rather than
        // its centre.
        Enemy ec = EnemyOf(hit.collider);
        if (ec)
        {
            kind = Kind.Enemy;
            targetId = ec.PhotonView ? ec.PhotonView.ViewID : -1;
            target = ec;
            return true;
        }

        // Order is enemy, valuable, then item; GetComponentInParent lets a child collider count
        // for its object.
        ValuableObject v = hit.collider.GetComponentInParent<ValuableObject>();
        if (v)
        {
            kind = Kind.Valuable;
            targetId = ViewId(v);
            target = v;
            return true;
        }

        ItemAttributes item = hit.collider.GetComponentInParent<ItemAttributes>();
        if (item)
        {
            kind = Kind.Item;
            targetId = ViewId(item);
            target = item;
            return true;
        }

        // Something else in the way - mark approximately where.
        return true;
    }

    static bool Ignore(PlayerAvatar me, Collider c)
    { 
        if (c.transform.IsChildOf(me.transform)) return true;       // ourselves
        // Skips the weapon currently held, which would otherwise sit right in front of the camera.
        if (Wielder.Equipped && c.transform.IsChildOf(Wielder.Held.transform)) return true;     // what we're swinging
        return false;
    }

    static Enemy EnemyOf(Collider c)
    {
        // Tries the enemy's rigidbody first, then falls back to its EnemyParent.
        EnemyRigidbody body = c.GetComponentInParent<EnemyRigidbody>();
        if (body && body.enemy) return body.enemy;
        // The visible body lives under a (maybe disabled) parent; its Enemy script is on the core.
        EnemyParent parent = c.GetComponentInParent<EnemyParent>();
        return parent ? parent.Enemy : null;
    }

    /// <summary>
    /// Gives -1 when the component's own object has no PhotonView.
    /// </summary>
    static int ViewId(Component c) { PhotonView pv = c.GetComponent<PhotonView>(); return pv ? pv.ViewID : -1; }

    // === Network ===

    static void Send(PlayerAvatar me, Kind kind, Vector3 point, int targetId, Component target)
    {
        if (pingEvent == null || !me.photonView) return;
        // offline the event comes straight back to us: hand over the thing itself
        // (targetId is only a handle for other players)
        localTarget = target;
        // Payload order (sender, kind as byte, point, targetId) must match the indexes OnPingEvent
        // reads.
        pingEvent.RaiseEvent(new object[] { me.photonView.ViewID, (byte)kind, point, targetId },
            NetworkingEvents.RaiseAll, ExitGames.Client.Photon.SendOptions.SendReliable);
        // Cleared right after raising so later events never pick up a stale target.
        localTarget = null;
    }

    static void OnPingEvent(ExitGames.Client.Photon.EventData e)
    {
        if (!WieldConfig.Pings.Value) return;
        // Malformed payloads are ignored.
        if (!(e.CustomData is object[] d) || d.Length < 4) return;

        int sender = (int)d[0];
        Kind kind = (Kind)(byte)d[1];
        Vector3 point = (Vector3)d[2];
        int targetId = (int)d[3];
        // Offline, the sender is taken to be the local avatar.
        PlayerAvatar who = SemiFunc.IsMultiplayer()
            ? SemiFunc.PlayerAvatarGetFromPhotonID(sender) : PlayerAvatar.instance;
        if (!who) return;

        // pinging the same thing again takes the ping away
        if (active.TryGetValue(sender, out Ping prev))
        {
            Remove(prev);
            active.Remove(sender);
            // Same kind and the same target ID, or for untargeted pings a spot within 1 m, e.g.
            // (0,0,0) then (0.5,0,0), only removes the old ping; anything else replaces it.
            if (prev.Kind == kind && (targetId != -1 ? prev.TargetId == targetId : Vector3.Distance(prev.Point, point) < 1f))
            { Blip(0.6f); return; }
        }

        // Life is 10 seconds for Location pings and 15 for the rest.
        Ping p = new()
        {
            Sender = sender,
            SenderName = string.IsNullOrEmpty(who.playerName) ? "Player" : who.playerName,
            SenderColor = SafeColor(who),
            Kind = kind,
            Point = point,                     // the spot the ping was made
            TargetId = targetId,
            Born = Time.time,
            Life = kind == Kind.Location ? 10f : 15f,
        };

        Component found = null;
        // Offline uses the object captured in Send; online, a target ID is looked up through its
        // PhotonView.
        if (!SemiFunc.IsMultiplayer()) found = localTarget;           // we never get our own back, so there's nothing to look it up by
        else if (targetId != -1) found = PhotonView.Find(targetId);
        if (found)
        {
            // Online the found component is a PhotonView, so the Enemy is searched on it and its
            // children; the followed colliders come from the EnemyRigidbody under the same
            // EnemyParent.
            if (kind == Kind.Enemy) { p.Enemy = found as Enemy ?? found.GetComponent<Enemy>() ?? found.GetComponentInChildren<Enemy>(); var par = p.Enemy ? p.Enemy.GetComponentInParent<EnemyParent>() : null; var rb = par ? par.GetComponentInChildren<EnemyRigidbody>() : null; if (rb) p.Colliders = SolidColliders(rb.transform); }
            else { p.Valuable = found.GetComponent<ValuableObject>(); p.Item = found.GetComponent<ItemAttributes>(); p.Body = found.GetComponent<PhysGrabObject>(); p.Colliders = SolidColliders(found.transform); }
        }
        // A target that can't be found here falls back to a plain spot ping at the sent point.
        if (kind == Kind.Enemy && !p.Enemy) p.Kind = Kind.Location;       // the enemy vanished in transit
        if (kind == Kind.Valuable && !p.Valuable) p.Kind = Kind.Location;
        if (kind == Kind.Item && !p.Item) p.Kind = Kind.Location;

        // A target that is already gone, such as a dead enemy, adds no ping, though any previous
        // ping from this sender is already removed.
        if (!Resolve(p)) return;
        active[sender] = p;

        // a sound, lower for enemies
        Blip(p.Kind == Kind.Enemy ? 0.75f : 1.25f);
    }

    // the solid parts of the pinged thing, so the marker follows it around
    static Collider[] SolidColliders(Transform root) => root.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).ToArray();

    static Color SafeColor(PlayerAvatar who)
    {
        // Falls back to white if the colour lookup throws.
        try { return SemiFunc.PlayerGetColorMain(who); } catch { return Color.white; }
    }

    static void Blip(float pitch) // menu hover sound
    {
        if (!MenuManager.instance) return;
        // Errors from the sound call are swallowed.
        try { MenuManager.instance.MenuEffectHover(pitch, 0.6f); } catch { }
    }

    // === HUD ===

    public void DrawHud()
    {
        if (!WieldConfig.Pings.Value || active.Count == 0) return;
        if (MenuManager.instance && MenuManager.instance.currentMenuPage) return;     // not over menus
        if (Map.Instance && Map.Instance.Active) return;                // the map shows its own markers
        Camera cam = GameDirector.instance ? GameDirector.instance.MainCamera : Camera.main;
        if (!cam) return;
        EnsureAssets();

        Rect view = GameView();
        // UI is scaled against a 720-pixel-high view, e.g. 1080 high gives 1.5.
        float scale = view.height / 720f;

        foreach (Ping p in active.Values)
        {
            float age = Time.time - p.Born;
            // With a 15 s life, alpha is 1 until age 14, then 0.5 at 14.5 and 0 at 15.
            float alpha = Mathf.Clamp01(p.Life - age);            // fades out over the last second
            float meters = Vector3.Distance(cam.transform.position, p.World);
            Draw(cam, view, p.World, p.Label + "  " + Mathf.RoundToInt(meters) + "m", p, p.Color, alpha, age, scale);
        }
    }

    static Rect GameView() => ScreenSpace.GameView();

    // current position, label and colour, or false once the thing is gone
    static bool Resolve(Ping p)
    {
        // Reset on every call so a downgraded or location ping falls back to the original point.
        p.World = p.Point;
        p.Color = LocationColor;

        switch (p.Kind)
        {
            case Kind.Enemy:
            {
                Enemy e = p.Enemy;
                if (!e || !e.isActiveAndEnabled) return false;
                if (e.EnemyParent && !e.EnemyParent.Spawned) return false;           // despawned
                // Dead enemies or enemies at zero health end the ping.
                if (e.HasHealth && e.Health && (e.Health.dead || e.Health.healthCurrent <= 0)) return false;

                // One metre above the centre, used only when there are no colliders to sit on.
                Vector3 mid = (e.CenterTransform ? e.CenterTransform.position : e.transform.position) + Vector3.up;
                p.World = Above(p.Colliders, mid);                                    // over its body

                string what = e.EnemyParent ? e.EnemyParent.enemyName : "Enemy";
                // Shows current and maximum health when the enemy has health.
                p.Label = e.HasHealth && e.Health ? what + "  " + e.Health.healthCurrent + "/" + e.Health.health : what;
                p.Color = EnemyColor;
                return true;
            }
            case Kind.Valuable:
            {
                if (!p.Valuable) return false;
                p.World = Above(p.Colliders, p.Valuable.transform.position + Vector3.up * 0.5f);
                p.Label = "$" + SemiFunc.DollarGetString(Mathf.RoundToInt(p.Valuable.dollarValueCurrent));
                p.Color = ValuableColor;
                return true;
            }
            case Kind.Item:
            {
                if (!p.Item) return false;
                p.World = Above(p.Colliders, p.Item.transform.position + Vector3.up * 0.5f);
                p.Label = p.Item.item ? p.Item.item.itemName : "Item";
                p.Color = ItemColor;
                return true;
            }
            default:
                // Location pings float 0.3 above the hit point.
                p.World = p.Point + Vector3.up * 0.3f;
                p.Label = "Here";
                return true;
        }
    }

    // just above the top of the colliders' bounds
    static Vector3 Above(Collider[] colliders, Vector3 fallback)
    {
        // Only enabled colliders on active objects count, so parts turned off don't stretch the
        // bounds.
        if (colliders == null) return fallback;
        bool any = false; Bounds b = default;
        foreach (Collider c in colliders)
        {
            if (!c || !c.enabled || !c.gameObject.activeInHierarchy) continue;
            if (!any) { b = c.bounds; any = true; } else b.Encapsulate(c.bounds);
        }
        // Centred over the combined bounds, 0.3 above their top.
        return any ? new Vector3(b.center.x, b.max.y + 0.3f, b.center.z) : fallback;
    }

    void Draw(Camera cam, Rect view, Vector3 world, string label, Ping p, Color color, float alpha, float age, float scale)
    {
        Vector3 vp = cam.WorldToViewportPoint(world);
        bool behind = vp.z < 0;
        // Behind the camera the projection is mirrored, so the arrow points toward the side to
        // turn to.
        if (behind) vp = new Vector3(1f - vp.x, 1f - vp.y, vp.z);

        // Viewport y grows upward and GUI y grows downward, hence the flip.
        Vector2 screen = new(view.x + vp.x * view.width, view.y + (1f - vp.y) * view.height);
        float margin = EdgeMargin * scale;
        bool edge = behind || screen.x < view.xMin + margin || screen.x > view.xMax - margin
                  || screen.y < view.yMin + margin || screen.y > view.yMax - margin;

        float iconSize = 22f * scale;
        // Starts 1.72 times bigger at age 0 and shrinks to normal size by age 0.6.
        float settle = 1f + Mathf.Max(0f, 0.6f - age) * 1.2f;   // the rings settle down onto things

        if (edge)
        {
            Vector2 center = view.center;
            Vector2 dir = screen - center;
            // A point at the exact centre still gets a direction, pointing down.
            if (dir.sqrMagnitude < 1f) dir = Vector2.down;
            dir.Normalize();

            float halfX = view.width * 0.5f - margin, halfY = view.height * 0.5f - margin;
            // Distance along dir to the inset border; e.g. a 1280x720 view with margin 40 and dir
            // (1,0) gives min(600, 320/0.0001) = 600.
            float t = Mathf.Min(halfX / Mathf.Max(Mathf.Abs(dir.x), 0.0001f), halfY / Mathf.Max(Mathf.Abs(dir.y), 0.0001f));
            Vector2 onEdge = center + dir * t;

            // The arrow texture points up, so 90 degrees is added to the direction's angle.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f;
            ScreenSpace.Icon(new Rect(onEdge.x - iconSize * 0.5f, onEdge.y - iconSize * 0.5f, iconSize, iconSize), arrow,
                new Color(color.r, color.g, color.b, alpha), angle);

            // Label sits further inward, 1.4 icon sizes back toward the centre.
            Vector2 text = onEdge - dir * (iconSize * 1.4f);
            DrawLabels(text, label, p, color, alpha, scale);
        }
        else
        {
            float s = iconSize * settle;
            var c = new Color(color.r, color.g, color.b, alpha);
            ScreenSpace.Icon(new Rect(screen.x - s * 0.5f, screen.y - s * 0.5f, s, s), ring, c, 0f);

            float d = iconSize * 0.3f;
            ScreenSpace.Icon(new Rect(screen.x - d * 0.5f, screen.y - d * 0.5f, d, d), dot, c, 0f);

            DrawLabels(screen - new Vector2(0, iconSize * 1.25f), label, p, color, alpha, scale);
        }
    }

    void DrawLabels(Vector2 at, string label, Ping p, Color color, float alpha, float scale)
    {
        // Font sizes follow the scale but never drop below 10 and 8.
        labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(16f * scale));
        nameStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(12f * scale));

        float width = 600f * scale, height = 26f * scale;
        var lr = new Rect(at.x - width * 0.5f, at.y - height * 0.5f, width, height);
        // Sender's name sits just above the label.
        var nr = new Rect(lr.x, lr.y - height * 0.8f, width, height);

        Shadowed(lr, label, labelStyle, new Color(color.r, color.g, color.b, alpha), alpha);
        Color n = p.SenderColor;
        Shadowed(nr, p.SenderName, nameStyle, new Color(n.r, n.g, n.b, alpha * 0.9f), alpha);
    }

    // Dark behind light: readable in any lighting
    static void Shadowed(Rect r, string text, GUIStyle style, Color color, float alpha)
    {
        ScreenSpace.Shadowed(r, text, style, color);
    }

    void EnsureAssets()
    {
        if (labelStyle == null)
        {
            // Styles are built once and reused; the name style copies the label style, just not
            // bold.
            labelStyle = new GUIStyle { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, wordWrap = false };
            labelStyle.normal.textColor = Color.white;
            nameStyle = new GUIStyle(labelStyle) { fontStyle = FontStyle.Normal };
        }
        EnsureTextures();
    }

    void EnsureTextures()
    {
        if (!ring) ring = Circle(64, 0.36f, 0.48f);
        if (!dot) dot = Circle(32, 0f, 0.48f);
        if (!arrow) arrow = Triangle(64);
        // Both circles are 64 pixels, so Combine's per-pixel loop stays within the second texture.
        if (!mapDot) mapDot = Combine(Circle(64, 0.34f, 0.48f), Circle(64, 0f, 0.2f));   // ring with a dot in it
    }

    // white to tint by: the brighter of the two per pixel, written into the first
    static Texture2D Combine(Texture2D a, Texture2D b)
    {
        for (int y = 0; y < a.height; y++)
            for (int x = 0; x < a.width; x++)
            {
                // Keeps the stronger alpha of the two, merging ring and dot into one white mask.
                float v = Mathf.Max(a.GetPixel(x, y).a, b.GetPixel(x, y).a);
                a.SetPixel(x, y, new Color(1f, 1f, 1f, v));
            }
        a.Apply();
        // The second texture is no longer needed once merged.
        UnityEngine.Object.Destroy(b);
        return a;
    }

    // === Textures ===

    // a ring from inner to outer radius (0-0.5 in uv), light only, antialiased
    static Texture2D Circle(int size, float inner, float outer)
    {
        Texture2D t = NewTexture(size);
        // Centre of the pixel grid, e.g. 31.5 for a 64-pixel texture.
        float half = (size - 1) * 0.5f;
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                // Distance from the centre as a fraction of the texture size.
                float r = Vector2.Distance(new Vector2(x, y), new Vector2(half, half)) / size;
                // Edges fade over one pixel; e.g. at size 64 with outer 0.48, a pixel at r 0.47
                // gets alpha 0.64. With inner 0 the extra 1 keeps the centre solid.
                float a = Mathf.Clamp01((outer - r) * size) * Mathf.Clamp01((r - inner) * size + (inner <= 0f ? 1f : 0f));
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        t.Apply();
        return t;
    }

    // points up, filled, pointy - pointing the way to go
    static Texture2D Triangle(int size)
    {
        Texture2D t = NewTexture(size);
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float v = (float)(size - 1 - y) / size;          // 1 at the top
                float half = v * 0.45f, dx = Mathf.Abs((x + 0.5f) / size - 0.5f);
                // Half-width is v times 0.45, so rows narrow to a point as y grows; rows with v of
                // 0.9 or more stay empty.
                float a = (v < 0.9f) ? Mathf.Clamp01((half - dx) * size) : 0f;
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        t.Apply();
        return t;
    }

    static Texture2D NewTexture(int size)
    {
        // No mipmaps; bilinear filtering and clamping keep the scaled icons smooth without edge
        // bleed.
        Texture2D t = new(size, size, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
        t.hideFlags = HideFlags.HideAndDontSave;                  // don't bloat saves with generated sprites
        return t;
    }
}
}
