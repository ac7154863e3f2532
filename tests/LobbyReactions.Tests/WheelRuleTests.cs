/*
 * Checks the reaction wheel's rules without a scene. These cover which slice the pointer picks and
 * what one open-wheel frame does with flips and a release. They also cover the send budget, the
 * live-reaction table and its ceiling, how the wheel key is judged, gated and warned about, a page
 * flip's timeline across the slots, and how a viewport position maps into UI space. Each call
 * takes its time and input as arguments, so every case traces with fixed numbers.
 */
using LobbyReactions.UI;
using UnityEngine;
using Xunit;
using V = LobbyReactions.UI.WheelKeyVerdict;

namespace LobbyReactions.Tests
{
    public class WheelRuleTests
    {
        // Fifteen slices of 24 degrees on a page, slice 0 centred straight up, running clockwise.
        [Theory]
        [InlineData(0f, 100f, -1)]
        [InlineData(0f, 200f, 0)]
        [InlineData(-20f, 200f, 0)]
        [InlineData(43f, 200f, 1)]
        [InlineData(200f, 0f, 4)]
        [InlineData(0f, -200f, 8)]
        [InlineData(-200f, 0f, 11)]
        public void ThePointerPicksTheSliceAroundItOnceOutOfTheDeadZone(float dx, float dy, int slice)
        {
            // Slice k spans k×24 ± 12 degrees clockwise from up, and 100 units out is still in the
            // dead zone, so it gives -1. (43, 200) is about 12.1 degrees, just past slice 0's
            // edge. (200, 0) is 90 degrees, inside 84–108, so slice 4. (0, -200) is 180, the edge
            // between slices 7 and 8, and goes to 8. (-200, 0) is 270, slice 11.
            Assert.Equal(slice, ReactionsCore.SliceAt(1, dx, dy));
        }

        [Theory]
        [InlineData(false, false, true, false, 0f, 200f, 0, "loot", true)]
        [InlineData(false, false, true, true, 0f, 200f, 0, null, true)]
        [InlineData(false, false, true, false, 0f, 0f, 0, null, true)]
        [InlineData(true, false, true, false, 200f, 0f, 0, "scared", true)]
        [InlineData(false, false, false, false, 0f, 200f, 0, null, false)]
        [InlineData(true, false, false, false, 0f, 200f, 1, null, false)]
        [InlineData(false, true, false, false, 0f, 200f, 1, null, false)]
        [InlineData(true, true, false, false, 0f, 200f, 0, null, false)]
        public void OnlyLettingGoSendsAndItWinsTheFrameOverAPageFlip(bool left, bool right, bool released, bool greyed,
            float dx, float dy, int page, string choice, bool closes)
        {
            // A release closes the wheel and sends the slice under the pointer, or nothing when
            // greyed or in the dead zone, and it ignores a flip in the same frame. Without a
            // release, left or right from page 0 lands on page 1, and both together leave page 0.
            Assert.Equal((page, choice, closes), ReactionsCore.OpenWheelFrame(0, left, right, released, greyed, dx, dy));
        }

        [Fact]
        public void TheBudgetHoldsTwoAndRefillsOneAPeriod()
        {
            var budget = new ReactionsCore.Budget(4f);
            // With a 4 s period the budget starts with two tokens.
            Assert.True(budget.TryTake(0f) && budget.TryTake(0f));
            Assert.False(budget.TryTake(0f));
            // The emptied budget's next token comes one period, 4 s, after the takes at 0.
            Assert.Equal(4f, budget.SecondsUntilNext(0f));
            Assert.False(budget.CanTake(3f));
            Assert.True(budget.TryTake(4f));
            // A long wait fills it to two, no more.
            Assert.True(budget.TryTake(100f) && budget.TryTake(100f));
            Assert.False(budget.TryTake(100f));
        }

        [Fact]
        public void ABudgetMadeAtJoinStartsEmpty()
        {
            // Joining at time 10 with a 4.25 s period starts the budget empty. It is halfway at
            // 12.125, since (12.125 − 10) / 4.25 = 0.5, and holds one token at 14.25.
            var budget = ReactionsCore.Budget.AtJoin(10f, 4.25);
            Assert.False(budget.CanTake(10f));
            Assert.Equal(0.5f, budget.NextFraction(12.125f));
            Assert.True(budget.TryTake(14.25f));
        }

        [Fact]
        public void AtTheCeilingAnOwnReactionEvictsTheOldestOtherAndAnotherIsRefused()
        {
            var live = new ReactionsCore.LiveTable();
            // The ceiling is 2. The entry from −5 s no longer counts by t = 1, which is how a
            // third start fits. Actors 2 and 3 then fill the ceiling, so actor 5 is refused while
            // actor 3 replacing its own sticker is allowed. The local player's own start at 2.5
            // evicts actor 2, the oldest other.
            Assert.True(live.TryStart(4, "boo", -5f, 2, false));
            Assert.True(live.TryStart(2, "gg", 0f, 2, false));
            Assert.True(live.TryStart(3, "rip", 1f, 2, false));
            Assert.False(live.TryStart(5, "sus", 2f, 2, false));
            Assert.True(live.TryStart(3, "clap", 2f, 2, false));
            Assert.True(live.TryStart(1, "love", 2.5f, 2, true));
            Assert.Null(live.Get(2, 2.5f));
            Assert.Equal("clap", live.Get(3, 2.5f));
            Assert.Equal("love", live.Get(1, 2.5f));
            // A ceiling under one is one.
            var one = new ReactionsCore.LiveTable();
            Assert.True(one.TryStart(2, "gg", 0f, 0, false));
            Assert.False(one.TryStart(3, "gg", 0f, 0, false));
        }

        [Theory]
        [InlineData(KeyCode.None, false, true, V.Off)]
        [InlineData(KeyCode.Escape, false, false, V.NotKeyboard)]
        [InlineData(KeyCode.Mouse0, false, false, V.NotKeyboard)]
        [InlineData(KeyCode.Mouse6, false, false, V.NotKeyboard)]
        [InlineData(KeyCode.JoystickButton0, false, false, V.NotKeyboard)]
        [InlineData(KeyCode.F16, false, false, V.NotKeyboard)]
        [InlineData(KeyCode.G, true, true, V.SharePermissionsKey)]
        [InlineData(KeyCode.G, true, false, V.GameKey)]
        [InlineData(KeyCode.Menu, false, false, V.Usable)]
        [InlineData(KeyCode.Backspace, false, false, V.Usable)]
        public void TheWheelKeyIsJudgedOffNotAKeyTakenOrUsable(KeyCode key, bool game, bool shared, object verdict)
        {
            // A key taken by both the game and SharePermissions is blamed on SharePermissions.
            // Escape, mouse buttons, joystick buttons and F16 all count as not keyboard.
            Assert.Equal((V)verdict, HotkeyRules.JudgeWheelKey((int)key, game, shared));
        }

        [Fact]
        public void AUsableKeyOpensAndARefusedOneWarnsOncePerKeyAndReason()
        {
            var warnings = new WheelKeyWarnings();
            (WheelOpen, bool) Press(KeyCode key, bool game, bool shared)
            {
                V verdict = HotkeyRules.JudgeWheelKey((int)key, game, shared);
                // Each press both gates the wheel and asks whether this key and reason should be
                // warned about.
                return (WheelGate.OnKeyDown(false, false, verdict, ReactRefusal.None), warnings.ShouldWarn((int)key, verdict));
            }
            Assert.Equal((WheelOpen.Opens, false), Press(KeyCode.G, false, false));
            Assert.Equal((WheelOpen.KeyRefused, true), Press(KeyCode.Mouse0, false, false));
            // The same key and reason twice warn only once.
            Assert.Equal((WheelOpen.KeyRefused, false), Press(KeyCode.Mouse0, false, false));
            Assert.Equal((WheelOpen.KeyRefused, true), Press(KeyCode.H, true, false));
            // The same key H under a new reason warns again.
            Assert.Equal((WheelOpen.KeyRefused, true), Press(KeyCode.H, true, true));
            Assert.Equal((WheelOpen.Opens, false), Press(KeyCode.G, false, false));
            // After the usable G press in between, the same H refusal warns again.
            Assert.Equal((WheelOpen.KeyRefused, true), Press(KeyCode.H, true, true));
            // H with the flag set gives 0, KeyCode.None's value, as the effective key.
            Assert.Equal(0, HotkeyRules.EffectiveWheelKey((int)KeyCode.H, true));
            // Standing down or typing swallows the press; a seat not ready does not open; a refused one opens greyed.
            Assert.Equal(WheelOpen.Nothing, WheelGate.OnKeyDown(true, false, V.Usable, ReactRefusal.None));
            Assert.Equal(WheelOpen.Nothing, WheelGate.OnKeyDown(false, true, V.Usable, ReactRefusal.None));
            Assert.Equal(WheelOpen.NotReady, WheelGate.OnKeyDown(false, false, V.Usable, ReactRefusal.NotReady));
            Assert.Equal(WheelOpen.Opens, WheelGate.OnKeyDown(false, false, V.Usable, ReactRefusal.Off));
        }

        [Fact]
        public void AFlipReachesEachSlotAfterItsStaggerShowsTheNewFaceEdgeOnAndSettlesAfterLanding()
        {
            var flip = new FlipTimeline(5, 0, 0);
            flip.Click(+1, 1, 2, 0);
            // After the click the target page is 1 and four of the five slots still wait their
            // turn; one stagger later three wait.
            Assert.Equal(1, flip.Target);
            Assert.Equal(4, flip.Pending);
            flip.Advance(FlipTimeline.StaggerMs);
            Assert.Equal(3, flip.Pending);
            flip.Advance(FlipTimeline.TurnMs);
            // Slot 2 has finished turning and shows page 1, while slot 3 is still part way through
            // and shows page 0.
            Assert.Equal(1, flip.Face(2));
            Assert.Equal(0, flip.Face(3));
            Assert.Equal(56 / 65f, flip.Turn(3), 4);
            Assert.Equal(1f, flip.Turn(2));
            // The last slot, four steps round, is due at 36 ms, flat again at 166 ms and at rest 200 ms later.
            flip.Advance(365);
            // 365 is just short of the 366 ms rest point, and 367 is just past it.
            Assert.False(flip.Settled);
            flip.Advance(367);
            Assert.True(flip.Settled);
            Assert.Equal(1, flip.Face(1));
        }

        [Fact]
        public void AViewportPositionScalesByTheHudToScreenRatioOnEachAxis()
        {
            UiSpace.UiFromViewport(960f, 540f, 1920f, 1080f, 960f, 540f, out float ux, out float uy);
            // Each axis scales by its own ratio: 960 × 960/1920 = 480 and 540 × 540/1080 = 270,
            // each then multiplied by UiSpace.Factor.
            Assert.Equal(480f * UiSpace.Factor, ux, 3);
            Assert.Equal(270f * UiSpace.Factor, uy, 3);
        }
    }
}
