/*
 * Checks the reaction art. Every sticker and particle named in ReactionArt must load at its
 * declared size, and every sound must warm without a logged failure. A bad PNG header must be
 * refused with a warning line, and a flipbook frame that failed to load must fall back to an
 * earlier one. The Png helper at the end builds a 33-byte, header-only buffer, so Decode can be
 * fed without a real image.
 */
using System.Linq;
using BepInEx.Logging;
using LobbyReactions.UI;
using Xunit;

namespace LobbyReactions.Tests
{
    public class ArtTests
    {
        [Fact]
        public void EveryStickerParticleAndSoundIsInTheAssemblyAtItsSize()
        {
            Lobby.Start();
            foreach (string[][] phases in ReactionArt.Frames.Values)
            {
                foreach (string file in phases.SelectMany(p => p))
                {
                    // A texture that did not load gives null through ?., and null never equals the
                    // size, so a missing file fails here as well as a wrong-sized one.
                    Assert.Equal(ReactionArt.StickerSize, ReactionTextures.Sticker(file)?.width);
                }
            }
            foreach (string file in ReactionArt.Particles)
            {
                Assert.Equal(ReactionArt.ParticleSize, ReactionTextures.Particle(file)?.height);
            }
            ReactionSounds.WarmAll();
            Assert.DoesNotContain(ManualLogSource.Lines, l => l.Contains(": LobbyReactions.Reaction") || l.Contains("plays silently"));
        }

        [Theory]
        [InlineData(96, "is 96x96 px, not 320x320")]
        [InlineData(0, "does not start with a PNG signature and an IHDR chunk")]
        public void AWrongSizeOrNoPngIsRefusedWithItsLine(int size, string why)
        {
            Lobby.Start();
            // Size 0 picks the no-PNG case: a zero-filled buffer has no signature.
            byte[] bytes = size == 0 ? new byte[64] : Png(size);
            Assert.Null(ReactionTextures.Decode("bad.png", bytes, ReactionArt.StickerSize));
            Assert.Equal($"[Warning:LobbyReactions] Reactions: bad.png {why} - refused", ManualLogSource.Lines.Last());
        }

        [Fact]
        public void AFrameThatFailedFallsBackToOneThatLoaded()
        {
            // The moment's third frame is gone: the one before it is drawn; a whole phase gone draws the moment.
            int[] counts = { 2, 4, 2 };
            // Phase 1 frame 2 is marked failed, so frame 1 of the same phase comes back. Below,
            // all of phase 2 is marked failed, so phase 1 frame 0 comes back.
            Assert.Equal(1, ReactionAnimCore.FrameToDraw(1, 2, (p, i) => p == 1 && i == 2, counts, out int phase));
            Assert.Equal(1, phase);
            Assert.Equal(0, ReactionAnimCore.FrameToDraw(2, 1, (p, i) => p == 2, counts, out phase));
            Assert.Equal(1, phase);
        }

        internal static byte[] Png(int size)
        {
            var png = new byte[33];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
            // The byte cast keeps only the low byte, which is enough for the sizes these tests
            // pass.
            png[19] = png[23] = (byte)size;
            return png;
        }
    }
}
