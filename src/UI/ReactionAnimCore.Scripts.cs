/*
 * Evaluates a reaction sticker at any time t on a fixed 3-second timeline. It uses no state that
 * changes from call to call, so the same script, time and seed always give the same Frame.
 * EvaluateSticker sets the phase and the flight: out from the head to the anchor during the
 * launch, held, then back during the settle. It then adds every timed Move of the script, channel
 * by channel. Evaluate adds a picture frame index chosen per phase, and the particles of each
 * emitter, rebuilt each call from a hash of seed, emitter index and particle index. BuildScripts
 * fills Scripts once, and each Script measures its Reach from EvaluateSticker, which Anchor uses
 * to keep the sticker on screen. Validate and Playable filter scripts before play.
 */
using System;
using System.Collections.Generic;

namespace LobbyReactions.UI
{
    // The animation engine, and the scripts themselves.
    internal static partial class ReactionAnimCore
    {
        /// <summary>
        /// Length of every reaction in seconds; t is clamped to 0..Duration, and Validate rejects
        /// moves or particles that run past it.
        /// </summary>
        internal const float Duration = 3f;
        /// <summary>
        /// End of the flight out: until here the sticker travels from the head toward its anchor,
        /// growing from StartScale.
        /// </summary>
        internal const float LaunchEnd = .35f;
        internal const float WindUpEnd = .55f;
        /// <summary>
        /// Start of the settle phase (phase 2); the moment phase runs from Hit to here.
        /// </summary>
        internal const float MomentEnd = 1.9f;
        /// <summary>
        /// From here to Duration the sticker flies back toward the head and shrinks.
        /// </summary>
        internal const float SettleEnd = 2.6f;
        /// <summary>
        /// Scale at t = 0 and at t = Duration, so the sticker pops out of and back into the head
        /// small.
        /// </summary>
        internal const float StartScale = .15f;
        /// <summary>
        /// Cap on particles in one frame; it sizes Frame.Particles, and both Emit and Validate hold
        /// to it.
        /// </summary>
        internal const int MaxParticles = 24;
        /// <summary>
        /// Side of the unscaled sticker in design px; MeasureReach uses half of it as the sticker's
        /// half extent.
        /// </summary>
        internal const float StickerPx = 280f;
        internal const float AnchorDx = 190f;
        internal const float AnchorDy = 70f;
        /// <summary>
        /// Extra height of the flight path at its midpoint, where sin(pi * u) is 1.
        /// </summary>
        internal const float ArcHeight = 40f;
        /// <summary>
        /// Start of the moment phase (phase 1); EvaluateSticker uses it for the phase and Evaluate
        /// for the moment's frame clock.
        /// </summary>
        private const float Hit = .55f;
        /// <summary>
        /// Seconds over which EaseOut ramps keyed moves in and springs out, so none of them starts
        /// or stops with a jump.
        /// </summary>
        internal const float EdgeFade = .06f;
        /// <summary>
        /// Sampling rate MeasureReach uses over the held span.
        /// </summary>
        internal const int ReachSamplesPerSecond = 600;
        /// <summary>
        /// Pixels added to each side of a measured reach.
        /// </summary>
        internal const float ReachPad = 1f;
        private const float TwoPi = 6.2831855f;
        /// <summary>
        /// Frequencies are in Hz and dampings must lie in [0, 1) for SpringAt, which Validate
        /// checks for every spring move.
        /// </summary>
        private const float LookHz = 2.387324f;
        private const float LookDamping = .3f;
        private const float TiltHz = 2.387324f;
        private const float TiltDamping = .5f;
        private const float SideHz = 2.387324f;
        private const float SideDamping = .6f;
        /// <summary>
        /// Hold in seconds for the tilt springs: SpringAt steps up, stays for this long, then steps
        /// back.
        /// </summary>
        private const float TiltHold = .25f;

        /// <summary>
        /// Keyed curves of (time, value) pairs with values within -1..1, scaled by each move's
        /// Amount; the first argument says whether the curve loops at its last key. A Keys move
        /// samples them at its elapsed time times its speed, and From shifts where sampling starts.
        /// </summary>
        internal static class ClipTracks
        {
            /// <summary>
            /// Loops every .417 s; played over MomentEnd - Hit = 1.35 s, as in "loot", it repeats a
            /// little over three times.
            /// </summary>
            internal static readonly Track SprintBounce = new Track(true,
                0f, 1f, .017f, .89f, .033f, .6f, .083f, -.6f, .1f, -.89f, .117f, -1f, .133f, -.85f, .15f, -.48f, .183f, .48f, .2f, .85f, .217f, 1f, .233f, .85f, .25f, .48f, .283f, -.48f, .3f, -.85f, .317f, -1f, .333f, -.85f, .35f, -.48f, .383f, .48f, .4f, .85f, .417f, 1f);
            internal static readonly Track SprintRoll = new Track(true,
                0f, 0f, .017f, -.35f, .033f, -.6f, .05f, -.76f, .083f, -.93f, .133f, -.95f, .15f, -.88f, .183f, -.56f, .25f, .42f, .283f, .8f, .317f, .98f, .333f, 1f, .367f, .84f, .383f, .65f, .4f, .39f, .417f, 0f);
            /// <summary>
            /// Does not loop: starts at -1, crosses 0 at .05 s and holds 0 after .3 s. Because the
            /// Keys shape multiplies by EaseOut(dt), the opening -1 is faded in. At dt = .03 the
            /// track gives -.4 and EaseOut gives .5, so the move is -.2 times its Amount.
            /// </summary>
            internal static readonly Track LandSquash = new Track(false,
                0f, -1f, .05f, 0f, .067f, .17f, .1f, .2f, .167f, .01f, .3f, 0f);
            /// <summary>
            /// Loops every 2 s; "love", "bruh" and "sus" start it .2 s in.
            /// </summary>
            internal static readonly Track StandBreath = new Track(true,
                0f, .38f, .083f, .73f, .167f, .93f, .267f, 1f, .367f, .95f, .567f, .61f,
                1.1f, -.67f, 1.25f, -.91f, 1.4f, -1f, 1.617f, -.9f, 1.767f, -.67f, 1.883f, -.26f, 2f, .38f);
            /// <summary>
            /// Loops every 2 s; "sleepy" starts it 1.8 s in.
            /// </summary>
            internal static readonly Track CrouchBreath = new Track(true,
                0f, 1f, .167f, .92f, .3f, .73f, .417f, .41f, .617f, -.42f,
                .7f, -.69f, .817f, -.92f, .967f, -1f, 1.133f, -.93f, 1.267f, -.75f, 1.383f, -.43f,
                1.583f, .35f, 1.683f, .65f, 1.833f, .9f, 2f, 1f);
            internal static readonly Track CrouchMoveSway = new Track(true,
                0f, 0f, .117f, -.6f, .2f, -.86f, .3f, -.97f, .45f, -.93f, .517f, -.83f, .567f, -.65f, .617f, -.37f,
                .717f, .36f, .8f, .75f, .883f, .93f, 1f, 1f, 1.1f, .95f, 1.167f, .83f, 1.233f, .57f, 1.333f, 0f);
            internal static readonly Track DuckWaddleBob = new Track(true,
                0f, .89f, .033f, .57f, .083f, -1f, .183f, -.94f, .217f, -.57f, .3f, .79f,
                .317f, .94f, .35f, 1f, .433f, .89f, .45f, .66f, .467f, .21f, .5f, -1f,
                .583f, -1f, .617f, -.69f, .683f, .69f, .7f, .91f, .733f, 1f, .833f, .89f);
            internal static readonly Track DuckAttackThrash = new Track(true,
                0f, 1f, .033f, .96f, .067f, .76f, .083f, .53f,
                .117f, -.13f, .133f, -.38f, .167f, -.68f, .217f, -.88f, .267f, -.93f,
                .3f, -.9f, .317f, -.8f, .333f, -.55f, .367f, .44f, .383f, .69f, .417f, .91f, .483f, 1f);
            internal static readonly Track DuckBiteSquash = new Track(true,
                0f, 0f, .117f, 0f, .133f, -.1f, .183f, -.9f, .2f, -1f, .233f, 0f, .383f, 0f,
                .4f, -.26f, .417f, -.74f, .433f, -1f, .45f, -.74f, .467f, -.26f, .483f, 0f);
            internal static readonly Track DuckDetransSquash = new Track(true,
                0f, 0f, .167f, -.14f, .55f, -.88f, .7f, -1f, .733f, -1f, .75f, -.93f, .767f, -.76f,
                .817f, -.03f, .833f, .14f, .85f, .21f, .9f, 0f, 1.05f, 0f);
            internal static readonly Track BowtieNoticeRoll = new Track(true,
                0f, 0f, .05f, .02f, .083f, .3f, .133f, .83f, .167f, 1f, .217f, .93f, .25f, .74f,
                .283f, .32f, .317f, -.29f, .333f, -.46f, .35f, -.5f, .383f, -.37f, .45f, .24f,
                .5f, .42f, .533f, .39f, .6f, .03f, .617f, 0f, .783f, 0f);
            internal static readonly Track BowtieScreamThrob = new Track(true,
                0f, 0f, .05f, -.02f, .1f, -.13f, .133f, -.36f, .15f, -.67f, .167f, -.87f, .217f, -1f,
                .267f, -.95f, .3f, -.05f, .367f, .05f, .4f, .04f, .433f, -.07f,
                .45f, -.22f, .467f, -.56f, .483f, -.82f, .5f, -.93f, .567f, -.99f, .583f, -.95f,
                .617f, -.03f, .633f, 0f);
            internal static readonly Track RobeShiver = new Track(true,
                0f, 0f, .033f, .59f, .083f, .64f, .117f, -.32f, .15f, -.33f, .167f, -.24f,
                .183f, .3f, .2f, .67f, .217f, .04f, .233f, -.9f, .25f, -.71f, .267f, 0f,
                .3f, .57f, .35f, .67f, .383f, -.33f, .433f, -.33f, .467f, .67f, .5f, -1f,
                .517f, 0f, .55f, .59f, .6f, .67f, .633f, -.33f, .683f, 0f);
            internal static readonly Track MachineShake = new Track(true,
                0f, .01f, .033f, -1f, .05f, -.49f, .067f, .47f, .083f, .98f, .1f, .84f, .15f, -.25f,
                .167f, -.39f, .183f, -.33f, .25f, .43f, .267f, .5f, .283f, .31f, .317f, -.55f,
                .333f, -.74f, .35f, -.47f, .383f, .71f, .4f, .98f, .417f, .86f, .483f, -.55f,
                .5f, -.67f, .533f, -.06f, .567f, .01f, .6f, -1f, .617f, -.49f, .633f, .47f,
                .65f, .98f, .667f, .84f, .717f, -.25f, .733f, -.39f, .75f, -.26f, .783f, .32f,
                .8f, .48f, .883f, .12f, .933f, .87f, .95f, .77f, 1f, .01f);
            /// <summary>
            /// Does not loop; used with CrouchRise for the squats in "teabag", which play these two
            /// at their own speeds.
            /// </summary>
            internal static readonly Track CrouchDrop = new Track(false,
                0f, 0f, .033f, -.04f, .067f, -.21f, .117f, -.81f, .15f, -.99f, .183f, -1f,
                .2f, -.89f, .233f, -.82f, .333f, -1f);
            internal static readonly Track CrouchRise = new Track(false,
                0f, -1f, .017f, -.94f, .033f, -.77f, .083f, -.1f, .1f, .03f, .117f, .08f,
                .15f, .09f, .25f, -.03f, .333f, 0f);
            internal static readonly Track HunterAimBody = new Track(false,
                0f, -.5f, .1f, -.58f, .133f, -.52f, .3f, .68f, .333f, .85f, .383f, .98f,
                .433f, .99f, .483f, .85f, .5f, .71f, .533f, .31f, .55f, .26f, .7f, .33f, .833f, .31f);
            internal static readonly Track ThrowerThrow = new Track(false,
                0f, 0f, .033f, -.03f, .067f, -.15f, .133f, -.77f, .167f, -.91f,
                .333f, -.72f, .35f, -.64f, .367f, -.46f, .4f, .77f, .417f, .97f, .433f, 1f,
                .533f, .81f, .683f, .73f, .7f, .65f, .733f, .15f, .75f, .01f, .767f, -.05f,
                .933f, 0f);
            internal static readonly Track UpscreamShudder = new Track(false,
                0f, 0f, .017f, -.33f, .05f, -.47f, .067f, .22f, .083f, .51f,
                .117f, -.72f, .133f, -1f, .15f, -.96f, .183f, -.44f, .2f, .12f, .217f, .14f,
                .25f, -.32f, .267f, -.74f, .283f, -.76f, .317f, -.41f, .333f, -.07f, .383f, -.22f,
                .433f, -.19f, .467f, .11f, .517f, -.18f, .617f, -.07f, .667f, -.39f, .75f, .29f,
                .817f, -.28f, .883f, -.06f, .917f, -.1f, .967f, -.38f, .983f, -.21f);
            internal static readonly Track HeadBiteRear = new Track(false,
                0f, 0f, .033f, -.03f, .067f, -.17f, .083f, -.36f, .1f, -.75f, .117f, -.91f,
                .183f, -1f, .2f, -.85f, .233f, -.13f, .25f, .13f, .267f, .15f, .3f, 0f,
                .333f, -.03f, .9f, 0f);
            internal static readonly Track TumbleMoveRoll = new Track(true,
                0f, -1f, .017f, -.91f, .033f, -.67f, .05f, -.23f, .067f, .28f, .083f, .69f,
                .1f, .92f, .117f, 1f, .133f, .96f, .15f, .77f, .167f, .43f,
                .2f, -.53f, .217f, -.89f, .233f, -1f);
        }
        /// <summary>
        /// Curves over a particle's life, sampled at age / life, so their last key sits at 1.
        /// </summary>
        internal static class ParticleCurves
        {
            /// <summary>
            /// Starts and ends at 0, so a mote grows from nothing and shrinks to nothing.
            /// </summary>
            internal static readonly Track LoveMoteSize = new Track(false,
                0f, 0f, .017f, .1f, .05f, .66f, .067f, .83f, .1f, .97f,
                .133f, 1f, .2f, .91f, .3f, .56f, .35f, .45f, .533f, .57f, .683f, .2f,
                .817f, .28f, 1f, 0f);
        }

        /// <summary>
        /// Mixes the actor and the start time into the particle seed. The product wraps because it
        /// is unchecked, and the start becomes whole milliseconds: actor 0 at start 1.5 gives 1500.
        /// </summary>
        internal static uint Seed(int actor, float start)
        {
            unchecked { return (uint)(actor * -1640531535) ^ (uint)(start * 1000f); }
        }

        /// <summary>
        /// Shorthand that takes the reach from the script and the sideways offset from AnchorDx.
        /// </summary>
        internal static void Anchor(Script s, float headX, float headY, float screenW, float screenH,
            out float ax, out float ay) { Anchor(s.Reach, AnchorDx, headX, headY, screenW, screenH, out ax, out ay); }

        // Places the sticker beside and above the head, clamped so that the script's reach stays on screen.
        internal static void Anchor(Extent reach, float dx, float headX, float headY, float screenW, float screenH,
            out float ax, out float ay)
        {
            // The lower bound is the reach on the left and the upper bound is what the right-hand
            // reach leaves of the screen. Math.Max keeps the upper bound from falling below the
            // lower one, so on a screen too narrow the left side wins. Example: headX 1800 + 190 =
            // 1990, screenW 1920, Right 160, so ax = 1760.
            ax = Clamp(headX + dx, reach.Left, Math.Max(reach.Left, screenW - reach.Right));
            // Y grows upward here, since Up is taken off the screen height and Down is the floor.
            // ay is headY + 70, clamped to [Down, screenH - Up].
            ay = Clamp(headY + AnchorDy, reach.Down, Math.Max(reach.Down, screenH - reach.Up));
        }

        // The nearest frame at or before the index in its phase that is still there, wrapping around;
        // failing that, the first frame that is there in another phase.
        internal static int FrameToDraw(int phase, int index, Func<int, int, bool> gone, int[] phaseCounts, out int drawPhase)
        {
            // Stays -1 whenever no frame is found.
            drawPhase = -1;
            // A phase outside 0..2, or counts that are not exactly three, yields -1 at once.
            if (phase < 0 || phase > 2 || phaseCounts == null || phaseCounts.Length != 3) return -1;
            int count = phaseCounts[phase];
            if (count > 0)
            {
                // Clamps the asked index into the phase's range, so an index past the end starts
                // the search at the last frame.
                int from = Math.Max(0, Math.Min(index, count - 1));
                for (int back = 0; back < count; back++)
                {
                    // Walks back with wrap-around. With count 5 and from 1, candidates go 1, 0, 4,
                    // 3, 2, and the first that gone() refuses to skip is drawn.
                    int candidate = (from - back + count) % count;
                    if (!gone(phase, candidate)) { drawPhase = phase; return candidate; }
                }
            }
            // The phase has no usable frame, so the others are tried in FallbackPhases order
            // (moment, launch, settle), taking the lowest usable index in each.
            foreach (int other in FallbackPhases)
            {
                if (other == phase) continue;
                for (int i = 0; i < phaseCounts[other]; i++)
                {
                    if (!gone(other, i)) { drawPhase = other; return i; }
                }
            }
            // No phase has a frame left to draw.
            return -1;
        }

        /// <summary>
        /// Looping frame index for an elapsed time: count 8 at rate 12 and elapsed 1 s gives
        /// 12.001, so frame 12 % 8 = 4.
        /// </summary>
        internal static int FrameIndex(float elapsed, int count, float rate)
        {
            // One frame, a rate that is not positive, or an elapsed time that is zero, negative or
            // NaN all give frame 0.
            if (count <= 1 || !(rate > 0) || !(elapsed > 0)) return 0;
            // The .001 lifts a product that falls just short of a whole frame through float
            // rounding up onto that frame.
            double frames = (double)elapsed * rate + .001;
            // Stops the cast to int from overflowing on very long elapsed times.
            if (frames >= int.MaxValue) return 0;
            return (int)frames % count;
        }

        /// <summary>
        /// Like FrameIndex but holds on the last frame instead of looping: count 8 at rate 12 gives
        /// 3 at .25 s and 7 from .584 s on.
        /// </summary>
        internal static int HeldIndex(float elapsed, int count, float rate)
        {
            if (count <= 1 || !(rate > 0) || !(elapsed > 0)) return 0;
            double frames = (double)elapsed * rate + .001;
            return frames >= count - 1 ? count - 1 : (int)frames;
        }

        // Played once, the moment's frames are spread over the whole moment.
        internal static float MomentRate(int count, float rate, bool momentOnce)
        {
            // Spreads count frames over the 1.35 s from Hit to MomentEnd. For 27 frames that is 20
            // per second, so HeldIndex reaches frame 26 at 1.3 s after Hit.
            return momentOnce ? count / (MomentEnd - Hit) : rate;
        }

        /// <summary>
        /// Splits scripts into those that pass Validate, keyed by code with ordinal matching, and
        /// refusals added to the caller's list as "code: reason". A later script with the same code
        /// replaces an earlier one that passed.
        /// </summary>
        internal static Dictionary<string, Script> Playable(IEnumerable<Script> scripts, List<string> refused)
        {
            Dictionary<string, Script> built = new Dictionary<string, Script>(StringComparer.Ordinal);
            foreach (Script s in scripts)
            {
                if (Validate(s, out string why)) built[s.Code] = s;
                else refused.Add(s.Code + ": " + why);
            }
            return built;
        }

        internal static void StickerPosition(Frame f, float headX, float headY, float anchorX, float anchorY,
            out float x, out float y)
        {
            // The move offsets X and Y are added on top of the point on the flight path.
            FlightPosition(f, headX, headY, anchorX, anchorY, out x, out y);
            x = x + f.X;
            y = y + f.Y;
        }

        // Offsets on a sticker are canvas pixels, +y up.
        internal static void FlightPosition(Frame f, float headX, float headY, float anchorX, float anchorY,
            out float x, out float y)
        {
            // Flight runs 0 at the head to 1 at the anchor, from EvaluateSticker.
            float u = f.Flight;
            x = headX + (anchorX - headX) * u;
            // Straight line plus an arc that peaks at u = .5. Head (0, 0), anchor (190, 70), u =
            // .5 gives x = 95 and y = 35 + 40 = 75.
            y = headY + (anchorY - headY) * u + ArcHeight * (float)Math.Sin(Math.PI * u);
        }

        internal static void Evaluate(Script s, float t, uint seed, Frame f, int[] phaseCounts, float rate, bool momentOnce = false)
        {
            // Times outside the timeline are clamped, so a late call shows the final state of the
            // settle.
            t = Clamp(t, 0, Duration);
            EvaluateSticker(s, t, f);
            // Without three phase counts, c is 1 and every frame index is 0. f.Phase is always
            // 0..2 after EvaluateSticker.
            int c = phaseCounts != null && phaseCounts.Length == 3 ? phaseCounts[f.Phase] : 1;
            // The launch frames play once from t = 0 and hold on the last; the settle frames do
            // the same from MomentEnd.
            if (f.Phase == 0) f.FrameIndex = HeldIndex(t, c, rate);
            else if (f.Phase == 2) f.FrameIndex = HeldIndex(t - MomentEnd, c, rate);
            else if (momentOnce)
            {
                // A moment played once spreads its frames over the whole moment via MomentRate.
                f.FrameIndex = HeldIndex(t - Hit, c, MomentRate(c, rate, true));
            }
            else f.FrameIndex = FrameIndex(t - Hit, c, rate);
            // The Frame is reused between calls, so the particle list is refilled from zero each
            // time.
            f.ParticleCount = 0;
            for (int i = 0; i < s.Emitters.Length; i++) Emit(s.Emitters[i], i, t, seed, f);
        }

        /// <summary>
        /// Computes only the sticker's phase, flight and move offsets, leaving the frame index and
        /// particles as they were.
        /// </summary>
        internal static void EvaluateMotion(Script s, float t, Frame f)
        {
            EvaluateSticker(s, Clamp(t, 0, Duration), f);
        }

        // Where the picture is: flown out through the launch, held, and flown back through the settle.
        private static void EvaluateSticker(Script s, float t, Frame f)
        {
            // Phase 0 before Hit, 1 until MomentEnd, 2 after.
            f.Phase = t < Hit ? 0 : t < MomentEnd ? 1 : 2;
            float u, sv, alpha;
            if (t < LaunchEnd)
            {
                // v runs 0 to 1 over the launch.
                float v = t / LaunchEnd;
                u = OutQuad(v);
                // OutBack passes 1 before it ends at 1, so the sticker briefly grows past full
                // size: about 1.08 of the way at v = .7.
                sv = Lerp(StartScale, 1f, OutBack(v));
                // v is divided by LaunchEnd once more, so alpha is full by t ≈ .1225 s, well
                // before the launch ends.
                alpha = Clamp01(v / LaunchEnd);
            }
            else if (t < SettleEnd) { u = 1; sv = 1; alpha = 1; }
            else
            {
                // v runs 0 to 1 over the last .4 s. At t = 2.8, v = .5 gives u = .75, scale .7875
                // and alpha about .83, as alpha holds 1 until v = .4 and then fades to 0 at v = 1.
                float v = (t - SettleEnd) / (Duration - SettleEnd);
                u = 1 - InQuad(v);
                sv = Lerp(1f, StartScale, InQuad(v));
                alpha = 1 - Clamp01((v - .4f) / .6f);
            }
            f.Flight = u; f.FlightScale = sv;
            // Scale moves multiply onto the flight scale, so they shrink and grow with it.
            float baseSx = sv, baseSy = sv;
            float posX = 0, posY = 0, rot = 0, red = 0;
            foreach (Move m in s.Moves)
            {
                // A move is live on its window with both ends included; outside it, it adds
                // nothing.
                if (t < m.Start || t > m.Start + m.Length) continue;
                // local is the fraction of the move done; a zero-length move counts as done, local
                // 1.
                float local = m.Length > 0 ? (t - m.Start) / m.Length : 1;
                float value = m.Amount * ShapeAt(m, local, t - m.Start);
                switch (m.Channel)
                {
                    case Channel.X: posX += value; break;
                    case Channel.Y: posY += value; break;
                    // Scale values act as (1 + value) factors, so overlapping scale moves compound
                    // rather than add: .05 and .05 give 1.1025.
                    case Channel.ScaleX: baseSx *= 1 + value; break;
                    case Channel.ScaleY: baseSy *= 1 + value; break;
                    case Channel.Rotation: rot += value; break;
                    // Red adds up across moves and is clamped to 0..1 below.
                    case Channel.Red: red += value; break;
                }
            }
            f.ScaleX = baseSx; f.ScaleY = baseSy;
            f.X = posX; f.Y = posY;
            f.Rotation = rot; f.Alpha = alpha; f.Red = Clamp01(red);
        }

        // How far the script carries the sticker off its anchor, per side, in design px:
        // the rotated, scaled sticker swept from the end of the launch to the start of the settle.
        private static Extent MeasureReach(Script s)
        {
            // A scratch Frame of its own, so measuring touches no caller's frame.
            Frame f = new Frame();
            double half = StickerPx / 2d;
            float left = 0, right = 0, up = 0, down = 0;
            // Samples run from index 210 to 1560, t = .35 to 2.6 s. The launch and settle, where
            // the sticker is smaller and on its way, are not sampled.
            int from = (int)Math.Round(LaunchEnd * (double)ReachSamplesPerSecond);
            int to = (int)Math.Round(SettleEnd * (double)ReachSamplesPerSecond);
            for (int i = from; i <= to; i++)
            {
                EvaluateSticker(s, i / (float)ReachSamplesPerSecond, f);
                // Rotation is in degrees.
                double ang = f.Rotation * Math.PI / 180;
                double ac = Math.Abs(Math.Cos(ang)), asn = Math.Abs(Math.Sin(ang));
                double hx = half * Math.Abs(f.ScaleX), hy = half * Math.Abs(f.ScaleY);
                // Half width and half height of the box around the rotated, scaled square. At 0
                // degrees and scale 1 both are 140; at 45 degrees both are about 198.
                float sax = (float)(hx * ac + hy * asn);
                float say = (float)(hx * asn + hy * ac);
                // Each side keeps its largest overhang. With sax 140 and X offset 10, left gets
                // 130 and right 150.
                left = Math.Max(left, sax - f.X);
                right = Math.Max(right, sax + f.X);
                down = Math.Max(down, say - f.Y);
                up = Math.Max(up, say + f.Y);
            }
            // Each side starts at 0 before sampling, so no reach is below ReachPad.
            return new Extent(left + ReachPad, right + ReachPad, up + ReachPad, down + ReachPad);
        }

        /// <summary>
        /// Checks a script against the limits the engine relies on, returning false with the first
        /// problem found and its reason.
        /// </summary>
        internal static bool Validate(Script s, out string error)
        {
            foreach (Move m in s.Moves)
            {
                // Each move must lie within 0..3 s, with 1e-4 s allowed for float rounding.
                if (m.Start < 0 || m.Length < 0 || m.Start + m.Length > Duration + 1e-4f)
                { error = "a move outside the 3 s"; return false; }
                if (!Enum.IsDefined(typeof(Shape), m.Shape))
                { error = "an unknown shape"; return false; }
                // Rise is evaluated by the default branch of ShapeAt, which is at full Amount when
                // the move starts, and a Rise must start at t = 0.
                if (m.Shape == Shape.Rise && m.Start != 0) { error = "a Rise that does not start at 0 s"; return false; }
                // The same bounds SpringAt checks for. The negated comparisons also turn NaN
                // frequencies, dampings and holds away.
                if (m.Shape == Shape.Spring && (!(m.Hz > 0) || !(m.Damping >= 0) || m.Damping >= 1 || !(m.Hold >= 0)))
                { error = "a spring without a frequency, with a damping outside 0 to 1, or a negative hold"; return false; }
                if (m.Shape == Shape.Keys && (m.Track == null || !m.Track.IsValid))
                { error = "a keyed move without a valid track"; return false; }
            }
            foreach (Emitter e in s.Emitters)
            {
                if (!Enum.IsDefined(typeof(Sprite), e.Sprite))
                { error = "an unknown sprite"; return false; }
                if (e.Count <= 0 || e.LifeMin <= 0 || e.LifeMax < e.LifeMin)
                { error = "an emitter without particles or life"; return false; }
                if (e.SizeOverLife != null && !e.SizeOverLife.IsValid)
                { error = "an emitter with a size curve that is not valid"; return false; }
                // The latest particle spawns at SpawnStart + SpawnLength plus up to .02 s of
                // jitter, and must be able to live LifeMax before the reaction ends.
                if (e.SpawnStart + e.SpawnLength + .02f + e.LifeMax > Duration + 1e-4f)
                { error = "particles outliving the reaction"; return false; }
            }
            // Counts live particles every 1/60 s from 0 to 3 s with seed 1, using the same spawn
            // and life rules as Emit.
            for (int i = 0; i <= 180; i++)
            {
                if (LiveCount(s, i / 60f, 1u) > MaxParticles)
                { error = "more than " + MaxParticles + " particles at once"; return false; }
            }
            // The reason is empty on success.
            error = "";
            return true;
        }

        /// <summary>
        /// Number of particles whose age at t lies in [0, life], over all emitters.
        /// </summary>
        private static int LiveCount(Script s, float t, uint seed)
        {
            int live = 0;
            for (int e = 0; e < s.Emitters.Length; e++)
            {
                Emitter em = s.Emitters[e];
                for (int i = 0; i < em.Count; i++)
                {
                    Spawn(em, e, i, seed, out float spawn, out float life, out _);
                    float age = t - spawn;
                    if (age >= 0 && age <= life) live++;
                }
            }
            return live;
        }

        // Each particle's path is fully determined by the seed, its emitter and its index.

        private static void Spawn(Emitter em, int emitter, int i, uint seed, out float spawn, out float life, out uint h)
        {
            // One hash per particle. Rand draws with different salts from it give independent
            // values for spawn, life, angle, speed and so on.
            h = Hash(seed, (uint)emitter, (uint)i);
            // Spreads the particles evenly over the spawn window; one particle spawns at its
            // start. Count 4, start .6, length 1 gives nominal spawns at .6, .933, 1.267 and 1.6.
            float e = em.Count == 1 ? 0 : i / (float)(em.Count - 1);
            // Jitter of up to ±.02 s around the nominal spawn time.
            spawn = em.SpawnStart + em.SpawnLength * e + .04f * (Rand(h, 1) - .5f);
            life = Lerp(em.LifeMin, em.LifeMax, Rand(h, 2));
        }

        private static void Emit(Emitter em, int emitter, float t, uint seed, Frame f)
        {
            for (int i = 0; i < em.Count; i++)
            {
                // The cap is shared across emitters through f.ParticleCount, so once it is reached
                // the later emitters add nothing.
                if (f.ParticleCount >= MaxParticles) return;
                Spawn(em, emitter, i, seed, out float spawn, out float life, out uint h);
                float age = t - spawn;
                // Particles not yet born or already dead are skipped, so the list holds only live
                // ones.
                if (age < 0 || age > life) continue;
                // Radial emitters space particles evenly around the circle from Angle (Count 5
                // gives 0, 72, 144 and so on). Others pick a random angle within Spread / 2 either
                // side of Angle.
                float a = em.Radial ? em.Angle + 360f * i / em.Count : em.Angle + em.Spread * (Rand(h, 3) - .5f);
                float speed = Lerp(em.SpeedMin, em.SpeedMax, Rand(h, 4));
                // Both factors use salt 8 and are the same number z, so speed is scaled by sqrt(1
                // - z²) with z uniform in [-1, 1].
                if (em.Sphere) speed *= (float)Math.Sqrt(1 - (2 * Rand(h, 8) - 1) * (2 * Rand(h, 8) - 1));
                double rad = a * Math.PI / 180;
                // Angles count from straight up toward +x: 0 degrees moves along +y and 90 degrees
                // along +x.
                float vx = (float)Math.Sin(rad) * speed, vy = (float)Math.Cos(rad) * speed;
                float u = age / life;
                // Writes straight into the frame's preallocated array, no allocation per particle.
                ref Particle p = ref f.Particles[f.ParticleCount++];
                p.Sprite = em.Sprite;
                // Straight-line drift plus a sideways sway whose phase is random per particle.
                p.X = em.OriginX + vx * age + em.SwayAmp * (float)Math.Sin(2 * Math.PI * em.SwayHz * age + 6.2832 * Rand(h, 5));
                // Positive gravity pulls toward -y (down); negative values, as for embers and
                // steam, make particles rise.
                p.Y = em.OriginY + vy * age - .5f * em.Gravity * age * age;
                // Spins at up to Spin degrees per second, in either direction.
                p.Rotation = em.Spin * (Rand(h, 6) * 2 - 1) * age;
                // A size curve, when set, replaces the start and end scale.
                float over = em.SizeOverLife != null ? em.SizeOverLife.At(u) : Lerp(em.ScaleStart, em.ScaleEnd, u);
                // Each particle gets a random size factor between .8 and 1.2.
                p.Size = em.Size * over * Lerp(.8f, 1.2f, Rand(h, 7));
                // Fades in over the first .08 s, holds until 70% of life, then fades linearly to
                // 0; at u = .85 alpha is .5.
                p.Alpha = Clamp01(Math.Min(1f, age / .08f) * (u < .7f ? 1 : 1 - (u - .7f) / .3f));
                p.Tint = em.Palette ? ConfettiAt(u) : em.Tint;
            }
        }

        // The confetti palette over a particle's life. The colors go linearly and are rounded per channel.
        private static readonly float[] ConfettiTimes = { .02f, .16f, .49f };
        /// <summary>
        /// One 0xRRGGBB color per entry of ConfettiTimes.
        /// </summary>
        private static readonly uint[] ConfettiColors = { 0xFFFFFF, 0xE3FF89, 0x57FF00 };

        /// <summary>
        /// Built once during type initialization; each Script measures its reach in its
        /// constructor, so all the sampling happens then.
        /// </summary>
        internal static readonly IReadOnlyDictionary<string, Script> Scripts = BuildScripts();

        /// <summary>
        /// Search order for FrameToDraw when a phase has nothing left: moment, then launch, then
        /// settle.
        /// </summary>
        private static readonly int[] FallbackPhases = { 1, 0, 2 };

        private static uint ConfettiAt(float u)
        {
            // n is the index of the last key.
            int n = ConfettiTimes.Length - 1;
            // Before the first key, or for NaN, the first color.
            if (!(u > ConfettiTimes[0])) return ConfettiColors[0];
            if (u >= ConfettiTimes[n]) return ConfettiColors[n];
            int j = 1;
            while (u > ConfettiTimes[j]) j++;
            // w is how far u lies between the two keys: u = .325 gives w = (.325 - .16) / (.49 -
            // .16) = .5.
            float w = (u - ConfettiTimes[j - 1]) / (ConfettiTimes[j] - ConfettiTimes[j - 1]);
            uint a = ConfettiColors[j - 1], b = ConfettiColors[j];
            unchecked
            {
                uint r = 0;
                // Shifts 16, 8 and 0 take the red, green and blue bytes; each is blended and
                // rounded alone, and the top byte stays 0.
                for (int sh = 16; sh >= 0; sh -= 8)
                {
                    float from = (a >> sh) & 0xFF, to = (b >> sh) & 0xFF;
                    r |= (uint)Math.Round(from + (to - from) * w) << sh;
                }
                return r;
            }
        }

        /// <summary>
        /// u is the fraction of the move done, dt the seconds since it started; each shape returns
        /// a multiplier of Amount, mostly within -1..1.
        /// </summary>
        private static float ShapeAt(Move m, float u, float dt)
        {
            switch (m.Shape)
            {
                // A half sine: 0 at both ends, 1 in the middle.
                case Shape.Bump: return (float)Math.Sin(Math.PI * u);
                // Hz bounces per second, never below 0, shrinking linearly to 0 by the end.
                case Shape.Hop: return (float)(Math.Abs(Math.Sin(Math.PI * m.Hz * dt))) * (1 - u);
                // A full sine at Hz that dies away linearly by the end; Quake and Jolt use it.
                case Shape.Shake: return (float)Math.Sin(2 * Math.PI * m.Hz * dt) * (1 - u);
                // A sine at Hz inside a half-sine window, so it swells and fades.
                case Shape.Wave: return (float)(Math.Sin(2 * Math.PI * m.Hz * dt) * Math.Sin(Math.PI * u));
                // Only the positive lobes, cubed to sharpen them, dying away linearly.
                case Shape.Pulse: return (float)(Math.Pow(Math.Max(0, Math.Sin(2 * Math.PI * m.Hz * dt)), 3)) * (1 - u);
                // The spring is faded to 0 over the last EdgeFade seconds so it does not stop with
                // a jump.
                case Shape.Spring: return SpringAt(dt, m.Hz, m.Damping, m.Hold) * EaseOut(m.Length - dt);
                // The argument (1 - u) * u runs 0 to .25 and back, so the wobble speeds up and
                // then slows, and is 0 at both ends.
                case Shape.UiSpring: return (float)(Math.Sin(m.Hz * (1d - u) * u * Math.PI * 2) * (1d - u));
                // Hz is the playback speed of the track, 0 meaning normal speed; the result is
                // faded in over the first EdgeFade seconds and out over the last.
                case Shape.Keys: return m.Track == null ? 0 : m.Track.At(dt * (m.Hz > 0 ? m.Hz : 1)) * EaseOut(dt) * EaseOut(m.Length - dt);
                // Rise and any shape not listed: full value at the start, easing to 0 at the end.
                default: return 1 - OutCubic(u);
            }
        }

        /// <summary>
        /// Smoothstep over the first EdgeFade seconds of left: left .03 gives .5, .06 or more gives
        /// 1, 0 or less gives 0.
        /// </summary>
        private static float EaseOut(float left)
        {
            float x = Clamp01(left / EdgeFade);
            return x * x * (3 - 2 * x);
        }

        // A damped spring; with a hold, a step up and a step back down after the hold.
        private static float SpringAt(float dt, float hz, float damping, float hold)
        {
            // Nothing before the move starts, and nothing for a spring Validate would refuse.
            if (!(dt > 0) || !(hz > 0) || damping < 0 || damping >= 1) return 0;
            // wn is the angular frequency, wd the damped frequency and zw the decay rate; damping
            // below 1 keeps wd real.
            double wn = 2 * Math.PI * hz, wd = wn * Math.Sqrt(1d - damping * damping), zw = damping * wn;
            // Unit step response of the spring: 0 before x = 0, rising past 1 and settling on 1.
            Func<double, double> step = x => x <= 0 ? 0 : 1 - Math.Exp(-zw * x) * (Math.Cos(wd * x) + zw / wd * Math.Sin(wd * x));
            if (hold <= 0)
            {
                // Scaled so that the first peak is 1.
                double half = Math.Atan2(wd, zw) / wd;
                return (float)(Math.Exp(-zw * dt) * Math.Sin(wd * dt) / (Math.Exp(-zw * half) * Math.Sin(wd * half)));
            }
            // With a hold, the spring steps up at dt = 0 and a second step cancels it after the
            // hold, so the value swings to about 1, stays, then swings back toward 0.
            return (float)(step(dt) - step(dt - hold));
        }

        /// <summary>
        /// Mixes the seed, emitter index and particle index into one 32-bit hash with wrapping
        /// multiplies and shift-xor rounds, so neighbouring indices give unrelated values.
        /// </summary>
        private static uint Hash(uint seed, uint a, uint b)
        {
            unchecked
            {
                uint h = seed * 2654435761u ^ (a + 2135587861u) * 2246822519u ^ (b + 374761393u) * 3266489917u;
                h ^= h >> 15; h *= 739982445u; h ^= h >> 12; h *= 695872825u; h ^= h >> 15;
                return h;
            }
        }

        // A value in [0, 1) from a hash, one round per salt.

        private static float Rand(uint h, uint salt)
        {
            unchecked
            {
                // Multiplication binds tighter than xor, so the salt is multiplied before it is
                // mixed into h.
                uint x = h ^ salt * 668265263u;
                x ^= x >> 16; x *= 2146121005u; x ^= x >> 15; x *= 2221713035u; x ^= x >> 16;
                // The low 24 bits over 2^24, so the result is at least 0 and below 1 and fits a
                // float's mantissa exactly.
                return (x & 0xFFFFFF) / 16777216f;
            }
        }

        private static float Lerp(float a, float b, float u)
        {
            return a + (b - a) * u;
        }

        private static float Clamp(float v, float lo, float hi)
        {
            return v < lo ? lo : v > hi ? hi : v;
        }

        private static float Clamp01(float v)
        {
            return Clamp(v, 0, 1);
        }

        private static float OutQuad(float u)
        {
            return 1 - (1 - u) * (1 - u);
        }

        private static float InQuad(float u)
        {
            return u * u;
        }

        private static float OutCubic(float u)
        {
            return 1 - (1 - u) * (1 - u) * (1 - u);
        }

        private static float OutBack(float u)
        {
            // The usual back-easing constant; the curve passes 1 before it ends at 1.
            const float s = 1.70158f;
            float v = u - 1;
            return 1 + (s + 1) * v * v * v + s * v * v;
        }

        /// <summary>
        /// Makes a move of a plain shape; hz is ignored by the shapes that do not read it.
        /// </summary>
        private static Move M(Channel channel, float start, float length, float amount, Shape shape,
            float hz = 0f)
        {
            return new Move(channel, start, length, amount, shape, hz);
        }

        /// <summary>
        /// Makes a keyed move; speed lands in Hz and is the track's playback rate, with 0 meaning
        /// normal speed.
        /// </summary>
        private static Move K(Channel channel, float start, float length, float amount, Track track,
            float speed = 0f)
        {
            return new Move(channel, start, length, amount, Shape.Keys, speed, 0f, 0f, track);
        }

        /// <summary>
        /// Makes a spring move; a hold of 0 gives the single normalized swing of SpringAt.
        /// </summary>
        private static Move S(Channel channel, float start, float length, float amount, float hz, float damping,
            float hold = 0f)
        {
            return new Move(channel, start, length, amount, Shape.Spring, hz, damping, hold);
        }

        /// <summary>
        /// Joins move arrays in order into one new array.
        /// </summary>
        private static Move[] Cat(params Move[][] parts)
        {
            int count = 0;
            foreach (Move[] p in parts) count += p.Length;
            Move[] all = new Move[count]; int at = 0;
            foreach (Move[] p in parts) { p.CopyTo(all, at); at += p.Length; }
            return all;
        }

        // A shake in rotation and position, with an impact jolt beside it.
        private static Move[] Quake(float at, float shake, float shakeHold, float impact, float impactHold)
        {
            const float shakePerSecond = 10f, impactPerSecond = 30f;
            // The shake lasts its hold plus shake / 10 s and the impact its hold plus impact / 30
            // s. Quake(Hit, 5, .5, 5, .2) gives a 1 s shake of 2.5 degrees, 10 px in X and 7.5 px
            // in Y, plus a .367 s impact of 7.5 px at 20 Hz.
            float sh = shakeHold + shake / shakePerSecond, im = impactHold + impact / impactPerSecond;
            return new[]
            {
                M(Channel.Rotation, at, sh, .5f * shake, Shape.Shake, 6f),
                M(Channel.X, at, sh, 2f * shake, Shape.Shake, 5.3f),
                M(Channel.Y, at, sh, 1.5f * shake, Shape.Shake, 6.7f),
                M(Channel.X, at, im, 1.5f * impact, Shape.Shake, 20f)
            };
        }

        /// <summary>
        /// The impact of Quake alone, with the same length and size rules.
        /// </summary>
        private static Move Jolt(float at, float impact, float impactHold)
        {
            return M(Channel.X, at, impactHold + impact / 30f, 1.5f * impact, Shape.Shake, 20f);
        }

        private static Dictionary<string, Script> BuildScripts()
        {
            // Two coins thrown up together at time by, falling back under gravity.
            Emitter CoinHop(float by) => new Emitter
            {
                Sprite = Sprite.Coin, Count = 2, SpawnStart = by, SpawnLength = 0, OriginX = -45, OriginY = 5,
                Spread = 70, SpeedMin = 240, SpeedMax = 340, Gravity = 1100, Spin = 540,
                LifeMin = .6f, LifeMax = .75f, Size = 36, ScaleEnd = .8f
            };
            // Beats .22 s apart from Hit: beat 2 is at about .99 s.
            float Ha(int beat) => Hit + beat / 4.55f;
            Emitter Tears(float at) => new Emitter
            {
                Sprite = Sprite.Droplet, Count = 2, SpawnStart = at, SpawnLength = 0, OriginX = 70, OriginY = 100,
                Spread = 140, SpeedMin = 200, SpeedMax = 280, Gravity = 900,
                LifeMin = .5f, LifeMax = .7f, Size = 26, Tint = 0xBFE9FF
            };
            // Times from Hit in steps of .4 s: words 0 to 3 fall at .55, .95, 1.35 and 1.75.
            float Word(int word) => Hit + word / 2.5f;
            // A bounce down with a small squash and a red flash, all starting at the same time.
            Move[] Drop(float at) => new[]
            {
                M(Channel.Y, at, .3f, 6f, Shape.UiSpring, 10f),
                M(Channel.ScaleX, at, .2f, .04f, Shape.UiSpring, 5f),
                M(Channel.ScaleY, at, .2f, .04f, Shape.UiSpring, 5f),
                M(Channel.Red, at, .25f, .5f, Shape.Bump)
            };
            // Four coins falling away below the sticker over .15 s.
            Emitter Drain(float at) => new Emitter
            {
                Sprite = Sprite.Coin, Count = 4, SpawnStart = at, SpawnLength = .15f, OriginX = -90, OriginY = -84,
                Angle = 180, Spread = 50, SpeedMin = 60, SpeedMax = 140, Gravity = 700, Spin = 360,
                LifeMin = .6f, LifeMax = .8f, Size = 40, ScaleEnd = .7f
            };
            // Same spacing as Ha.
            float Stomp(int beat) => Hit + beat / 4.55f;
            Emitter Strain(float at, float x, float y, int count) => new Emitter
            {
                Sprite = Sprite.Droplet, Count = count, SpawnStart = at, SpawnLength = .1f, OriginX = x, OriginY = y,
                Spread = 140, SpeedMin = 140, SpeedMax = 220, Gravity = 900,
                LifeMin = .45f, LifeMax = .6f, Size = 24, Tint = 0x9FD8FF
            };

            // Ordinal keys, so codes match exactly; Add replaces any script with the same code.
            var scripts = new Dictionary<string, Script>(StringComparer.Ordinal);
            // Each Script constructor measures the reach right away, so every Add samples its
            // moves.
            void Add(string code, Move[] moves, Emitter[] emitters) { scripts[code] = new Script(code, moves, emitters); }

            // Bounce and roll for the whole moment, a tilt as it starts and as it ends, and four
            // coin pairs about .21 s apart.
            Add("loot", new[]
            {
                K(Channel.Y, Hit, MomentEnd - Hit, 4f, ClipTracks.SprintBounce), K(Channel.Rotation, Hit, MomentEnd - Hit, 1.5f, ClipTracks.SprintRoll),
                S(Channel.Rotation, Hit, .7f, -5f, TiltHz, TiltDamping, TiltHold), S(Channel.Rotation, MomentEnd, .7f, -3.5f, TiltHz, TiltDamping, TiltHold)
            }, new[]
            {
                CoinHop(.6541667f), CoinHop(.8625f), CoinHop(1.0708333f), CoinHop(1.2791667f),
                new Emitter {
                    Sprite = Sprite.Sparkle, Count = 4, SpawnStart = .6f, SpawnLength = 1, OriginX = -45, OriginY = 0,
                    Spread = 360, SpeedMin = 40, SpeedMax = 100, Gravity = 0, Spin = 90, LifeMin = .5f, LifeMax = .7f, Size = 36,
                    ScaleStart = .4f, ScaleEnd = 1.1f
                }
            });
            Add("oops", new[]
            {
                M(Channel.X, Hit, .2f, 3f, Shape.Shake, 20), M(Channel.Y, Hit, .2f, 2f, Shape.Shake, 17),
                S(Channel.Y, Hit, 1, -4f, LookHz, LookDamping, 0), S(Channel.Y, MomentEnd, 1, -3f, LookHz, LookDamping, 0)
            }, new[]
            {
                new Emitter
                {
                    // SpawnStart is not set, so the shards keep the default of .55 s, the same as
                    // Hit.
                    Sprite = Sprite.Shard, Count = 8, SpawnLength = .08f, OriginX = -85, OriginY = -80,
                    Spread = 150, SpeedMin = 260, SpeedMax = 440, Gravity = 1300, Spin = 720,
                    LifeMin = .7f, LifeMax = 1, Size = 42, ScaleEnd = .9f
                }
            });
            Add("fire", new[]
            {
                K(Channel.Y, Hit, MomentEnd - Hit, 5f, ClipTracks.SprintBounce), K(Channel.Rotation, Hit, MomentEnd - Hit, 1.5f, ClipTracks.SprintRoll),
                S(Channel.Rotation, Hit, .7f, -5f, TiltHz, TiltDamping, TiltHold),
                K(Channel.ScaleY, MomentEnd, .3f, .073f, ClipTracks.LandSquash), K(Channel.ScaleX, MomentEnd, .3f, -.068f, ClipTracks.LandSquash)
            }, new[]
            {
                new Emitter
                {
                    // Negative gravity makes the embers float upward while they sway.
                    Sprite = Sprite.Ember, Count = 16, SpawnLength = 1.3f, OriginX = -50, OriginY = 100,
                    Spread = 50, SpeedMin = 90, SpeedMax = 170, Gravity = -120, Spin = 0,
                    LifeMin = .7f, LifeMax = 1f, Size = 30, ScaleEnd = .3f, SwayAmp = 12, SwayHz = 2
                },
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 4, SpawnLength = .1f, OriginX = -50, OriginY = 95,
                    Spread = 360, SpeedMin = 80, SpeedMax = 160, Gravity = 0,
                    LifeMin = .5f, LifeMax = .7f, Size = 34, ScaleStart = .5f, ScaleEnd = 1
                }
            });
            // Starting both tracks .2167 s into their loops lines them up so the motion begins at
            // the end of the launch; .35 + 2.25 ends them at SettleEnd.
            Add("run", new[]
            {
                K(Channel.Y, LaunchEnd, 2.25f, 5f, ClipTracks.SprintBounce.From(.2167f)),
                K(Channel.Rotation, LaunchEnd, 2.25f, 1.5f, ClipTracks.SprintRoll.From(.2167f)), S(Channel.Rotation, Hit, .7f, -5f, TiltHz, TiltDamping, TiltHold)
            }, new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Droplet, Count = 4, SpawnLength = .15f, OriginX = -90, OriginY = 55,
                    Angle = 50, Spread = 50, SpeedMin = 180, SpeedMax = 260, Gravity = 900,
                    LifeMin = .5f, LifeMax = .7f, Size = 30, Tint = 0x9FD8FF
                },
                new Emitter
                {
                    Sprite = Sprite.Dust, Count = 9, SpawnStart = Hit + .1f, SpawnLength = 1.6664f, OriginX = -90, OriginY = -95,
                    Angle = 60, Spread = 70, SpeedMin = 40, SpeedMax = 90, Gravity = -30, Spin = 60,
                    LifeMin = .45f, LifeMax = .6f, Size = 56, ScaleStart = .5f, ScaleEnd = 1.3f
                }
            });
            Add("help", new[]
            {
                S(Channel.Y, Hit, .9f, -3f, LookHz, LookDamping, 0), S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0)
            }, new[]
            {
                new Emitter
                {
                    // A puff of dust at 1 s and sweat as the settle starts.
                    Sprite = Sprite.Dust, Count = 5, SpawnStart = 1f, SpawnLength = .06f, OriginX = -30, OriginY = -92,
                    Spread = 170, SpeedMin = 80, SpeedMax = 170, Gravity = -30, Spin = 60,
                    LifeMin = .5f, LifeMax = .7f, Size = 56, ScaleStart = .5f, ScaleEnd = 1.3f
                },
                new Emitter
                {
                    Sprite = Sprite.Droplet, Count = 3, SpawnStart = MomentEnd, SpawnLength = .15f,
                    OriginX = 55, OriginY = -35, Spread = 140, SpeedMin = 160, SpeedMax = 240, Gravity = 900,
                    LifeMin = .5f, LifeMax = .7f, Size = 28, Tint = 0x9FD8FF
                }
            });
            // No moves, so the reach covers only the sticker at full scale.
            Add("rip", new Move[0], new[]
            {
                new Emitter {
                    Sprite = Sprite.Wisp, Count = 6, SpawnStart = .6f, SpawnLength = 1.3f, OriginX = -28, OriginY = 30,
                    Spread = 40, SpeedMin = 40, SpeedMax = 80, Gravity = -20, Spin = 30,
                    LifeMin = .9f, LifeMax = 1f, Size = 56, ScaleStart = .7f, ScaleEnd = 1.2f, SwayAmp = 18, SwayHz = 1.2f
                },
                new Emitter
                {
                    Sprite = Sprite.Dust, Count = 2, SpawnStart = .7583333f, SpawnLength = 0, OriginX = -20, OriginY = -100,
                    Spread = 140, SpeedMin = 80, SpeedMax = 160, Gravity = 600,
                    LifeMin = .45f, LifeMax = .6f, Size = 40, ScaleEnd = .7f, Tint = 0x8A6A4A
                },
                new Emitter
                {
                    Sprite = Sprite.Dust, Count = 2, SpawnStart = 1.3833333f, SpawnLength = 0, OriginX = -20, OriginY = -100,
                    Spread = 140, SpeedMin = 80, SpeedMax = 160, Gravity = 600,
                    LifeMin = .45f, LifeMax = .6f, Size = 40, ScaleEnd = .7f, Tint = 0x8A6A4A
                }
            });
            // A shiver on width alone from Hit to SettleEnd.
            Add("scared", new[]
            {
                K(Channel.ScaleX, Hit, 2.05f, .02f, ClipTracks.RobeShiver)
            }, new[]
            {
                new Emitter {
                    // Default SpawnStart of .55 s again.
                    Sprite = Sprite.Droplet, Count = 6, SpawnLength = .3f, OriginX = 75, OriginY = -15,
                    Spread = 150, SpeedMin = 200, SpeedMax = 300, Gravity = 1000,
                    LifeMin = .5f, LifeMax = .8f, Size = 28, Tint = 0x9FD8FF
                }
            });
            // Two palette confetti bursts and sparkles in between; Palette replaces each
            // particle's tint with the confetti colors over its life.
            Add("gg", new Move[0], new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Confetti, Count = 12, SpawnLength = .15f, OriginY = 40,
                    Spread = 120, SpeedMin = 340, SpeedMax = 540, Gravity = 650, Spin = 720,
                    LifeMin = 1.1f, LifeMax = 1.3f, Size = 30, ScaleEnd = .9f, Palette = true
                },
                new Emitter
                {
                    Sprite = Sprite.Confetti, Count = 6, SpawnStart = 1.4495502f, SpawnLength = .1f, OriginY = 40,
                    Spread = 100, SpeedMin = 300, SpeedMax = 480, Gravity = 650, Spin = 720,
                    LifeMin = 1f, LifeMax = 1.2f, Size = 28, ScaleEnd = .9f, Palette = true
                },
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 5, SpawnStart = .75f, SpawnLength = 1f,
                    OriginX = 28, OriginY = 10, Spread = 360, SpeedMin = 50, SpeedMax = 120, Gravity = 0,
                    LifeMin = .5f, LifeMax = .7f, Size = 36, ScaleStart = .5f, ScaleEnd = 1
                }
            });
            // Each clap gets a quake and a machine shake on rotation at the same time.
            float firstClap = 1.037125f, secondClap = 1.4499999f;
            Add("clap", Cat(
                Quake(firstClap, 2f, .1f, 2f, .05f),
                Quake(secondClap, 2f, .1f, 2f, .05f),
                new[] { K(Channel.Rotation, firstClap, .5f, 1.5f, ClipTracks.MachineShake), K(Channel.Rotation, secondClap, .5f, 1.5f, ClipTracks.MachineShake) }),
            new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 3, SpawnStart = Hit, SpawnLength = .3f, OriginX = -10, OriginY = 30,
                    Spread = 360, SpeedMin = 30, SpeedMax = 70, Gravity = 0, Spin = 90, LifeMin = .3f, LifeMax = .4f, Size = 30, ScaleStart = .4f, ScaleEnd = 1
                },
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 3, SpawnStart = 1f, SpawnLength = .3f, OriginX = -75, OriginY = -85,
                    Spread = 360, SpeedMin = 30, SpeedMax = 70, Gravity = 0, Spin = 90, LifeMin = .3f, LifeMax = .4f, Size = 30, ScaleStart = .4f, ScaleEnd = 1
                },
                new Emitter
                {
                    Sprite = Sprite.Confetti, Count = 7, SpawnStart = secondClap, SpawnLength = .08f, OriginX = 40, OriginY = 120, Angle = -30,
                    Spread = 50, SpeedMin = 380, SpeedMax = 560, Gravity = 650, Spin = 720, LifeMin = 1.1f, LifeMax = 1.3f, Size = 30, ScaleEnd = .9f, Palette = true
                },
                new Emitter
                {
                    Sprite = Sprite.Confetti, Count = 7, SpawnStart = secondClap, SpawnLength = .08f, OriginX = 85, OriginY = 120, Angle = 30,
                    Spread = 50, SpeedMin = 380, SpeedMax = 560, Gravity = 650, Spin = 720, LifeMin = 1.1f, LifeMax = 1.3f, Size = 30, ScaleEnd = .9f, Palette = true
                },
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 3, SpawnStart = secondClap, SpawnLength = .2f,
                    OriginX = 60, OriginY = 110, Spread = 360, SpeedMin = 80, SpeedMax = 160, Gravity = 0,
                    LifeMin = .6f, LifeMax = .8f, Size = 34, ScaleStart = .5f, ScaleEnd = 1, Palette = true
                }
            });
            // A nod, a squash on beats 0, 2, 3, 5 and 6, tears on four of them, and a smaller nod
            // into the settle.
            Add("laugh", new[]
            {
                S(Channel.Y, Hit, .9f, -3f, LookHz, LookDamping, 0),
                K(Channel.ScaleY, Ha(0), .3f, .05f, ClipTracks.LandSquash), K(Channel.ScaleX, Ha(0), .3f, -.045f, ClipTracks.LandSquash),
                K(Channel.ScaleY, Ha(2), .3f, .05f, ClipTracks.LandSquash), K(Channel.ScaleX, Ha(2), .3f, -.045f, ClipTracks.LandSquash),
                K(Channel.ScaleY, Ha(3), .3f, .05f, ClipTracks.LandSquash), K(Channel.ScaleX, Ha(3), .3f, -.045f, ClipTracks.LandSquash),
                K(Channel.ScaleY, Ha(5), .3f, .05f, ClipTracks.LandSquash), K(Channel.ScaleX, Ha(5), .3f, -.045f, ClipTracks.LandSquash),
                K(Channel.ScaleY, Ha(6), .3f, .05f, ClipTracks.LandSquash), K(Channel.ScaleX, Ha(6), .3f, -.045f, ClipTracks.LandSquash),
                S(Channel.Y, MomentEnd, .7f, -2f, LookHz, LookDamping, 0)
            }, new[] { Tears(Ha(0)), Tears(Ha(2)), Tears(Ha(3)), Tears(Ha(5)) });
            // Start of the throb and the run of jolts that follows it.
            float scream = .67f;
            // Three quakes, a noticing roll from t = 0, and a scream throb with seven jolts until
            // MomentEnd; steam jets out on both sides.
            Add("angry", Cat(
                Quake(.383f, 3f, .42f, 3f, .1f),
                Quake(Hit, 3f, .6f, 2f, .1f),
                Quake(1.2f, 3f, .5f, 2f, .1f),
                new[]
                {
                    K(Channel.Rotation, 0f, .65f, 8f, ClipTracks.BowtieNoticeRoll), Jolt(.5f, 3f, .1f),
                    K(Channel.ScaleY, scream, MomentEnd - scream, .08f, ClipTracks.BowtieScreamThrob),
                    K(Channel.ScaleX, scream, MomentEnd - scream, -.04f, ClipTracks.BowtieScreamThrob),
                    Jolt(scream + .167f, 2f, .1f), Jolt(scream + .3f, 2f, .1f), Jolt(scream + .483f, 2f, .1f),
                    Jolt(scream + .617f, 2f, .1f), Jolt(scream + .8f, 2f, .1f), Jolt(scream + .933f, 2f, .1f),
                    Jolt(scream + 1.117f, 2f, .1f)
                }),
            new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Steam, Count = 4, SpawnLength = .4f, OriginX = -80, OriginY = 20, Angle = -55,
                    Spread = 30, SpeedMin = 140, SpeedMax = 220, Gravity = -60, Spin = 60,
                    LifeMin = .6f, LifeMax = .9f, Size = 64, ScaleStart = .6f, ScaleEnd = 1.6f
                },
                new Emitter
                {
                    Sprite = Sprite.Steam, Count = 4, SpawnLength = .4f, OriginX = 80, OriginY = 20, Angle = 55,
                    Spread = 30, SpeedMin = 140, SpeedMax = 220, Gravity = -60, Spin = 60,
                    LifeMin = .6f, LifeMax = .9f, Size = 64, ScaleStart = .6f, ScaleEnd = 1.6f
                }
            });
            // Breathing through the held span, a spring held until SettleEnd (.55 + 2.05), and a
            // small bounce on each of four words.
            Add("love", new[]
            {
                K(Channel.Y, LaunchEnd, 2.65f, 3f, ClipTracks.StandBreath.From(.2f)),
                S(Channel.Y, Hit, 2.45f, 3f, LookHz, LookDamping, 2.05f),
                M(Channel.Y, Word(0), .2f, 6f, Shape.UiSpring, 5f),
                M(Channel.Y, Word(1), .2f, 6f, Shape.UiSpring, 5f),
                M(Channel.Y, Word(2), .2f, 6f, Shape.UiSpring, 5f),
                M(Channel.Y, Word(3), .2f, 6f, Shape.UiSpring, 5f)
            }, new[]
            {
                new Emitter
                {
                    // Sphere scales the launch speeds so the motes spread as if out of a ball.
                    Sprite = Sprite.Mote, Count = 8, SpawnStart = .4f, SpawnLength = 1.35f, OriginX = -18, OriginY = -14,
                    Spread = 360, Sphere = true, SpeedMin = 45, SpeedMax = 70, Gravity = 0, Spin = 0,
                    LifeMin = .9f, LifeMax = 1.2f, Size = 30, SizeOverLife = ParticleCurves.LoveMoteSize, SwayAmp = 6, SwayHz = 1
                }
            });
            // Breathing from the end of the launch to the end, starting 1.8 s into the track's 2 s
            // loop.
            Add("sleepy", new[]
            {
                K(Channel.Y, LaunchEnd, 2.65f, 3f, ClipTracks.CrouchBreath.From(1.8f))
            }, new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Z, Count = 4, SpawnStart = .6f, SpawnLength = 1.35f, OriginX = 40, OriginY = 90,
                    Angle = 20, Spread = 10, SpeedMin = 60, SpeedMax = 80, Gravity = 0, Spin = 20,
                    LifeMin = .9f, LifeMax = 1f, Size = 44, ScaleStart = .6f, ScaleEnd = 1.3f, SwayAmp = 14, SwayHz = 1.2f
                }
            });
            // A sideways tilt held through the moment, then a nod at the settle.
            Add("question", new[]
            {
                S(Channel.Rotation, Hit, 1.95f, -4f, SideHz, SideDamping, MomentEnd - Hit),
                S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0)
            }, new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Question, Count = 3, SpawnLength = .35f, OriginX = 47, OriginY = 99,
                    Spread = 80, SpeedMin = 160, SpeedMax = 220, Gravity = 300, Spin = 60,
                    LifeMin = .7f, LifeMax = .9f, Size = 46, ScaleStart = .4f, ScaleEnd = 1
                }
            });
            // Time the duck bites; the quake, thrash and squashes are placed from it.
            float bite = .9f;
            // A waddle from t = 0, a bite squash and thrash with three jolts, and an undo squash
            // at the settle.
            Add("duck", Cat(
                Quake(bite + .1f, 2f, .5f, 2f, .1f),
                new[]
                {
                    K(Channel.Y, 0f, .6f, 5f, ClipTracks.DuckWaddleBob),
                    K(Channel.Rotation, bite + .11f, .966f, 6f, ClipTracks.DuckAttackThrash.From(.11f)),
                    K(Channel.ScaleY, bite, 1.076f, .04f, ClipTracks.DuckBiteSquash),
                    K(Channel.ScaleX, bite, 1.076f, -.02f, ClipTracks.DuckBiteSquash),
                    Jolt(bite + .333f, 2f, .1f), Jolt(bite + .583f, 2f, .1f), Jolt(bite + .817f, 2f, .1f),
                    K(Channel.ScaleY, MomentEnd, .5f, .1f, ClipTracks.DuckDetransSquash.From(.5f)),
                    K(Channel.ScaleX, MomentEnd, .5f, -.05f, ClipTracks.DuckDetransSquash.From(.5f))
                }),
            new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Dust, Count = 5, SpawnStart = .667f, SpawnLength = .08f, OriginY = 50,
                    Spread = 160, SpeedMin = 120, SpeedMax = 220, Gravity = -30, Spin = 90,
                    LifeMin = .5f, LifeMax = .7f, Size = 54, ScaleStart = .5f, ScaleEnd = 1.3f
                },
                new Emitter
                {
                    Sprite = Sprite.Droplet, Count = 5, SpawnStart = bite + .1f, SpawnLength = .4f, OriginY = 40,
                    Spread = 120, SpeedMin = 160, SpeedMax = 260, Gravity = 900,
                    LifeMin = .5f, LifeMax = .7f, Size = 26, Tint = 0x9FD8FF
                }
            });
            // A hard quake at Hit and a lighter one at MomentEnd, with steam, a radial burst of
            // stars and circling stars.
            Add("bonk", Cat(Quake(Hit, 5f, .5f, 5f, .2f), Quake(MomentEnd, 3f, .5f, 5f, .1f)), new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Steam, Count = 5, SpawnStart = .70000005f, SpawnLength = .3f, OriginX = -40, OriginY = 45,
                    Spread = 90, SpeedMin = 50, SpeedMax = 110, Gravity = -60, Spin = 60,
                    LifeMin = .9f, LifeMax = 1.2f, Size = 52, ScaleStart = .5f, ScaleEnd = 1.4f
                },
                new Emitter
                {
                    Sprite = Sprite.Star, Count = 5, SpawnStart = 1.2249999f, SpawnLength = 0, Radial = true, OriginX = -80, OriginY = -50,
                    SpeedMin = 160, SpeedMax = 160, Gravity = 0,
                    LifeMin = .45f, LifeMax = .5f, Size = 32, ScaleEnd = .3f
                },
                new Emitter
                {
                    Sprite = Sprite.Star, Count = 4, SpawnStart = MomentEnd, SpawnLength = .4f, OriginX = -100, OriginY = -80,
                    Spread = 360, SpeedMin = 40, SpeedMax = 70, Gravity = 0, Spin = 240,
                    LifeMin = .5f, LifeMax = .55f, Size = 30, ScaleStart = .6f, ScaleEnd = 1, SwayAmp = 20, SwayHz = 1.5f
                }
            });
            // Three drops, each with its coin drain, at .55, 1 and 1.45 s.
            Add("taxed", Cat(Drop(Hit), Drop(1f), Drop(1.4499999f)), new[] { Drain(Hit), Drain(1f), Drain(1.4499999f) });
            // A slow sway of rotation through most of the reaction and two sparkle bursts.
            Add("tiny", new[]
            {
                K(Channel.Rotation, .22f, 2f, 2.5f, ClipTracks.CrouchMoveSway)
            }, new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 3, SpawnStart = .85300004f, SpawnLength = 0, OriginX = -84, OriginY = -60,
                    Spread = 180, SpeedMin = 40, SpeedMax = 100, Gravity = 0,
                    LifeMin = .5f, LifeMax = .7f, Size = 32, ScaleStart = .5f, ScaleEnd = 1
                },
                new Emitter
                {
                    Sprite = Sprite.Sparkle, Count = 3, SpawnStart = 1.52f, SpawnLength = 0, OriginX = -84, OriginY = -60,
                    Spread = 180, SpeedMin = 40, SpeedMax = 100, Gravity = 0,
                    LifeMin = .5f, LifeMax = .7f, Size = 32, ScaleStart = .5f, ScaleEnd = 1
                }
            });
            // Stomps on beats 0, 2, 3, 5 and 6: about .55, .99, 1.21, 1.65 and 1.87 s.
            float[] stomps = { Stomp(0), Stomp(2), Stomp(3), Stomp(5), Stomp(6) };
            var madMoves = new List<Move>();
            var madEmitters = new List<Emitter>();
            // Each stomp gets a small quake, a squash and a dust puff at its feet.
            foreach (float at in stomps)
            {
                madMoves.AddRange(Quake(at, 2f, .1f, 1f, .05f));
                madMoves.Add(K(Channel.ScaleY, at, .3f, .05f, ClipTracks.LandSquash));
                madMoves.Add(K(Channel.ScaleX, at, .3f, -.045f, ClipTracks.LandSquash));
                madEmitters.Add(new Emitter
                {
                    Sprite = Sprite.Dust, Count = 3, SpawnStart = at, SpawnLength = .04f, OriginX = -10, OriginY = -112,
                    Spread = 160, SpeedMin = 70, SpeedMax = 140, Gravity = -30, Spin = 60,
                    LifeMin = .35f, LifeMax = .45f, Size = 44, ScaleStart = .5f, ScaleEnd = 1.2f
                });
            }
            Add("mad", madMoves.ToArray(), madEmitters.ToArray());
            // The aim track played at .833 speed through the moment, starting .05 s in.
            Add("shh", new[]
            {
                K(Channel.Rotation, Hit, MomentEnd - Hit, 2f, ClipTracks.HunterAimBody.From(.05f), .833f),
                S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0)
            }, Array.Empty<Emitter>());
            // throwSpeed is the playback rate of the throw track, and snap the time of the big
            // jolt and the shard burst.
            float snap = 1.5625f, throwSpeed = .65185183f;
            // Starts the throw so that track time .43 falls at about 1.225 s: .43 / .652 ≈ .66 s
            // of play, so the throw starts near .565 s.
            float throwStart = 1.2249999f - .43f / throwSpeed;
            Add("yoink", new[]
            {
                S(Channel.Y, Hit, .9f, -3f, LookHz, LookDamping, 0),
                K(Channel.Rotation, throwStart, .933f / throwSpeed, 3f, ClipTracks.ThrowerThrow, throwSpeed),
                Jolt(snap, 10f, .1f),
                S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0),
                K(Channel.Rotation, MomentEnd, SettleEnd - MomentEnd, 2f, ClipTracks.TumbleMoveRoll.From(.1f))
            }, new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Shard, Count = 8, SpawnStart = snap, SpawnLength = 0, Radial = true, Angle = 20,
                    OriginX = 33, OriginY = 41, SpeedMin = 260, SpeedMax = 420, Gravity = 1300, Spin = 720,
                    LifeMin = .7f, LifeMax = .95f, Size = 40, ScaleEnd = .85f
                }
            });
            var teabag = new List<Move>();
            // Three squats: each drop starts one beat of .225 s before its rise, and the rises
            // fall at .55, about 1.0 and about 1.45 s.
            for (int i = 0; i < 3; i++)
            {
                float at = Hit + 2f * i * .22522523f;
                // The drop plays at about 1.48 speed and the rise at .888; both last .285 s.
                teabag.Add(K(Channel.ScaleY, at - .22522523f, .2852252f, .04f, ClipTracks.CrouchDrop, 1.479852f));
                teabag.Add(K(Channel.ScaleY, at, .2852252f, .04f, ClipTracks.CrouchRise, .888f));
            }
            Add("teabag", teabag.ToArray(), Array.Empty<Emitter>());
            // One hard quake at Hit with a dust burst under it.
            Add("yeeted", Quake(Hit, 6f, .1f, 5f, .1f), new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Dust, Count = 6, SpawnStart = Hit, SpawnLength = .06f, OriginX = 65, OriginY = -115,
                    Spread = 170, SpeedMin = 120, SpeedMax = 220, Gravity = -30, Spin = 90,
                    LifeMin = .45f, LifeMax = .6f, Size = 42, ScaleStart = .5f, ScaleEnd = 1.2f
                }
            });
            // Nods in and out, a shudder through the moment, and a quake at 1.45 s.
            Add("boo", Cat(
                Quake(1.4499999f, 2f, .5f, 1f, .1f),
                new[]
                {
                    S(Channel.Y, Hit, .9f, -3f, LookHz, LookDamping, 0),
                    K(Channel.Rotation, Hit, .8f, 2.5f, ClipTracks.UpscreamShudder.From(.15f)),
                    S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0)
                }), Array.Empty<Emitter>());
            // Two swaying passes, with sweat thrown to alternate sides.
            Add("heavy", new[]
            {
                K(Channel.Rotation, Hit, 1f, 2f, ClipTracks.CrouchMoveSway.From(.867f)),
                K(Channel.Rotation, 1.55f, .3499999f, 2f, ClipTracks.CrouchMoveSway.From(.867f)),
                S(Channel.Y, Hit, .9f, -2.5f, LookHz, LookDamping, 0),
                S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0)
            }, new[]
            {
                Strain(Hit, 95, -5, 2), Strain(.65000004f, -105, 0, 2), Strain(1.2166667f, 95, -5, 3),
                Strain(MomentEnd, 95, -5, 2), Strain(1.9499999f, -105, 0, 2)
            });
            var shakes = new List<Move>();
            // Six tilt springs .242 s apart from .45 s, alternating direction, each held for one
            // gap; the last runs until about 2.26 s.
            for (int i = 0; i < 6; i++)
            {
                shakes.Add(S(Channel.Rotation, .45000002f + i * .24213074f, .6f, i % 2 == 0 ? 1.5f : -1.5f, TiltHz, TiltDamping, .24213074f));
            }
            Add("aaaaa", shakes.ToArray(), Array.Empty<Emitter>());
            var bites = new List<Move>();
            // Bites at .55, 1.05 and 1.55 s; the last is cut to .35 s so it ends at MomentEnd.
            for (int i = 0; i < 3; i++)
            {
                bites.Add(K(Channel.X, Hit + .5f * i, Math.Min(.5f, (MomentEnd - Hit) - .5f * i), 6f, ClipTracks.HeadBiteRear.From(.05f), .4f));
            }
            bites.Add(S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0));
            Add("mybad", bites.ToArray(), new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Droplet, Count = 3, SpawnStart = MomentEnd, SpawnLength = .1f, OriginX = 85, OriginY = 25,
                    Spread = 140, SpeedMin = 180, SpeedMax = 260, Gravity = 900,
                    LifeMin = .5f, LifeMax = .7f, Size = 28, Tint = 0x9FD8FF
                }
            });
            // A heavy quake at Hit, a nod before it, steam, and circling stars at the settle.
            Add("holdthis", Cat(
                Quake(Hit, 5f, .5f, 8f, .2f),
                new[]
                {
                    S(Channel.Y, .32154343f, .9f, -3f, LookHz, LookDamping, 0),
                    S(Channel.Y, MomentEnd, .9f, -3f, LookHz, LookDamping, 0)
                }),
            new[]
            {
                new Emitter
                {
                    Sprite = Sprite.Steam, Count = 6, SpawnStart = 1.2249999f, SpawnLength = .35f, OriginX = 14, OriginY = 50,
                    Spread = 120, SpeedMin = 50, SpeedMax = 110, Gravity = -60, Spin = 60,
                    LifeMin = .9f, LifeMax = 1.2f, Size = 60, ScaleStart = .6f, ScaleEnd = 1.5f
                },
                new Emitter
                {
                    Sprite = Sprite.Star, Count = 4, SpawnStart = MomentEnd, SpawnLength = .4f, OriginX = 96, OriginY = 2,
                    Spread = 360, SpeedMin = 40, SpeedMax = 70, Gravity = 0, Spin = 240,
                    LifeMin = .5f, LifeMax = .55f, Size = 30, ScaleStart = .6f, ScaleEnd = 1, SwayAmp = 20, SwayHz = 1.5f
                }
            });
            // Steady breathing under a run of nods.
            var bruh = new List<Move> { K(Channel.Y, LaunchEnd, 2.65f, 2f, ClipTracks.StandBreath.From(.2f)) };
            // Five nods .29 s apart from Hit: .55, .84, 1.13, 1.42 and 1.71 s.
            for (int i = 0; i < 5; i++)
            {
                bruh.Add(S(Channel.Y, Hit + i * .28985506f, .9f, -2f, LookHz, LookDamping, 0));
            }
            bruh.Add(S(Channel.Y, MomentEnd, .9f, -2f, LookHz, LookDamping, 0));
            // A tilt held from MomentEnd to SettleEnd.
            bruh.Add(S(Channel.Rotation, MomentEnd, 1.1f, 2f, TiltHz, TiltDamping, SettleEnd - MomentEnd));
            Add("bruh", bruh.ToArray(), Array.Empty<Emitter>());
            // Breathing, two nods and a tilt the other way from "bruh", held through the settle.
            Add("sus", new[]
            {
                K(Channel.Y, LaunchEnd, 2.65f, 2f, ClipTracks.StandBreath.From(.2f)),
                S(Channel.Y, Hit, .9f, -2.5f, LookHz, LookDamping, 0),
                S(Channel.Y, 1.2249999f, .9f, -2.5f, LookHz, LookDamping, 0),
                S(Channel.Rotation, MomentEnd, 1.1f, -1.5f, TiltHz, TiltDamping, SettleEnd - MomentEnd)
            }, Array.Empty<Emitter>());
            // Every script added above is in the dictionary; Validate does not run on them here.
            return scripts;
        }
    }
}
