using System.Collections.Generic;

namespace LobbyReactions.UI;

// Which art a code flies, where it is laid out, and which pages exist. Reaction codes are how
// peers name them, so they are never translated - only what the wheel shows changes.
internal static class ReactionNames
{
    /// <summary>
    /// Codes with no case here show as the code itself, so a new code added to Pages still gets a
    /// label, just an untranslated one.
    /// </summary>
    internal static string Of(string code) => code switch
    {
        "loot" => Core.Loc.T("$$$"),
        "oops" => Core.Loc.T("Oops"),
        "fire" => Core.Loc.T("On fire!"),
        "run" => Core.Loc.T("RUN!"),
        "help" => Core.Loc.T("Help!"),
        "rip" => Core.Loc.T("RIP"),
        "scared" => Core.Loc.T("Eek"),
        "gg" => Core.Loc.T("GG"),
        "clap" => Core.Loc.T("Clap"),
        "laugh" => Core.Loc.T("Haha"),
        "angry" => Core.Loc.T("Grr"),
        "love" => Core.Loc.T("Love"),
        "sleepy" => Core.Loc.T("Zzz"),
        "question" => Core.Loc.T("Huh?"),
        "mad" => Core.Loc.T("Mad"),
        "duck" => Core.Loc.T("Just a duck"),
        "bonk" => Core.Loc.T("Bonk"),
        "taxed" => Core.Loc.T("Taxed"),
        "tiny" => Core.Loc.T("Little guy"),
        "shh" => Core.Loc.T("Shh…"),
        "yoink" => Core.Loc.T("Yoink"),
        "teabag" => Core.Loc.T("Teabag"),
        "yeeted" => Core.Loc.T("Yeeted"),
        "boo" => Core.Loc.T("Boo!"),
        "heavy" => Core.Loc.T("Heavy"),
        "aaaaa" => Core.Loc.T("AAAAA"),
        "mybad" => Core.Loc.T("My bad"),
        "holdthis" => Core.Loc.T("Hold this"),
        "bruh" => Core.Loc.T("Bruh"),
        "sus" => Core.Loc.T("Sus"),
        _ => code,
    };
}

// Where a reaction's art lives in the assembly, kept here so the path is never typed twice.
internal static class ReactionResources
{
    /// <summary>
    /// Sounds are looked up by code and always end in .wav; stickers and particles take a file name
    /// that already carries its extension.
    /// </summary>
    internal static string Sound(string code) => "LobbyReactions.ReactionSounds." + code + ".wav";
    internal static string Sticker(string file) => "LobbyReactions.ReactionStickers." + file;
    internal static string Particle(string file) => "LobbyReactions.ReactionParticles." + file;
}

// The Unity-free half of the feature: which reactions exist, what is on each page, the
// geometry of the wheel, and the limits.
internal static class ReactionsCore
{
    // What is on each page, by identity. The display order is the order of code: every surface
    // that asks for the sequence asks here, so there is no second copy to fall out of step.
    internal static readonly IReadOnlyList<IReadOnlyList<string>> Pages = new[]
    {
        new[] { "loot", "fire", "oops", "help", "scared", "run", "rip",
                "gg", "clap", "laugh", "love", "sleepy", "question", "mad", "angry" },
        new[] { "duck", "boo", "aaaaa", "yeeted", "mybad", "holdthis",
                "bonk", "teabag", "sus", "bruh", "taxed", "yoink", "heavy", "tiny", "shh" },
    };

    /// <summary>
    /// Page 0's fifteen codes, then page 1's fifteen: thirty in all, in display order.
    /// </summary>
    internal static readonly IReadOnlyList<string> Ids = Concat(Pages);

    private static string[] Concat(IReadOnlyList<IReadOnlyList<string>> pages)
    {
        var all = new List<string>();
        foreach (var page in pages) all.AddRange(page);
        return all.ToArray();
    }

    /// <summary>
    /// Ordinal matching is exact and case-sensitive, so "GG" from the wire is not "gg".
    /// </summary>
    private static readonly HashSet<string> Known = new(Ids, System.StringComparer.Ordinal);

    /// <summary>
    /// A null code is refused before the lookup.
    /// </summary>
    internal static bool IsReaction(string id) => id != null && Known.Contains(id);

    internal static int PageCount => Pages.Count;

    /// <summary>
    /// Groups go by slot index, not by code, so reordering a page in Pages moves its codes into
    /// other groups unless these bands move too. On page 0, slots 0-2 are Loot, 3-6 Danger, 7-8
    /// Team and the rest Feelings.
    /// </summary>
    internal static ReactionGroup GroupOf(int page, int index)
    {
        if (page == 0)
            return index < 3 ? ReactionGroup.Loot : index < 7 ? ReactionGroup.Danger :
                   index < 9 ? ReactionGroup.Team : ReactionGroup.Feelings;
        // Every page other than 0 uses these bands: 0-3 Danger, 4-9 Feelings, 10-13 Loot, 14 and
        // up Danger.
        return index < 4 ? ReactionGroup.Danger : index < 10 ? ReactionGroup.Feelings :
               index < 14 ? ReactionGroup.Loot : ReactionGroup.Danger;
    }

    /// <summary>
    /// With fifteen codes a page, each slice is 24 degrees.
    /// </summary>
    internal static float SliceDegrees(int page) => 360f / Pages[page].Count;

    // Slice 0 is centred straight up and slices run clockwise, to match the vanilla radial menu.
    internal static float SliceCentreDegrees(int page, int index) => index * SliceDegrees(page);

    // The geometry constant: how far the cursor must travel before a slice counts.
    internal static readonly float DeadZone = ReactionWheelLayout.HubPlateApothem;

    /// <summary>
    /// dx and dy are the cursor's offset from the wheel centre, with dy up. Comparing squared
    /// lengths avoids a square root. A cursor exactly on the dead-zone rim already counts.
    /// </summary>
    internal static int SliceAt(int page, float dx, float dy)
    {
        if (dx * dx + dy * dy < DeadZone * DeadZone) return -1;
        int count = Pages[page].Count;
        var step = 360.0 / count;
        // Atan2(dx, dy) measures from straight up and grows clockwise, toward +x.
        var degrees = System.Math.Atan2(dx, dy) * (180.0 / System.Math.PI);
        if (degrees < 0) degrees += 360;
        // Adding half a slice centres slice 0 on straight up. At 24 degrees, 350 gives floor(362 /
        // 24) = 15, and 15 % 15 = 0, so just left of up still picks slice 0.
        return (int)System.Math.Floor((degrees + step / 2) / step) % count;
    }

    internal static int FlipPage(int page, int delta)
    {
        int count = Pages.Count;
        // Taking delta modulo count first keeps any step size in range. With two pages, page 0 and
        // delta -1 give 1, and delta +3 gives 1.
        var next = (page + delta % count + count) % count;
        // Folds a result below zero back once, which only a page below zero passed in can cause.
        return next < 0 ? next + count : next;
    }

    // What releasing the wheel means: the slice under the cursor, or nothing while the cursor
    // is still inside the dead zone.
    internal static string ReleaseChoice(int page, float dx, float dy)
    {
        var slice = SliceAt(page, dx, dy);
        return slice < 0 ? null : Pages[page][slice];
    }

    // One frame of the open wheel: next page to hold, reaction to send, and whether the wheel
    // has been let go. Letting go wins the frame.
    internal static (int Page, string Choice, bool Released) OpenWheelFrame(
        int page, bool leftPressed, bool rightPressed, bool keyReleased,
        bool greyed, float dx, float dy)
    {
        // A greyed release still reports Released, so the wheel closes, but it sends nothing.
        if (keyReleased)
            return (page, greyed ? null : ReleaseChoice(page, dx, dy), true);
        // Only releasing sends.
        if (leftPressed) page = FlipPage(page, -1);
        // Both buttons in one frame cancel out and leave the page as it was.
        if (rightPressed) page = FlipPage(page, +1);
        return (page, null, false);
    }

    // Who may send anything at all.
    internal static bool MayReact(ReactionsMode mode, bool isHost, bool isModerator) =>
        mode switch
        {
            ReactionsMode.Everyone => true,
            ReactionsMode.HostAndModerators => isHost || isModerator,
            ReactionsMode.HostOnly => isHost,
            _ => false,
        };

    // What a client accepts from the wire, without Unity: somebody else, a known code, and
    // permission.
    internal static bool ReceiverAccepts(ReactionsMode mode, int sender, int localActor,
        bool senderIsHost, bool senderIsModerator, string id) =>
        sender > 0 && sender != localActor && MayReact(mode, senderIsHost, senderIsModerator) &&
        IsReaction(id);

    /// <summary>
    /// Your own reactions show even with showReactions off. Nothing shows outside the lobby menu.
    /// </summary>
    internal static bool Shows(bool isLocal, bool showReactions, bool inLobbyMenu) =>
        inLobbyMenu && (isLocal || showReactions);
    internal static bool PlaysSound(bool sounds, bool reactionSounds) => sounds && reactionSounds;

    // Clicks are held on the frame the wheel closed, and while a latched button is still down.
    internal static bool HoldsClicks(int closedFrame, int frame,
        bool leftLatched, bool leftHeld, bool rightLatched, bool rightHeld) =>
        closedFrame == frame ||
        (leftLatched && leftHeld) || (rightLatched && rightHeld);

    // Clicks are blocked while the wheel is open or opening, and whenever they are held.
    internal static bool BlocksClicks(bool open, bool opensThisFrame, int closedFrame, int frame,
        bool leftLatched, bool leftHeld, bool rightLatched, bool rightHeld) =>
        open || opensThisFrame ||
        HoldsClicks(closedFrame, frame, leftLatched, leftHeld, rightLatched, rightHeld);

    // The spam budget: a bucket that holds two, refills at one in four seconds, and starts full.
    // A budget made at join starts empty instead.
    internal sealed class Budget
    {
        /// <summary>
        /// At most two in a burst. After that, one every four seconds.
        /// </summary>
        internal const double Capacity = 2;
        internal const double RefillSeconds = 4.0;
        /// <summary>
        /// A budget at this rate refills more slowly than one at RefillSeconds. After the same
        /// wait, it never holds more than a default budget started alongside it.
        /// </summary>
        internal const double ClientRefillSeconds = 4.25;
        internal const double JoinTokens = 0.0;

        internal Budget(double refillSeconds = RefillSeconds) => this.refillSeconds = refillSeconds;

        /// <summary>
        /// The start is clamped to 0..Capacity: 5 starts at 2, and -1 starts at 0.
        /// </summary>
        internal static Budget Starting(
            double initialTokens, float now, double refillSeconds = RefillSeconds) =>
            new(refillSeconds)
            {
                tokens = System.Math.Max(0, System.Math.Min(Capacity, initialTokens)),
                last = now,
            };

        internal static Budget AtJoin(float now, double refillSeconds = RefillSeconds) =>
            Starting(JoinTokens, now, refillSeconds);

        private readonly double refillSeconds;
        private double tokens = Capacity;
        /// <summary>
        /// NaN means no time is stamped yet. The first Refill only stamps the time and adds
        /// nothing.
        /// </summary>
        private double last = double.NaN;

        private void Refill(float now)
        {
            // A clock that runs backwards restamps without refunding or charging, so tokens are
            // never lost or invented.
            if (double.IsNaN(last) || now < last)
            {
                last = now;
                return;
            }
            // Half a token plus three seconds at four seconds a token gives 0.5 + 0.75 = 1.25,
            // never more than Capacity.
            tokens = System.Math.Min(Capacity, tokens + (now - last) / refillSeconds);
            last = now;
        }

        internal bool CanTake(float now)
        {
            Refill(now);
            // Refills but spends nothing.
            return tokens >= 1;
        }

        internal bool TryTake(float now)
        {
            Refill(now);
            if (tokens < 1) return false;
            tokens -= 1;
            return true;
        }

        // Seconds until the next token completes, zero when one is ready right now.
        internal float SecondsUntilNext(float now)
        {
            Refill(now);
            // At 0.25 tokens: (1 - 0.25) * 4 = 3 seconds.
            return tokens >= 1 ? 0f : (float)((1 - tokens) * refillSeconds);
        }

        // How far the next token has filled, 1.0 once one is ready.
        internal float NextFraction(float now)
        {
            Refill(now);
            // Capped at 1, so a bucket holding two reads the same as one holding one.
            return (float)System.Math.Min(1, tokens);
        }
    }

    // One budget per sender, keyed by actor number. A sender noted at join starts empty.
    internal sealed class SenderBudgets
    {
        private readonly Dictionary<int, Budget> budgets = new();

        internal int Count => budgets.Count;

        internal void Clear() => budgets.Clear();

        /// <summary>
        /// Replaces any budget already kept, so a sender who rejoins starts empty again.
        /// </summary>
        internal void NoteJoined(int actor, float now) => budgets[actor] = Budget.AtJoin(now);

        /// <summary>
        /// True only when the actor had a budget.
        /// </summary>
        internal bool Forget(int actor) => budgets.Remove(actor);

        // False when the sender is not listed; a sender not yet recorded starts with a full budget.
        internal bool TryTake(int actor, bool listed, float now)
        {
            // An unlisted sender is refused without an entry being made for it.
            if (!listed) return false;
            if (!budgets.TryGetValue(actor, out var budget))
                budgets[actor] = budget = new Budget();
            return budget.TryTake(now);
        }
    }

    // One reaction a client is showing, keyed elsewhere by the sending actor number.
    internal readonly struct LiveEntry
    {
        internal readonly int Actor;
        internal readonly string Id;
        internal readonly float Start;

        internal LiveEntry(int actor, string id, float start)
        {
            Actor = actor;
            Id = id;
            Start = start;
        }
    }

    // Which reaction each sender is showing and since when. Newest wins, an arrival refreshes:
    // one live reaction per peer, and a drop lasts three seconds. Expiry is purely a matter of
    // when this client heard it.
    internal sealed class LiveTable
    {
        internal const float Seconds = 3f;

        private readonly Dictionary<int, (string Id, float Start)> live = new();

        /// <summary>
        /// Counts lapsed entries too, until Expire, Forget or Clear removes them.
        /// </summary>
        internal int Count => live.Count;

        /// <summary>
        /// No ceiling check: always overwrites.
        /// </summary>
        internal void Start(int actor, string id, float now) => live[actor] = (id, now);

        // Starts a reaction unless the ceiling of reactions showing at once is reached. A
        // re-trigger refreshes; an own reaction evicts the oldest other one instead of being
        // refused.
        internal bool TryStart(int actor, string id, float now, int atOnce, bool own)
        {
            // An atOnce of zero or less still lets one reaction show.
            var ceiling = System.Math.Max(1, atOnce);
            // A sender already showing is refreshed, and may change its code, without being
            // counted against the ceiling.
            if (live.TryGetValue(actor, out var gone) && now - gone.Start < Seconds)
            {
                live[actor] = (id, now);
                return true;
            }
            var shown = 0;
            foreach (var elsewhere in live)
                if (elsewhere.Key != actor && now - elsewhere.Value.Start < Seconds) shown++;
            // Someone else's reaction is refused at the ceiling. Your own goes on to evict.
            if (shown >= ceiling && !own) return false;
            while (shown >= ceiling)
            {
                // Each pass finds a candidate, because shown counts exactly the entries this
                // search accepts. So key 0 is never removed by default.
                var oldest = 0;
                var when = float.PositiveInfinity;
                foreach (var elsewhere in live)
                {
                    if (elsewhere.Key == actor || now - elsewhere.Value.Start >= Seconds
                        || elsewhere.Value.Start >= when) continue;
                    oldest = elsewhere.Key;
                    when = elsewhere.Value.Start;
                }
                live.Remove(oldest);
                shown--;
            }
            live[actor] = (id, now);
            return true;
        }

        // Lapsed entries are not evicted eagerly; they read as absent.
        internal string Get(int actor, float now) =>
            live.TryGetValue(actor, out var entry) && now - entry.Start < Seconds ? entry.Id : null;

        // Who is showing what, oldest start first, into a caller's list. Clearing the caller's
        // list first keeps that scratch buffer reusable.
        internal void CopyLive(float now, List<LiveEntry> into)
        {
            into.Clear();
            foreach (var entry in live)
            {
                if (now - entry.Value.Start >= Seconds) continue;
                var value = new LiveEntry(entry.Key, entry.Value.Id, entry.Value.Start);
                // Insertion into place rather than a sort: ties ride the table's own order.
                var at = into.Count;
                into.Add(value);
                while (at > 0 && into[at - 1].Start > value.Start)
                {
                    into[at] = into[at - 1];
                    at--;
                }
                into[at] = value;
            }
        }

        /// <summary>
        /// Keys are gathered first and removed after the loop, because changing the dictionary
        /// inside its own foreach can break the enumerator. The list is made only when something
        /// lapsed.
        /// </summary>
        internal bool Expire(float now)
        {
            List<int> gone = null;
            foreach (var entry in live)
                if (now - entry.Value.Start >= Seconds) (gone ??= new List<int>()).Add(entry.Key);
            if (gone == null) return false;
            foreach (var actor in gone) live.Remove(actor);
            return true;
        }

        internal bool Forget(int actor) => live.Remove(actor);

        /// <summary>
        /// True only when something was showing, lapsed entries included.
        /// </summary>
        internal bool Clear()
        {
            var any = live.Count > 0;
            live.Clear();
            return any;
        }
    }
}
