/*
 * Maps the game's render view to screen pixels and draws the mod's HUD pieces inside it. GameView
 * locates the on-screen rect of the render texture, caching it and searching again at most every 2
 * seconds while it is missing. Scale derives a size factor from that rect's height, and Project
 * and WorldMarker turn world positions into GUI coordinates (top-left origin) within it. Drawing
 * goes through HudCanvas. Textures and the two GUIStyles are built lazily and reused, so Label and
 * Small hand back one shared style whose fontSize is overwritten on every call.
 */
using REPOLib.Modules;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace WeaponWieldMod
{
    // Per-screen viewport mapping for the mod's pixel-sized HUD.
    // Positions are taken relative to the game's render view, with sizes
    // scaled against a 720-pixel reference height.
    internal static class ScreenSpace
    {
        /// <summary>
        /// Cached view target; a destroyed object compares false in Unity, which makes GameView
        /// search again.
        /// </summary>
        private static RectTransform gameViewRect;
        /// <summary>
        /// Unscaled time before which no new search may run, limiting the lookups to one per 2
        /// seconds while the target is missing.
        /// </summary>
        private static float gameViewSearch;
        private static Texture2D white;
        private static GUIStyle label;
        private static GUIStyle small;
        private static Texture2D arrow;
        private static Texture2D diamond;

        // The game view in SCREEN-space pixels ((0,0) = top-left). Prefers the
        // RectTransform of RenderTextureMain (or the RawImage showing its
        // texture); without one it falls back to the whole screen.
        internal static Rect GameView()
        {
            Rect fullScreen = new Rect(0f, 0f, Screen.width, Screen.height);
            RenderTextureMain main = RenderTextureMain.instance;
            if(!main) return fullScreen;
            RectTransform target = gameViewRect;
            if(!target && Time.unscaledTime > gameViewSearch)
            {
                gameViewSearch = Time.unscaledTime + 2f;
                target = main.GetComponent<RectTransform>();
                if(!target)
                {
                    // Scanning every RawImage for the one showing the render texture is costly,
                    // which is why the search is throttled.
                    RawImage raw = UnityEngine.Object.FindObjectsOfType<RawImage>()
                        .FirstOrDefault(i => i.texture == main.renderTexture);
                    target = raw ? raw.rectTransform : null;
                }
                // A failed search also stores null, so the next attempt waits for the throttle.
                gameViewRect = target;
            }

            if(!target) return fullScreen;

            Canvas canvas = target.GetComponentInParent<Canvas>();
            // Overlay canvases map world corners straight to screen pixels and need a null camera;
            // other render modes project through the canvas camera.
            Camera camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.worldCamera : null;
            Vector3[] corners = new Vector3[4];
            target.GetWorldCorners(corners);
            // Corner 0 is bottom-left and corner 2 is top-right, in screen space with y growing
            // upward.
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
            // A rect under 10 pixels on either side is treated as unusable, and the whole screen
            // is used instead.
            if(max.x - min.x < 10f || max.y - min.y < 10f) return fullScreen;
            // Flips y to a top-left origin: with screen height 1080, min.y 80 and max.y 1000, this
            // gives y = 80 and height 920.
            return new Rect(min.x, Screen.height - max.y, max.x - min.x,
                max.y - min.y);
        }

        // The world camera the mod's world markers project with, falling back
        // to Camera.main when the game director has none.
        internal static Camera GameCamera()
        {
            return GameDirector.instance && GameDirector.instance.MainCamera
                ? GameDirector.instance.MainCamera : Camera.main;
        }

        internal static bool Project(Camera cam, Rect view, Vector3 world,
            out Vector2 gui)
        {
            Vector3 p = cam.WorldToViewportPoint(world);
            // Viewport x and y run 0..1. With view (100, 0, 1280, 720) and p = (0.5, 0.25), gui
            // comes out as (740, 540).
            gui = new Vector2(view.x + p.x * view.width,
                view.y + (1f - p.y) * view.height);
            // gui is written even for points behind the camera; only the return value reports it.
            return p.z > 0f;
        }

        internal static bool HudHidden()
        {
            // Any open menu page counts as hiding the HUD.
            return MenuManager.instance && MenuManager.instance.currentMenuPage;
        }

        // World indicators (downed-teammate markers) are hidden while a menu
        // page or the map is open, and until the level has been generated.
        internal static bool WorldHudHidden()
        {
            if(HudHidden()) return true;
            if(Map.Instance && Map.Instance.Active) return true;
            // Also hidden when no LevelGenerator exists.
            return !LevelGenerator.Instance || !LevelGenerator.Instance.Generated;
        }

        internal static Texture2D White
        {
            get
            {
                if(white) return white;
                // HideAndDontSave keeps the texture out of the hierarchy and out of scene unloads;
                // the null check above rebuilds it if it is ever destroyed.
                white = new Texture2D(1, 1, TextureFormat.RGBA32, false)
                    { hideFlags = HideFlags.HideAndDontSave };
                white.SetPixel(0, 0, Color.white);
                white.Apply();
                return white;
            }
        }

        internal static void Shadowed(Rect r, string text, GUIStyle style, Color color)
        {
            // Only the style's font size, alignment and bold flag reach HudCanvas.Text; the
            // style's other settings are not passed on.
            HudCanvas.Text(r, text, style.fontSize, color, style.alignment,
                style.fontStyle == FontStyle.Bold);
        }

        // Pixel-size scale: 1.0 at the 720p reference height, tied to the
        // game view instead of the client resolution/window size.
        internal static float Scale(Rect view)
        {
            // At a 1080-pixel-high view this gives 1.5, and at 360 it gives 0.5.
            return view.height / 720f;
        }

        internal static GUIStyle Label(float scale, float size = 14f)
        {
            if(label == null)
                label = new GUIStyle { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            // Sizes never drop below 8: size 14 at scale 0.5 rounds to 7 and is raised to 8.
            label.fontSize = Mathf.Max(8, Mathf.RoundToInt(size * scale));
            return label;
        }

        internal static GUIStyle Small(float scale, float size = 11f)
        {
            if(small == null)
                small = new GUIStyle { alignment = TextAnchor.MiddleCenter };
            small.fontSize = Mathf.Max(8, Mathf.RoundToInt(size * scale));
            return small;
        }

        internal static void Box(Rect r, Color c)
        {
            HudCanvas.Rect(r, c);
        }

        internal static void Icon(Rect r, Texture2D texture, Color c, float rotation = 0f)
        {
            HudCanvas.Image(r, texture, c, rotation);
        }

        internal static void Bar(Rect r, float fill, Color c, float alpha)
        {
            // The dark backing uses 60% of the given alpha; the fill over it is clamped to 0..1 of
            // the width.
            Box(r, new Color(0f, 0f, 0f, 0.6f * alpha));
            Box(new Rect(r.x, r.y, r.width * Mathf.Clamp01(fill), r.height),
                new Color(c.r, c.g, c.b, alpha));
        }

        // White shapes tinted per call; alpha edges approximated with 2x2
        // supersampling.
        internal static Texture2D Arrow
        {
            get
            {
                if(arrow) return arrow;
                // Texture row 0 is the bottom, so v = 1 is the bottom row. The tip sits at the top
                // row and widens to a base at v = 0.9, with a half-width of 0.405 there.
                arrow = Shape(64, (u, v) => v < 0.9f && Mathf.Abs(u - 0.5f) < v * 0.45f);
                return arrow;
            }
        }

        internal static Texture2D Diamond
        {
            get
            {
                if(diamond) return diamond;
                // Pixels closer than 0.45 to the centre in summed axis distance, a square turned
                // 45 degrees.
                diamond = Shape(64, (u, v) => Mathf.Abs(u - 0.5f) + Mathf.Abs(v - 0.5f) < 0.45f);
                return diamond;
            }
        }

        private static Texture2D Shape(int size, Func<float, float, bool> inside)
        {
            Texture2D t = new Texture2D(size, size, TextureFormat.RGBA32, false)
                { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            for(int y = 0; y < size; y++)
                for(int x = 0; x < size; x++)
                {
                    float alpha = 0f;
                    // Four subsamples at the 0.25 and 0.75 points of the pixel, giving alpha in
                    // quarter steps from 0 to 1.
                    for(int s = 0; s < 4; s++)
                    {
                        float u = (x + 0.25f + 0.5f * (s % 2)) / size;
                        float v = 1f - (y + 0.25f + 0.5f * (s / 2)) / size;
                        if(inside(u, v)) alpha += 0.25f;
                    }
                    t.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            t.Apply();
            return t;
        }

        // Icon + label pinned to a world position. Behind the camera or past
        // the view edge it clamps onto the edge and flips into a directional
        // arrow, distance still readable in both states.
        internal static void WorldMarker(Camera cam, Rect view, Vector3 world,
            Texture2D icon, string text, string sub, Color color, float alpha, float scale,
            bool edge = true)
        {
            Vector3 v = cam.WorldToViewportPoint(world);
            bool behind = v.z < 0f;
            // A point behind the camera projects mirrored, so x and y are flipped to put it on the
            // side the player would turn toward.
            if(behind) v = new Vector3(1f - v.x, 1f - v.y, v.z);
            Vector2 g = new Vector2(
                view.x + v.x * view.width,
                view.y + (1f - v.y) * view.height);

            float iconSize = 36f * scale;
            // The view counts as left one icon size before its edge: 36 pixels at scale 1.
            bool outOfView = behind
                || g.x < view.xMin + iconSize || g.x > view.xMax - iconSize
                || g.y < view.yMin + iconSize || g.y > view.yMax - iconSize;
            if(outOfView && !edge) return;

            float s = 16f * scale;
            Color tinted = new Color(color.r, color.g, color.b, alpha);
            Vector2 labelAt;
            if(outOfView)
            {
                Vector2 center = view.center;
                Vector2 dir = g - center;
                // A target projecting onto the centre, such as one straight behind, has no
                // direction, so it points down.
                if(dir.sqrMagnitude < 1f) dir = Vector2.down;
                dir.Normalize();
                // Distance from the centre to the inset rectangle along dir. In a 1280x720 view at
                // scale 1 with dir (1, 0), this is min(604, 324 / 0.0001) = 604 pixels.
                float reach = Mathf.Min(
                    (view.width * 0.5f - iconSize) / Mathf.Max(Mathf.Abs(dir.x), 0.0001f),
                    (view.height * 0.5f - iconSize) / Mathf.Max(Mathf.Abs(dir.y), 0.0001f));
                Vector2 edgePos = center + dir * reach;
                Icon(new Rect(edgePos.x - s * 0.5f, edgePos.y - s * 0.5f, s, s), Arrow, tinted,
                    Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + 90f);
                // The label is pulled 1.6 arrow sizes back toward the centre so it stays inside
                // the view.
                labelAt = edgePos - dir * (s * 1.6f);
            }
            else
            {
                if(icon) Icon(new Rect(g.x - s * 0.5f, g.y - s * 0.5f, s, s), icon, tinted);
                // In view, the label sits just above the icon.
                labelAt = g - new Vector2(0f, s * 1.1f);
            }

            float w = 400f * scale;
            float lh = 20f * scale;
            Shadowed(new Rect(labelAt.x - w * 0.5f, labelAt.y - lh * 0.5f, w, lh),
                text, Label(scale, 13f), tinted);
            if(!string.IsNullOrEmpty(sub))
                Shadowed(new Rect(labelAt.x - w * 0.5f, labelAt.y - lh * 1.3f, w, lh),
                    sub, Small(scale, 11f), new Color(1f, 1f, 1f, alpha * 0.85f));
        }
    }

}
