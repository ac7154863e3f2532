using System;

namespace LobbyReactions.UI
{
    // The deterministic core of a reaction's animation, with no Unity in it, so the render can be
    // tested without Unity: the moves of the picture, and the emitters of the effects that play around it.
    // A script is the whole of a reaction's look.
    internal static partial class ReactionAnimCore
    {
        internal enum Channel { X, Y, ScaleX, ScaleY, Rotation, Red }

        internal enum Shape { Bump, Hop, Shake, Wave, Pulse, Rise, Spring, UiSpring, Keys }

        internal enum Sprite { Coin, Sparkle, Shard, Droplet, Dust, Wisp, Star, Steam, Z, Question, Ember, Confetti, Mote }

        internal readonly struct Move
        {
            internal readonly Channel Channel; internal readonly float Start, Length, Amount, Hz;
            internal readonly Shape Shape; internal readonly float Damping, Hold; internal readonly Track Track;
            internal Move(Channel channel, float start, float length, float amount, Shape shape,
                float hz, float damping = 0f, float hold = 0f, Track track = null)
            { Channel = channel; Start = start; Length = length; Amount = amount; Shape = shape;
              Hz = hz; Damping = damping; Hold = hold; Track = track; }
        }

        // A keyed curve of (time, value) pairs, sampled linearly; a looping one wraps at its last key.
        internal sealed class Track
        {
            private readonly float[] times; private readonly float[] values;
            private readonly float offset; internal readonly bool Loop; internal readonly bool IsValid;
            internal Track(bool loop, params float[] pairs) : this(loop, Half(pairs, 0), Half(pairs, 1), 0f, pairs != null && pairs.Length % 2 == 0) { }
            private Track(bool loop, float[] times, float[] values, float offset, bool even)
            {
                Loop = loop; this.times = times; this.values = values; this.offset = offset;
                // Valid only with whole pairs, at least two keys, the first at time 0, strictly
                // rising times and finite values; rising times keep the interpolation divisor
                // nonzero, and an invalid track samples as 0 everywhere.
                bool ok = even && times.Length >= 2 && times[0] == 0f;
                for (int i = 0; ok && i < times.Length; i++)
                    ok = !float.IsNaN(values[i]) && !float.IsInfinity(values[i]) && !float.IsInfinity(times[i]) && (i == 0 || times[i] > times[i - 1]);
                IsValid = ok;
            }
            private static float[] Half(float[] pairs, int which)
            {
                // A null list yields no keys, which then fails validation.
                if (pairs == null) return new float[0];
                float[] half = new float[pairs.Length / 2];
                for (int i = 0; i < half.Length; i++) half[i] = pairs[2 * i + which];
                return half;
            }
            internal float At(float time)
            {
                if (!IsValid) return 0f;
                // The last key's time is the loop period; the offset is added in double so a large
                // shift from From loses less precision.
                float period = times[times.Length - 1]; double t = time + (double)offset;
                // C# % keeps the dividend's sign, so a negative time is lifted into range: with
                // period 2, t = -0.5 gives -0.5 and then 1.5.
                if (Loop) { t %= period; if (t < 0) t += period; }
                else { if (t <= 0) return values[0]; if (t >= period) return values[values.Length - 1]; }
                for (int i = 1; i < times.Length; i++)
                {
                    // The negated test stops at the first key not behind t, so a time exactly on a
                    // key uses the segment that ends there.
                    if (!(t > times[i]))
                    {
                        double span = (double)times[i - 1];
                        double u = (t - span) / (times[i] - span);
                        return (float)(values[i - 1] + (values[i] - values[i - 1]) * u);
                    }
                }
                return values[values.Length - 1];
            }
            /// <summary>
            /// Shares the key arrays and moves the sampling start by seconds, so From(1).At(0)
            /// equals At(1); passing IsValid keeps an invalid track invalid.
            /// </summary>
            internal Track From(float seconds) { return new Track(Loop, times, values, offset + seconds, IsValid); }
        }

        internal sealed class Emitter
        {
            internal Sprite Sprite;
            internal int Count = 6;
            internal float SpawnStart = 0.55f, SpawnLength = 0.2f;
            internal float OriginX, OriginY;
            internal float Spread = 60f;
            internal float Angle;
            internal bool Radial; // spread the particles around the circle instead of a spread
            internal float SpeedMin = 200f, SpeedMax = 360f;
            internal float Gravity = 800f, Spin = 180f;
            internal float SwayAmp, SwayHz;
            internal float LifeMin = 0.7f, LifeMax = 1f;
            internal float Size = 48f, ScaleStart = 1f, ScaleEnd = 0.6f;
            internal uint Tint = 0xFFFFFF;
            internal bool Palette; // confetti holds to a fixed palette in place of its tint
            internal bool Sphere; // motes launch through a sphere, not a circle
            internal Track SizeOverLife; // size over the particle's life, in place of the start and end scale
        }

        internal sealed class Script
        {
            internal readonly string Code;
            internal readonly Move[] Moves;
            internal readonly Emitter[] Emitters;
            internal readonly Extent Reach; // how far the script can carry the sticker off it's anchor, in design px
            /// <summary>
            /// Reach is measured once here; the arrays are stored as passed, so changing them
            /// afterwards leaves Reach stale.
            /// </summary>
            internal Script(string code, Move[] moves, Emitter[] emitters)
            { Code = code; Moves = moves; Emitters = emitters; Reach = MeasureReach(this); }
        }

        // The farthest the sticker can be carried off it's resting anchor by this script, per side, in design px.
        internal readonly struct Extent
        {
            internal readonly float Left, Right, Up, Down;
            internal Extent(float left, float right, float up, float down)
            { Left = left; Right = right; Up = up; Down = down; }
        }

        internal struct Particle
        {
            internal Sprite Sprite; internal float X, Y, Rotation, Size, Alpha; internal uint Tint;
        }

        internal sealed class Frame
        {
            internal int Phase; // 0 = launch, 1 = moment, 2 = settle
            internal int FrameIndex;
            internal float Flight, FlightScale;
            internal float X, Y, ScaleX, ScaleY, Rotation, Alpha, Red;
            internal int ParticleCount;
            /// <summary>
            /// Sized at MaxParticles once per frame object.
            /// </summary>
            internal readonly Particle[] Particles = new Particle[MaxParticles];
        }
    }
}
