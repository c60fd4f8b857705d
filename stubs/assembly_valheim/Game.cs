// Plain stand-in for the game's own classes that the plug-in finds by name at run time: the local
// player with its ground contact, the vanilla ship, the menu checks and the game's key input.
// The host sets each field and flag; nothing here knows about the plug-in.
using UnityEngine;

public class Character : MonoBehaviour
{
    /// <summary>The collider the character last stood on.</summary>
    public Collider m_lastGroundCollider;

    /// <summary>Seconds since the character last touched the ground.</summary>
    public float m_lastGroundTouch;
}

public class Player : Character
{
    public static Player m_localPlayer;
}

public class Ship : MonoBehaviour { }

public class Minimap : MonoBehaviour
{
    public static bool Shown;

    public static bool IsOpen() { return Shown; }
}

public class InventoryGui : MonoBehaviour
{
    public static bool Shown;

    public static bool IsVisible() { return Shown; }
}

public class Menu : MonoBehaviour
{
    public static bool Shown;

    public static bool IsVisible() { return Shown; }
}

public class StoreGui : MonoBehaviour
{
    public static bool Shown;

    public static bool IsVisible() { return Shown; }
}

public class TextInput : MonoBehaviour
{
    public static bool Shown;

    public static bool IsVisible() { return Shown; }
}

public class Hud : MonoBehaviour
{
    public static bool UserHidden;

    public static bool IsUserHidden() { return UserHidden; }
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) { return Input.GetKeyDown(key); }
}
