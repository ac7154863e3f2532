/*
 * Checks the pure text rules. These cover how the UI language is resolved and how a log throttle
 * limits repeated lines per key. They also cover when the Cyrillic fallback font is registered,
 * when the overlay pumps itself before the lobby, and which keyboard binding paths read as a given
 * key.
 */
using LobbyReactions.Core;
using LobbyReactions.UI;
using Xunit;

namespace LobbyReactions.Tests
{
    public class TextRuleTests
    {
        [Theory]
        [InlineData(LanguageSetting.Russian, "de", Language.English, Language.Russian)]
        [InlineData(LanguageSetting.Auto, "pt-BR", Language.English, Language.Portuguese)]
        [InlineData(LanguageSetting.Auto, "EN_us", Language.Russian, Language.English)]
        [InlineData(LanguageSetting.Auto, "xx", Language.German, Language.German)]
        [InlineData(LanguageSetting.Auto, "", Language.French, Language.French)]
        [InlineData(LanguageSetting.Auto, null, Language.Japanese, Language.Japanese)]
        public void TheMenuLanguageWinsThenSharePermissionsThenTheGuess(object setting, string bridge, object guess, object language)
        {
            // A fixed setting wins outright. Under Auto, the shared code is read regardless of
            // case, separator or region, and an unknown, empty or null code falls back to the
            // guess.
            Assert.Equal((Language)language, LanguageGuess.Resolve((LanguageSetting)setting, bridge, (Language)guess));
        }

        [Fact]
        public void ALineIsLoggedOncePerKeyAWindowAndThenCountsWhatItHeld()
        {
            var throttle = new LogThrottle<string>(5f);
            Assert.True(throttle.TryTake("a", 0f, out int held));
            Assert.False(throttle.TryTake("a", 1f, out _) || throttle.TryTake("a", 4.9f, out _));
            Assert.True(throttle.TryTake("b", 1f, out _));
            // At exactly 5 s the window has passed, and the two refused tries at 1 and 4.9 come
            // back as held. Key b has its own window.
            Assert.True(throttle.TryTake("a", 5f, out held));
            Assert.Equal(2, held);
            Assert.False(throttle.TryTake("a", 6f, out _));
            throttle.Forget("a");
            // Forget drops the key's window and count, so it is taken at once with nothing held.
            Assert.True(throttle.TryTake("a", 6f, out held));
            Assert.Equal(0, held);
        }

        [Fact]
        public void TheThrottleForgetsEverythingRatherThanHoldMoreThanItsMostKeys()
        {
            var throttle = new LogThrottle<int>(5f);
            // MaxKeys plus one distinct keys leave a count of 1, so the overflow cleared the table
            // before the last insert, and key 0 is new again.
            for (int key = 0; key <= LogThrottle<int>.MaxKeys; key++) throttle.TryTake(key, 0f, out _);
            Assert.Equal(1, throttle.Count);
            Assert.True(throttle.TryTake(0, 1f, out _));
        }

        [Theory]
        [InlineData(true, null, false)]
        [InlineData(false, null, true)]
        [InlineData(false, "Noto", true)]
        [InlineData(false, "Noto,SP-CyrillicFallback", false)]
        [InlineData(false, "sp-cyrillicfallback", true)]
        public void TheCyrillicFontIsRegisteredOnceAndNotWhereSharePermissionsAlreadyDid(bool tried, string names, bool registers)
        {
            // Names are compared case-sensitively, so the lower-case spelling does not count as
            // already registered.
            Assert.Equal(registers, FallbackFontRules.ShouldRegister(tried, names?.Split(',')));
        }

        [Fact]
        public void TheOverlayPumpsItselfBeforeTheLobbyOnlyWithoutSharePermissions()
        {
            Assert.True(FallbackFontRules.PumpsBeforeLobby(BridgeVerdict.Absent));
            // Only an Absent SharePermissions leaves the overlay to pump itself; having the
            // assembly at all, even without an API, does not.
            Assert.False(FallbackFontRules.PumpsBeforeLobby(BridgeVerdict.NoApi) || FallbackFontRules.PumpsBeforeLobby(BridgeVerdict.Usable));
        }

        [Theory]
        [InlineData("<Keyboard>/g", "G", true)]
        [InlineData("<keyboard>/5", "Alpha5", true)]
        [InlineData("<Keyboard>/numpad5", "Keypad5", true)]
        [InlineData("<Keyboard>/enter", "Return", true)]
        [InlineData("<Keyboard>/shift", "RightShift", true)]
        [InlineData("<Keyboard>/altGr", "AltGr", true)]
        [InlineData("<Keyboard>/leftCommand", "LeftWindows", true)]
        [InlineData("<Keyboard>/printScreen", "Print", true)]
        [InlineData("<Keyboard>/contextMenu", "Menu", true)]
        [InlineData("<Keyboard>/Alpha5", "Alpha5", false)]
        [InlineData("<Keyboard>/shift", "RightControl", false)]
        [InlineData("<Mouse>/g", "G", false)]
        [InlineData(null, "G", false)]
        public void ABindingReadsAKeyOnlyFromTheKeyboardUnderAnyOfItsSpellings(string path, string key, bool reads)
        {
            // The device part may be lower case, but the key part must be an input-system name, so
            // a KeyCode name such as Alpha5 is refused. Plain shift matches either side but never
            // a control key.
            Assert.Equal(reads, KeyText.IsKeyboardBindingFor(path, key));
        }
    }
}
