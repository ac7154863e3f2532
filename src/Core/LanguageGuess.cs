namespace LobbyReactions.Core
{
    using System;

    // The language mapping, pulled out of `LanguageDetect` so it can be tested without Unity.
    internal static class LanguageGuess
    {
        private static readonly char[] SubtagSeparators = { '-', '_' };

        // A game locale code ("ru", "pt-BR", "es-MX") to one of our languages by its primary subtag,
        // case-insensitive. Null for anything else.
        internal static Core.Language? FromLocaleCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            switch (PrimarySubtag(code))
            {
                case "ru": return Core.Language.Russian;
                case "es": return Core.Language.Spanish;
                case "it": return Core.Language.Italian;
                case "pt": return Core.Language.Portuguese;
                case "ja": return Core.Language.Japanese;
                case "de": return Core.Language.German;
                case "fr": return Core.Language.French;
                default: return null; // none of our languages
            }
        }

        // The primary subtag of a locale code or tag, lower-cased: everything before the first '-'/'_'.
        private static string PrimarySubtag(string code)
        {
            var separator = code.IndexOfAny(SubtagSeparators);
            return (separator < 0 ? code : code.Substring(0, separator)).ToLowerInvariant();
        }

        // The game's locale mapped into our set. A recognised code wins; an English code only counts
        // when the player saved a locale in the game - otherwise it is just the game's default and the
        // system language decides.
        internal static Core.Language? FromGameLocale(string code, bool savedInGame)
        {
            Core.Language? known = FromLocaleCode(code);
            if (known.HasValue)
            {
                return known;
            }

            return savedInGame && !string.IsNullOrEmpty(code) && PrimarySubtag(code) == "en"
                ? Core.Language.English
                : (Core.Language?)null;
        }

        // The language ShareWatch reports. Same mapping, but an English code counts as well.
        internal static Core.Language? FromBridgeCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }
            return PrimarySubtag(code) == "en" ? Core.Language.English : FromLocaleCode(code);
        }

        // The MENU language, which the player chose. Null for Auto.
        internal static Core.Language? FromSetting(LanguageSetting setting)
        {
            switch (setting)
            {
                case LanguageSetting.English: return Core.Language.English;
                case LanguageSetting.Russian: return Core.Language.Russian;
                case LanguageSetting.Spanish: return Core.Language.Spanish;
                case LanguageSetting.Italian: return Core.Language.Italian;
                case LanguageSetting.Portuguese: return Core.Language.Portuguese;
                case LanguageSetting.Japanese: return Core.Language.Japanese;
                case LanguageSetting.German: return Core.Language.German;
                case LanguageSetting.French: return Core.Language.French;
                default: return null; // Auto
            }
        }

        // Menu first, ShareWatch second, guess last.
        internal static Core.Language Resolve(LanguageSetting setting, string bridgeCode, Core.Language guess)
        {
            Core.Language? menu = FromSetting(setting);
            if (menu.HasValue)
            {
                return menu.Value;
            }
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
            if (!valid || frame != this.frame)
            {
                value = compute();
                this.frame = frame;
                valid = true;
            }
            return value;
        }

        internal void Invalidate()
        {
            valid = false;
        }
    }
}
