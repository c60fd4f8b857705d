/*
 * Feeds SpeedTracker timed positions through AddSample and checks what TryGetSpeed reports: speed
 * over the latest window, no answer until enough time is covered, and a fresh start after an
 * implausible jump or a long pause.
 */
using RaftSpeedometer;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaftSpeedometer.Tests
{
    public class SpeedTrackerTests
    {
        /// <summary>
        /// Fails the test when no speed is ready, so a missing result is never read as a value.
        /// </summary>
        private static float Speed(SpeedTracker tracker)
        {
            float speed, span;
            Assert.True(tracker.TryGetSpeed(out speed, out span));
            return speed;
        }

        [Fact]
        public void OnlyTheLastWindowCounts()
        {
            var tracker = new SpeedTracker { Window = 1.0f };
            // 10 m/s for two seconds, then standing still for a second and a half.
            for (int i = 0; i <= 20; i++) { tracker.AddSample(i * 0.1f, new Vector3(i, 0f, 0f)); }
            for (int i = 1; i <= 15; i++) { tracker.AddSample(2.0f + i * 0.1f, new Vector3(20f, 0f, 0f)); }

            float speed, span;
            Assert.True(tracker.TryGetSpeed(out speed, out span));
            Assert.Equal(0f, speed, 3);
            // Only the stationary samples from 2.5 s to 3.5 s fall in the one-second window, so
            // the distance is zero; with 0.1 s spacing the span may run slightly past the window.
            Assert.InRange(span, 1.0f, 1.1f);
        }

        [Fact]
        public void NothingBeforeTheMinimumSpan()
        {
            var tracker = new SpeedTracker();
            float speed, span;
            tracker.AddSample(0.0f, new Vector3(0f, 0f, 0f));
            tracker.AddSample(0.1f, new Vector3(1f, 0f, 0f));
            tracker.AddSample(0.2f, new Vector3(2f, 0f, 0f));
            Assert.False(tracker.TryGetSpeed(out speed, out span));

            tracker.AddSample(0.3f, new Vector3(3f, 0f, 0f));
            // 0.2 s was too short but 0.3 s is enough: 3 m / 0.3 s = 10 m/s.
            Assert.Equal(10f, Speed(tracker), 3);
        }

        [Fact]
        public void AnImplausibleJumpRestartsTheSpan()
        {
            var tracker = new SpeedTracker { MaxPlausibleSpeed = 60f };
            float speed, span;
            for (int i = 0; i <= 5; i++) { tracker.AddSample(i * 0.1f, new Vector3(i, 0f, 0f)); }
            // 100 m in a tenth of a second: a teleport, not speed.
            tracker.AddSample(0.6f, new Vector3(105f, 0f, 0f));
            Assert.False(tracker.TryGetSpeed(out speed, out span));

            for (int i = 1; i <= 3; i++) { tracker.AddSample(0.6f + i * 0.1f, new Vector3(105f + i, 0f, 0f)); }
            // The jump sample at 0.6 s starts the new span, so 105 m to 108 m over 0.3 s gives 10
            // m/s.
            Assert.Equal(10f, Speed(tracker), 3);
        }

        [Fact]
        public void ALongGapRestartsTheSpan()
        {
            var tracker = new SpeedTracker();
            float speed, span;
            tracker.AddSample(0.0f, new Vector3(0f, 0f, 0f));
            tracker.AddSample(0.5f, new Vector3(1f, 0f, 0f));
            tracker.AddSample(3.0f, new Vector3(2f, 0f, 0f));
            // Across the 2.5 s gap the speed would be only 0.4 m/s, so the gap alone causes the
            // restart, leaving one sample.
            Assert.False(tracker.TryGetSpeed(out speed, out span));
        }
    }
}
