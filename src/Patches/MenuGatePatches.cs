/*
 * Harmony prefixes that stop menu input while ReactionWheel.BlocksMenu is true: hover checks,
 * button hover logic, hold timers, selection and the profile opener. Each prefix returns true when
 * the wheel is not blocking, so the game's own method runs unchanged, and false when it is, which
 * skips that method.
 */
using HarmonyLib;
using LobbyReactions.UI;
using UnityEngine;

namespace LobbyReactions.Patches
{
    // While the reaction wheel blocks the menu, buttons under it must not
    // hover, hold, select or open a profile.
    [HarmonyPatch(typeof(SemiFunc), "UIMouseHover")]
    internal static class MenuHoverGatePatch
    {
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        private static bool Prefix(ref bool __result)
        {
            if (!ReactionWheel.BlocksMenu) return true;

            // The skipped hover check reports false to its caller, so nothing under the wheel
            // counts as hovered.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(MenuButton), "HoverLogic")]
    internal static class MenuHoverLogicGatePatch
    {
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        [HarmonyPriority(Priority.First)]
        private static bool Prefix()
        {
            // True lets the original run; false skips it for this frame.
            return !ReactionWheel.BlocksMenu;
        }
    }

    [HarmonyPatch(typeof(MenuButton), "HoldTimer")]
    internal static class MenuHoldTimerGatePatch
    {
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        [HarmonyPriority(Priority.First)]
        private static bool Prefix()
        {
            return !ReactionWheel.BlocksMenu;
        }
    }

    [HarmonyPatch(typeof(MenuButton), "OnSelect")]
    internal static class MenuClickGatePatch
    {
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        [HarmonyPriority(Priority.First)]
        private static bool Prefix()
        {
            return !ReactionWheel.BlocksMenu;
        }
    }

    // The menu's profile button goes behind the same shared gate
    // (ReactionWheel.BlocksMenu).
    [HarmonyPatch(typeof(SteamManager), "OpenProfile")]
    internal static class SteamButtonGatePatch
    {
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        private static bool Prefix()
        {
            return !ReactionWheel.BlocksMenu;
        }
    }
}
