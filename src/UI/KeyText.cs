using UnityEngine;

namespace LobbyReactions.UI
{
    /// <summary>
    /// KeyCode names and InputManager binding paths, pure: the two spellings one key has
    /// (KeyCode.Alpha5 / the binding's "5") are joined by a table, and InputManager's
    /// composed strings are split at their first slash.
    /// </summary>
    internal static class KeyText
    {
        private const string AlphaPrefix = "Alpha";
        private const string KeypadPrefix = "Keypad";
        private const string KeyboardDevice = "<Keyboard>";

        /// <summary>
        /// Whether the binding path reads the named KeyCode from the keyboard. The path is the
        /// device and the control joined by a slash, so both halves are compared and the
        /// device must be the keyboard.
        /// </summary>
        internal static bool IsKeyboardBindingFor(string bindingPath, string keyCodeName)
        {
            if (bindingPath == null) return false;
            int slash = bindingPath.IndexOf('/');
            // Refuses a path with no slash (-1), an empty device ("/space") or an empty control
            // ("<Keyboard>/").
            if (slash <= 0 || slash == bindingPath.Length - 1) return false;
            // The device compares case-insensitively, so "<keyboard>/space" still counts as the
            // keyboard.
            if (!string.Equals(bindingPath.Substring(0, slash), KeyboardDevice,
                               System.StringComparison.OrdinalIgnoreCase)) return false;
            // Everything after the first slash is the control, so "<Keyboard>/a/b" gives "a/b",
            // which matches no spelling.
            string control = bindingPath.Substring(slash + 1);
            // ControlNames reads the name's length, so keyCodeName must not be null.
            string[] forms = ControlNames(keyCodeName);
            for (int i = 0; i < forms.Length; i++)
                if (string.Equals(control, forms[i], System.StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// The control spellings one KeyCode takes in an input-system binding path: itself,
        /// or where the input system spells it another way, those names - top-row and numpad
        /// digits, enter, the modifier keys with their generic forms, the system keys, print
        /// screen and the context menu key.
        /// </summary>
        internal static string[] ControlNames(string keyCodeName)
        {
            // The top-row digits are the one KeyCode family whose names carry a prefix the
            // binding path does not.
            string digit = DigitAfter(AlphaPrefix, keyCodeName);
            // "Alpha5" gives {"5"}; "Alpha" alone or "Alpha12" is not a single digit and falls
            // through.
            if (digit != null) return new[] {digit};

            // The keypad keys are named numpad in binding paths.
            if (keyCodeName.Length > KeypadPrefix.Length
                && keyCodeName.StartsWith(KeypadPrefix, System.StringComparison.Ordinal))
                return new[] {"numpad" + keyCodeName.Substring(KeypadPrefix.Length)};

            // Reached only by names that are neither Alpha digits nor longer than "Keypad" with
            // that prefix, e.g. "Keypad5" has already become "numpad5".
            switch (keyCodeName)
            {
                case nameof(KeyCode.Return):
                    return new[] {"enter"};
                case nameof(KeyCode.LeftShift):
                    return new[] {"leftShift", "shift"};
                case nameof(KeyCode.RightShift):
                    return new[] {"rightShift", "shift"};
                case nameof(KeyCode.LeftControl):
                    return new[] {"leftCtrl", "ctrl"};
                case nameof(KeyCode.RightControl):
                    return new[] {"rightCtrl", "ctrl"};
                case nameof(KeyCode.LeftAlt):
                    return new[] {"leftAlt", "alt"};
                case nameof(KeyCode.RightAlt):
                // AltGr shares RightAlt's spellings.
                case nameof(KeyCode.AltGr):
                    // The generic form is listed too, so a binding to "alt" matches either side's
                    // key.
                    return new[] {"rightAlt", "altGr", "alt"};
                // The Windows, Command and Meta keys share one set of spellings per side.
                case nameof(KeyCode.LeftMeta):
                case nameof(KeyCode.LeftApple):
                case nameof(KeyCode.LeftWindows):
                case nameof(KeyCode.LeftCommand):
                    // Whichever of these names the caller passes, the same spellings come back.
                    return new[] {"leftMeta", "leftWindows", "leftCommand", "leftApple"};
                case nameof(KeyCode.RightMeta):
                case nameof(KeyCode.RightApple):
                case nameof(KeyCode.RightWindows):
                case nameof(KeyCode.RightCommand):
                    return new[] {"rightMeta", "rightWindows", "rightCommand", "rightApple"};
                case nameof(KeyCode.Print):
                    return new[] {"printScreen"};
                case nameof(KeyCode.Menu):
                    return new[] {"contextMenu"};
                // Any other name is compared as it stands, case-insensitively, e.g. "Space"
                // matches "space".
                default:
                    return new[] {keyCodeName};
            }
        }

        /// <summary>The digits of an "Alpha7" name, or null when the name is not one.</summary>
        private static string DigitAfter(string prefix, string keyCodeName)
        {
            // Exactly one character after the prefix, or null.
            if (keyCodeName.Length != prefix.Length + 1
                || !keyCodeName.StartsWith(prefix, System.StringComparison.Ordinal)) return null;
            char digit = keyCodeName[prefix.Length];
            return digit >= '0' && digit <= '9' ? keyCodeName.Substring(prefix.Length) : null;
        }
    }
}
