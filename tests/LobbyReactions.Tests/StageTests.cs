/*
 * Checks how reactions are drawn on the lobby stage. A live reaction shows its bubble, its sticker
 * at the flipbook frame the animation core predicts, and its particles. All of these hide once it
 * lapses or the menu leaves the lobby page. ShowReactions off must hide only other players'
 * reactions, and an avatar whose owner and creator differ must give no head to draw from. The
 * helpers at the end find a sender's parts by name under the object called "Reaction " plus the
 * actor number.
 */
using System.Linq;
using LobbyReactions.Players;
using LobbyReactions.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LobbyReactions.Tests
{
    public class StageTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APeersReactionIsDrawnWhileLiveThenHiddenOnLapseOrLeavingTheLobbyPage(bool leavePage)
        {
            Lobby.Fresh();
            Reactions.Show(Lobby.Peer, "loot");
            float start = Time.unscaledTime;
            Host.Run(1.2f);

            ReactionBubbleGraphic bubble = Part<ReactionBubbleGraphic>(Lobby.Peer, "Bubble");
            RawImage sticker = Part<RawImage>(Lobby.Peer, "Sticker");
            Assert.True(bubble.enabled && bubble.HostMesh().currentVertCount > 0);
            // The expected frame is worked out again from the same script, the same seed from
            // sender and start time, and the time since start. It therefore matches the drawn
            // frame only while no frame runs in between.
            var frame = new ReactionAnimCore.Frame();
            ReactionTextures.TryFlipbook("loot", out int[] frames, out float fps, out bool once);
            ReactionAnimCore.Evaluate(ReactionAnimCore.Scripts["loot"], Time.unscaledTime - start,
                ReactionAnimCore.Seed(Lobby.Peer, start), frame, frames, fps, once);
            Assert.True(sticker.enabled);
            Assert.Same(ReactionTextures.FrameToDraw("loot", frame.Phase, frame.FrameIndex), sticker.texture);
            // At least one particle must be both enabled and textured.
            Assert.Contains(Particles(Lobby.Peer), p => p.enabled && p.texture != null);

            // The finally puts the menu back on the lobby page even if an assert fails. Tests that
            // only call Lobby.Start, which returns early once started, would otherwise stay on the
            // main page.
            try
            {
                if (leavePage)
                {
                    Lobby.Menu.currentMenuPageIndex = MenuPageIndex.Main;
                    Host.RunFrame();
                }
                else
                {
                    // With the earlier 1.2 s, this makes 3.1 s after Show, which the test expects
                    // to be past the lapse.
                    Host.Run(1.9f);
                }
                Assert.False(bubble.enabled || sticker.enabled || Particles(Lobby.Peer).Any(p => p.enabled));
            }
            finally
            {
                Lobby.OnLobbyPage();
            }
        }

        [Theory]
        [InlineData(Lobby.Peer, false)]
        [InlineData(Lobby.Local, true)]
        public void WithShowReactionsOffOnlyOnesOwnIsDrawn(int actor, bool drawn)
        {
            Lobby.Fresh();
            ModConfig.ShowReactions.Value = false;
            // Actor 1 is the local player, whose own reaction still draws; the peer's does not.
            Reactions.Show(actor, "gg");
            Host.Run(1f);
            Assert.Equal(drawn, Drawn(actor));
        }

        // The local player's avatar, now owned by the peer but created by the local player, is
        // neither's head: the peer's reaction leaves from the peer's own head, listed at (-600, 100),
        // and the local player's has no head to leave from.
        [Fact]
        public void AnAvatarWhoseOwnerIsNotItsCreatorIsNobodysHead()
        {
            Lobby.Fresh();
            Photon.Pun.PhotonView view = MenuPageLobby.instance.menuPlayerListedList[0].playerAvatar.photonView;
            // Lobby.Fresh reuses these listed players and never resets the owner, so the finally
            // below must restore it.
            view.OwnerActorNr = Lobby.Peer;
            try
            {
                Reactions.Show(Lobby.Local, "gg");
                Reactions.Show(Lobby.Peer, "gg");
                // A zero-length frame lets the stage place both reactions without time passing, so
                // the sticker still sits where it leaves from.
                Host.RunFrame(0f);
                Assert.False(Drawn(Lobby.Local));
                Assert.Equal(new Vector2(-600f, 100f), Part<RawImage>(Lobby.Peer, "Sticker").rectTransform.anchoredPosition);
            }
            finally
            {
                view.OwnerActorNr = Lobby.Local;
            }
        }

        // A sender's objects on the stage, found by the names the stage gives them.
        private static T Part<T>(int actor, string name) where T : Graphic =>
            Object.FindObjectsOfType<T>().SingleOrDefault(g => g.gameObject.name == name
                && g.transform.parent.gameObject.name == "Reaction " + actor);

        /// <summary>
        /// Particles are matched by name prefix, since one sender can have several.
        /// </summary>
        private static RawImage[] Particles(int actor) =>
            Object.FindObjectsOfType<RawImage>().Where(g => g.gameObject.name.StartsWith("Particle ")
                && g.transform.parent.gameObject.name == "Reaction " + actor).ToArray();

        /// <summary>
        /// The bubble check short-circuits, so the sticker is looked up only when an enabled bubble
        /// exists.
        /// </summary>
        private static bool Drawn(int actor) =>
            Part<ReactionBubbleGraphic>(actor, "Bubble")?.enabled == true && Part<RawImage>(actor, "Sticker").enabled;
    }
}
