using System.Collections.Generic;
using LobbyReactions.UI;

namespace LobbyReactions.Net
{
    // The per-session rulebook as plain values: the mode's gates, who uses
    // the mod, and the per-sender budgets - runnable without Unity.
    internal sealed class SessionRules
    {
        private readonly HashSet<int> users = new HashSet<int>();
        private readonly HashSet<int> stickerSenders = new HashSet<int>();

        // HashSet, not List: membership is tested per candidate.
        private readonly HashSet<int> moderators = new HashSet<int>();
        private readonly ReactionsCore.SenderBudgets budgets = new ReactionsCore.SenderBudgets();
        internal ReactionsMode? ModeHeard { get; private set; }
        internal bool HelloOwed { get; private set; }

        internal ReactionsCore.LiveTable Live { get; } = new ReactionsCore.LiveTable();
        internal ReactionsCore.Budget LocalBudget { get; private set; } = new ReactionsCore.Budget(ReactionsCore.Budget.ClientRefillSeconds);
        internal ModePacer Pacer { get; } = new ModePacer();

        // Counts, for the session log.
        internal int UserCount => users.Count;
        internal int ModeratorCount => moderators.Count;
        internal int BudgetCount => budgets.Count;

        // A hello's sender becomes a user; a positive answer means it was
        // new.
        internal bool NoteHello(int actor, bool sendsStickers = true)
        {
            // Non-positive actor numbers never become users.
            if (actor <= 0) return false;
            // The latest hello wins, so a seat can stop or start being a sticker sender.
            if (sendsStickers) stickerSenders.Add(actor);
            else stickerSenders.Remove(actor);
            // HashSet.Add gives false for a repeat hello.
            return users.Add(actor);
        }

        internal bool SendsStickers(int actor) { return stickerSenders.Contains(actor); }

        internal bool ThroughHost(bool localIsHost, int masterActor)
        {
            // A host never routes through itself. A client routes through the host only when the
            // host uses the mod but cannot send stickers.
            return !localIsHost && IsUser(masterActor) && !SendsStickers(masterActor);
        }

        // Users that cannot send stickers themselves, bar the local seat.
        internal void CopyOlderUsers(int localActor, List<int> into)
        {
            into.Clear();
            foreach (int actor in users)
                if (actor != localActor && !stickerSenders.Contains(actor)) into.Add(actor);
        }

        // Whether a Show is taken: another listed seat, a real reaction, and
        // the host or the sender unable to send stickers.
        internal bool TakesShow(int actor, bool listed, int localActor, int masterActor, string id)
        {
            // If the host and the sender can both send stickers, the Show is refused.
            return IsUser(masterActor) && actor > 0 && actor != localActor && listed
                   && ReactionsCore.IsReaction(id)
                   && (!SendsStickers(masterActor) || !SendsStickers(actor));
        }

        // Deterministic transport ownership for routing: a direct sticker is
        // taken only from a sticker sender, and never while this client
        // routes through the host.
        internal bool TakesDirect(int sender, bool localIsHost, int masterActor)
        {
            return SendsStickers(sender) && !ThroughHost(localIsHost, masterActor);
        }

        internal bool IsUser(int actor) { return users.Contains(actor); }

        internal void HearMode(ReactionsMode mode,
                               IEnumerable<int> named = null)
        {
            ModeHeard = mode;
            moderators.Clear();
            // Moderators are kept only under HostAndModerators. Any other mode leaves the list
            // empty.
            if (mode != ReactionsMode.HostAndModerators || named == null) return;
            foreach (int actor in named) if (actor > 0) moderators.Add(actor);
        }

        internal bool HeardModerator(int actor) { return moderators.Contains(actor); }

        internal ReactionsMode ModeFor(bool localIsHost,
                                    ReactionsMode ownMode, int masterActor)
        {
            // Only a client defers: to the heard mode, or until heard, Off
            // under a host that uses the mod and Everyone under any other.
            // A host's own setting is the mode.
            return !localIsHost ? (ModeHeard ?? (IsUser(masterActor) ? ReactionsMode.Off : ReactionsMode.Everyone))
                                : ownMode;
        }

        internal void NoteJoined(int actor, float now) { budgets.NoteJoined(actor, now); }

        internal bool TryCharge(int actor, bool listed, float now)
        {
            return budgets.TryTake(actor, listed, now);
        }

        // The whole receive gate, sender's budget included.
        internal bool TakeSticker(int sender, bool listed, int localActor,
                                   ReactionsMode mode, bool senderIsHost,
                                   bool senderIsModerator, string id, float now)
        {
            // && short-circuits, so a sticker the gate refuses never costs the sender budget.
            return ReactionsCore.ReceiverAccepts(mode, sender, localActor, senderIsHost, senderIsModerator, id)
                   && TryCharge(sender, listed, now);
        }

        internal void Forget(int actor)
        {
            // Every per-actor table drops the seat, including its live stickers.
            users.Remove(actor);
            stickerSenders.Remove(actor);
            moderators.Remove(actor);
            budgets.Forget(actor);
            Live.Forget(actor);
        }

        internal void Reset(float now)
        {
            users.Clear();
            stickerSenders.Clear();
            moderators.Clear();
            budgets.Clear();
            Live.Clear();
            ModeHeard = null;
            // The local budget is rebuilt from now rather than carried over from the last room.
            LocalBudget = ReactionsCore.Budget.AtJoin(now, ReactionsCore.Budget.ClientRefillSeconds);
            Pacer.Reset();
            HelloOwed = false;
        }

        /// <summary>
        /// Reset clears HelloOwed, so the flag must be raised after it.
        /// </summary>
        internal void OnJoined(float now) { Reset(now); HelloOwed = true; }
        internal void OnMasterSwitched()
        {
            // Users and budgets survive a host change. The heard mode and moderators came from the
            // old host, so they go, the pacer lets the new host announce at once, and a hello is
            // owed again.
            ModeHeard = null;
            moderators.Clear();
            Pacer.Reset();
            HelloOwed = true;
        }

        internal void HelloSent() { HelloOwed = false; }

        internal ReactRefusal Refusal(bool inRoom, bool isHost,
                                       ReactionsMode ownMode, int localActor, int masterActor, bool bridgeModerator = false)
        {
            // Outside a room nothing else is consulted.
            if (!inRoom) return ReactRefusal.NotReady;
            ReactionsMode mode = ModeFor(isHost, ownMode, masterActor);
            // A host never consults its heard moderators. Through a host the
            // bridge's verdict counts; otherwise the heard moderator list.
            bool moderator = !isHost
                && (ThroughHost(isHost, masterActor) ? bridgeModerator : HeardModerator(localActor));
            // A disallowed mode maps to its refusal, and any other mode reads as Off.
            return ReactionsCore.MayReact(mode, isHost, moderator) ? ReactRefusal.None
                 : mode == ReactionsMode.HostAndModerators ? ReactRefusal.TeamOnly
                 : mode == ReactionsMode.HostOnly ? ReactRefusal.HostOnly
                 : ReactRefusal.Off;
        }
    }
}
