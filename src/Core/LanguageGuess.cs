namespace LobbyReactions.Core
{
    using System;

    // The language mapping, pulled out of `LanguageDetect` so it can be tested without Unity.
    internal static class LanguageGuess
    {
        private static readonly char[] SubtagSeparators = { '-', '_' };

        // A game locale code ("ru", "pt-BR", "es-MX") to one of our languages by its primary subtag,
        // case-insensitive. Null for anything else.
        internal static Language? FromLocaleCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            switch (PrimarySubtag(code))
            {
                case "ru": return Language.Russian;
                case "es": return Language.Spanish;
                case "it": return Language.Italian;
                case "pt": return Language.Portuguese;
                case "ja": return Language.Japanese;
                case "de": return Language.German;
                case "fr": return Language.French;
                default: return null; // none of our languages
            }
        }

        // The primary subtag of a locale code or tag, lower-cased: everything before the first '-'/'_'.
        private static string PrimarySubtag(string code)
        {
            var separator = code.IndexOfAny(SubtagSeparators);
            // Culture-invariant lowering, so the match never depends on the player's system
            // culture. "pt-BR" gives "pt", "ES_mx" gives "es", and "ja" is returned whole.
            return (separator < 0 ? code : code.Substring(0, separator)).ToLowerInvariant();
        }

        // The game's locale mapped into our set. A recognised code wins; an English code only counts
        // when the player saved a locale in the game - otherwise it is just the game's default and the
        // system language decides.
        internal static Language? FromGameLocale(string code, bool savedInGame)
        {
            Language? known = FromLocaleCode(code);
            if (known.HasValue)
            {
                return known;
            }

            // FromLocaleCode never maps "en", so English is decided only here. "en-US" with
            // nothing saved gives null, and the caller then falls back to the system language.
            return savedInGame && !string.IsNullOrEmpty(code) && PrimarySubtag(code) == "en"
                ? Language.English
                : (Language?)null;
        }

        // The language SharePermissions reports. Same mapping, but an English code counts as well.
        internal static Language? FromBridgeCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            // "en" is checked first because FromLocaleCode would return null for it. An empty
            // answer from SharePermissions gives null, so Resolve moves on to the guess.
            return PrimarySubtag(code) == "en" ? Language.English : FromLocaleCode(code);
        }

        // The MENU language, which the player chose. Null for Auto.
        internal static Language? FromSetting(LanguageSetting setting)
        {
            switch (setting)
            {
                case LanguageSetting.English: return Language.English;
                case LanguageSetting.Russian: return Language.Russian;
                case LanguageSetting.Spanish: return Language.Spanish;
                case LanguageSetting.Italian: return Language.Italian;
                case LanguageSetting.Portuguese: return Language.Portuguese;
                case LanguageSetting.Japanese: return Language.Japanese;
                case LanguageSetting.German: return Language.German;
                case LanguageSetting.French: return Language.French;
                default: return null; // Auto
            }
        }

        // Menu first, SharePermissions second, guess last.
        internal static Language Resolve(LanguageSetting setting, string bridgeCode, Language guess)
        {
            Language? menu = FromSetting(setting);
            if (menu.HasValue)
            {
                return menu.Value;
            }
            // An Auto setting with no usable bridge code ends at the guess, so this never returns
            // null.
            return FromBridgeCode(bridgeCode) ?? guess;
        }
    }

    // A single-entry cache of a per-frame value: computed at most once per frame, on the first call that
    // reads it.
    internal sealed class FrameCache<T>
    {
        private bool valid;
        private int frame;
        private T value;

        internal T Get(int frame, Func<T> compute)
        {
            // The `valid` flag is needed because the first call may pass frame 0, which equals the
            // unset field and would otherwise return default(T).
            if (!valid || frame != this.frame)
            {
                // If compute throws, valid and frame stay unchanged, so the next call recomputes.
                value = compute();
                this.frame = frame;
                valid = true;
            }
            return value;
        }

        internal void Invalidate()
        {
            // Forces a recompute on the next Get, even within the same frame.
            valid = false;
        }
    }
}
