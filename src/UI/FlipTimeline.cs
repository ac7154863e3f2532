using System;

namespace LobbyReactions.UI
{
    // A staggered flip of a row of slots toward a target page. Each click
    // commits the target at once; every slot picks it up after its own
    // stagger, turns its cube edge-on, shows the new face and unwinds to rest.
    internal sealed class FlipTimeline
    {
        // Time for a slot to turn from flat to edge-on, or back.
        internal const double TurnMs = 65.0;

        // Delay between neighbouring slots, counted from the clicked one.
        internal const double StaggerMs = 9.0;

        // Milliseconds are inexact; work no finer than that.
        private const double Epsilon = 1e-6;

        /// <summary>
        /// The page each slot's cube shows now. It lags seen until the cube reaches edge-on.
        /// </summary>
        private readonly int[] face;
        private readonly int[] seen; // per slot: the page behind its cube
        private readonly double[] turn;    // 0..1 on its cube
        private readonly double[] landed;  // when its landing spring began
        private readonly double[] due;     // when the new page reaches this slot; NaN = none

        private double now;

        internal FlipTimeline(int count, int page, double nowMs)
        {
            // A negative count becomes an empty row; Click then only records the target.
            Count = Math.Max(0, count);
            Target = page;
            face = new int[Count];
            seen = new int[Count];
            turn = new double[Count];
            landed = new double[Count];
            due = new double[Count];

            for (int slot = 0; slot < Count; slot++)
            {
                face[slot] = seen[slot] = page;
                // Negative infinity makes SinceLanding infinite, so the slot starts with its
                // spring long over.
                landed[slot] = double.NegativeInfinity;
                // NaN marks nothing pending. Every test uses IsNaN because NaN never compares
                // true.
                due[slot] = double.NaN;
            }

            now = nowMs;
        }

        // Starts already on the page, with every slot's landing spring
        // beginning now; nothing flips.
        internal static FlipTimeline Landing(int count, int page, double nowMs)
        {
            FlipTimeline timeline = new FlipTimeline(count, page, nowMs);

            for (int slot = 0; slot < timeline.Count; slot++)
            {
                // The spring starts now, so Settled stays false until SpringSeconds have passed.
                timeline.landed[slot] = nowMs;
            }

            return timeline;
        }

        internal int Count { get; }
        internal int Target { get; private set; }

        internal int Pending
        {
            get
            {
                int pending = 0;
                for (int slot = 0; slot < Count; slot++)
                    if (!double.IsNaN(due[slot])) pending++;
                return pending;
            }
        }

        // Done: every slot on the target page, at rest, with nothing pending
        // and its landing spring past 0.2 s.
        internal bool Settled
        {
            get
            {
                for (int slot = 0; slot < Count; slot++)
                    if (face[slot] != Target || turn[slot] > 0 || !double.IsNaN(due[slot]) || SinceLanding(slot) < ReactionWheelLayout.SpringSeconds)
                        return false;
                return true;
            }
        }

        internal void Click(int direction, int page, int origin, double atMs)
        {
            Advance(atMs);
            // The target is taken before any delivery and even for an empty row, since Deliver
            // hands out whatever Target is at that moment.
            Target = page;
            if (Count == 0) return;

            // The wave starts at the clicked slot and runs in the click's
            // direction; an origin out of range falls back to the first slot.
            int from = origin >= 0 && origin < Count ? origin : 0;
            int sign = direction < 0 ? -1 : 1;

            for (int slot = 0; slot < Count; slot++)
            {
                // Steps count from the origin in the click's direction and wrap; the second modulo
                // keeps C#'s negative remainders in range. With Count 5, origin 3 and direction
                // -1, slot 1 is 2 steps away (due 18 ms later) and slot 4 is 4 steps away (36 ms).
                int steps = ((slot - from) * sign % Count + Count) % Count;
                // A later click replaces any pending due, and delivery then hands over the newest
                // Target.
                due[slot] = now + StaggerMs * steps;
            }

            // The clicked slot is due now.
            Advance(now);
        }

        internal void Advance(double toMs)
        {
            // This test also catches a NaN time, so now never moves backwards.
            if (!(toMs > now))
            {
                // A clock that ran backwards (or did not move at all) has
                // nothing to add; only what is already due may land.
                for (int slot = 0; slot < Count; slot++)
                    Deliver(slot, now);
                return;
            }

            for (int slot = 0; slot < Count; slot++)
                AdvanceSlot(slot, now, toMs);

            now = toMs;
        }

        internal int Face(int index) { return face[index]; }
        internal float Turn(int index) { return (float)turn[index]; }
        internal float Land(int index) { return ReactionWheelLayout.SpringOffset(SinceLanding(index),
            ReactionWheelLayout.SpringAmount, ReactionWheelLayout.SpringFrequency, ReactionWheelLayout.SpringSeconds); }

        /// <summary>
        /// Seconds since the landing spring began. It is infinite for a slot that never landed.
        /// </summary>
        private float SinceLanding(int i) { return (float)((now - landed[i]) / 1000.0); }

        private void Deliver(int i, double t)
        {
            // Epsilon lets a due a hair past t still count as reached.
            if (double.IsNaN(due[i]) || due[i] > t + Epsilon) return;

            // The slot takes the target current at delivery, not the page of the click that
            // scheduled it.
            seen[i] = Target;
            due[i] = double.NaN;
        }

        private void AdvanceSlot(int i, double from, double to)
        {
            double at = from;
            // Repeats until the span is spent and no delivery is left at or before its end, so a
            // delivery falling exactly on the end is taken in this call.
            do
            {
                Deliver(i, at);

                // Turn up to the next delivery or the end of the span.
                double stop = to;
                // Turning stops at the next delivery, so each stretch turns toward the page seen
                // during it.
                if (!double.IsNaN(due[i]) && due[i] < stop) stop = due[i];
                Turn(i, at, stop);
                at = stop;
            }
            while (at < to - Epsilon || (!double.IsNaN(due[i]) && due[i] <= to + Epsilon));
        }

        private void Turn(int i, double a, double b)
        {
            double at = a;
            while (b - at > Epsilon)
            {
                double room = b - at;

                // A new page that arrives mid-unwind turns the cube back toward edge-on from
                // wherever it stands.
                if (face[i] != seen[i])
                {
                    // Turn toward edge-on; the new face shows once it gets there.
                    double left = (1.0 - turn[i]) * TurnMs;
                    // With turn 0 and 30 ms of room, turn becomes 30 / 65, about 0.46, and the
                    // cube is still on its way to edge-on.
                    if (room < left - Epsilon) { turn[i] += room / TurnMs; at = b; }
                    else { turn[i] = 1.0; at += left; face[i] = seen[i]; }
                }
                else if (turn[i] > 0)
                {
                    // Unwind forward to flat; landing is stamped at the rest.
                    double left = turn[i] * TurnMs;
                    if (room < left - Epsilon) { turn[i] -= room / TurnMs; at = b; }
                    else { turn[i] = 0.0; at += left; landed[i] = at; }
                }
                else
                {
                    at = b;
                }
            }
        }
    }
}
