using System.Collections.Generic;
using LobbyReactions.Core;

namespace LobbyReactions.UI
{
    /// <summary>
    /// The decisions OverlayFont makes, with none of the Unity: when to put a Cyrillic
    /// fallback font into TMP's global fallback list.
    /// </summary>
    internal static class FallbackFontRules
    {
        /// <summary>The name the Cyrillic fallback font is registered under, shared with SharePermissions.</summary>
        internal const string SharedName = "SP-CyrillicFallback";

        /// <summary>
        /// Whether to add the Cyrillic font to TMP's global list. Once per process, and not
        /// at all when a globalFallbackNames entry already carries the shared name - the
        /// same font is then already registered. A missing list means nothing is registered yet.
        /// </summary>
        internal static bool ShouldRegister(bool triedThisProcess,
                                            IEnumerable<string> globalFallbackNames)
        {
            // The per-process flag is checked first, so a second attempt is refused even when the
            // list lacks the shared name.
            if (triedThisProcess) return false;
            if (globalFallbackNames == null) return true;
            foreach (string name in globalFallbackNames)
            {
                // Ordinal: a name that differs only in case counts as another font, and the
                // Cyrillic font is still added.
                if (string.Equals(name, SharedName, System.StringComparison.Ordinal)) return false;
            }
            // An empty list also ends here, with nothing registered yet.
            return true;
        }

        /// <summary>
        /// Whether the overlay pumps its own update loop before the lobby: only when the
        /// bridge is absent.
        /// </summary>
        internal static bool PumpsBeforeLobby(BridgeVerdict bridge)
            => bridge == BridgeVerdict.Absent;
    }
}
