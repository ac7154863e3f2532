using System;
using System.IO;
using System.Linq;
using LobbyReactions.UI;
using Xunit;
using A = LobbyReactions.UI.ReactionAnimCore;

namespace LobbyReactions.Tests
{
    public class AnimRuleTests
    {
        [Fact]
        public void EveryReactionShipsAPlayableScript()
        {
            Assert.All(ReactionsCore.Ids, id => Assert.True(A.Scripts.ContainsKey(id), id));
            foreach (A.Script script in A.Scripts.Values)
            {
                Assert.True(A.Validate(script, out string why), script.Code + ": " + why);
            }
        }

        private static A.Move Move(float start, float length, A.Shape shape, float hz = 2f, float damping = 0f, A.Track track = null) =>
            new A.Move(A.Channel.Y, start, length, 4f, shape, hz, damping, 0f, track);

        public static readonly TheoryData<object, object, string> Bad = new()
        {
            { Move(2.5f, 1f, A.Shape.Bump), null, "a move outside the 3 s" },
            { Move(0f, 1f, (A.Shape)99), null, "an unknown shape" },
            { Move(0.5f, 1f, A.Shape.Rise), null, "a Rise that does not start at 0 s" },
            { Move(0f, 1f, A.Shape.Spring, hz: 0f), null, "a spring without a frequency, with a damping outside 0 to 1, or a negative hold" },
            { Move(0f, 1f, A.Shape.Spring, damping: 1f), null, "a spring without a frequency, with a damping outside 0 to 1, or a negative hold" },
            { Move(0f, 1f, A.Shape.Keys), null, "a keyed move without a valid track" },
            { Move(0f, 1f, A.Shape.Keys, track: new A.Track(false, .5f, 0f, 1f, 1f)), null, "a keyed move without a valid track" },
            { null, new A.Emitter { Sprite = (A.Sprite)99 }, "an unknown sprite" },
            { null, new A.Emitter { Count = 0 }, "an emitter without particles or life" },
            { null, new A.Emitter { LifeMin = 1f, LifeMax = .5f }, "an emitter without particles or life" },
            { null, new A.Emitter { SizeOverLife = new A.Track(false, 0f, 1f, 1f) }, "an emitter with a size curve that is not valid" },
            { null, new A.Emitter { SpawnStart = 2f, LifeMax = 1f }, "particles outliving the reaction" },
            { null, new A.Emitter { Count = 25, SpawnLength = 0f }, "more than 24 particles at once" },
        };

        [Theory]
        [MemberData(nameof(Bad))]
        public void AScriptThatCannotPlayIsRefusedWithItsReason(object move, object emitter, string reason)
        {
            var script = new A.Script("bad", move == null ? new A.Move[0] : new[] { (A.Move)move },
                emitter == null ? new A.Emitter[0] : new[] { (A.Emitter)emitter });
            Assert.False(A.Validate(script, out string why));
            Assert.Equal(reason, why);
        }

        // A 200 px square body; the tail stops short of the head by TipToHead, and at most TailMax out.
        [Theory]
        [InlineData(0f, 0f, 1f, false, 0f, 0f)]
        [InlineData(140f, 0f, 1f, false, 0f, 0f)]
        [InlineData(float.NaN, 0f, 1f, false, 0f, 0f)]
        [InlineData(200f, 0f, 1f, true, 160.375f, 0f)]
        [InlineData(200f, 0f, 2f, true, 180.1875f, 0f)]
        [InlineData(0f, -200f, 1f, true, 0f, -160.375f)]
        [InlineData(400f, 0f, 1f, true, 190f, 0f)]
        public void TheTailIsAimedFromTheFaceTheHeadIsOffAndHiddenWhileTheHeadIsOverTheBody(float headX, float headY, float scale,
            bool visible, float tipX, float tipY)
        {
            var tail = new BubbleTail { Visible = true };
            ReactionBubbleLayout.AimTail(new A.Extent(100f, 100f, 100f, 100f), headX, headY, scale, tail);
            Assert.Equal(visible, tail.Visible);
            if (!visible) return;
            Assert.Equal(tipX, tail.TipX, 3);
            Assert.Equal(tipY, tail.TipY, 3);
            float baseX = tail.UpperX[0] - tail.LowerX[0], baseY = tail.UpperY[0] - tail.LowerY[0];
            Assert.Equal(2 * ReactionBubbleLayout.TailHalfBase, MathF.Sqrt(baseX * baseX + baseY * baseY), 3);
        }

        private static byte[] Wav(int dataBytes)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write("RIFF"u8); w.Write(36 + dataBytes); w.Write("WAVEfmt "u8); w.Write(16);
            w.Write((short)1); w.Write((short)1); w.Write(22050); w.Write(44100); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8); w.Write(dataBytes); w.Write(new byte[dataBytes]);
            return stream.ToArray();
        }

        [Fact]
        public void PlainMonoPcmReadsAsSamplesInOneUpToTheCap()
        {
            byte[] wav = Wav(4);
            wav[45] = 0x40;
            wav[47] = 0x80;
            Assert.True(WavPcm.TryRead(wav, out float[] samples, out int rate));
            Assert.Equal(new[] { 0.5f, -1f }, samples);
            Assert.Equal(22050, rate);
            Assert.True(WavPcm.TryRead(Wav(WavPcm.MaxBytes - 44), out _, out _));
            Assert.False(WavPcm.TryRead(Wav(WavPcm.MaxBytes - 42), out _, out _));
        }

        [Theory]
        [InlineData(0, 'X')]   // not RIFF
        [InlineData(8, 'X')]   // not WAVE
        [InlineData(4, 41)]    // a declared size that is not the file's
        [InlineData(12, 'X')]  // no format before the data
        [InlineData(16, 14)]   // a format too short
        [InlineData(20, 3)]    // not plain PCM
        [InlineData(22, 2)]    // stereo
        [InlineData(25, 0)]    // 34 Hz
        [InlineData(26, 3)]    // 218658 Hz
        [InlineData(34, 8)]    // 8 bit
        [InlineData(36, 'X')]  // no data
        [InlineData(40, 3)]    // half a sample
        [InlineData(40, 6)]    // data past the end
        public void AnythingButPlainMonoPcmIsRefused(int at, int value)
        {
            byte[] wav = Wav(4);
            wav[at] = (byte)value;
            Assert.False(WavPcm.TryRead(wav, out float[] samples, out _));
            Assert.Empty(samples);
        }
    }
}
