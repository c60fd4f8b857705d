// The host's part, doing what the game and the BepInEx loader would: it builds a scene with the
// local player aboard a vehicle, adds the plug-in to a GameObject, runs 60 frames a second while
// the vehicle moves, and prints once a second what the panel drew.
// Arguments: [ship|raft] [speed in m/s] [seconds] [KEY@SECONDS ...]
using System;
using System.Globalization;
using System.Linq;
using RaftSpeedometer;
using UnityEngine;

string kind = args.Length > 0 ? args[0] : "ship";
float speed = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 5f;
float seconds = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 4f;
var presses = args.Skip(3).Select(arg => arg.Split('@')).Select(part => (
    Key: Enum.Parse<KeyCode>(part[0], true),
    Frame: (int)Math.Round(float.Parse(part[1], CultureInfo.InvariantCulture) * 60))).ToList();

var vehicle = new GameObject(kind == "raft" ? "Raft" : "Karve");
Player player = new GameObject("Player").AddComponent<Player>();
if (kind == "raft")
{
    // The player stands on the deck, which the game reports as the ground last touched.
    vehicle.AddComponent<VehiclePiecesController>();
    var deck = new GameObject("Deck");
    deck.transform.parent = vehicle.transform;
    BoxCollider collider = deck.AddComponent<BoxCollider>();
    collider.center = new Vector3(0f, -0.1f, 0f);
    collider.size = new Vector3(4f, 0.2f, 8f);
    player.m_lastGroundCollider = collider;
}
else
{
    vehicle.AddComponent<Ship>();
    player.transform.parent = vehicle.transform;
}
Player.m_localPlayer = player;

// The loader adds the plug-in.
new GameObject("BepInEx_Manager").AddComponent<RaftSpeedometerPlugin>();

for (int frame = 0; frame <= seconds * 60; frame++)
{
    float time = frame / 60f;
    vehicle.transform.position = new Vector3(0f, 0f, speed * time);
    if (kind == "raft") { player.transform.position = vehicle.transform.position; }
    Engine.RunFrame(time, presses.Where(p => p.Frame == frame).Select(p => p.Key).ToArray());
    if (frame % 60 != 0) { continue; }

    string panel = "no panel";
    if (Engine.Textures.Count > 0)
    {
        Rect r = Engine.Textures[0].Rect;
        panel = string.Join(" | ", Engine.Labels.Select(l => l.Text).Distinct()) +
            FormattableString.Invariant($"   (panel x={r.x} y={r.y} w={r.width} h={r.height})");
    }
    Console.WriteLine($"{frame / 60}s  {panel}");
}
