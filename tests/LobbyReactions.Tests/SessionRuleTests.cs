using System.Linq;
using LobbyReactions.Net;
using LobbyReactions.Net.Commands;
using LobbyReactions.Players;
using LobbyReactions.UI;
using Xunit;
using M = LobbyReactions.UI.ReactionsMode;

namespace LobbyReactions.Tests
{
    // Local seat 1, master 2 unless a row says otherwise; the master greets first when it uses the mod.
    public class SessionRuleTests
    {
        /// <summary>
        /// Taken only when the master uses the mod and the master or the sender lacks stickers;
        /// never for the local seat 1, seat 0, an unlisted seat, the id "wave" or an unmodded
        /// master.
        /// </summary>
        [Theory]
        [InlineData(3, true, "gg", true, false, true, true)]
        [InlineData(3, true, "gg", true, true, true, false)]
        [InlineData(3, true, "gg", true, true, false, true)]
        [InlineData(3, true, "gg", false, false, true, false)]
        [InlineData(1, true, "gg", true, false, true, false)]
        [InlineData(0, true, "gg", true, false, true, false)]
        [InlineData(3, false, "gg", true, false, true, false)]
        [InlineData(3, true, "wave", true, false, true, false)]
        public void AShowIsTakenForAnotherListedSeatWhenTheHostOrTheSenderCannotSendStickers(int actor, bool listed, string id,
            bool masterUser, bool masterStickers, bool actorStickers, bool taken)
        {
            var rules = new SessionRules();
            if (masterUser) rules.NoteHello(2, masterStickers);
            rules.NoteHello(actor, actorStickers);
            Assert.Equal(taken, rules.TakesShow(actor, listed, 1, 2, id));
        }

        /// <summary>
        /// A host takes from a sticker sender; a client takes only when the master is unmodded or
        /// has stickers itself, and never from a sender without stickers.
        /// </summary>
        [Theory]
        [InlineData(true, true, false, false, true)]
        [InlineData(false, true, false, false, false)]
        [InlineData(true, false, true, false, false)]
        [InlineData(true, false, true, true, true)]
        [InlineData(true, false, false, false, true)]
        public void ADirectStickerIsTakenFromAStickerSenderUnlessThisClientRoutesThroughTheHost(bool senderStickers,
            bool localIsHost, bool masterUser, bool masterStickers, bool taken)
        {
            var rules = new SessionRules();
            if (masterUser) rules.NoteHello(2, masterStickers);
            rules.NoteHello(3, senderStickers);
            Assert.Equal(taken, rules.TakesDirect(3, localIsHost, 2));
        }

        /// <summary>
        /// An unmodded master leaves a client at Everyone whatever its own mode; a modded one
        /// leaves it Off until a mode is heard.
        /// </summary>
        [Theory]
        [InlineData(true, M.HostOnly, M.Everyone, true, M.HostOnly)]
        [InlineData(false, M.HostOnly, M.Everyone, true, M.Everyone)]
        [InlineData(false, M.Everyone, null, true, M.Off)]
        [InlineData(false, M.Off, null, false, M.Everyone)]
        public void AHostUsesItsOwnModeAndAClientTheHeardOneOrUntilHeardOffUnderAModdedHost(bool isHost, object own,
            object heard, bool masterUser, object mode)
        {
            var rules = new SessionRules();
            if (masterUser) rules.NoteHello(2);
            if (heard != null) rules.HearMode((M)heard);
            Assert.Equal((M)mode, rules.ModeFor(isHost, (M)own, 2));
        }

        /// <summary>
        /// Outside a room the seat is NotReady, and the host is never refused. A client under
        /// HostAndModerators reads moderators from the heard list when the master has stickers and
        /// from the bridge when it does not.
        /// </summary>
        [Theory]
        [InlineData(false, true, M.Everyone, null, false, true, false, ReactRefusal.NotReady)]
        [InlineData(true, true, M.HostOnly, M.Off, false, true, false, ReactRefusal.None)]
        [InlineData(true, false, M.Everyone, M.HostOnly, false, true, false, ReactRefusal.HostOnly)]
        [InlineData(true, false, M.Everyone, M.Off, false, true, false, ReactRefusal.Off)]
        [InlineData(true, false, M.Everyone, M.HostAndModerators, true, true, false, ReactRefusal.None)]
        [InlineData(true, false, M.Everyone, M.HostAndModerators, false, true, true, ReactRefusal.TeamOnly)]
        [InlineData(true, false, M.Everyone, M.HostAndModerators, false, false, true, ReactRefusal.None)]
        [InlineData(true, false, M.Everyone, M.HostAndModerators, true, false, false, ReactRefusal.TeamOnly)]
        public void TheSeatIsRefusedByTheModeInEffectWithModeratorsFromTheBridgeOnlyThroughTheHost(bool inRoom, bool isHost,
            object own, object heard, bool heardModerator, bool masterStickers, bool bridgeModerator, object refusal)
        {
            var rules = new SessionRules();
            rules.NoteHello(2, masterStickers);
            if (heard != null) rules.HearMode((M)heard, heardModerator ? new[] { 1 } : null);
            Assert.Equal((ReactRefusal)refusal, rules.Refusal(inRoom, isHost, (M)own, 1, 2, bridgeModerator));
        }

        /// <summary>
        /// The interval is one second: a change at 0.5 waits, at 1 it goes, and a first send is due
        /// at once. A different moderator list counts as a change, an unchanged one does not; a
        /// request is due at 1 but not at 0.5.
        /// </summary>
        [Theory]
        [InlineData(null, "", false, M.Everyone, "", 0f, true)]
        [InlineData(M.Everyone, "", false, M.Everyone, "", 5f, false)]
        [InlineData(M.Everyone, "", false, M.Off, "", 0.5f, false)]
        [InlineData(M.Everyone, "", false, M.Off, "", 1f, true)]
        [InlineData(M.HostAndModerators, "2", false, M.HostAndModerators, "2", 5f, false)]
        [InlineData(M.HostAndModerators, "2", false, M.HostAndModerators, "3", 5f, true)]
        [InlineData(M.HostAndModerators, "2", false, M.HostAndModerators, "2,3", 5f, true)]
        [InlineData(M.HostAndModerators, "2,3", false, M.HostAndModerators, "2", 5f, true)]
        [InlineData(M.HostAndModerators, "2", false, M.HostAndModerators, "", 5f, true)]
        [InlineData(M.Everyone, "", true, M.Everyone, "", 1f, true)]
        [InlineData(M.Everyone, "", true, M.Everyone, "", 0.5f, false)]
        public void TheModeGoesOutWhenAskedOrChangedButNeverSoonerThanTheInterval(object sent, string sentWith, bool ask,
            object mode, string with, float now, bool due)
        {
            var pacer = new ModePacer();
            if (sent != null) pacer.Sent((M)sent, 0f, Ids(sentWith));
            if (ask) pacer.Ask();
            Assert.Equal(due, pacer.Due((M)mode, now, Ids(with)));
        }

        /// <summary>
        /// An empty cell stands for no list: null rather than an empty array.
        /// </summary>
        private static int[] Ids(string list) => list == "" ? null : list.Split(',').Select(int.Parse).ToArray();

        [Fact]
        public void TheConfiguredModeIsReadWhenTheSeatIsAsked()
        {
            Lobby.Fresh();
            ModConfig.WhoCanReact.Value = M.Off;
            Assert.Equal(M.Off, ModeCommand.HostMode);
            Assert.Equal(ReactRefusal.Off, Reactions.Refusal());
            ModConfig.WhoCanReact.Value = M.HostAndModerators;
            Assert.Equal(M.HostAndModerators, ModeCommand.HostMode);
            Assert.Equal(ReactRefusal.None, Reactions.Refusal());
        }
    }
}
