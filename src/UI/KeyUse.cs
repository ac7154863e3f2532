using System;
using System.Linq.Expressions;
using System.Reflection;
using LobbyReactions.Core;
using UnityEngine;

namespace LobbyReactions.UI
{
    /// <summary>
    /// Whether a keyboard key would also press a game action, read from the game's
    /// InputManager bindings, and whether anything in the game is currently taking text.
    /// </summary>
    internal static class KeyUse
    {
        // The read failure is logged once per process.
        private static bool gameKeysUnreadableLogged;

        /// <summary>
        /// Whether a game action holds the key, by comparing the game's keyboard binding
        /// paths for every action and movement direction against the key's spellings.
        /// </summary>
        internal static bool GameUsesKey(KeyCode key)
        {
            // Any exception, including a failure to load the game's input types in GameUsesKeyRaw,
            // gives false: the key is treated as unbound by the game.
            try { return GameUsesKeyRaw(key.ToString()); }
            catch (Exception e)
            {
                if (!gameKeysUnreadableLogged)
                {
                    gameKeysUnreadableLogged = true;
                    Plugin.Logger.LogWarning("Game key bindings unreadable, the wheel key's check"
                                           + " against them is skipped (logged once): "
                                           + e.GetType().Name + ": " + e.Message);
                }
                return false;
            }
        }

        // Its own frame, so a failure to load the game's input types is caught by the caller.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GameUsesKeyRaw(string keyCodeName)
        {
            InputManager input = InputManager.instance;
            // With no InputManager instance, no action counts as holding the key.
            if (input == null) return false;
            foreach (InputKey action in Enum.GetValues(typeof(InputKey)))
            {
                if (action == InputKey.ANY_KEY) continue;
                if (KeyText.IsKeyboardBindingFor(input.GetKeyString(action), keyCodeName))
                    return true;
            }
            foreach (MovementDirection direction in Enum.GetValues(typeof(MovementDirection)))
            {
                // A negative index is taken as no binding for that direction, and its key string
                // is not read.
                if (input.GetMovementBindingIndex(direction) < 0) continue;
                if (KeyText.IsKeyboardBindingFor(input.GetMovementKeyString(direction), keyCodeName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Whether anything in the game is taking text - a focused MenuLib text field, the
        /// game menu's text input, or an open chat.
        /// </summary>
        internal static bool IsTyping()
        {
            if (MenuLibFieldFocused()) return true;
            MenuManager menu = MenuManager.instance;
            // A missing MenuManager or ChatManager counts as not typing.
            if (menu != null && menu.textInputActive) return true;
            ChatManager chat = ChatManager.instance;
            return chat != null && chat.chatActive;
        }

        private const string MenuLibAssembly = "MenuLib";
        private const string MenuLibInputType = "MenuLib.MonoBehaviors.REPOInputStringSystem";
        private static bool menuLibLooked;
        private static Func<bool> menuLibFocus;
        private static bool menuLibFocusFailedLogged;

        /// <summary>
        /// MenuLib's field focus, or false when MenuLib is absent. The flag is read through an
        /// expression compiled against the real field, with reflection as the fallback when
        /// the expression cannot be compiled or run.
        /// </summary>
        private static bool MenuLibFieldFocused()
        {
            // The assembly search runs on the first call only; its result, null included, is kept
            // for the process.
            if (!menuLibLooked)
            {
                menuLibLooked = true;
                menuLibFocus = FindMenuLibFocus();
            }
            if (menuLibFocus == null) return false;
            try { return menuLibFocus(); }
            catch (Exception e)
            {
                // A read that throws is dropped for the rest of the process.
                menuLibFocus = null;
                if (!menuLibFocusFailedLogged)
                {
                    menuLibFocusFailedLogged = true;
                    Plugin.Logger.LogWarning("MenuLib's text-field focus unreadable, the wheel no"
                                           + " longer checks it (logged once): "
                                           + e.GetType().Name + ": " + e.Message);
                }
                return false;
            }
        }

        private static Func<bool> FindMenuLibFocus()
        {
            FieldInfo field = FindMenuLibFocusField();
            if (field == null) return null;
            try
            {
                Func<bool> read = Expression.Lambda<Func<bool>>(Expression.Field(null, field)).Compile();
                // Run once here, so a delegate that fails on its first read falls back to
                // reflection instead of failing in MenuLibFieldFocused.
                read();
                return read;
            }
            catch (Exception e)
            {
                Plugin.Logger.LogInfo("MenuLib's text-field focus is read by reflection ("
                                    + e.GetType().Name + ": " + e.Message + ")");
                // "is true" gives false for a null or non-bool value.
                return () => field.GetValue(null) is true;
            }
        }

        private static FieldInfo FindMenuLibFocusField()
        {
            try
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string name;
                    // An assembly whose name cannot be read is skipped rather than ending the
                    // search.
                    try { name = assembly.GetName().Name; }
                    catch (Exception) { continue; }
                    // Exact, case-sensitive match on the assembly name.
                    if (name != MenuLibAssembly) continue;
                    FieldInfo field = assembly.GetType(MenuLibInputType, false)
                        ?.GetField("hasAnyFocus", BindingFlags.Public | BindingFlags.Static);
                    // The bool type check is what lets the field expression form a Func<bool>
                    // lambda.
                    if (field != null && field.FieldType == typeof(bool)) return field;
                    Plugin.Logger.LogWarning("MenuLib is loaded but has no static bool "
                                           + MenuLibInputType + ".hasAnyFocus - the wheel cannot tell"
                                           + " when a MenuLib text field has focus");
                    // The first assembly named MenuLib decides; any later one is not examined.
                    return null;
                }
            }
            catch (Exception e)
            {
                Plugin.Logger.LogWarning("Looking for MenuLib's text-field focus failed: "
                                       + e.GetType().Name + ": " + e.Message);
            }
            return null;
        }
    }
}
