/*
 * Gives immediate-mode style drawing on top of retained Unity UI. Begin resets per-frame counters
 * and, on first use, builds a root under the root canvas of the game's item info label. Each Text
 * or Image call takes the next pooled TextMeshPro or Image object, creating one when the pool runs
 * out. It then positions that object by mapping the GUI rectangle from the game view onto the
 * canvas size. End hides pooled objects not used this frame. HudDriver runs Begin, every
 * IHudDrawer on its GameObject, then End from LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeaponWieldMod;

/// <summary>
/// Draws the mod's HUD as Unity UI on the game's overlay canvas.
/// Callers pass rectangles in the game view's GUI pixel coordinates,
/// which are mapped onto the canvas.
/// </summary>
internal static class HudCanvas
{
    // Extra scale applied to text sizes converted from GUI pixels.
    private const float FontScale = 1.3f;

    /// <summary>
    /// Pools reused each frame, in call order, by Text and Image.
    /// </summary>
    private static readonly List<TMPro.TextMeshProUGUI> texts = [];
    private static readonly List<UnityEngine.UI.Image> images = [];
    /// <summary>
    /// One sprite per texture, created on first use.
    /// </summary>
    private static readonly Dictionary<Texture2D, Sprite> sprites = [];

    private static RectTransform root, imageLayer, textLayer;
    private static TMPro.TMP_FontAsset font;
    private static Material fontMaterial;
    private static TMPro.TextMeshProUGUI measurer;

    /// <summary>
    /// Counts handed out this frame; entries past them are hidden by End.
    /// </summary>
    private static int textsUsed, imagesUsed;
    private static Rect view;
    private static Vector2 canvasSize;

    internal static Rect View => view;

    /// <summary>
    /// Starts a frame and captures the game view and canvas size.
    /// Returns false when the HUD cannot be drawn.
    /// </summary>
    internal static bool Begin()
    {
        // Counters are reset before EnsureRoot, so if Begin fails, End hides everything.
        textsUsed = imagesUsed = 0;
        if (!EnsureRoot()) return false;
        view = ScreenSpace.GameView();
        canvasSize = root.rect.size;
        // Returns false when the canvas is not laid out or the view is degenerate, which also
        // guards the divisions in Place and ToCanvasFont.
        return canvasSize.x > 1f && canvasSize.y > 1f && view.width > 1f;
    }

    internal static void End()
    {
        // Only leftovers that are still active get SetActive calls.
        for (int i = textsUsed; i < texts.Count; i++)
            if (texts[i] && texts[i].gameObject.activeSelf)
                texts[i].gameObject.SetActive(false);
        for (int i = imagesUsed; i < images.Count; i++)
            if (images[i] && images[i].gameObject.activeSelf)
                images[i].gameObject.SetActive(false);
    }

    private static bool EnsureRoot()
    {
        // If the root is gone, the pools are emptied, since their objects were its children.
        if (root) return true;
        texts.Clear();
        images.Clear();

        // Borrow the font and root canvas of the game's item info label.
        TMPro.TextMeshProUGUI template = ItemInfoUI.instance
            ? ItemInfoUI.instance.GetComponent<TMPro.TextMeshProUGUI>()
            : null;
        Canvas source = template ? template.canvas : null;
        // With no item info label there is no HUD this frame; the next Begin tries again.
        if (!source) return false;
        Canvas overlay = source.rootCanvas;
        font = template.font;
        fontMaterial = template.fontSharedMaterial;

        root = NewRect("WeaponWield HUD", overlay.transform);
        root.anchorMin = Vector2.zero;
        root.anchorMax = Vector2.one;
        root.offsetMin = root.offsetMax = Vector2.zero;
        // Last child, so the HUD draws over the rest of that canvas.
        root.SetAsLastSibling();
        // Created before the text layer, so shapes render beneath text as an earlier sibling.
        imageLayer = Stretch(NewRect("Shapes", root));
        textLayer = Stretch(NewRect("Text", root));

        // A hidden label used only to measure preferred text width.
        measurer = NewText();
        measurer.gameObject.SetActive(false);
        return true;
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        GameObject go = new(name, typeof(RectTransform));
        // Uses the parent's layer, so the new objects render with that canvas.
        go.layer = parent.gameObject.layer;
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        return rt;
    }

    private static RectTransform Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return rt;
    }

    private static TMPro.TextMeshProUGUI NewText()
    {
        RectTransform rt = NewRect("Label", textLayer);
        TMPro.TextMeshProUGUI text = rt.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        text.font = font;
        if (fontMaterial) text.fontSharedMaterial = fontMaterial;
        text.raycastTarget = false;
        text.richText = true;
        text.enableWordWrapping = false;
        text.overflowMode = TMPro.TextOverflowModes.Overflow;
        text.enableVertexGradient = false;
        return text;
    }

    private static UnityEngine.UI.Image NewImage()
    {
        RectTransform rt = NewRect("Shape", imageLayer);
        UnityEngine.UI.Image image = rt.gameObject.AddComponent<UnityEngine.UI.Image>();
        image.raycastTarget = false;
        return image;
    }

    // Positions are taken relative to the game view and placed from the canvas's top-left corner.
    private static void Place(RectTransform rt, Rect r, float rotation)
    {
        // Example: a view at x 0 and width 1920 with a rect centred at x 960 gives cx 0.5, so the
        // object lands at half the canvas width. GUI y grows downward, hence the negative offset
        // from the top anchor.
        float cx = (r.center.x - view.x) / view.width;
        float cyTop = (r.center.y - view.y) / view.height;
        rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.anchoredPosition = new Vector2(cx * canvasSize.x, -cyTop * canvasSize.y);
        rt.sizeDelta = new Vector2(r.width / view.width * canvasSize.x,
            r.height / view.height * canvasSize.y);
        // Negated because GUI y points down while UI rotation runs counter-clockwise.
        rt.localEulerAngles = new Vector3(0f, 0f, -rotation);
    }

    // Converts a GUI pixel size into a canvas font size.
    private static float ToCanvasFont(float guiPixels) =>
        guiPixels / view.height * canvasSize.y * FontScale;

    internal static void Text(Rect r, string text, float guiFontPixels, Color color,
        TextAnchor anchor, bool bold = true)
    {
        // Empty or nearly transparent text takes no pool slot.
        if (!root || string.IsNullOrEmpty(text) || color.a <= 0.003f) return;
        if (textsUsed == texts.Count) texts.Add(NewText());
        TMPro.TextMeshProUGUI t = texts[textsUsed++];
        if (!t.gameObject.activeSelf) t.gameObject.SetActive(true);

        Place(t.rectTransform, r, 0f);
        if (t.text != text) t.text = text;
        t.fontSize = ToCanvasFont(guiFontPixels);
        t.fontStyle = bold ? TMPro.FontStyles.Bold : TMPro.FontStyles.Normal;
        t.color = color;
        t.alignment = Alignment(anchor);
    }

    internal static void Rect(Rect r, Color color)
    {
        // Draws a solid colour by tinting the white texture.
        Image(r, ScreenSpace.White, color, 0f);
    }

    internal static void Image(Rect r, Texture2D texture, Color color, float rotation = 0f)
    {
        if (!root || !texture || color.a <= 0.003f) return;
        if (imagesUsed == images.Count) images.Add(NewImage());
        UnityEngine.UI.Image im = images[imagesUsed++];
        if (!im.gameObject.activeSelf) im.gameObject.SetActive(true);

        Place(im.rectTransform, r, rotation);
        Sprite sprite = SpriteOf(texture);
        if (im.sprite != sprite) im.sprite = sprite;
        im.color = color;
    }

    internal static float Measure(string text, float guiFontPixels,
        bool bold = true)
    {
        // Without a canvas, it estimates half the font size per character; for example, "DROP" at
        // 12 gives 24.
        if (!root || !measurer || view.height <= 0f)
            return text.Length * guiFontPixels * 0.5f;
        measurer.fontSize = ToCanvasFont(guiFontPixels);
        measurer.fontStyle = bold ? TMPro.FontStyles.Bold : TMPro.FontStyles.Normal;
        float canvasWidth = measurer.GetPreferredValues(text).x;
        // Converts the canvas width back into game-view GUI pixels.
        return canvasWidth / canvasSize.x * view.width;
    }

    private static Sprite SpriteOf(Texture2D texture)
    {
        // A cached sprite is reused unless it has been destroyed.
        if (sprites.TryGetValue(texture, out Sprite s) && s) return s;
        s = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
            new Vector2(0.5f, 0.5f), 100f);
        s.hideFlags = HideFlags.HideAndDontSave;
        sprites[texture] = s;
        return s;
    }

    private static TMPro.TextAlignmentOptions Alignment(TextAnchor anchor)
    {
        // Only the horizontal part of the anchor is kept; the vertical part is dropped.
        switch (anchor)
        {
            case TextAnchor.UpperLeft: case TextAnchor.MiddleLeft: case TextAnchor.LowerLeft:
                return TMPro.TextAlignmentOptions.Left;
            case TextAnchor.UpperRight: case TextAnchor.MiddleRight: case TextAnchor.LowerRight:
                return TMPro.TextAlignmentOptions.Right;
            default:
                return TMPro.TextAlignmentOptions.Center;
        }
    }
}

/// <summary>Draws the mod's HUD through <see cref="HudCanvas"/> each frame.</summary>
internal sealed class HudDriver : MonoBehaviour
{
    /// <summary>
    /// Fetched once, so drawers added to the GameObject later are not picked up.
    /// </summary>
    private IHudDrawer[] drawers;
    /// <summary>
    /// Each failing drawer type is logged only once.
    /// </summary>
    private readonly HashSet<System.Type> reported = [];

    private void LateUpdate()
    {
        if (drawers == null) drawers = GetComponents<IHudDrawer>();
        // When Begin fails, End still hides objects left active from earlier frames.
        if (!HudCanvas.Begin())
        {
            HudCanvas.End();
            return;
        }
        foreach (IHudDrawer d in drawers)
        {
            // A throwing drawer does not stop the others or the final End call.
            try { d.DrawHud(); }
            catch (System.Exception e)
            {
                if (reported.Add(d.GetType()))
                    Plugin.Log.LogError(d.GetType().Name + " HUD failed: " + e);
            }
        }
        HudCanvas.End();
    }
}
