/*
 * Checks the wire format's rules with no room running. Wire.Parse turns raw event content into a
 * command and args or an error, Wire.ShouldLog decides which errors are logged, and Wire.Accepts
 * decides who may send each command to whom. Wire.ModeArgs and ReadModerators encode and decode
 * the moderator list.
 */
using System.Linq;
using LobbyReactions.Net;
using LobbyReactions.UI;
using Xunit;
using E = LobbyReactions.Net.Wire.WireError;

namespace LobbyReactions.Tests
{
    public class WireRuleTests
    {
        /// <summary>
        /// Each row is raw content, the expected error and whether it is logged. From the rows: the
        /// protocol must be the integer 1; a content of 65 elements is too long; the command, and
        /// any element after it, must be a string of at most 128 characters; Show needs two args,
        /// the first not a string; an unknown command and a newer protocol are refused quietly.
        /// </summary>
        public static readonly TheoryData<object, object, bool> Refused = new()
        {
            { "1,Hello", E.NotAnArray, true },
            { new object[0], E.TooShort, true },
            { new object[] { "1", "Hello" }, E.WrongProtocol, true },
            { new object[] { 0, "Hello" }, E.WrongProtocol, true },
            // A newer protocol is refused before its other elements are read, and quietly.
            { new object[] { 2, 3.5 }, E.NewerProtocol, false },
            { new object[] { 1 }, E.TooShort, true },
            { new object[] { 1, "Sticker" }.Concat(Enumerable.Repeat((object)"gg", 63)).ToArray(), E.TooLong, true },
            { new object[] { 1, 5 }, E.BadCommand, true },
            { new object[] { 1, "" }, E.BadCommand, true },
            { new object[] { 1, new string('S', 129) }, E.BadCommand, true },
            { new object[] { 1, "Sticker", 1.5 }, E.BadElement, true },
            { new object[] { 1, "Sticker", new string('g', 129) }, E.BadElement, true },
            { new object[] { 1, "Wave", "gg" }, E.UnknownCommand, false },
            { new object[] { 1, "Show", 2 }, E.TooFewArgs, true },
            { new object[] { 1, "Show", "2", "gg" }, E.BadArg, true },
        };

        [Theory]
        [MemberData(nameof(Refused))]
        public void AnEventThatIsNoCommandIsRefusedWithItsReasonAndLoggedUnlessHarmless(object data, object error, bool logged)
        {
            // On every refusal the outputs are emptied, so a caller never acts on half-parsed
            // data.
            Assert.Equal((E)error, Wire.Parse(data, out string command, out object[] args));
            Assert.Equal("", command);
            Assert.Empty(args);
            Assert.Equal(logged, Wire.ShouldLog((E)error));
        }

        [Fact]
        public void AWellFormedCommandKeepsItsArgsAndATrailingExtraIsIgnored()
        {
            // Args are everything after the command, so the trailing "later" stays in args while
            // Parse reports no error.
            Assert.Equal(E.None, Wire.Parse(new object[] { 1, "Show", 2, "gg", "later" }, out string command, out object[] args));
            Assert.Equal("Show", command);
            Assert.Equal(new object[] { 2, "gg", "later" }, args);
            Assert.False(Wire.ShouldLog(E.None));
        }

        /// <summary>
        /// Columns: in room, sender is master, from self, local is master, taken. Hello is taken
        /// from anyone in a room; Mode only from the master; Show only from another client who is
        /// master, and only when the local client is not master; React only by a local master from
        /// others; Sticker from anyone but self; Wave never.
        /// </summary>
        [Theory]
        [InlineData("Hello", true, false, true, false, true)]
        [InlineData("Hello", false, false, false, false, false)]
        [InlineData("Mode", true, true, false, false, true)]
        [InlineData("Mode", true, false, false, false, false)]
        [InlineData("Show", true, true, false, false, true)]
        [InlineData("Show", true, true, false, true, false)]
        [InlineData("Show", true, true, true, true, false)]
        [InlineData("React", true, false, false, true, true)]
        [InlineData("React", true, false, false, false, false)]
        [InlineData("React", true, true, true, true, false)]
        [InlineData("Sticker", true, false, false, false, true)]
        [InlineData("Sticker", true, false, true, false, false)]
        [InlineData("Sticker", false, false, false, false, false)]
        [InlineData("Wave", true, true, false, false, false)]
        public void ACommandIsTakenOnlyFromWhoMaySendItToWhoActsOnIt(string command, bool inRoom, bool senderIsMaster,
            bool fromSelf, bool localIsMaster, bool taken)
        {
            Assert.Equal(taken, Wire.Accepts(command, inRoom, senderIsMaster, fromSelf, localIsMaster));
        }

        [Fact]
        public void ModeCarriesPositiveDistinctModeratorsOnlyUnderHostAndModeratorsAndWithinAString()
        {
            // Zero, negative and repeated ids are dropped, and the order is kept; HostOnly sends
            // an empty list.
            Assert.Equal(new object[] { "HostAndModerators", "3,5" }, Wire.ModeArgs(ReactionsMode.HostAndModerators, new[] { 3, 0, -1, 3, 5 }));
            Assert.Equal(new object[] { "HostOnly", "" }, Wire.ModeArgs(ReactionsMode.HostOnly, new[] { 3 }));

            // Ids 1000 to 1099 take 5 characters each with their comma, so n ids make 5n−1
            // characters. The list is cut to fit MaxStringLength; for example 25 ids give 124
            // characters, and 124/5+1 = 25.
            object[] many = Wire.ModeArgs(ReactionsMode.HostAndModerators, Enumerable.Range(1000, 100));
            Assert.InRange(((string)many[1]).Length, 120, Wire.MaxStringLength);
            Assert.Equal(Enumerable.Range(1000, ((string)many[1]).Length / 5 + 1), Wire.ReadModerators(many));
        }

        [Fact]
        public void ReadingModeratorsKeepsPositiveNumbersOnceInOrder()
        {
            // " 7" is read despite its space; x, -4, 0, the second 7 and "+2" are dropped, leaving
            // 7,3. A missing list reads as empty.
            Assert.Equal(new[] { 7, 3 }, Wire.ReadModerators(new object[] { "HostAndModerators", " 7,x,-4,3,0,7,+2" }));
            Assert.Empty(Wire.ReadModerators(new object[] { "HostAndModerators" }));
        }
    }
}
