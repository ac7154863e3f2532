using LobbyReactions.Core;
using UnityEngine;

namespace LobbyReactions.UI
{
    /// <summary>The wheel key's values and the keyboard test.</summary>
    internal static class HotkeyRules
    {
        // Every value refused as the wheel key, and why:
        //  - None turns the wheel off.
        //  - Escape is the pause and back key.
        //  - Mouse0-Mouse6 are the mouse buttons Unity names.
        //  - JoystickButton0 starts Unity's joystick buttons; everything from there up
        //    belongs to a gamepad, and none of it is the keyboard the wheel reads.
        internal const int None = (int)KeyCode.None;
        internal const int Escape = (int)KeyCode.Escape;
        internal const int Mouse0 = (int)KeyCode.Mouse0;
        internal const int Mouse6 = (int)KeyCode.Mouse6;
        /// <summary>
        /// IsKeyboardKey keeps only values below this, so it and every higher value are refused.
        /// </summary>
        internal const int JoystickButton0 = (int)KeyCode.JoystickButton0;

        /// <summary>
        /// Whether the value names a key the wheel can read - a key that is not None, not
        /// Escape, not a mouse button and not a joystick button.
        /// </summary>
        internal static bool IsKeyboardKey(int key)
            => key > None && key != Escape
               && !(key >= Mouse0 && key <= Mouse6)
               && key < JoystickButton0;

        /// <summary>
        /// The whole wheel-key verdict: None is off, a non-keyboard key is refused, a key
        /// SharePermissions takes ranks above a key the game binds, and anything else is usable.
        /// </summary>
        internal static WheelKeyVerdict JudgeWheelKey(int wheel, bool gameUsesKey,
                                                      bool takenBySharePermissions = false)
        {
            // None is tested before IsKeyboardKey, which also refuses it, so None reports Off
            // rather than NotKeyboard.
            if (wheel == None) return WheelKeyVerdict.Off;
            if (!IsKeyboardKey(wheel)) return WheelKeyVerdict.NotKeyboard;
            // Tested before gameUsesKey, so a key taken by both reports SharePermissionsKey.
            if (takenBySharePermissions) return WheelKeyVerdict.SharePermissionsKey;
            return gameUsesKey ? WheelKeyVerdict.GameKey : WheelKeyVerdict.Usable;
        }

        /// <summary>The key the wheel reads, with the keys SharePermissions reserves refused.</summary>
        internal static int EffectiveWheelKey(int configured, bool takenBySharePermissions)
            => takenBySharePermissions ? None : configured;

        /// <summary>The reason text for a verdict, for the line that reports it.</summary>
        internal static string Why(WheelKeyVerdict verdict)
        {
            switch (verdict)
            {
                case WheelKeyVerdict.Off:
                    return "is None (the wheel is off)";
                case WheelKeyVerdict.NotKeyboard:
                    return "is not a key the wheel takes (Esc, a mouse or joystick button, F16 and up)";
                case WheelKeyVerdict.GameKey:
                    return "is bound by R.E.P.O.";
                case WheelKeyVerdict.SharePermissionsKey:
                    return "is a key SharePermissions uses";
                // Covers Usable and any verdict not listed above.
                default:
                    return "is usable";
            }
        }
    }
}
