/*
 * Initializes the wire client after the connect component starts, and resets its session after
 * either the connect component or the network manager handles a disconnect, with a reason string
 * telling the two apart.
 */
using HarmonyLib;
using LobbyReactions.Net;

namespace LobbyReactions.Patches
{
    [HarmonyPatch(typeof(NetworkConnect))]
    internal static class NetworkConnectPatch
    {
        /// <summary>
        /// With HarmonyWrapSafe, Harmony catches and logs any exception these postfixes throw, so
        /// it does not reach the patched game method.
        /// </summary>
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        private static void Start_Postfix()
        {
            WireClient.Init();
        }

        // Aborts that fire before PUN reaches a room.
        [HarmonyPatch("OnDisconnected")]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        private static void OnDisconnected_Postfix()
        {
            WireClient.ResetSession("disconnected during the connect flow");
        }
    }

    [HarmonyPatch(typeof(NetworkManager))]
    internal static class NetworkManagerPatch
    {
        [HarmonyPatch("OnDisconnected")]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        private static void OnDisconnected_Postfix()
        {
            WireClient.ResetSession("disconnected");
        }
    }
}
