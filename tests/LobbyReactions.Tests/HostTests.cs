/*
 * Checks what the mod takes from its hosts, driven through the test lobby. It covers which audio
 * source a reaction sound starts on and which language the wheel title uses. It also covers
 * whether a SharePermissions moderator may react under the host-and-moderators mode, and which
 * font the wheel labels take. Each test starts from Lobby.Fresh, advances frames with Host.Run or
 * Host.RunFrame, and then reads the recorded Unity and SharePermissions state.
 */
using System.IO;
using System.Linq;
using BepInEx.Logging;
using LobbyReactions.Core;
using LobbyReactions.Net;
using LobbyReactions.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace LobbyReactions.Tests
{
    // Jobs 14-17: what the mod takes from its hosts - audio, language, SharePermissions, fonts.
    public class HostTests
    {
        [Theory]
        [InlineData(true, true, "0 1 2 1 3 0 2")]
        [InlineData(false, true, "")]
        [InlineData(true, false, "")]
        public void AShownReactionPlaysOnTheSendersVoiceThenAFreeOneThenTheOldest(bool sounds, bool reactionSounds, string voices)
        {
            Lobby.Fresh();
            // Actor 1 joins as master, then actors 2 to 6 join, and each says hello with the
            // sticker feature.
            RoomHost.Join(Lobby.Local, Lobby.Local, 2, 3, 4, 5, 6);
            for (int actor = 2; actor <= 6; actor++)
            {
                WireTests.Hello(actor, Wire.StickerFeature);
            }
            ModConfig.Sounds.Value = sounds;
            ModConfig.ReactionSounds.Value = reactionSounds;
            Host.Run(0.2f);
            // AudioSource.Started keeps growing across tests, so only starts after this mark are
            // counted.
            int mark = AudioSource.Started.Count;
            foreach (int actor in new[] { 2, 3, 4, 3, 5, 2, 6 })
            {
                WireTests.Send(actor, Wire.Sticker, "loot");
                Host.RunFrame(0.01f);
            }
            AudioSource[] started = AudioSource.Started.Skip(mark).Select(s => s.Source).ToArray();
            // Sources are numbered by first use. Senders 2, 3 and 4 take voices 0, 1 and 2. Sender
            // 3 again reuses its voice 1, sender 5 takes the unused voice 3, and sender 2 again
            // reuses voice 0. Sender 6 gets voice 2, the one started longest ago. With either
            // setting off nothing starts, and the string is empty.
            Assert.Equal(voices, string.Join(" ", started.Select(s => started.Distinct().ToList().IndexOf(s))));
        }

        [Theory]
        [InlineData(LanguageSetting.French, "de", "CLASSIQUES")]
        [InlineData(LanguageSetting.Auto, "de", "KLASSIKER")]
        [InlineData(LanguageSetting.Auto, "", "CLASSICS")]
        public void TheWheelSpeaksTheSettingThenSharePermissionsLanguageThenTheGuess(object setting, string shared, string title)
        {
            Lobby.Fresh();
            // French wins over the shared "de", and Auto takes "de". Auto with no shared language
            // falls back to the guess, which is English because Lobby saved en-US.
            ModConfig.UiLanguage.Value = (LanguageSetting)setting;
            SharePermissions.SharePermissionsApi.UiLanguage = shared;
            WheelTests.Open();
            Assert.Equal(title, WheelTests.Text("Page title"));
            WheelTests.LetGo();
        }

        [Fact]
        public void SharePermissionsModeratorsMayReactUnderHostAndModerators()
        {
            Lobby.Fresh();
            Assert.Contains("[Info   :LobbyReactions] SharePermissions found (API 1): \"Host and moderators\" means its moderators.",
                ManualLogSource.Lines);
            RoomHost.Join(Lobby.Local, Lobby.Local, Lobby.Peer, 3);
            WireTests.Hello(Lobby.Peer, Wire.StickerFeature);
            WireTests.Hello(3, Wire.StickerFeature);
            ModConfig.WhoCanReact.Value = ReactionsMode.HostAndModerators;
            SharePermissions.SharePermissionsApi.Moderators.Add(Lobby.Peer);
            WireTests.Send(Lobby.Peer, Wire.Sticker, "loot");
            WireTests.Send(3, Wire.Sticker, "gg");
            // The moderator peer's loot is live; actor 3 is not a moderator, so its gg never goes
            // live.
            Assert.Equal(("loot", null), (WireTests.Live(Lobby.Peer), WireTests.Live(3)));
        }

        // OverlayFont keeps its state for the whole process: this is its one test.
        [Fact]
        public void TheWheelTakesTheGamesFontAndACyrillicFallbackJoinsTmpsListOnce()
        {
            Lobby.Fresh();
            string dir = Path.Combine(Path.GetTempPath(), "LobbyReactions.Tests");
            Directory.CreateDirectory(dir);
            string arial = Path.Combine(dir, "Arial.ttf");
            File.WriteAllBytes(arial, new byte[0]);
            Font.OSFonts.Add(arial);
            var font = new TMP_FontAsset { name = "Game font" };
            var label = new GameObject("Game label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            label.font = font;
            // By 0.6 s the wheel exists, and its labels have taken the font from the game's own
            // label.
            Host.Run(0.6f);
            Transform wheel = Object.FindObjectsOfType<ReactionWheel>().Single().transform;
            TextMeshProUGUI[] labels = Object.FindObjectsOfType<TextMeshProUGUI>().Where(l => l.transform.IsChildOf(wheel)).ToArray();
            Assert.NotEmpty(labels);
            Assert.All(labels, l => Assert.Same(font, l.font));
            // A second run gives the fallback another chance to register; Single proves it joined
            // TMP's list only once.
            Host.Run(0.6f);
            Assert.Single(TMP_Settings.fallbackFontAssets, f => f.name == FallbackFontRules.SharedName);
            Object.Destroy(label.gameObject);
        }
    }
}
