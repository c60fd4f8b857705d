/*
 * Finds the local player, two ground-contact fields, some static UI-open checks and the game's
 * key-down method by reflection over the loaded game assembly, and wraps them in small accessors.
 * TryResolve must succeed before the accessors give results. It retries every two seconds until
 * the assembly is loaded, then settles in Ready, or in Failed when the local-player field is
 * missing. Each accessor catches exceptions from its reflected call and drops that member, so a
 * changed member only turns its own feature off.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace RaftSpeedometer
{
    /// <summary>
    /// Access to the few game members the mod needs, located by name at runtime instead of
    /// referencing the game assemblies, so the mod keeps building across game updates:
    /// a renamed member only disables the matching feature.
    /// </summary>
    internal static class GameApi
    {
        /// <summary>
        /// Non-public members are included, so the game's private statics resolve too.
        /// </summary>
        private const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags AnyInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Pending retries on a timer, Ready and Failed are final; the first two checks in
        /// TryResolve return at once for those states.
        /// </summary>
        private static State _state = State.Pending;
        /// <summary>
        /// Time.time before which TryResolve does not look again; it starts at 0, so the first call
        /// always searches.
        /// </summary>
        private static float _nextAttempt;

        private enum State { Pending, Ready, Failed }

        private static FieldInfo _localPlayer;
        private static FieldInfo _lastGroundCollider;
        private static FieldInfo _lastGroundTouch;

        // Static parameterless UI checks of the game, called via Invoke.
        private static readonly System.Collections.Generic.List<MethodInfo> UiBlockers =
            new System.Collections.Generic.List<MethodInfo>();

        private static MethodInfo _zinputGetKeyDown;
        private static object[] _zinputArgs;

        public static bool TryResolve(ManualLogSource log)
        {
            if (_state == State.Ready) { return true; }
            if (_state == State.Failed) { return false; }
            if (Time.time < _nextAttempt) { return false; }
            // The next attempt is scheduled before the search, so an early return below still
            // waits two seconds before retrying.
            _nextAttempt = Time.time + 2.0f;

            Assembly game = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name == "assembly_valheim")
                {
                    game = assembly;
                    break;
                }
            }
            // The assembly may not be loaded yet; the state stays Pending and a later call tries
            // again.
            if (game == null) { return false; }

            // GetType with false returns null instead of throwing, and the null-conditional keeps
            // a missing type from throwing here.
            Type player = game.GetType("Player", false);
            _localPlayer = player?.GetField("m_localPlayer", AnyStatic);
            if (_localPlayer == null)
            {
                log.LogError("Could not find Player.m_localPlayer in this Valheim version; the speedometer is disabled.");
                _state = State.Failed;
                return false;
            }
            // These two fields are optional; when they are missing, only GetGroundCollider is
            // affected.
            _lastGroundCollider = FindInstanceField(player, "m_lastGroundCollider");
            _lastGroundTouch = FindInstanceField(player, "m_lastGroundTouch");
            if (_lastGroundCollider == null ||
                _lastGroundTouch == null ||
                _lastGroundTouch.FieldType != typeof(float))
            {
                // Clearing the collider field alone is enough, because GetGroundCollider checks
                // only this field before reading both.
                _lastGroundCollider = null;
                log.LogInfo("Ground-contact fields not found; vehicle detection will use a downward raycast only.");
            }

            // Each UI check is added only if found, so any subset may be active.
            AddUiBlocker(game, "Minimap", "IsOpen");
            AddUiBlocker(game, "InventoryGui", "IsVisible");
            AddUiBlocker(game, "Menu", "IsVisible");
            AddUiBlocker(game, "StoreGui", "IsVisible");
            AddUiBlocker(game, "TextInput", "IsVisible");
            AddUiBlocker(game, "Hud", "IsUserHidden");

            // Prefer the game's own ZInput.GetKeyDown overload whose first parameter is a KeyCode.
            ResolveZInput(game);

            // Ready is set even when the ground fields, UI checks or key method were not found.
            _state = State.Ready;
            return true;
        }

        public static Component GetLocalPlayer()
        {
            // Null when the static field holds nothing or holds something that is not a Component.
            return _localPlayer?.GetValue(null) as Component;
        }

        public static Collider GetGroundCollider(Component player)
        {
            if (_lastGroundCollider == null || player == null) { return null; }
            try
            {
                // When the stored float is above 0.3, no collider is returned; at 0.3 or below the
                // collider field is read.
                if ((float)_lastGroundTouch.GetValue(player) > 0.3f) { return null; }
                return _lastGroundCollider.GetValue(player) as Collider;
            }
            catch (Exception)
            {
                // Any failure turns the ground-contact path off for the rest of the session.
                _lastGroundCollider = null;
                return null;
            }
        }

        public static bool IsUiBlocking()
        {
            for (int i = 0; i < UiBlockers.Count; i++)
            {
                try
                {
                    // The unboxing cast throws if the method returns null, which the catch below
                    // treats like any other failure.
                    if ((bool)UiBlockers[i].Invoke(null, null)) { return true; }
                }
                catch (Exception)
                {
                    // Decrementing i keeps the next entry from being skipped: removing index 1 of
                    // three moves the old index 2 into slot 1, which is checked next.
                    UiBlockers.RemoveAt(i--);
                }
            }
            return false;
        }

        /// <summary>True in the frame the given key goes down. Goes through
        /// <c>ZInput.GetKeyDown</c> when it was found, otherwise through the legacy Input class.</summary>
        public static bool KeyDown(KeyCode key)
        {
            // KeyCode.None is used as "no key bound" and never reports a press.
            if (key == KeyCode.None) { return false; }
            if (_zinputGetKeyDown != null)
            {
                try
                {
                    // One argument array is reused; only the key slot changes, the other slots
                    // keep the values chosen in ResolveZInput.
                    _zinputArgs[0] = key;
                    return (bool)_zinputGetKeyDown.Invoke(null, _zinputArgs);
                }
                catch (Exception)
                {
                    // After one failure the game method is dropped and this call and later ones
                    // use Unity's Input class.
                    _zinputGetKeyDown = null;
                }
            }
            if (!_legacyInputFailed)
            {
                try { return Input.GetKeyDown(key); }
                catch (Exception) { _legacyInputFailed = true; }
            }
            return false;
        }

        /// <summary>
        /// Set after Input.GetKeyDown throws once; from then on KeyDown returns false for every
        /// key.
        /// </summary>
        private static bool _legacyInputFailed;

        private static FieldInfo FindInstanceField(Type type, string name)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                // DeclaredOnly together with the base-type walk finds the field even when a parent
                // class declares it.
                FieldInfo field = current.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (field != null) { return field; }
            }
            return null;
        }

        private static void AddUiBlocker(Assembly game, string typeName, string methodName)
        {
            Type type = game.GetType(typeName, false);
            // Only a static overload with no parameters matches; Type.EmptyTypes excludes any
            // overload that takes arguments.
            MethodInfo method = type?.GetMethod(methodName, AnyStatic, null, Type.EmptyTypes, null);
            if (method != null && method.ReturnType == typeof(bool)) { UiBlockers.Add(method); }
        }

        // Picks the GetKeyDown overload with the fewest parameters that takes a KeyCode first and
        // can be called with the remaining ones filled in; logging flags are passed as false.
        private static void ResolveZInput(Assembly game)
        {
            Type zinput = game.GetType("ZInput", false);
            if (zinput == null) { return; }
            MethodInfo best = null;
            // Example: overloads (KeyCode) and (KeyCode, bool) both qualify and the one-parameter
            // one wins; (KeyCode, string) with a required string is skipped.
            foreach (MethodInfo method in zinput.GetMethods(AnyStatic))
            {
                if (method.Name != "GetKeyDown" || method.ReturnType != typeof(bool)) { continue; }
                ParameterInfo[] p = method.GetParameters();
                if (p.Length == 0 || p[0].ParameterType != typeof(KeyCode)) { continue; }
                bool canCall = true;
                for (int i = 1; i < p.Length; i++)
                {
                    if (!p[i].IsOptional && p[i].ParameterType != typeof(bool)) { canCall = false; break; }
                }
                if (!canCall) { continue; }
                if (best == null || p.Length < best.GetParameters().Length) { best = method; }
            }
            if (best == null) { return; }

            ParameterInfo[] parameters = best.GetParameters();
            var args = new object[parameters.Length];
            // Slot 0 is left empty here and filled with the key on each KeyDown call.
            for (int i = 1; i < parameters.Length; i++)
            {
                ParameterInfo p = parameters[i];
                if (p.ParameterType == typeof(bool))
                {
                    // Example: a bool named logWarning becomes false even if its default is true;
                    // a bool named other takes its default value, or false without one.
                    args[i] = p.Name != null && p.Name.IndexOf("log", StringComparison.OrdinalIgnoreCase) >= 0
                        ? false
                        : (p.HasDefaultValue ? p.DefaultValue : false);
                }
                else
                {
                    args[i] = p.HasDefaultValue ? p.DefaultValue : null;
                }
            }

            // The method and its argument array are stored together, so KeyDown never uses one
            // without the other.
            _zinputGetKeyDown = best;
            _zinputArgs = args;
        }
    }
}
