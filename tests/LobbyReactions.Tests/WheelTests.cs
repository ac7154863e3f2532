/*
 * Drives the reaction wheel as a player would, through the simulated host. The static helpers put
 * the pointer at a chosen height, press and release G, run frames, and find named child parts of
 * the single ReactionWheel; WireTests uses Open as well. The tests share global state: focus, menu
 * text input, chat, the wheel key, held keys and the pointer. Dispose puts all of it back, so each
 * test can start from Lobby.Fresh, take a mark of raised events, sounds or log lines, act, and
 * check only what came after the mark.
 */
using System;
using System.Linq;
using LobbyReactions.Net;
using LobbyReactions.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace LobbyReactions.Tests
{
    // Jobs 2-7: the wheel as the player works it on the lobby page.
    public class WheelTests : IDisposable
    {
        // Opens the wheel with the pointer this far above the screen's centre and lets it draw a frame.
        internal static void Open(float up = 0f)
        {
            // The pointer is placed before the key goes down, so the wheel's first frames already
            // see the hover height; 960,540 is the centre position the tests always return to.
            Host.MoveMouse(960f, 540f + up);
            Host.Press(KeyCode.G);
            Host.RunFrame();
            Host.RunFrame();
        }

        /// <summary>
        /// Releases the wheel key and runs one frame, within which the tests expect the slice under
        /// the pointer to be sent and the wheel to begin closing.
        /// </summary>
        internal static void LetGo()
        {
            Host.Release(KeyCode.G);
            Host.RunFrame();
        }

        /// <summary>
        /// Single throws when there is no wheel or more than one, and when the name matches no part
        /// or several, so a duplicated part name fails the test instead of silently picking one.
        /// IsChildOf also counts the root itself.
        /// </summary>
        internal static T Part<T>(string name) where T : Component
        {
            Transform root = UnityEngine.Object.FindObjectsOfType<ReactionWheel>().Single().transform;
            return UnityEngine.Object.FindObjectsOfType<T>().Single(c => c.gameObject.name == name && c.transform.IsChildOf(root));
        }

        /// <summary>
        /// Visibility is read from the Canvas component's enabled flag, not from whether its
        /// GameObject is active.
        /// </summary>
        internal static bool Shown => Part<Canvas>("LobbyReactionsWheel").enabled;

        internal static string Text(string label) => Part<TextMeshProUGUI>(label).text;

        // What a test turned on is turned off again, and the wheel is left shut.
        public void Dispose()
        {
            // Each of these lines undoes one closing cause used by TheKeyOpensTheWheelAndItCloses;
            // leaving one set would stop the next test's wheel from opening.
            Application.isFocused = true;
            Lobby.Menu.textInputActive = false;
            ChatManager.instance.chatActive = false;
            MenuLib.MonoBehaviors.REPOInputStringSystem.hasAnyFocus = false;
            ModConfig.WheelKey.Value = KeyCode.G;
            Host.Release(KeyCode.G);
            Host.MoveMouse(960f, 540f);
            // 0.2 s is the time the tests allow the wheel to finish opening or shutting.
            Host.Run(0.2f);
        }

        /// <summary>
        /// Every row opens the wheel, applies one cause for closing, and expects it shut within 0.2
        /// s; pressing G again then reopens it only in the "let go" row, because the other causes
        /// stay in force until Dispose.
        /// </summary>
        [Theory]
        [InlineData("let go", true)]
        [InlineData("leave the lobby", false)]
        [InlineData("type in the menu", false)]
        [InlineData("chat", false)]
        [InlineData("type in a MenuLib field", false)]
        [InlineData("lose focus", false)]
        [InlineData("change the key", false)]
        public void TheKeyOpensTheWheelAndItCloses(string how, bool opensAgain)
        {
            Lobby.Fresh();
            Host.Run(0.2f);
            Open();
            Assert.True(Shown);
            Host.Run(0.2f);
            // After 0.2 s the wheel is fully faded in (alpha 1) and the ring is at full scale 1.
            Assert.Equal((1f, 1f), (Part<CanvasGroup>("Wheel").alpha, Part<RectTransform>("Ring").localScale.x));
            switch (how)
            {
                case "let go": Host.Release(KeyCode.G); break;
                case "leave the lobby": Lobby.Menu.currentMenuPageIndex = MenuPageIndex.Main; break;
                case "type in the menu": Lobby.Menu.textInputActive = true; break;
                case "chat": ChatManager.instance.chatActive = true; break;
                case "type in a MenuLib field": MenuLib.MonoBehaviors.REPOInputStringSystem.hasAnyFocus = true; break;
                case "lose focus": Application.isFocused = false; break;
                case "change the key": ModConfig.WheelKey.Value = KeyCode.H; break;
            }
            Host.Run(0.2f);
            Assert.False(Shown);
            // G is released before the next press, so that press is a fresh key-down rather than a
            // key still held.
            LetGo();
            Host.Press(KeyCode.G);
            Host.Run(0.2f);
            Assert.Equal(opensAgain, Shown);
        }

        /// <summary>
        /// Rows: as host, a sticker goes to Others and a Show for the featureless peer goes to
        /// actor 2 alone; as a plain peer, only a React goes to the master; at 60 px the pointer is
        /// inside the dead zone and nothing is sent.
        /// </summary>
        [Theory]
        [InlineData(true, 300f, "1 Sticker loot > Others|1 Show 1 loot > 2")]
        [InlineData(false, 300f, "1 React loot > MasterClient")]
        [InlineData(true, 60f, "")]
        public void LettingGoSendsTheSliceUnderThePointer(bool host, float up, string sent)
        {
            Lobby.Fresh();
            if (!host)
            {
                // In the non-host rows Lobby.Peer takes the middle position that the "join" row in
                // WireTests gives to Lobby.Local, so here the local client is not the master.
                RoomHost.Join(Lobby.Local, Lobby.Peer, Lobby.Peer);
            }
            WireTests.Hello(Lobby.Peer, "");
            if (!host)
            {
                // A non-master client refuses to react until the master's Mode arrives, as the
                // last part of the Mode test in WireTests shows.
                WireTests.Send(Lobby.Peer, Wire.Mode, "Everyone", "");
            }
            // 4.5 s covers the 4.1 s that the Wire tests need before a budget that is empty at
            // join allows a reaction.
            Host.Run(4.5f);
            int mark = RoomHost.Raised.Count;
            int sounds = Sound.Played.Count;
            Open(up);
            // The slice is judged on the pointer's height over the centre against DeadZone: 300 px
            // selects a slice, 60 px does not.
            bool slice = up > ReactionsCore.DeadZone;
            Assert.Equal(slice ? "$$$" : "REACTIONS", Text("Hub label"));
            // Hovering a slice plays exactly one sound pitched by HoverPitch(15, 0); the dead zone
            // plays none.
            Assert.Equal(slice ? new[] { ReactionWheelLayout.HoverPitch(15, 0) } : new float[0],
                Sound.Played.Skip(sounds).Select(p => p.Pitch));
            // The wheel plays the menu's shared hover sound at another pitch, and its Pitch must
            // read 1 again afterwards.
            Assert.Equal(1f, Lobby.Menu.soundHover.Pitch);
            LetGo();
            Assert.Equal(sent, string.Join("|", WireTests.Raised(mark)));
            // The sender also shows its own reaction locally.
            Assert.Equal(slice ? "loot" : null, WireTests.Live(Lobby.Local));
        }

        /// <summary>
        /// The peer is master and announces each mode. For Everyone, the budget gathered over 9 s
        /// covers the first two sends, so the third opening shows a countdown reading 5. After 4.5
        /// s one more send goes, making 3. Every other mode shows its refusal text and sends
        /// nothing.
        /// </summary>
        [Theory]
        [InlineData("Off", "Refusal", "REACTIONS ARE OFF IN THIS LOBBY.", 0)]
        [InlineData("HostOnly", "Refusal", "ONLY THE HOST CAN REACT HERE.", 0)]
        [InlineData("HostAndModerators", "Refusal", "ONLY THE HOST AND MODERATORS CAN REACT HERE.", 0)]
        [InlineData("Everyone", "Countdown", "5", 3)]
        public void ARefusalOrASpentBudgetGreysTheWheelUntilItRefills(string mode, string label, string says, int sent)
        {
            Lobby.Fresh();
            RoomHost.Join(Lobby.Local, Lobby.Peer, Lobby.Peer);
            WireTests.Hello(Lobby.Peer, Wire.StickerFeature);
            WireTests.Send(Lobby.Peer, Wire.Mode, mode, "");
            Host.Run(9f);
            int mark = RoomHost.Raised.Count;
            Open(300f);
            LetGo();
            Open(300f);
            LetGo();
            Open(300f);
            Assert.True(Part<TextMeshProUGUI>(label).enabled);
            Assert.Equal(says, Text(label));
            LetGo();
            Host.Run(4.5f);
            Open(300f);
            LetGo();
            // Only Sticker events are counted, because this client is not the master and sends
            // nothing else of interest here.
            Assert.Equal(sent, WireTests.Raised(mark).Count(e => e.Contains(Wire.Sticker)));
        }

        /// <summary>
        /// A right click (Mouse1) moves to page 1, MEMES, and a left click moves back to page 0,
        /// CLASSICS. Each flip plays the menu's move sound, at pitch 1 forward and 0.8 back, and
        /// that shared sound's Pitch is left at 1.
        /// </summary>
        [Fact]
        public void ClicksOverTheOpenWheelFlipItsPages()
        {
            Lobby.Fresh();
            Open();
            int mark = Sound.Played.Count;
            Host.Press(KeyCode.Mouse1);
            Host.RunFrame();
            Assert.Equal((1, "MEMES"), (ReactionWheel.CurrentPage, Text("Page title")));
            Host.Release(KeyCode.Mouse1);
            Host.Press(KeyCode.Mouse0);
            Host.RunFrame();
            Assert.Equal((0, "CLASSICS"), (ReactionWheel.CurrentPage, Text("Page title")));
            Assert.Equal(new[] { (Lobby.Menu.soundMove, 1f), (Lobby.Menu.soundMove, 0.8f) }, Sound.Played.Skip(mark));
            Assert.Equal(1f, Lobby.Menu.soundMove.Pitch);
        }

        [Fact]
        public void TheMenuNeitherHoversHoldsSelectsNorOpensAProfileWhileTheWheelBlocksIt()
        {
            Lobby.Fresh();
            // A 400×400 button centred on the screen lies under the open wheel, and HoverLogic
            // first proves it can be hovered at all.
            var button = new GameObject("Button", typeof(RectTransform)).AddComponent<MenuButton>();
            var rect = (RectTransform)button.transform;
            rect.anchoredPosition = new Vector2(960f, 540f);
            rect.sizeDelta = new Vector2(400f, 400f);
            var steam = button.gameObject.AddComponent<SteamManager>();
            Lobby.Menu.allMenuButtons.Add(button);
            button.HoverLogic();
            Assert.True(button.hovering);

            // Calls every menu entry point and expects none of them to take effect: no hover, no
            // selection, no hold time and no profile opened.
            void NothingTakes()
            {
                button.HoverLogic();
                button.HoldTimer();
                button.OnSelect();
                steam.OpenProfile(null);
                Assert.Equal((false, false, false, 0f, 0), (SemiFunc.UIMouseHover(rect), button.hovering, button.selected, button.holdTimer, steam.profilesOpened));
            }

            // The button is down as the wheel opens, and still down a frame after it closed.
            Host.Press(KeyCode.Mouse0);
            Open();
            NothingTakes();
            LetGo();
            // Runs one more frame after closing; the block must last while the click that began
            // over the wheel is still held.
            Host.RunFrame();
            NothingTakes();
            Host.Release(KeyCode.Mouse0);
            Host.RunFrame();
            // Only once the held click is released and a frame has passed do selecting and opening
            // a profile work again.
            button.OnSelect();
            steam.OpenProfile(null);
            Assert.Equal((true, 1), (button.selected, steam.profilesOpened));
            // The button is taken out of the shared menu list so later tests do not find it.
            Lobby.Menu.allMenuButtons.Remove(button);
        }

        /// <summary>
        /// None is refused without a warning; every other row names the reason that the single
        /// warning must carry.
        /// </summary>
        [Theory]
        [InlineData(KeyCode.None, "")]
        [InlineData(KeyCode.Escape, "is not a key the wheel takes")]
        [InlineData(KeyCode.Mouse3, "is not a key the wheel takes")]
        [InlineData(KeyCode.JoystickButton0, "is not a key the wheel takes")]
        [InlineData(KeyCode.E, "is bound by R.E.P.O.")]
        [InlineData(KeyCode.K, "is a key SharePermissions uses")]
        public void ARefusedWheelKeyNeverOpensTheWheelAndWarnsOnce(KeyCode key, string why)
        {
            Lobby.Fresh();
            // A usable key first, so no earlier warning is remembered.
            Open();
            LetGo();
            Host.Run(0.2f);
            // K is added to the list of keys taken elsewhere, which the wheel must refuse.
            SharePermissions.SharePermissionsApi.TakenHotkeys.Add(KeyCode.K);
            ModConfig.WheelKey.Value = key;
            int mark = BepInEx.Logging.ManualLogSource.Lines.Count;
            // Two rounds prove the warning is logged once, not once per press; G is pressed as
            // well, so the old key must not open the wheel either.
            for (int i = 0; i < 2; i++)
            {
                Host.Press(key);
                Host.Press(KeyCode.G);
                Host.RunFrame();
                Assert.False(Shown);
                Host.Release(key);
                Host.Release(KeyCode.G);
                Host.RunFrame();
            }
            string[] warned = BepInEx.Logging.ManualLogSource.Lines.Skip(mark).Where(l => l.Contains("Reaction wheel:")).ToArray();
            Assert.Equal(why == "" ? 0 : 1, warned.Length);
            Assert.All(warned, l => Assert.StartsWith($"[Warning:LobbyReactions] Reaction wheel: {key} {why}", l));
        }
    }
}
