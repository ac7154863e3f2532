namespace LobbyReactions.Core
{
    using System;
    using System.IO;
    using System.Reflection;

    using UnityEngine;

    // Which language the game itself is running in, read from Unity's Localization package's published
    // API. Mapping a locale onto our languages lives in `LanguageGuess`, where it's tested. Best-effort:
    // any missing piece just leaves us on the system fallback.
    internal static class LanguageDetect
    {
        private const string SettingsTypeName = "UnityEngine.Localization.Settings.LocalizationSettings";
        private const string SavedLocaleFileName = "CurrentLocale.es3";

        internal static Language Guess { get; private set; }

        // Resolved once, on the first call.
        private static bool done;

        internal static void Run()
        {
            if (done)
            {
                return;
            }
            // Set before the work, so a run that throws is never retried.
            done = true;

            try
            {
                // Game locale first; system language when it maps to nothing.
                Language? guessed = LanguageGuess.FromGameLocale(TryGetGameLocaleCode(), GameLocaleSaved());
                Guess = guessed ?? FromSystem();
                Plugin.Logger.LogInfo($"Language guess for Auto: {Guess}");
            }
            catch (Exception ex)
            {
                // Guess keeps the value it already had, and because done is set, Run will not try
                // again.
                Plugin.Logger.LogInfo($"Language guess failed ({ex.GetType().Name}: {ex.Message}) - Auto falls back to English");
            }
        }

        private static Language FromSystem()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Russian: return Language.Russian;
                case SystemLanguage.Spanish: return Language.Spanish;
                case SystemLanguage.Italian: return Language.Italian;
                case SystemLanguage.Portuguese: return Language.Portuguese;
                case SystemLanguage.Japanese: return Language.Japanese;
                case SystemLanguage.German: return Language.German;
                case SystemLanguage.French: return Language.French;
                default: return Language.English;
            }
        }

        private static bool GameLocaleSaved()
        {
            try
            {
                // Only the file's existence counts, not its contents. Any error while building or
                // probing the path counts as "not saved".
                return File.Exists(Path.Combine(Application.persistentDataPath, SavedLocaleFileName));
            }
            catch
            {
                return false;
            }
        }

        // The locale Unity resolved at startup, as a BCP-47 code ("ru", "es-MX", "pt-BR"). The type
        // is looked up by name and every member by reflection, so a game without this module - or one
        // with a different API shape - just leaves us on the system-language fallback instead of
        // failing to load.
        private static string TryGetGameLocaleCode()
        {
            try
            {
                var settings = FindType(SettingsTypeName);
                // Each step is null-propagated. A missing type or property, or a null value,
                // yields a null code, which FromGameLocale turns into the system-language
                // fallback.
                object locale = settings?.GetProperty("SelectedLocale",
                    BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                object identifier = locale?.GetType().GetProperty("Identifier",
                    BindingFlags.Instance | BindingFlags.Public)?.GetValue(locale);
                // The `as string` cast yields null when Code is not a string, so the result is
                // treated like a missing locale.
                return identifier?.GetType().GetProperty("Code",
                    BindingFlags.Instance | BindingFlags.Public)?.GetValue(identifier) as string;
            }
            catch (Exception ex)
            {
                Plugin.Logger.LogInfo($"Reading the game's language failed ({ex.GetType().Name}: {ex.Message}) - guessing from the system language");
                return null;
            }
        }

        private static Type FindType(string typeName)
        {
            // The first assembly that defines the type wins.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    // throwOnError is false, so a missing type returns null. The catch skips an
                    // assembly that throws anyway instead of ending the search.
                    Type type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
