/*
 * Draws the speed panel with Unity IMGUI from values the plugin passes each GUI pass. Draw builds
 * the title, main value and detail line, measures them, sizes and places the panel by anchor and
 * offset, fills a tinted backdrop and accent strip, then draws each line centred with a shadow
 * label behind it. The white pixel texture and the styles are created on first use. Dispose
 * destroys the texture, and a later Draw creates it again.
 */
using System.Globalization;
using UnityEngine;

namespace RaftSpeedometer
{
    /// <summary>
    /// Panel drawn through Unity's IMGUI on top of everything, in a warm gold,
    /// with a drop shadow so it reads over both the dark sea and pale sky. Coordinates scale with
    /// the actual screen height (sizes are given for 1080p).
    /// </summary>
    internal sealed class SpeedHud
    {
        private static readonly Color TitleColor = new Color(0.86f, 0.70f, 0.42f, 1f);
        private static readonly Color ValueColor = new Color(1.0f, 0.95f, 0.86f, 1f);
        private static readonly Color DetailColor = new Color(0.80f, 0.76f, 0.68f, 1f);
        private static readonly Color AccentColor = new Color(0.86f, 0.62f, 0.27f, 0.9f);
        private static readonly Color ShadowColor = new Color(0f, 0f, 0f, 0.85f);
        private static readonly Color White = new Color(1f, 1f, 1f, 1f);

        /// <summary>
        /// One white pixel stretched into every rectangle; GUI.color supplies the colour.
        /// </summary>
        private Texture2D _pixel;
        private GUIStyle _title;
        private GUIStyle _value;
        private GUIStyle _detail;
        private GUIStyle _shadow;

        public void Draw(bool hasSpeed, float metersPerSecond, float topMetersPerSecond, VehicleKind kind, HudSettings s)
        {
            EnsureResources();

            // Example: at 1440 pixels high, pixelScale is 1.333, so with Scale 1.0 the value font
            // is round(30 × 1.333) = 40.
            float pixelScale = Screen.height / 1080.0f;
            // The floor keeps very small screens or scales from shrinking the panel below 35
            // percent of its 1080p size.
            float scale = Mathf.Max(0.35f, s.Scale * pixelScale);
            _title.fontSize = Mathf.Max(8, Mathf.RoundToInt(13 * scale));
            _value.fontSize = Mathf.Max(10, Mathf.RoundToInt(30 * scale));
            _detail.fontSize = Mathf.Max(8, Mathf.RoundToInt(14 * scale));

            string title = kind == VehicleKind.Raft ? "RAFT SPEED" : "SHIP SPEED";
            // Without a speed yet, the main value shows two dashes and the secondary unit is left
            // out.
            string primary = hasSpeed ? Format(metersPerSecond, s.Primary) : "--";

            string detail = null;
            if (s.Secondary != SecondaryUnit.None && hasSpeed)
            {
                // Subtracting one maps a secondary value to the speed unit one step lower, so this
                // relies on the secondary units following SpeedUnit in order after None.
                detail = Format(metersPerSecond, (SpeedUnit)((int)s.Secondary - 1));
            }
            if (s.ShowTop)
            {
                // The top speed is shown even before a speed exists, as 0.0 right after a reset.
                string top = "top " + Format(topMetersPerSecond, s.Primary);
                detail = detail == null ? top : detail + "     " + top;
            }

            Vector2 titleSize = _title.CalcSize(new GUIContent(title));
            Vector2 valueSize = _value.CalcSize(new GUIContent(primary));
            Vector2 detailSize = detail == null ? Vector2.zero : _detail.CalcSize(new GUIContent(detail));

            float pad = 14.0f * scale;
            float gap = 8.0f * scale;
            float accent = Mathf.Max(1.0f, 2.0f * scale);
            float lineGap = 1.0f * scale;

            // Example: at scale 1 with short text, the width is the 150-pixel minimum plus 14
            // padding on each side, 178.
            float width = Mathf.Max(Mathf.Max(titleSize.x, valueSize.x), Mathf.Max(detailSize.x, 150 * scale)) + pad * 2f;
            // A missing detail line also removes its line gap from the height.
            float height = accent + gap + titleSize.y + lineGap + valueSize.y + (detail != null ? lineGap + detailSize.y : 0) + gap;

            float offsetX = s.OffsetX * pixelScale;
            float offsetY = s.OffsetY * pixelScale;
            float x, y;
            switch (s.Anchor)
            {
                case ScreenAnchor.TopLeft:     x = offsetX; y = offsetY; break;
                // Right and bottom anchors subtract the offset, so a positive offset always moves
                // the panel away from that edge.
                case ScreenAnchor.TopRight:    x = Screen.width - width - offsetX; y = offsetY; break;
                case ScreenAnchor.BottomLeft:  x = offsetX; y = Screen.height - height - offsetY; break;
                case ScreenAnchor.BottomCenter: x = (Screen.width - width) / 2f + offsetX; y = Screen.height - height - offsetY; break;
                case ScreenAnchor.BottomRight: x = Screen.width - width - offsetX; y = Screen.height - height - offsetY; break;
                // TopCenter and any other value land here.
                default:                       x = (Screen.width - width) / 2f + offsetX; y = offsetY; break;
            }
            // Whole pixels keep text and rectangles from being drawn across pixel edges.
            x = Mathf.Round(x);
            y = Mathf.Round(y);

            // The previous GUI tint is restored at the end, so other IMGUI code is not recoloured.
            Color guiColor = GUI.color;

            // The texture pixel is white, so the tint gives each rectangle its colour: a black
            // backdrop with the set opacity, then the accent strip.
            GUI.color = new Color(0f, 0f, 0f, Clamp01(s.BackgroundOpacity));
            GUI.DrawTexture(new Rect(x, y, width, height), _pixel);
            GUI.color = AccentColor;
            GUI.DrawTexture(new Rect(x, y, width, accent), _pixel);

            // Text is drawn untinted; each label sets its own colour.
            GUI.color = White;
            // Example: at scale 1 the shadow sits round(1.5) = 2 pixels right and down; it is
            // never under 1 pixel.
            float shadow = Mathf.Max(1.0f, Mathf.Round(1.5f * scale));
            float cy = y + accent + gap;
            DrawCentered(title, _title, TitleColor, x, cy, width, titleSize.y, shadow);
            cy += titleSize.y + lineGap;
            DrawCentered(primary, _value, ValueColor, x, cy, width, valueSize.y, shadow);
            cy += valueSize.y + lineGap;
            if (detail != null)
            {
                DrawCentered(detail, _detail, DetailColor, x, cy, width, detailSize.y, shadow);
            }

            GUI.color = guiColor;
        }

        public void Dispose()
        {
            if (_pixel != null) { Object.Destroy(_pixel); }
            _pixel = null;
        }

        private void DrawCentered(string text, GUIStyle style, Color color, float x, float y, float width, float height, float shadow)
        {
            // The shared shadow style copies size and weight from the label it shadows, so one
            // style serves all three lines.
            _shadow.fontSize = style.fontSize;
            _shadow.fontStyle = style.fontStyle;
            _shadow.normal.textColor = ShadowColor;
            GUI.Label(new Rect(x + shadow, y + shadow, width, height), text, _shadow);

            // The colour is written into the style each time, so one style object can be drawn in
            // any colour.
            style.normal.textColor = color;
            GUI.Label(new Rect(x, y, width, height), text, style);
        }

        private void EnsureResources()
        {
            if (_pixel == null)
            {
                _pixel = new Texture2D(1, 1);
                _pixel.SetPixel(0, 0, White);
                // Apply uploads the pixel to the GPU; without it, drawing would use the texture's
                // initial contents.
                _pixel.Apply(false, false);
                // HideAndDontSave keeps the texture out of the hierarchy, scene saving and
                // unused-asset unloading, so it lives until Dispose.
                _pixel.hideFlags = HideFlags.HideAndDontSave;
            }
            // The styles are checked separately from the texture, so after Dispose only the
            // texture is rebuilt.
            if (_title != null) { return; }
            _title = MakeStyle(FontStyle.Bold);
            _value = MakeStyle(FontStyle.Bold);
            _detail = MakeStyle(FontStyle.Normal);
            _shadow = MakeStyle(FontStyle.Normal);
        }

        private static GUIStyle MakeStyle(FontStyle fontStyle)
        {
            var style = new GUIStyle();
            style.fontStyle = fontStyle;
            // MiddleCenter centres each label inside the full panel-width rectangle passed by
            // DrawCentered.
            style.alignment = TextAnchor.MiddleCenter;
            style.richText = false;
            return style;
        }

        /// <summary>
        /// Example: 5 m/s gives 9.7 kn, 18.0 km/h or 11.2 mph; the invariant culture keeps a dot as
        /// the decimal sign. Knots and any other unit value fall to the default.
        /// </summary>
        internal static string Format(float metersPerSecond, SpeedUnit unit)
        {
            switch (unit)
            {
                case SpeedUnit.MetersPerSecond:    return metersPerSecond.ToString("0.0", CultureInfo.InvariantCulture) + " m/s";
                case SpeedUnit.KilometersPerHour:  return (metersPerSecond * 3.6f).ToString("0.0", CultureInfo.InvariantCulture) + " km/h";
                case SpeedUnit.MilesPerHour:       return (metersPerSecond * 2.2369363f).ToString("0.0", CultureInfo.InvariantCulture) + " mph";
                default:                           return (metersPerSecond * 1.9438446f).ToString("0.0", CultureInfo.InvariantCulture) + " kn";
            }
        }

        /// <summary>
        /// Example: an opacity of 1.4 draws a solid backdrop, -0.2 draws none.
        /// </summary>
        private static float Clamp01(float value)
        {
            if (value < 0f) { return 0f; }
            if (value > 1f) { return 1f; }
            return value;
        }
    }
}
