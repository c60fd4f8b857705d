// Stand-in for the Unity engine's own part, which a host (example/, tests) drives in place of the
// engine's player loop: the scene's objects, one call per frame, and what OnGUI drew in the last
// frame, to be read back. All of it is static, as the engine's state is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class DrawnLabel
    {
        public Rect Rect;
        public string Text;
        public Color Color;
    }

    /// <summary>Color is GUI.color at the time of the draw.</summary>
    public sealed class DrawnTexture
    {
        public Rect Rect;
        public Texture Texture;
        public Color Color;
    }

    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<DrawnLabel> LabelList = new List<DrawnLabel>();
        internal static readonly List<DrawnTexture> TextureList = new List<DrawnTexture>();

        /// <summary>The labels drawn by OnGUI in the last frame, in drawing order.</summary>
        public static IReadOnlyList<DrawnLabel> Labels { get { return LabelList; } }

        /// <summary>The textures drawn by OnGUI in the last frame, in drawing order.</summary>
        public static IReadOnlyList<DrawnTexture> Textures { get { return TextureList; } }

        /// <summary>Runs one frame at the given time: the keys go down in this frame, then every
        /// live MonoBehaviour gets Update, then every one gets OnGUI, private methods included.</summary>
        public static void RunFrame(float time, params KeyCode[] keysDown)
        {
            Time.time = time;
            Input.KeysDown = keysDown;
            Component[] behaviours = Objects.SelectMany(o => o.Components).Where(c => c is MonoBehaviour).ToArray();
            foreach (Component behaviour in behaviours.Where(b => b != null)) { Call(behaviour, "Update"); }
            LabelList.Clear();
            TextureList.Clear();
            foreach (Component behaviour in behaviours.Where(b => b != null)) { Call(behaviour, "OnGUI"); }
        }

        /// <summary>Destroys every object in the scene, as loading a new scene does.</summary>
        public static void NewScene()
        {
            foreach (GameObject obj in Objects.ToList()) { Object.Destroy(obj); }
            LabelList.Clear();
            TextureList.Clear();
        }

        internal static void Call(Component target, string message)
        {
            MethodInfo method = target.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null) { method.Invoke(target, null); }
        }
    }
}
