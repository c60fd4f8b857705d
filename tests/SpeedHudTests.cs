/*
 * Checks that SpeedHud.Format converts a speed in metres per second to each unit, with one decimal
 * and a suffix, whatever the current culture.
 */
using System.Globalization;
using RaftSpeedometer;
using Xunit;

namespace RaftSpeedometer.Tests
{
    public class SpeedHudTests
    {
        [Theory]
        [InlineData(SpeedUnit.Knots, "9.7 kn")]
        [InlineData(SpeedUnit.MetersPerSecond, "5.0 m/s")]
        [InlineData(SpeedUnit.KilometersPerHour, "18.0 km/h")]
        [InlineData(SpeedUnit.MilesPerHour, "11.2 mph")]
        public void FormatsEachUnit(SpeedUnit unit, string expected)
        {
            // From 5 m/s: 5 × 3.6 = 18.0 km/h, 5 × 1.944 ≈ 9.7 kn and 5 × 2.237 ≈ 11.2 mph.
            Assert.Equal(expected, SpeedHud.Format(5f, unit));
        }

        [Fact]
        public void FormatUsesADotWhateverTheCulture()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            try
            {
                // German formatting would write 2,5, so a dot shows the culture is ignored.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("2.5 m/s", SpeedHud.Format(2.5f, SpeedUnit.MetersPerSecond));
            }
            finally
            {
                // Restored in finally so a failed assert cannot leak the culture into later tests.
                CultureInfo.CurrentCulture = before;
            }
        }
    }
}
