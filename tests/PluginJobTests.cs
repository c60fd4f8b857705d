/*
 * Drives the plug-in through Host, one behaviour per test, and checks only what it drew in the
 * last frame: the label texts with shadow copies merged, and the panel texture's rectangle and
 * colour. Each new Host clears the static scene and the game's menu flags, then writes the given
 * settings text before the plug-in is added, so that text is what the plug-in binds. Frames run at
 * 60 a second.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace RaftSpeedometer.Tests
{
    /// <summary>One test a job of shared/JOBS.md, through the plug-in as the host joins it.</summary>
    public class PluginJobTests
    {
        [Fact]
        public void LoadBindsAndWritesEverySettingAndLogs()
        {
            // The log source writes to the console, and the finally restores the real writer even
            // if construction throws.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { new Host("[2 - Display]\nScale = 9\nPrimary Unit = Furlongs\n"); }
            finally { Console.SetOut(console); }

            Assert.Contains("Raft Speedometer 1.0.0 loaded.", log.ToString());
            string[] lines = File.ReadAllLines(Host.ConfigPath);
            // Descriptions start with '#', so this counts the bound settings.
            Assert.Equal(15, lines.Count(l => l.Contains(" = ") && !l.StartsWith("#")));
            Assert.Equal(new[] { "[1 - General]", "[2 - Display]", "[3 - Measurement]" }, lines.Where(l => l.StartsWith("[")));
            // Out of range is clamped, unreadable keeps the default.
            Assert.Contains("Scale = 3", lines);
            Assert.Contains("Primary Unit = Knots", lines);
            // Toggle Key is not in the given text, yet it is written with its default, since every
            // bind saves the file.
            Assert.Contains("Toggle Key = F7", lines);
        }

        [Fact]
        public void ShipSpeedIsShown()
        {
            var host = new Host();
            host.Board<Ship>("Karve");
            host.Run(0.1f);
            // After six frames there is no speed yet, only a dash and a top speed of zero.
            Assert.Equal(new[] { "SHIP SPEED", "--", "top 0.0 kn" }, Host.Texts);

            host.Run(2f);
            // 5 m/s × 3600 / 1852 ≈ 9.72 knots, shown to one decimal.
            Assert.Equal(new[] { "SHIP SPEED", "9.7 kn", "5.0 m/s     top 9.7 kn" }, Host.Texts);

            host.Speed = 0.1f;
            host.Run(2f);
            // 0.1 m/s is about 0.19 knots, yet the test expects 0.0, not 0.2.
            Assert.Equal("0.0 kn", Host.Texts[1]);
        }

        [Fact]
        public void RaftFoundThroughGroundContactOrTheRay()
        {
            var host = new Host();
            host.Player.m_lastGroundCollider = host.Raft();
            host.Speed = 0f;
            host.Run(0.5f);
            Assert.Equal("RAFT SPEED", Host.Texts[0]);

            host = new Host();
            host.Raft();
            host.Speed = 0f;
            // The deck spans y -0.2 to 0, so its top lies 0.1 below the player. The player is not
            // parented to the raft and has no ground collider.
            host.Player.transform.position = new Vector3(0f, 0.1f, 0f);
            host.Run(0.5f);
            Assert.Equal("RAFT SPEED", Host.Texts[0]);
        }

        [Fact]
        public void ExtraVehicleNamesMatchOtherModsBoats()
        {
            // A list of only commas and blanks gives no names, so this boat is not recognised.
            var host = new Host("[3 - Measurement]\nExtra Vehicle Names = ,  ,\n");
            host.Board<MonoBehaviour>("FishingBoat_01");
            host.Run(0.5f);
            Assert.Empty(Host.Texts);

            // 'BOAT' matches FishingBoat_01 even though the case differs.
            host = new Host("[3 - Measurement]\nExtra Vehicle Names = raft, BOAT\n");
            host.Board<MonoBehaviour>("FishingBoat_01");
            host.Run(0.5f);
            Assert.Equal("SHIP SPEED", Host.Texts[0]);

            host = new Host("[3 - Measurement]\nExtra Vehicle Names = longship\n");
            // The object is named Hull, so 'longship' can only match the component's type name.
            host.Board<LongshipHull>("Hull");
            host.Run(0.5f);
            Assert.Equal("SHIP SPEED", Host.Texts[0]);
        }

        public class LongshipHull : MonoBehaviour { }

        [Fact]
        public void DisplaySettingsChooseUnitsAndLines()
        {
            var host = new Host("[2 - Display]\nPrimary Unit = KilometersPerHour\nSecondary Unit = None\nShow Top Speed = False\n");
            host.Board<Ship>("Karve");
            host.Run(2f);
            // 5 m/s × 3.6 = 18.0 km/h, with no secondary unit and no top-speed line.
            Assert.Equal(new[] { "SHIP SPEED", "18.0 km/h" }, Host.Texts);
        }

        [Fact]
        public void DisplaySettingsPlaceScaleAndShadeThePanel()
        {
            var host = new Host();
            host.Board<Ship>("Karve");
            host.Run(2f);
            Rect plain = Engine.Textures[0].Rect;
            // With the defaults, the panel sits 12 pixels from the top and its background alpha is
            // 0.55.
            Assert.Equal(12f, plain.y);
            Assert.Equal(0.55f, Engine.Textures[0].Color.a);

            host = new Host("[2 - Display]\nScreen Position = BottomRight\nOffset X = 100\nOffset Y = 50\nScale = 2\nBackground Opacity = 0.2\n");
            Screen.width = 3840;
            Screen.height = 2160;
            host.Board<Ship>("Karve");
            host.Run(2f);
            Rect panel = Engine.Textures[0].Rect;
            // Twice the scale at twice the screen height: four times the size, offsets doubled.
            Assert.Equal(plain.height * 4f, panel.height, 3);
            // A precision of 0 rounds both sides to whole pixels before comparing.
            Assert.Equal(3840f - 200f, panel.x + panel.width, 0);
            Assert.Equal(2160f - 100f, panel.y + panel.height, 0);
            Assert.Equal(0.2f, Engine.Textures[0].Color.a);
        }

        private static float MetersPerSecond()
        {
            // Takes the first word of the third line, e.g. 5.0 from '5.0 m/s     top 9.7 kn'.
            return float.Parse(Host.Texts[2].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void AveragingSecondsSetsTheWindow()
        {
            var host = new Host("[3 - Measurement]\nAveraging Seconds = 3\n");
            host.Board<Ship>("Karve");
            host.Run(4f);
            host.Speed = 0f;
            // (5 + 5 + 0) / 3 ≈ 3.33 m/s; the range allows for window edges that fall between
            // frames.
            host.Run(1f);
            // Two of the last three seconds at 5 m/s.
            Assert.InRange(MetersPerSecond(), 3.1f, 3.5f);
        }

        [Fact]
        public void LeaveDelayKeepsThePanelAfterSteppingOff()
        {
            var host = new Host("[3 - Measurement]\nLeave Delay Seconds = 3\n");
            host.Board<Ship>("Karve");
            host.Run(1f);
            host.Player.transform.parent = null;
            // With a 3-second delay, the panel remains 2.5 seconds after unparenting and is gone
            // by 3.5 seconds.
            host.Run(2.5f);
            Assert.Equal("SHIP SPEED", Host.Texts[0]);
            host.Run(1f);
            Assert.Empty(Host.Texts);

            // A delay below the scan interval still lets the speed be measured aboard.
            host = new Host("[3 - Measurement]\nLeave Delay Seconds = 0\n");
            host.Board<Ship>("Karve");
            host.Run(1.5f);
            Assert.Equal("9.7 kn", Host.Texts[1]);
        }

        [Fact]
        public void MaxPlausibleSpeedRestartsTheMeasurement()
        {
            // Every step at 20 m/s is a jump beyond 10 m/s.
            var host = new Host("[3 - Measurement]\nMax Plausible Speed = 10\n");
            host.Board<Ship>("Karve");
            // Each frame moves the ship 20 / 60 ≈ 0.33 m in 1/60 s.
            host.Speed = 20f;
            host.Run(2f);
            Assert.Equal(new[] { "SHIP SPEED", "--", "top 0.0 kn" }, Host.Texts);
        }

        [Fact]
        public void ToggleKeyHidesAndShows()
        {
            var host = new Host();
            host.Board<Ship>("Karve");
            // Run presses the default toggle key F7 in its first frame only, so each call toggles
            // once.
            host.Run(0.5f, KeyCode.F7);
            Assert.Empty(Host.Texts);
            host.Run(0.5f, KeyCode.F7);
            Assert.Equal("SHIP SPEED", Host.Texts[0]);
        }

        [Fact]
        public void ResetKeyClearsTheTopSpeed()
        {
            var host = new Host();
            host.Board<Ship>("Karve");
            host.Run(2f);
            host.Speed = 2f;
            host.Run(2f);
            // The top of 9.7 knots from the first two seconds outlasts the slower current speed.
            Assert.Equal("2.0 m/s     top 9.7 kn", Host.Texts[2]);
            host.Run(0.1f, KeyCode.F6);
            // After F6, the top is set again from the current 2 m/s, 3.9 knots, within six frames,
            // so resetting does not restart the measurement.
            Assert.Equal("2.0 m/s     top 3.9 kn", Host.Texts[2]);
        }

        [Fact]
        public void GameMenusHideThePanel()
        {
            var host = new Host();
            host.Board<Ship>("Karve");
            Action<bool>[] menus =
            {
                on => Minimap.Shown = on, on => InventoryGui.Shown = on, on => Menu.Shown = on,
                on => StoreGui.Shown = on, on => TextInput.Shown = on, on => Hud.UserHidden = on,
            };
            // Each of the six screens hides the panel on its own, and the panel returns 0.1 s
            // after that screen closes.
            foreach (Action<bool> menu in menus)
            {
                menu(true);
                host.Run(0.1f);
                Assert.Empty(Host.Texts);
                menu(false);
                host.Run(0.1f);
                Assert.Equal("SHIP SPEED", Host.Texts[0]);
            }
        }

        [Fact]
        public void DisabledShowsNothing()
        {
            var host = new Host("[1 - General]\nEnabled = false\n");
            host.Board<Ship>("Karve");
            host.Run(2f);
            Assert.Empty(Host.Texts);
        }

        [Fact]
        public void TopSpeedBelongsToTheVehicle()
        {
            var host = new Host();
            GameObject karve = host.Board<Ship>("Karve");
            host.Run(2f);
            host.Player.transform.parent = null;
            host.Run(2f);
            // Two seconds off the ship exceed the default leave delay.
            Assert.Empty(Host.Texts);

            // Back on the same ship after the leave delay: its top speed stays.
            host.Player.transform.parent = karve.transform;
            host.Run(0.1f);
            Assert.Equal("top 9.7 kn", Host.Texts[2]);

            // Another ship starts from zero, and a half-full window does not count.
            host.Board<Ship>("Longship");
            host.Speed = 2f;
            // After 0.5 s the new ship shows 3.9 knots but a top of 0.0. One second later its
            // window is full and the top takes 3.9.
            host.Run(0.5f);
            Assert.Equal(new[] { "SHIP SPEED", "3.9 kn", "2.0 m/s     top 0.0 kn" }, Host.Texts);
            host.Run(1f);
            Assert.Equal("2.0 m/s     top 3.9 kn", Host.Texts[2]);
        }

        [Fact]
        public void DestroyingThePluginFreesTheTexture()
        {
            var host = new Host();
            host.Board<Ship>("Karve");
            host.Run(0.5f);
            Texture pixel = Engine.Textures[0].Texture;
            // Destroying the GameObject destroys the plug-in. Afterwards, the texture it drew
            // compares equal to null, as a destroyed object does.
            UnityEngine.Object.Destroy(host.Plugin.gameObject);
            Assert.True(pixel == null);
        }
    }
}
