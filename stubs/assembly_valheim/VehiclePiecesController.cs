// Plain stand-in for the raft mod's vehicle root component, which marks a raft-mod vehicle. It is
// not part of the game; it sits here so the host can build a raft without that mod.
using UnityEngine;

public class VehiclePiecesController : MonoBehaviour { }
