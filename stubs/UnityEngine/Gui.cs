// Stand-in for the Unity engine's immediate-mode GUI, textures and screen. Nothing is rendered:
// each draw is recorded for Engine.Labels and Engine.Textures.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public enum TextAnchor
    {
        MiddleCenter = 4,
    }

    /// <summary>The screen size in pixels; the host may change it.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        private readonly int _width;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            _width = width;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { _pixels[y * _width + x] = color; }

        /// <summary>Uploads to the graphics card in the engine; nothing to do here.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class GUIContent
    {
        public GUIContent(string text) { this.text = text; }

        public string text { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();

        /// <summary>No fonts here: each character is 0.6 of the font size wide, a line 1.25 high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            return new Vector2(content.text.Length * fontSize * 0.6f, fontSize * 1.25f);
        }
    }

    public static class GUI
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawTexture(Rect position, Texture image)
        {
            Engine.TextureList.Add(new DrawnTexture { Rect = position, Texture = image, Color = color });
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.LabelList.Add(new DrawnLabel { Rect = position, Text = text, Color = style.normal.textColor });
        }
    }
}
