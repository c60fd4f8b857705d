using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RaftSpeedometer.Tests
{
    /// <summary>Does what the game and the loader do, as example/ does: a new scene with the local
    /// player, the settings file, the plug-in added to a GameObject, and frames at 60 a second
    /// while one vehicle moves along z.</summary>
    internal sealed class Host
    {
        public static readonly string ConfigPath =
            Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", RaftSpeedometerPlugin.PluginGuid + ".cfg");

        public readonly Player Player;
        public readonly RaftSpeedometerPlugin Plugin;
        public GameObject Moving;
        public float Speed = 5f;
        private int _frame;

        public Host(string settings = "")
        {
            Engine.NewScene();
            Screen.width = 1920;
            Screen.height = 1080;
            Minimap.Shown = InventoryGui.Shown = Menu.Shown = StoreGui.Shown = TextInput.Shown = Hud.UserHidden = false;
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, settings);
            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer = Player;
            Plugin = new GameObject("BepInEx_Manager").AddComponent<RaftSpeedometerPlugin>();
        }

        /// <summary>A vessel with the given marker, the player parented to it.</summary>
        public GameObject Board<T>(string name) where T : Component, new()
        {
            Moving = new GameObject(name);
            Moving.AddComponent<T>();
            Player.transform.parent = Moving.transform;
            return Moving;
        }

        /// <summary>A raft with a deck under the player, who is not parented to it.</summary>
        public BoxCollider Raft()
        {
            Moving = new GameObject("Raft");
            Moving.AddComponent<VehiclePiecesController>();
            var deck = new GameObject("Deck");
            deck.transform.parent = Moving.transform;
            BoxCollider collider = deck.AddComponent<BoxCollider>();
            collider.center = new Vector3(0f, -0.1f, 0f);
            collider.size = new Vector3(4f, 0.2f, 8f);
            return collider;
        }

        /// <summary>Runs frames for the given seconds; the keys go down in the first one.</summary>
        public void Run(float seconds, params KeyCode[] keys)
        {
            for (int i = 0; i < Math.Round(seconds * 60); i++, _frame++)
            {
                if (Moving != null)
                {
                    Moving.transform.position = Moving.transform.position + new Vector3(0f, 0f, Speed / 60f);
                }
                Engine.RunFrame(_frame / 60f, i == 0 ? keys : new KeyCode[0]);
            }
        }

        /// <summary>The texts the panel drew in the last frame, without the shadows' copies.</summary>
        public static string[] Texts { get { return Engine.Labels.Select(l => l.Text).Distinct().ToArray(); } }
    }
}
