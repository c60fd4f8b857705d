/*
 * Wires the mod together as a BepInEx plugin: Awake binds the config entries, Update resolves the
 * game members, reads the toggle and reset keys and runs Tick, and OnGUI hands the current
 * readings to the HUD. Tick asks the detector for a vehicle at most every 0.1 s, switches vehicles
 * when the detected root changes, and drops the vehicle once none has been found for the leave
 * delay. While on a vehicle it feeds the root position to the tracker and keeps the top speed. The
 * top speed survives leaving a vehicle and is kept when the same vehicle is boarded again.
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace RaftSpeedometer
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class RaftSpeedometerPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "misadex.raftspeedometer";
        public const string PluginName = "Raft Speedometer";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Seconds between detector calls; Tick itself still runs and samples every frame.
        /// </summary>
        private const float ScanInterval = 0.1f;
        /// <summary>
        /// Example: a measured 0.1 m/s is shown as 0.0, a measured 0.2 m/s is shown as it is.
        /// </summary>
        private const float StoppedThreshold = 0.15f; // m/s; below this the readout snaps to zero

        private readonly VehicleDetector _detector = new VehicleDetector();
        private readonly SpeedTracker _tracker = new SpeedTracker();
        private readonly SpeedHud _hud = new SpeedHud();

        // General.
        private ConfigEntry<bool> _enabled;
        private ConfigEntry<KeyCode> _toggleKey;
        private ConfigEntry<KeyCode> _resetTopKey;

        // Display.
        private ConfigEntry<SpeedUnit> _primaryUnit;
        private ConfigEntry<SecondaryUnit> _secondaryUnit;
        private ConfigEntry<bool> _showTop;
        private ConfigEntry<ScreenAnchor> _anchor;
        private ConfigEntry<int> _offsetX;
        private ConfigEntry<int> _offsetY;
        private ConfigEntry<float> _scale;
        private ConfigEntry<float> _backgroundOpacity;

        // Measurement.
        private ConfigEntry<float> _averagingSeconds;
        private ConfigEntry<float> _leaveDelay;
        private ConfigEntry<float> _maxPlausibleSpeed;
        private ConfigEntry<string> _extraVehicleNames;

        // Current vehicle (the root transform being moved), its kind, and the last one driven.
        private Transform _vehicle;
        /// <summary>
        /// VehicleKind.None together with a null _vehicle means no vehicle; OnGUI draws nothing in
        /// that case.
        /// </summary>
        private VehicleKind _kind = VehicleKind.None;
        /// <summary>
        /// Kept after leaving, so that re-boarding the same root keeps the top speed instead of
        /// zeroing it.
        /// </summary>
        private Transform _lastVehicle;

        /// <summary>
        /// Near the lowest float, so before any detection the time since last contact is huge and
        /// counts as long gone.
        /// </summary>
        private float _lastOnVehicleTime = -3.4e38f;
        /// <summary>
        /// Time.time at which the next detector scan may run; starts at 0, so the first Tick scans.
        /// </summary>
        private float _nextScanTime;
        private bool _hasSpeed;
        private float _speed;
        private float _topSpeed;
        /// <summary>
        /// Toggled by the toggle key and not reset when the vehicle changes.
        /// </summary>
        private bool _hudVisible = true;
        /// <summary>
        /// Computed in Update after Tick and read by OnGUI, so the GUI pass uses the state from the
        /// latest Update.
        /// </summary>
        private bool _uiBlocked;

        private void Awake()
        {
            _enabled = Config.Bind("1 - General", "Enabled", true,
                "Turn the speedometer on or off.");
            _toggleKey = Config.Bind("1 - General", "Toggle Key", KeyCode.F7,
                "Shows or hides the speedometer while you are on a vehicle.");
            _resetTopKey = Config.Bind("1 - General", "Reset Top Speed Key", KeyCode.F6,
                "Clears the top speed reading, e.g. after adding a sail and before a new test run.");

            _primaryUnit = Config.Bind("2 - Display", "Primary Unit", SpeedUnit.Knots,
                "Unit for the big number and the top speed.");
            _secondaryUnit = Config.Bind("2 - Display", "Secondary Unit", SecondaryUnit.MetersPerSecond,
                "Unit shown underneath (None hides it). ValheimRAFT's config and most published Valheim ship speeds use m/s.");
            _showTop = Config.Bind("2 - Display", "Show Top Speed", true,
                "Show the highest speed reached since you boarded this vehicle.");
            _anchor = Config.Bind("2 - Display", "Screen Position", ScreenAnchor.TopCenter,
                "Which edge or corner of the screen the panel sits against.");
            _offsetX = Config.Bind("2 - Display", "Offset X", 0,
                new ConfigDescription("Sideways shift in pixels (measured at 1080p; scales with resolution).",
                    new AcceptableValueRange<int>(-2000, 2000)));
            _offsetY = Config.Bind("2 - Display", "Offset Y", 12,
                new ConfigDescription("Distance from the top or bottom edge in pixels (measured at 1080p; scales with resolution).",
                    new AcceptableValueRange<int>(-2000, 2000)));
            _scale = Config.Bind("2 - Display", "Scale", 1.0f,
                new ConfigDescription("Size of the panel.", new AcceptableValueRange<float>(0.5f, 3.0f)));
            _backgroundOpacity = Config.Bind("2 - Display", "Background Opacity", 0.55f,
                new ConfigDescription("0 = no background, 1 = solid.", new AcceptableValueRange<float>(0f, 1f)));

            _averagingSeconds = Config.Bind("3 - Measurement", "Averaging Seconds", 1.0f,
                new ConfigDescription(
                    "Speed is averaged over this many seconds. Longer = steadier number, slower to react.",
                    new AcceptableValueRange<float>(0.25f, 5f)));
            _leaveDelay = Config.Bind("3 - Measurement", "Leave Delay Seconds", 1.5f,
                new ConfigDescription(
                    "How long the panel stays up after you step off a vehicle (so jumping on deck doesn't hide it).",
                    new AcceptableValueRange<float>(0f, 10f)));
            _maxPlausibleSpeed = Config.Bind("3 - Measurement", "Max Plausible Speed", 60.0f,
                new ConfigDescription(
                    "In m/s. A sudden jump faster than this (a teleport, or ValheimRAFT re-centering a raft after you build on it) restarts the measurement instead of showing a spike. Raise it only if you have tuned vehicles to go faster.",
                    new AcceptableValueRange<float>(10f, 500f)));
            _extraVehicleNames = Config.Bind("3 - Measurement", "Extra Vehicle Names", "",
                "Comma-separated component or object names from other boat mods to treat as vehicles. ValheimRAFT vehicles and vanilla ships are detected without this.");

            Logger.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }

        private void Update()
        {
            // Turning the mod off drops the current vehicle and its samples; the top speed and
            // last vehicle are kept.
            if (!_enabled.Value)
            {
                ClearVehicle();
                return;
            }
            // While resolution is pending or has failed, nothing below runs and the current
            // vehicle state is left as it was.
            if (!GameApi.TryResolve(Logger)) { return; }

            if (GameApi.KeyDown(_toggleKey.Value)) { _hudVisible = !_hudVisible; }
            // Only the peak is cleared; it can climb again on the next qualifying reading.
            if (GameApi.KeyDown(_resetTopKey.Value)) { _topSpeed = 0.0f; }

            Tick();
            // The UI checks run only while on a vehicle, since the panel is hidden otherwise.
            _uiBlocked = _vehicle != null && GameApi.IsUiBlocking();
        }

        private void Tick()
        {
            Component player = GameApi.GetLocalPlayer();
            if (player == null)
            {
                ClearVehicle();
                // With no player, the next vehicle counts as new and its top speed starts from
                // zero.
                _lastVehicle = null;
                return;
            }

            float now = Time.time;
            if (now >= _nextScanTime)
            {
                _nextScanTime = now + ScanInterval;
                // Hints are passed on every scan, so edits to the config apply without a restart.
                _detector.SetExtraHints(_extraVehicleNames.Value);
                VehicleMatch match = _detector.Detect(player);
                if (match.Found)
                {
                    _lastOnVehicleTime = now;
                    // Boarding happens only on a change of root; the same root found again only
                    // refreshes the contact time.
                    if (match.Root != _vehicle) { BoardVehicle(match); }
                }
            }

            // No vehicle: drop any leftover state.
            if (_vehicle == null)
            {
                // A Unity object that was destroyed compares equal to null, so _kind can still be
                // set here; the clear resets it.
                if (_kind != VehicleKind.None) { ClearVehicle(); }
                return;
            }

            // Detection may miss the vehicle during jumps; the panel stays up until nothing has
            // been found for the leave delay. The time until the next scan is not a miss, so a
            // delay shorter than the scan interval counts as one interval.
            if (now - _lastOnVehicleTime > Mathf.Max(_leaveDelay.Value, ScanInterval))
            {
                ClearVehicle();
                return;
            }

            // Both values are copied from config every frame, so changes take effect while
            // sailing.
            _tracker.Window = _averagingSeconds.Value;
            _tracker.MaxPlausibleSpeed = _maxPlausibleSpeed.Value;
            // The tracker thins samples to its own interval, so calling it every frame is fine.
            _tracker.AddSample(now, _vehicle.position);

            float span;
            _hasSpeed = _tracker.TryGetSpeed(out _speed, out span);
            // Zeroing happens before the peak check, so readings under the threshold never raise
            // the top speed.
            if (_hasSpeed && _speed < StoppedThreshold) { _speed = 0.0f; }

            // Only count the peak once the window is three quarters full, so a short span of
            // junk velocity right after boarding does not ratchet the top up.
            if (_hasSpeed && span >= _tracker.Window * 0.75f && _speed > _topSpeed)
            {
                _topSpeed = _speed;
            }
        }

        private void BoardVehicle(VehicleMatch match)
        {
            // Same vehicle as last time (the timeout expired mid-voyage): keep its top speed.
            if (match.Root != _lastVehicle) { _topSpeed = 0.0f; }
            _vehicle = match.Root;
            _lastVehicle = match.Root;
            _kind = match.Kind;
            // Samples from the previous vehicle would mix two paths into one span, so they are
            // dropped.
            _tracker.Clear();
            _hasSpeed = false;
            // Every kind other than Raft is logged as a ship.
            Logger.LogInfo("Tracking " + (_kind == VehicleKind.Raft ? "ValheimRAFT vehicle" : "ship") +
                " '" + _vehicle.name + "'.");
        }

        private void ClearVehicle()
        {
            // Neither _lastVehicle nor _topSpeed is reset here; BoardVehicle uses them to decide
            // whether the top speed carries over.
            _vehicle = null;
            _kind = VehicleKind.None;
            _tracker.Clear();
            _hasSpeed = false;
            _uiBlocked = false;
        }

        private void OnGUI()
        {
            // The panel needs a vehicle, the toggle on and no game UI open; Draw runs only in this
            // GUI callback.
            if (!_hudVisible || _uiBlocked || _vehicle == null || _kind == VehicleKind.None) { return; }
            _hud.Draw(_hasSpeed, _speed, _topSpeed, _kind, new HudSettings
            {
                Primary = _primaryUnit.Value,
                Secondary = _secondaryUnit.Value,
                ShowTop = _showTop.Value,
                Anchor = _anchor.Value,
                OffsetX = _offsetX.Value,
                OffsetY = _offsetY.Value,
                Scale = _scale.Value,
                BackgroundOpacity = _backgroundOpacity.Value
            });
        }

        private void OnDestroy()
        {
            // Releases the HUD's texture when the plugin object is destroyed.
            _hud.Dispose();
        }
    }
}
