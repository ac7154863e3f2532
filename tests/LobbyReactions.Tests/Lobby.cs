using System.IO;
using System.Linq;
using LobbyReactions;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LobbyReactions.Tests
{
    // The game as the tests play it: the plug-in started once as BepInEx starts it, the lobby
    // brought up and the wire installed by the game's own NetworkConnect.Start, in a room as
    // actor 1, the master, with the peer as actor 2.
    internal static class Lobby
    {
        internal const int Local = 1;
        internal const int Peer = 2;

        internal static Plugin Plugin { get; private set; }
        internal static MenuManager Menu { get; private set; }

        internal static void Start()
        {
            // Started once per process; tests never run in parallel, so this check needs no lock.
            if (Plugin != null)
            {
                return;
            }
            // BepInEx has loaded SharePermissions and MenuLib beside the mod.
            _ = typeof(SharePermissions.SharePermissionsApi).Assembly;
            _ = typeof(MenuLib.MonoBehaviors.REPOInputStringSystem).Assembly;
            // The game selected en-US and saved it, on a German system.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "LobbyReactions.Tests");
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "CurrentLocale.es3"), "");
            LocalizationSettings.SelectedLocale = new Locale { Identifier = new LocaleIdentifier("en-US") };
            Application.systemLanguage = SystemLanguage.German;
            // Added only after the locale and system language are set, so the startup language
            // guess reads them.
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            Menu = new GameObject("Menu").AddComponent<MenuManager>();
            new GameObject("Input").AddComponent<InputManager>();
            new GameObject("Chat").AddComponent<ChatManager>();
            new GameObject("Audio").AddComponent<AudioManager>();
            var page = new GameObject("Lobby page").AddComponent<MenuPageLobby>();
            // The heads sit at (-600, 0) and (-600, 100); stage tests expect the peer's sticker at
            // the latter.
            page.menuPlayerListedList.Add(Listed(Local, 0f));
            page.menuPlayerListedList.Add(Listed(Peer, 100f));
            // The game's own Start runs, so the mod's patch on it installs the wire.
            new GameObject("Network").AddComponent<NetworkConnect>().Start();
            OnLobbyPage();
            RoomHost.Join(Local, Local, Peer);
            Host.RunFrame();
        }

        // A fresh session: the plug-in started, the config at its defaults, SharePermissions with
        // no moderators, language or hotkeys, no key held, the lobby page up and the room joined anew.
        internal static void Fresh()
        {
            // Every test shares one plug-in and one static config, so each value a test may change
            // is put back here.
            Start();
            ModConfig.WheelKey.Value = KeyCode.G;
            ModConfig.WhoCanReact.Value = UI.ReactionsMode.Everyone;
            ModConfig.ShowReactions.Value = true;
            ModConfig.Sounds.Value = true;
            ModConfig.ReactionSounds.Value = true;
            ModConfig.StickersAtOnce.Value = 8;
            ModConfig.UiLanguage.Value = Core.LanguageSetting.Auto;
            SharePermissions.SharePermissionsApi.Moderators.Clear();
            SharePermissions.SharePermissionsApi.TakenHotkeys.Clear();
            SharePermissions.SharePermissionsApi.UiLanguage = "";
            // Releases keys an earlier test may have left held.
            foreach (KeyCode key in new[] { KeyCode.G, KeyCode.Mouse0, KeyCode.Mouse1 })
            {
                Host.Release(key);
            }
            OnLobbyPage();
            RoomHost.Join(Local, Local, Peer);
            Host.RunFrame();
        }

        internal static MenuPlayerListed Listed(int actor, float y)
        {
            var listed = new GameObject("Player " + actor, typeof(RectTransform)).AddComponent<MenuPlayerListed>();
            listed.playerAvatar = new GameObject("Avatar").AddComponent<PlayerAvatar>();
            listed.playerAvatar.photonView = listed.playerAvatar.gameObject.AddComponent<PhotonView>();
            // Owner and creator match here; StageTests changes only the owner to make them differ.
            listed.playerAvatar.photonView.OwnerActorNr = actor;
            listed.playerAvatar.photonView.CreatorActorNr = actor;
            var head = new GameObject("Head", typeof(RectTransform));
            head.transform.SetParent(listed.transform, false);
            ((RectTransform)head.transform).anchoredPosition = new Vector2(-600f, y);
            listed.playerHead = head.AddComponent<MenuPlayerHead>();
            return listed;
        }

        internal static void OnLobbyPage()
        {
            Menu.currentMenuPageIndex = MenuPageIndex.Lobby;
            // Both the menu index and SemiFunc's flag are set; StageTests switches only the index
            // to leave the page.
            SemiFunc.LobbyMenu = true;
        }
    }
}
