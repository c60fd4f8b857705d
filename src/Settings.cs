/*
 * Speed units, an optional secondary unit and a screen corner for the HUD, plus a struct bundling
 * them with placement and style values. SecondaryUnit numbers run one higher than the matching
 * SpeedUnit, so a direct cast between them picks another unit.
 */
using BepInEx.Configuration;

namespace RaftSpeedometer
{
    public enum SpeedUnit
    {
        Knots = 0,
        MetersPerSecond = 1,
        KilometersPerHour = 2,
        MilesPerHour = 3,
    }

    public enum SecondaryUnit
    {
        None = 0,
        Knots = 1,
        MetersPerSecond = 2,
        KilometersPerHour = 3,
        MilesPerHour = 4,
    }

    public enum ScreenAnchor
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        BottomLeft = 3,
        BottomCenter = 4,
        BottomRight = 5,
    }

    internal struct HudSettings
    {
        public SpeedUnit Primary;
        public SecondaryUnit Secondary;
        public bool ShowTop;
        public ScreenAnchor Anchor;
        public float OffsetX;
        public float OffsetY;
        public float Scale;
        public float BackgroundOpacity;
    }
}
