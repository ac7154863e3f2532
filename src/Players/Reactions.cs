using System;
using System.Collections.Generic;
using LobbyReactions.Core;
using LobbyReactions.Net;
using LobbyReactions.Net.Commands;
using LobbyReactions.UI;
using Photon.Pun;
using UnityEngine;

namespace LobbyReactions.Players
{
    internal static class Reactions
    {
        /// <summary>
        /// Read through each time, because Reset replaces LocalBudget on the session.
        /// </summary>
        private static SessionRules Session => WireClient.Session;

        // The audio half, bound elsewhere: plays an id's sound for an actor.
        internal static Action<int, string> PlaySound { get; set; }

        // What the menus read each frame, for the local seat.
        internal static ReactionsCore.Budget LocalBudget => Session.LocalBudget;
        internal static int LocalActor => WireClient.LocalActor;

        // Every entry point lands here exactly once: who, what, now. Sounds
        // and budgets only ever name actors.
        internal static void Show(int actor, string id)
        {
            // Bad actors or ids are dropped before any table or sound is touched.
            if (actor <= 0 || !ReactionsCore.IsReaction(id)) return;

            bool local = actor == LocalActor;
            if (!ReactionsCore.Shows(local, ModConfig.ShowReactions.Value, SemiFunc.RunIsLobbyMenu())) return;
            // No sound plays unless the sticker actually started, so a capped or refused sticker
            // stays silent.
            if (!Session.Live.TryStart(actor, id, Time.unscaledTime, ModConfig.StickersAtOnce.Value, local)) return;

            // The settings: all sounds off, or reaction sounds off.
            if (!ReactionsCore.PlaysSound(ModConfig.Sounds.Value, ModConfig.ReactionSounds.Value)) return;
            // A sound failure is logged and swallowed, and the sticker stays shown.
            try { PlaySound?.Invoke(actor, id); }
            catch (Exception ex) { Plugin.Logger.LogError($"Reaction sound for {id} failed: {ex}"); }
        }

        // One copy-out per frame, never per entry.
        internal static void CopyLive(List<ReactionsCore.LiveEntry> into)
        {
            Session.Live.CopyLive(Time.unscaledTime, into);
        }

        internal static void Tick() { Session.Live.Expire(Time.unscaledTime); }

        // Why the seat is inert right now, for the menu's dim and the
        // shortcut notification's one refusal worth showing.
        internal static ReactRefusal Refusal()
        {
            bool host = PhotonNetwork.IsMasterClient;
            int master = WireClient.MasterActor;
            // The bridge's moderator verdict counts only under a heard HostAndModerators mode
            // while routing through the host.
            bool bridgeModerator = Session.ModeHeard == ReactionsMode.HostAndModerators
                         && Session.ThroughHost(host, master)
                         && SharePermissionsBridge.LocalIsModerator;
            return Session.Refusal(WireClient.InRoom, host,
                                    ModeCommand.HostMode, LocalActor,
                                    master, bridgeModerator);
        }

        // The entry's own words: the shortcut's one job is to say why
        // nothing happened.
        internal static string RefusalText(ReactRefusal refusal)
        {
            return refusal switch
            {
                ReactRefusal.Off => Loc.T("Reactions are off in this lobby."),
                ReactRefusal.TeamOnly => Loc.T("Only the host and moderators can react here."),
                ReactRefusal.HostOnly => Loc.T("Only the host can react here."),
                _ => "",
            };
        }

        internal static ReactRefusal TrySend(string id)
        {
            // An unknown id is reported as NotReady rather than as a mode refusal.
            if (!ReactionsCore.IsReaction(id)) return ReactRefusal.NotReady;

            ReactRefusal refusal = Refusal();
            if (refusal != ReactRefusal.None) return refusal;
            // The budget is charged only after every refusal check, so a refused press costs
            // nothing.
            if (!Session.LocalBudget.TryTake(Time.unscaledTime)) return ReactRefusal.Wait;

            int actor = LocalActor;
            // The local seat sees its own reaction at once, whichever route it takes.
            Show(actor, id);

            bool host = PhotonNetwork.IsMasterClient;
            if (Session.ThroughHost(host, WireClient.MasterActor))
            {
                // The host relays it, so no direct sticker goes out as well.
                ReactCommand.Send(id);
                return ReactRefusal.None;
            }

            // Otherwise the sticker goes out direct, and - from the host
            // only - older clients are told as well.
            StickerCommand.Send(id);
            if (host) ShowCommand.TellOlder(actor, id);
            return ReactRefusal.None;
        }
    }
}
