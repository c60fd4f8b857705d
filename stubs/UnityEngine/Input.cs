// Stand-in for the Unity engine's clock and keyboard; Engine.RunFrame sets both for each frame.
using System;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
    }

    public static class Time
    {
        /// <summary>Seconds at the start of the current frame.</summary>
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static KeyCode[] KeysDown = new KeyCode[0];

        /// <summary>True in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) { return Array.IndexOf(KeysDown, key) >= 0; }
    }
}
