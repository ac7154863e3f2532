// The host's part and no more: loads the mod as BepInEx does, brings up the lobby as R.E.P.O. does,
// joins a Photon room, plays the player and one peer for a few frames, and prints what a player
// would see and hear. The log writes its own lines as they happen, so they are not printed again.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

const int Local = 1;
const int Peer = 2;
// The mod's Photon event code; each event is [protocol 1, command, args...].
const byte EventCode = 173;
// How much of the stand-ins' records Report has printed.
int raised = 0, started = 0, played = 0;

Console.WriteLine("== BepInEx loads the mod, with SharePermissions beside it");
_ = typeof(SharePermissions.SharePermissionsApi).Assembly;
foreach (Type type in Assembly.Load("LobbyReactions").GetTypes())
{
    // The mod is reached only as BepInEx reaches it: each plug-in class, on a new GameObject.
    if (type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.GetCustomAttribute<BepInPlugin>() is BepInPlugin info)
    {
        Console.WriteLine($"plug-in {info.Name} {info.Version}");
        new GameObject("BepInEx_Manager").AddComponent(type);
    }
}

Console.WriteLine("== The lobby comes up; the room is joined as actor 1, the master, with the peer as actor 2");
var menu = new GameObject("Menu").AddComponent<MenuManager>();
menu.currentMenuPageIndex = MenuPageIndex.Lobby;
SemiFunc.LobbyMenu = true;
new GameObject("Input").AddComponent<InputManager>();
new GameObject("Chat").AddComponent<ChatManager>();
new GameObject("Audio").AddComponent<AudioManager>();
var page = new GameObject("Lobby page").AddComponent<MenuPageLobby>();
page.menuPlayerListedList.Add(Listed(Local, 0f));
page.menuPlayerListedList.Add(Listed(Peer, 100f));
new GameObject("Network").AddComponent<NetworkConnect>().Start();
RoomHost.Join(Local, Local, Peer);
Host.RunFrame();
Report();

Console.WriteLine("== The peer says Hello");
RoomHost.Deliver(Peer, EventCode, new object[] { 1, "Hello", 1, "1.0.1", "sticker" });
Host.RunFrame();
Report();

// The budget starts empty at join and refills one reaction in 4.25 s.
Console.WriteLine("== 4.5 s pass");
Host.Run(4.5f);
Report();

Console.WriteLine("== The player holds G");
Host.Press(KeyCode.G);
Host.RunFrame();
Wheel();
Report();

Console.WriteLine("== The player points straight up");
Host.MoveMouse(960f, 900f);
Host.RunFrame();
Wheel();
Report();

// Letting go sends on that frame; the wheel then fades out in a tenth of a second.
Console.WriteLine("== The player lets go");
Host.Release(KeyCode.G);
Host.Run(0.2f);
Wheel();
Stage();
Report();

Console.WriteLine("== The peer's own reaction arrives");
RoomHost.Deliver(Peer, EventCode, new object[] { 1, "Sticker", "gg" });
Host.RunFrame();
Stage();
Report();

Console.WriteLine("== The peer sends an event that is no command");
RoomHost.Deliver(Peer, EventCode, new object[] { "junk" });
Host.RunFrame();
Report();

// A player listed on the lobby page: the avatar the actor owns, and a head to play reactions over.
static MenuPlayerListed Listed(int actor, float y)
{
    var listed = new GameObject("Player " + actor, typeof(RectTransform)).AddComponent<MenuPlayerListed>();
    listed.playerAvatar = new GameObject("Avatar").AddComponent<PlayerAvatar>();
    listed.playerAvatar.photonView = listed.playerAvatar.gameObject.AddComponent<PhotonView>();
    listed.playerAvatar.photonView.OwnerActorNr = actor;
    listed.playerAvatar.photonView.CreatorActorNr = actor;
    var head = new GameObject("Head", typeof(RectTransform));
    head.transform.SetParent(listed.transform, false);
    ((RectTransform)head.transform).anchoredPosition = new Vector2(-600f, y);
    listed.playerHead = head.AddComponent<MenuPlayerHead>();
    return listed;
}

// Whether the wheel's canvas shows, and what its hub says.
static void Wheel()
{
    Canvas canvas = Object.FindObjectsOfType<Canvas>().First(c => c.gameObject.name == "LobbyReactionsWheel");
    TextMeshProUGUI hub = Object.FindObjectsOfType<TextMeshProUGUI>().First(t => t.gameObject.name == "Hub label");
    Console.WriteLine(canvas.enabled ? $"wheel open, hub says \"{hub.text}\"" : "wheel closed");
}

// Each reaction on the stage: "Reaction <actor>" under "LobbyReactionsStage", with its sticker and bubble.
static void Stage()
{
    foreach (RawImage sticker in Object.FindObjectsOfType<RawImage>())
    {
        Transform reaction = sticker.transform.parent;
        if (sticker.gameObject.name != "Sticker" || reaction == null || reaction.parent == null
            || reaction.parent.gameObject.name != "LobbyReactionsStage")
        {
            continue;
        }
        // The texture is named for its resource, e.g. LobbyReactions.ReactionStickers.loot_b_1.png.
        string frame = sticker.texture.name.Replace("LobbyReactions.ReactionStickers.", "").Replace(".png", "");
        MaskableGraphic bubble = Object.FindObjectsOfType<MaskableGraphic>()
            .FirstOrDefault(g => g.gameObject.name == "Bubble" && g.transform.parent == reaction);
        bool drawn = bubble != null && bubble.HostMesh().currentVertCount > 0;
        Console.WriteLine($"on stage: actor {reaction.gameObject.name.Substring("Reaction ".Length)}, "
            + $"code {frame.Split('_')[0]}, sticker frame {frame}, bubble {(drawn ? "drawn" : "not drawn")}");
    }
}

// What the step added: the events raised, the clips started and the menu's own sounds.
void Report()
{
    for (; raised < RoomHost.Raised.Count; raised++)
    {
        var data = (object[])RoomHost.Raised[raised].Content;
        Console.WriteLine($"raised {data[1]} [{string.Join(", ", data.Skip(2))}]");
    }
    for (; started < AudioSource.Started.Count; started++)
    {
        Console.WriteLine($"sound {AudioSource.Started[started].Clip.name}");
    }
    for (; played < Sound.Played.Count; played++)
    {
        var (sound, pitch) = Sound.Played[played];
        Console.WriteLine($"menu sound {(sound == menu.soundHover ? "hover" : "flip")} at pitch {pitch:0.00}");
    }
}
