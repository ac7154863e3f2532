/*
 * Tests the messages between the local client and its peers through RoomHost, which delivers a
 * peer's event and records each event raised. The helpers build a peer's event, send its Hello,
 * read an actor's live reaction, and render raised events as text, so assertions can compare plain
 * strings. Lobby.Peer is actor 2, as the expected log line shows.
 */
using System.Linq;
using BepInEx.Logging;
using LobbyReactions.Net;
using LobbyReactions.Players;
using LobbyReactions.UI;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace LobbyReactions.Tests
{
    // Jobs 8-12: the wire between the local client and the peers of the room.
    public class WireTests
    {
        // A peer's event reaches the local client.
        internal static void Send(int actor, string command, params object[] args)
        {
            RoomHost.Deliver(actor, Wire.EventCode, Wire.Build(command, args));
        }

        /// <summary>
        /// The arguments are protocol 1, a version and a feature list; an empty list marks an older
        /// client that does not send stickers.
        /// </summary>
        internal static void Hello(int actor, string features) => Send(actor, Wire.Hello, 1, "1.0.1", features);

        /// <summary>
        /// Live is read at the current unscaled time, so a reaction counts only while it is live.
        /// </summary>
        internal static string Live(int actor) => WireClient.Session.Live.Get(actor, Time.unscaledTime);

        // This mod's events raised since the mark, as "content > receivers".
        internal static string[] Raised(int mark) => RoomHost.Raised.Skip(mark).Where(e => e.Code == Wire.EventCode)
            .Select(e => string.Join(" ", (object[])e.Content) + " > "
                + (e.Options.TargetActors != null ? string.Join(",", e.Options.TargetActors) : e.Options.Receivers.ToString()))
            .ToArray();

        /// <summary>
        /// The client sends its own Hello with the sticker feature to All when it joins or the
        /// master switches, and only to actor 3 when that actor enters. A Hello from the peer then
        /// marks it a user, and a sticker sender only if it lists features.
        /// </summary>
        [Theory]
        [InlineData("join", "All", Wire.StickerFeature)]
        [InlineData("switch", "All", "")]
        [InlineData("newcomer", "3", Wire.StickerFeature)]
        public void TheClientSaysHelloAndAPeersHelloMarksItAUser(string when, string to, string features)
        {
            Lobby.Fresh();
            int mark = RoomHost.Raised.Count;
            int peer = when == "newcomer" ? 3 : Lobby.Peer;
            switch (when)
            {
                case "join": RoomHost.Join(Lobby.Local, Lobby.Local, Lobby.Peer); break;
                case "switch": RoomHost.SwitchMaster(Lobby.Peer); break;
                case "newcomer": RoomHost.PeerEnters(peer); break;
            }
            Assert.Contains("1 Hello 1 1.0.1 sticker > " + to, Raised(mark));
            Hello(peer, features);
            Assert.Equal((true, features != ""), (WireClient.Session.IsUser(peer), WireClient.Session.SendsStickers(peer)));
        }

        /// <summary>
        /// No Mode is raised at 0.9 s and one is at 1.1 s, with moderator 2. After the peer's Hello
        /// there is still only one 0.5 s later and a second by 1.1 s later, more than a second
        /// after the first.
        /// </summary>
        [Fact]
        public void TheMasterTellsItsModeNoSoonerThanASecondApartAndPeersApplyIt()
        {
            Lobby.Fresh();
            int mark = RoomHost.Raised.Count;
            ModConfig.WhoCanReact.Value = ReactionsMode.HostAndModerators;
            SharePermissions.SharePermissionsApi.Moderators.Add(Lobby.Peer);
            Host.Run(0.9f);
            string[] Modes() => Raised(mark).Where(e => e.Contains(Wire.Mode)).ToArray();
            Assert.Empty(Modes());
            Host.Run(0.2f);
            Assert.Equal(new[] { "1 Mode HostAndModerators 2 > Others" }, Modes());
            Hello(Lobby.Peer, Wire.StickerFeature);
            Host.Run(0.5f);
            Assert.Single(Modes());
            Host.Run(0.6f);
            Assert.Equal(2, Modes().Length);

            // As a plain peer, reactions stay Off until the master's Mode arrives; it names actor
            // 1, the local client, as moderator.
            RoomHost.Join(Lobby.Local, Lobby.Peer, Lobby.Peer);
            Hello(Lobby.Peer, Wire.StickerFeature);
            Assert.Equal(ReactRefusal.Off, Reactions.Refusal());
            Send(Lobby.Peer, Wire.Mode, "HostAndModerators", "1");
            Assert.Equal(ReactRefusal.None, Reactions.Refusal());
        }

        [Fact]
        public void APeersReactionIsTakenWithinItsBudgetAndPassedOnToOlderClients()
        {
            Lobby.Fresh();
            RoomHost.PeerEnters(3);
            Hello(Lobby.Peer, Wire.StickerFeature);
            Hello(3, "");
            int mark = RoomHost.Raised.Count;
            // The first two stickers are taken and oops is refused by the budget, so fire is the
            // live one; the host relays both to actor 3 alone, as Show.
            foreach (string code in new[] { "loot", "fire", "oops" })
            {
                Send(Lobby.Peer, Wire.Sticker, code);
            }
            Assert.Equal("fire", Live(Lobby.Peer));

            // The older client's React is judged by the host: its budget is empty at join.
            Send(3, Wire.React, "gg");
            Assert.Null(Live(3));
            Host.Run(4.1f);
            Send(3, Wire.React, "gg");
            Assert.Equal("gg", Live(3));
            Assert.Equal(new[] { "1 Show 2 loot > 3", "1 Show 2 fire > 3", "1 Show 3 gg > Others" },
                Raised(mark).Where(e => e.Contains(Wire.Show)));

            // With Off, even a sticker within budget is not taken.
            ModConfig.WhoCanReact.Value = ReactionsMode.Off;
            Send(Lobby.Peer, Wire.Sticker, "rip");
            Assert.Null(Live(Lobby.Peer));
        }

        private static readonly object[] Malformed =
        {
            "junk",
            new object[] { 1, Wire.Sticker, 5 },
            Wire.Build("Wave"),
            new object[] { 2, Wire.Sticker, "loot" },
        };

        /// <summary>
        /// Rows 0 and 1 are logged; the unknown command and the newer protocol are dropped quietly.
        /// Three deliveries in a row log once; 5.1 s later the next one logs again and notes the 2
        /// left out.
        /// </summary>
        [Theory]
        [InlineData(0, "not an array")]
        [InlineData(1, "an arg of the wrong kind for its command")]
        [InlineData(2, null)]
        [InlineData(3, null)]
        public void AMalformedEventIsDroppedWithAWarningAtMostOncePerSenderPerFiveSeconds(int row, string why)
        {
            Lobby.Fresh();
            Hello(Lobby.Peer, Wire.StickerFeature);
            int mark = ManualLogSource.Lines.Count;
            for (int i = 0; i < 3; i++)
            {
                RoomHost.Deliver(Lobby.Peer, Wire.EventCode, Malformed[row]);
            }
            Host.Run(5.1f);
            RoomHost.Deliver(Lobby.Peer, Wire.EventCode, Malformed[row]);
            string line = $"[Warning:LobbyReactions] Malformed event 173 from actor 2 ({why}) - dropped";
            Assert.Equal(why == null ? new string[0] : new[] { line, line + " (+2 more from this actor in the last 5 s not logged)" },
                ManualLogSource.Lines.Skip(mark).Where(l => l.Contains("Malformed")));
            Assert.Null(Live(Lobby.Peer));
        }

        /// <summary>
        /// Leaving or disconnecting resets the whole session and logs its reason; a peer leaving
        /// only forgets that peer, with no reset logged.
        /// </summary>
        [Theory]
        [InlineData("leave", "left the room")]
        [InlineData("disconnect", "disconnected")]
        [InlineData("disconnect while connecting", "disconnected during the connect flow")]
        [InlineData("peer leaves", null)]
        public void LeavingOrDisconnectingResetsTheSessionAndALeaverIsForgotten(string how, string reason)
        {
            Lobby.Fresh();
            Hello(Lobby.Peer, Wire.StickerFeature);
            Send(Lobby.Peer, Wire.Sticker, "loot");
            Assert.Equal("loot", Live(Lobby.Peer));
            int mark = ManualLogSource.Lines.Count;
            switch (how)
            {
                case "leave": RoomHost.Leave(); break;
                case "disconnect": new GameObject("Network manager").AddComponent<NetworkManager>().OnDisconnected(); break;
                case "disconnect while connecting": new GameObject("Connect").AddComponent<NetworkConnect>().OnDisconnected(); break;
                case "peer leaves": RoomHost.PeerLeaves(Lobby.Peer); break;
            }
            Assert.Equal((null, false), (Live(Lobby.Peer), WireClient.Session.IsUser(Lobby.Peer)));
            Assert.Equal(reason == null ? new string[0] : new[] { $"[Debug  :LobbyReactions] Reactions session reset ({reason})" },
                ManualLogSource.Lines.Skip(mark).Where(l => l.Contains("session reset")));
        }
    }
}
