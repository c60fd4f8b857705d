/*
 * Finds the vehicle the player stands on by trying three candidates in turn: the player's parent
 * transform, the ground collider from GameApi, then a short downward raycast. The first candidate
 * that classifies as a vehicle is returned. Classification walks up from a candidate and checks
 * each level's component type names. Raft type names are fixed, any type with a base class named
 * Ship counts as a ship, and user hint substrings are matched against component names and
 * GameObject names. Hints come from SetExtraHints, which keeps the text it parsed and skips
 * reparsing when called again with the same string.
 */
using System;
using UnityEngine;

namespace RaftSpeedometer
{
    internal enum VehicleKind
    {
        None = 0,
        Raft = 1,
        Ship = 2,
    }

    internal sealed class VehicleDetector
    {
        /// <summary>
        /// Compared by exact short type name, without namespace.
        /// </summary>
        private static readonly string[] RaftTypeNames =
        {
            "VehiclePiecesController",
            "MoveableBaseRootComponent",
            "MoveableBaseShipComponent",
        };

        /// <summary>
        /// Reused by every raycast, so at most 16 hits are seen per cast.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[16];

        private string[] _extraHints = new string[0];
        private string _extraHintsSource;

        public void SetExtraHints(string csv)
        {
            // The first call with null matches the initial null source and returns early, leaving
            // the empty hint list.
            if (csv == _extraHintsSource) return;
            _extraHintsSource = csv;
            // Example: " boat; ,Hull " splits into " boat", " ", "Hull ", which trimming turns
            // into "boat", "", "Hull".
            _extraHints = (csv ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < _extraHints.Length; i++) _extraHints[i] = _extraHints[i].Trim();
            // Drops entries that held only whitespace, so an empty hint can't match every name.
            _extraHints = Array.FindAll(_extraHints, (string h) => { return h.Length > 0; });
        }

        public VehicleMatch Detect(Component player)
        {
            // The player must be non-null, since its transform is read first.
            Transform playerTransform = player.transform;

            Transform parent = playerTransform.parent;
            if (parent != null)
            {
                VehicleMatch fromParent = Classify(parent);
                if (fromParent.Found) return fromParent;
            }

            Collider ground = GameApi.GetGroundCollider(player);
            // Skips colliders inside the player's own hierarchy, which would otherwise be
            // classified as the vehicle.
            if (ground != null && !IsUnder(ground.transform, playerTransform))
            {
                VehicleMatch fromGround = Classify(ground.transform);
                if (fromGround.Found) return fromGround;
            }

            Transform hit = RaycastBelow(playerTransform);
            if (hit != null)
            {
                VehicleMatch fromRay = Classify(hit);
                if (fromRay.Found) return fromRay;
            }

            return default(VehicleMatch);
        }

        // Walks the ancestor chain; the highest matching marker wins, which steers the walk
        // toward the vehicle root rather than an inner child.
        private VehicleMatch Classify(Transform start)
        {
            VehicleMatch match = default(VehicleMatch);
            int guard = 0;
            for (Transform t = start; t != null && guard < 48; t = t.parent, guard++)
            {
                VehicleKind kind = MarkerKind(t);
                if (kind == VehicleKind.None) continue;
                match.Root = t;
                match.Kind = kind;
            }
            return match;
        }

        private VehicleKind MarkerKind(Transform t)
        {
            VehicleKind kind = VehicleKind.None;
            // A raft name returns at once, and a ship match is never cleared, so on one transform
            // Raft beats Ship in any component order.
            Component[] components = t.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component c = components[i];
                // Components whose script is missing come back null here.
                if (c == null) continue;
                Type type = c.GetType();
                string name = type.Name;
                for (int j = 0; j < RaftTypeNames.Length; j++)
                {
                    if (name == RaftTypeNames[j]) return VehicleKind.Raft;
                }
                // Walking base types lets subclasses of Ship count.
                for (Type cur = type; cur != null; cur = cur.BaseType)
                {
                    if (cur.Name == "Ship")
                    {
                        kind = VehicleKind.Ship;
                        break;
                    }
                }
                if (kind == VehicleKind.None && MatchesExtraHint(name)) kind = VehicleKind.Ship;
            }
            // Falls back to the GameObject's name when no component matched.
            if (kind == VehicleKind.None && _extraHints.Length > 0 && MatchesExtraHint(t.gameObject.name)) kind = VehicleKind.Ship;
            return kind;
        }

        private bool MatchesExtraHint(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            for (int i = 0; i < _extraHints.Length; i++)
            {
                // Case-insensitive substring test, so hint "hull" matches "WoodenHullBase".
                if (name.IndexOf(_extraHints[i], StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        private Transform RaycastBelow(Transform playerTransform)
        {
            Vector3 origin = playerTransform.position;
            // Starts 0.6 above the player's position and reaches 2.6 down, covering 2.0 below it,
            // on all layers with triggers ignored.
            int count = Physics.RaycastNonAlloc(
                new Vector3(origin.x, origin.y + 0.6f, origin.z),
                Vector3.down,
                _hits,
                2.6f,
                ~0,
                QueryTriggerInteraction.Ignore);

            Transform best = null;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                Collider c = _hits[i].collider;
                if (c == null) continue;
                Transform ct = c.transform;
                if (IsUnder(ct, playerTransform)) continue;
                float distance = _hits[i].distance;
                // Keeps the nearest hit outside the player, whatever order the buffer holds.
                if (distance >= bestDistance) continue;
                bestDistance = distance;
                best = ct;
            }
            return best;
        }

        /// <summary>
        /// True also when t is the ancestor itself, and false past 48 levels up.
        /// </summary>
        private static bool IsUnder(Transform t, Transform ancestor)
        {
            int guard = 0;
            for (Transform cur = t; cur != null && guard < 48; cur = cur.parent, guard++)
            {
                if (cur == ancestor) return true;
            }
            return false;
        }
    }
}
