/*
 * Builds small scenes of marked objects and colliders and checks how VehicleDetector.Detect finds
 * what a player rides on: through the parent chain, through the last ground collider touched, or
 * through a downward ray, giving the vehicle's root and kind.
 */
using BepInEx.Logging;
using UnityEngine;
using Xunit;

namespace RaftSpeedometer.Tests
{
    public class VehicleDetectorTests
    {
        private readonly VehicleDetector _detector = new VehicleDetector();
        private readonly Player _player;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a new scene and its
        /// own player.
        /// </summary>
        public VehicleDetectorTests()
        {
            Engine.NewScene();
            GameApi.TryResolve(new ManualLogSource("test"));
            _player = new GameObject("Player").AddComponent<Player>();
        }

        private static T Make<T>(string name, Transform parent = null) where T : Component, new()
        {
            var obj = new GameObject(name);
            obj.transform.parent = parent;
            return obj.AddComponent<T>();
        }

        private static BoxCollider Deck(Transform vehicle, float y)
        {
            BoxCollider deck = Make<BoxCollider>("Deck", vehicle);
            // The box is 0.2 high and centred 0.1 below y, so its top face sits at y; for y = −1
            // it spans −1.2 to −1.
            deck.center = new Vector3(0f, y - 0.1f, 0f);
            deck.size = new Vector3(4f, 0.2f, 8f);
            return deck;
        }

        [Fact]
        public void ParentGivesTheHighestMarkedAncestor()
        {
            Ship outer = Make<Ship>("Outer");
            Ship inner = Make<Ship>("Inner", outer.transform);
            _player.transform.parent = Make<MonoBehaviour>("Bench", inner.transform).transform;

            VehicleMatch match = _detector.Detect(_player);
            // The player sits under Bench, under Inner, under Outer; both ships are marked and the
            // outermost one wins.
            Assert.Same(outer.transform, match.Root);
            Assert.Equal(VehicleKind.Ship, match.Kind);
        }

        [Fact]
        public void RaftMarkerOutranksShipOnTheSameObject()
        {
            GameObject both = Make<VehiclePiecesController>("Both").gameObject;
            both.AddComponent<Ship>();
            _player.transform.parent = both.transform;

            Assert.Equal(VehicleKind.Raft, _detector.Detect(_player).Kind);
        }

        [Fact]
        public void GroundContactIsSkippedWhenStaleOrThePlayersOwn()
        {
            VehiclePiecesController raft = Make<VehiclePiecesController>("Raft");
            // At x = 50 the player is far beyond the deck, which is 4 wide around the origin, so
            // only the recorded ground collider links the player to the raft.
            _player.transform.position = new Vector3(50f, 0.1f, 0f);
            _player.m_lastGroundCollider = Deck(raft.transform, 0f);
            _player.m_lastGroundTouch = 0.2f;
            Assert.Same(raft.transform, _detector.Detect(_player).Root);

            // A touch value of 0.2 is accepted and 0.5 is not, so the limit lies between them.
            _player.m_lastGroundTouch = 0.5f;
            Assert.False(_detector.Detect(_player).Found);

            // Marking the player itself makes the deck the player's own, so even a fresh touch is
            // ignored.
            _player.gameObject.AddComponent<VehiclePiecesController>();
            _player.m_lastGroundCollider = Deck(_player.transform, 0f);
            _player.m_lastGroundTouch = 0f;
            Assert.False(_detector.Detect(_player).Found);
        }

        [Fact]
        public void RayTakesTheNearestHitBelowThatIsNotThePlayer()
        {
            // The hits come in scene order, so the farther deck comes last.
            Deck(Make<VehiclePiecesController>("Raft").transform, 0f);
            Deck(Make<Ship>("Hull").transform, -1f);
            // The player's own collider, nearest to the ray's start, is skipped.
            BoxCollider feet = Make<BoxCollider>("Feet", _player.transform);
            feet.center = new Vector3(0f, 0.1f, 0f);
            feet.size = new Vector3(0.5f, 0.2f, 0.5f);
            _player.transform.position = new Vector3(0f, 0.1f, 0f);

            // The raft deck, with its top at 0, lies above the hull deck at −1, so the ray reaches
            // it first.
            Assert.Equal(VehicleKind.Raft, _detector.Detect(_player).Kind);
        }
    }
}
