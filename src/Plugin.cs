/*
 * Serves as the BepInEx entry point. Awake sets things up once: settings, language detection, the
 * reactions' sound hook, the Harmony patches, then the wheel and the stage. Update then ticks the
 * wire before the live reactions on every frame.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using LobbyReactions.Core;
using LobbyReactions.Net;
using LobbyReactions.Players;
using LobbyReactions.UI;

namespace LobbyReactions
{
    [BepInPlugin(Guid, "LobbyReactions", Version)]
    internal sealed class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "LobbyReactions";

        // The version HelloCommand announces.
        internal const string Version = "1.0.1";

        internal new static ManualLogSource Logger { get; private set; }

        private void Awake()
        {
            // Later code, such as SharePermissionsBridge, logs through Plugin.Logger, which is
            // null until this line.
            Logger = base.Logger;
            ModConfig.Bind(Config);
            LanguageDetect.Run();
            Reactions.PlaySound = ReactionSounds.Play;
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            ReactionWheel.Init();
            ReactionStage.Init();
        }

        // The wire and the live reactions are ticked once a frame.
        private void Update()
        {
            WireClient.Tick();
            Reactions.Tick();
        }
    }
}
