// Stand-in for the Unity engine's value types and math helpers that the plug-in uses.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>Rounding goes to the even neighbour at .5, as the engine's does.</summary>
    public static class Mathf
    {
        public static int Max(int a, int b) { return Math.Max(a, b); }

        public static float Max(float a, float b) { return Math.Max(a, b); }

        public static float Min(float a, float b) { return Math.Min(a, b); }

        public static float Round(float f) { return (float)Math.Round(f); }

        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    }
}
