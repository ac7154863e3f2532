namespace LobbyReactions.Core
{
    using System;
    using System.Globalization;

    using UnityEngine;

    // Translates interface strings into the current language, resolved at most once per frame.
    internal static class Loc
    {
        private static readonly FrameCache<Language> cache = new FrameCache<Language>();

        // A member, not a closure built per call.
        private static readonly Func<Language> Resolve = () =>
            LanguageGuess.Resolve(
                ModConfig.UiLanguage?.Value ?? LanguageSetting.Auto,
                SharePermissionsBridge.UiLanguage,
                LanguageDetect.Guess);

        internal static Language Current => cache.Get(Time.frameCount, Resolve);

        internal static void Invalidate() => cache.Invalidate();

        internal static string T(string english)
        {
            return LocTable.Lookup(english, Current);
        }

        internal static string T(string english, params object[] args)
        {
            string pattern = LocTable.Lookup(english, Current);
            try
            {
                return string.Format(CultureInfo.InvariantCulture, pattern, args);
            }
            catch (FormatException)
            {
                // A pattern whose placeholders do not match the call's args: show it unformatted
                // rather than throwing.
                Plugin.Logger.LogWarning($"Localization format mismatch for key: {english}");
                return pattern;
            }
        }
    }
}
