using UnityEngine;

namespace RaftSpeedometer
{
    /// <summary>
    /// Horizontal speed from recent position samples: the straight-line distance between the
    /// oldest and newest sample in the window, divided by the elapsed time.
    /// </summary>
    internal sealed class SpeedTracker
    {
        private const float SampleInterval = 0.05f; // dense enough that boat yaw barely bends the path
        private const float MinReportSpan = 0.25f;  // shorter than this and the number is noise

        private struct Sample
        {
            public float Time;
            public float X;
            public float Z;
        }

        /// <summary>
        /// 5 s at 20 samples a second is 100 samples, well inside 256.
        /// </summary>
        private readonly Sample[] _buffer = new Sample[256]; // at 20 Hz, includes the 5 s maximum
        private int _start;
        private int _count;

        public float Window = 1.0f;

        // A teleport or ValheimRAFT re-centering the raft after you build on it shows up as one
        // sample with an implausible jump: the buffer is wiped so the next sample starts a fresh
        // span instead of a bogus speed. Set by the plugin from config, like Window.
        public float MaxPlausibleSpeed = 60f;

        public void Clear()
        {
            _start = 0;
            _count = 0;
        }

        public void AddSample(float time, Vector3 position)
        {
            // Thin the samples out when the caller scans more often.
            if (_count > 0 && time - Get(_count - 1).Time < SampleInterval) { return; }

            if (_count > 0)
            {
                Sample prev = Get(_count - 1);
                float span = time - prev.Time;
                float dx = position.x - prev.X;
                float dz = position.z - prev.Z;
                // The check compares only the last step; a wipe before the push leaves the new
                // sample as the sole one.
                if (span > 0.0f && Mathf.Sqrt(dx * dx + dz * dz) / span > MaxPlausibleSpeed)
                {
                    Clear();
                }
                else
                {
                    // A long gap between samples is never real speed: start a fresh span.
                    const float MaxSampleGap = 2.0f;
                    if (span > MaxSampleGap)
                    {
                        Clear();
                    }
                }
            }

            Push(new Sample { Time = time, X = position.x, Z = position.z });

            // Keep at least two samples, dropping the oldest while the next one still covers the window.
            while (_count > 2 && time - Get(1).Time >= Window)
            {
                DropOldest();
            }
        }

        /// <summary>True plus the metres-per-second from oldest to newest sample.</summary>
        public bool TryGetSpeed(out float metersPerSecond, out float span)
        {
            metersPerSecond = 0.0f;
            span = 0.0f;
            if (_count < 2) { return false; }

            Sample first = Get(0);
            Sample last = Get(_count - 1);
            span = last.Time - first.Time;
            // Nothing is reported until the span reaches 0.25 s, or the window if that is shorter.
            if (span < Mathf.Min(MinReportSpan, Window)) { return false; }

            float dx = last.X - first.X;
            float dz = last.Z - first.Z;
            metersPerSecond = Mathf.Sqrt(dx * dx + dz * dz) / span;
            return true;
        }

        private Sample Get(int index)
        {
            // Indexes are relative to _start and wrap around the fixed buffer.
            return _buffer[(_start + index) % _buffer.Length];
        }

        private void Push(Sample s)
        {
            // A full buffer overwrites its oldest sample instead of growing.
            if (_count == _buffer.Length)
            {
                DropOldest();
            }
            _buffer[(_start + _count) % _buffer.Length] = s;
            _count++;
        }

        private void DropOldest()
        {
            _start = (_start + 1) % _buffer.Length;
            _count--;
        }
    }
}
