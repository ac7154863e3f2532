// Stand-in for R.E.P.O.'s own classes (global namespace): the menu and its lobby page, its buttons
// and sounds, chat, input bindings, audio groups and the network entry points the mod patches.
// Behaviours set their instance in Awake, as the game's do; the methods the mod patches are not
// inlined, so a patch always takes.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

public enum MenuPageIndex
{
    Main,
    Lobby,
    Settings,
}

public enum InputKey
{
    Jump,
    Interact,
    Crouch,
    Sprint,
    Tumble,
    Inventory1,
    Inventory2,
    Inventory3,
    Chat,
    Map,
    Menu,
    Grab,
    Rotate,
    PushToTalk,
    ANY_KEY,
}

public enum MovementDirection
{
    Up,
    Down,
    Left,
    Right,
}

public static class SemiFunc
{
    // The host's side: whether the run is in the lobby menu.
    public static bool LobbyMenu { get; set; }

    public static bool RunIsLobbyMenu() => LobbyMenu;

    // Whether the pointer is over the rect, which sits at its anchored position in window pixels.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UIMouseHover(RectTransform rectTransform)
    {
        Vector3 mouse = Input.mousePosition;
        Vector2 at = rectTransform.anchoredPosition;
        Vector2 half = rectTransform.sizeDelta * 0.5f;
        return mouse.x >= at.x - half.x && mouse.x <= at.x + half.x && mouse.y >= at.y - half.y && mouse.y <= at.y + half.y;
    }
}

public class Sound
{
    // The host's side: each play, with the pitch it played at.
    public static readonly List<(Sound Sound, float Pitch)> Played = new List<(Sound Sound, float Pitch)>();

    public float Pitch = 1f;
    public float Volume = 1f;
    private float defaultPitch = 1f;
    private float defaultVolume = 1f;

    public void StoreDefault(bool force)
    {
        defaultPitch = Pitch;
        defaultVolume = Volume;
    }

    public void Play()
    {
        Played.Add((this, Pitch));
    }
}

public class MenuButton : MonoBehaviour
{
    public bool hovering;
    public float hoverTimer;
    public float holdTimer;
    public bool selected;

    public void OnHoverEnd()
    {
        hovering = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HoverLogic()
    {
        hovering = SemiFunc.UIMouseHover((RectTransform)transform);
        if (hovering)
        {
            hoverTimer += 1f;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HoldTimer()
    {
        if (Input.GetMouseButton(0))
        {
            holdTimer += 1f;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelect()
    {
        selected = true;
    }
}

public class MenuElementHover : MonoBehaviour
{
    public bool isHovering;
}

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;

    public MenuPageIndex currentMenuPageIndex;
    public bool textInputActive;
    public List<MenuButton> allMenuButtons = new List<MenuButton>();
    public Sound soundHover = new Sound();
    public Sound soundMove = new Sound();

    private void Awake()
    {
        instance = this;
    }

    public void MenuEffectHover(float pitch = -1f, float volume = -1f)
    {
        if (pitch >= 0f)
        {
            soundHover.Pitch = pitch;
        }
        if (volume >= 0f)
        {
            soundHover.Volume = volume;
        }
        soundHover.Play();
    }

    public void MenuEffectMove()
    {
        soundMove.Play();
    }
}

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;

    public bool chatActive;

    private void Awake()
    {
        instance = this;
    }
}

public class InputManager : MonoBehaviour
{
    public static InputManager instance;

    // The game's default keyboard and mouse bindings, as input-system paths.
    private readonly Dictionary<InputKey, string> keys = new Dictionary<InputKey, string>
    {
        [InputKey.Jump] = "<Keyboard>/space",
        [InputKey.Interact] = "<Keyboard>/e",
        [InputKey.Crouch] = "<Keyboard>/ctrl",
        [InputKey.Sprint] = "<Keyboard>/leftShift",
        [InputKey.Tumble] = "<Keyboard>/q",
        [InputKey.Inventory1] = "<Keyboard>/1",
        [InputKey.Inventory2] = "<Keyboard>/2",
        [InputKey.Inventory3] = "<Keyboard>/3",
        [InputKey.Chat] = "<Keyboard>/t",
        [InputKey.Map] = "<Keyboard>/tab",
        [InputKey.Menu] = "<Keyboard>/escape",
        [InputKey.Grab] = "<Mouse>/leftButton",
        [InputKey.Rotate] = "<Keyboard>/r",
        [InputKey.PushToTalk] = "<Keyboard>/v",
    };

    private readonly Dictionary<MovementDirection, string> movement = new Dictionary<MovementDirection, string>
    {
        [MovementDirection.Up] = "<Keyboard>/w",
        [MovementDirection.Down] = "<Keyboard>/s",
        [MovementDirection.Left] = "<Keyboard>/a",
        [MovementDirection.Right] = "<Keyboard>/d",
    };

    private void Awake()
    {
        instance = this;
    }

    public string GetKeyString(InputKey key) => keys.TryGetValue(key, out string path) ? path : "";

    public string GetMovementKeyString(MovementDirection direction) =>
        movement.TryGetValue(direction, out string path) ? path : "";

    public int GetMovementBindingIndex(MovementDirection direction) =>
        movement.ContainsKey(direction) ? (int)direction + 1 : -1;
}

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public AudioMixerGroup PersistentSoundGroup;
    public AudioMixerGroup SoundMasterGroup;

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView;
}

public class MenuPlayerHead : MonoBehaviour
{
}

public class MenuPlayerListed : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public MenuPlayerHead playerHead;
}

public class MenuPageLobby : MonoBehaviour
{
    public static MenuPageLobby instance;

    public List<MenuPlayerListed> menuPlayerListedList = new List<MenuPlayerListed>();

    private void Awake()
    {
        instance = this;
    }
}

public class SteamManager : MonoBehaviour
{
    public int profilesOpened;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenProfile(PlayerAvatar playerAvatar)
    {
        profilesOpened++;
    }
}

public class NetworkConnect : MonoBehaviour
{
    // The game connects to Photon from here; the room itself is the host's side (RoomHost).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDisconnected()
    {
    }
}

public class NetworkManager : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDisconnected()
    {
    }
}
