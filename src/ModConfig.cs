/*
 * Declares the mod's seven settings in the one "Reactions" section. Plugin.Awake fills them by
 * calling Bind with its config file, right after taking its logger and before anything else runs,
 * and every field stays null until then.
 */
using BepInEx.Configuration;
using LobbyReactions.Core;
using LobbyReactions.UI;
using UnityEngine;

namespace LobbyReactions
{
    // The [Reactions] settings, bound once at start; the code reads each entry's Value when it acts.
    internal static class ModConfig
    {
        private const string Section = "Reactions";

        internal static ConfigEntry<KeyCode> WheelKey;
        internal static ConfigEntry<ReactionsMode> WhoCanReact;
        internal static ConfigEntry<bool> ShowReactions;
        internal static ConfigEntry<bool> Sounds;
        internal static ConfigEntry<bool> ReactionSounds;
        internal static ConfigEntry<int> StickersAtOnce;
        internal static ConfigEntry<LanguageSetting> UiLanguage;

        /// <summary>
        /// Each entry is created with its default here, and the description becomes the text shown
        /// beside the key.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            // G: a keyboard key R.E.P.O. does not bind.
            WheelKey = config.Bind(Section, "WheelKey", KeyCode.G,
                "Hold on the lobby page to open the reaction wheel; None turns the wheel off.");
            WhoCanReact = config.Bind(Section, "WhoCanReact", ReactionsMode.Everyone,
                "Who may react in a lobby you host: Off, HostOnly, HostAndModerators or Everyone.");
            ShowReactions = config.Bind(Section, "ShowReactions", true,
                "Show the other players' reactions; your own always show.");
            Sounds = config.Bind(Section, "Sounds", true,
                "Play the wheel's and the reactions' sounds.");
            ReactionSounds = config.Bind(Section, "ReactionSounds", true,
                "Play each shown reaction's own sound.");
            // The default of 8 is the limit on reactions shown at once.
            StickersAtOnce = config.Bind(Section, "StickersAtOnce", 8,
                "The most reactions shown at once (at least 1); your own replaces the oldest.");
            // LanguageSetting has Auto at 0, so each named language sits one above its Language
            // value: English is 1 here and 0 in Language.
            UiLanguage = config.Bind(Section, "UiLanguage", LanguageSetting.Auto,
                "The wheel's language; Auto follows SharePermissions, then the game, then the system.");
        }
    }
}
