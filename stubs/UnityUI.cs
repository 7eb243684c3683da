// Stand-in for Unity's UI (UnityEngine.UI) and TextMesh Pro (TMPro): graphics that keep what they are told to
// show (text, sprite, colour), so the host can read the HUD. Nothing is drawn.
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public sealed class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1 }
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum TextOverflowModes { Overflow }

    public sealed class TMP_FontAsset : UnityEngine.Object { }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public UnityEngine.Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableVertexGradient { get; set; }

        // Half a font size a character, rich-text tags left out.
        public UnityEngine.Vector2 GetPreferredValues(string value) =>
            new(Regex.Replace(value ?? "", "<[^>]*>", "").Length * fontSize * 0.5f, fontSize * 1.2f);
    }

    public sealed class TextMeshProUGUI : TMP_Text { }
}
