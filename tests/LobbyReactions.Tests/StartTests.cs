/*
 * Checks that starting the plug-in once does four things: it binds the config with G as the wheel
 * key, guesses the language from the game's saved locale, patches exactly the listed game methods
 * and raises the wire's hello.
 */
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using LobbyReactions.Net;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace LobbyReactions.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartingBindsTheConfigPatchesTheGameAndInstallsTheWire()
        {
            Lobby.Start();
            Assert.NotNull(WireClient.Instance);
            Assert.Equal(KeyCode.G, ModConfig.WheelKey.Value);
            // The game's saved en-US wins over the German system.
            Assert.Contains("[Info   :LobbyReactions] Language guess for Auto: English", ManualLogSource.Lines);
            // Names are sorted by ordinal comparison so the order is fixed; any extra or missing
            // patch fails the comparison.
            Assert.Equal(new[] { "MenuButton.HoldTimer", "MenuButton.HoverLogic", "MenuButton.OnSelect", "NetworkConnect.OnDisconnected",
                    "NetworkConnect.Start", "NetworkManager.OnDisconnected", "SemiFunc.UIMouseHover", "SteamManager.OpenProfile" },
                Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, System.StringComparer.Ordinal));
            // Slot 1 of a raised event's content holds the message name.
            Assert.Contains(RoomHost.Raised, e => ((object[])e.Content)[1] as string == Wire.Hello);
        }
    }
}
