using LobbyReactions.Core;

namespace LobbyReactions.UI
{
    /// <summary>
    /// Warns once per refused wheel key and reason; a usable key clears what was remembered.
    /// </summary>
    internal sealed class WheelKeyWarnings
    {
        private int refusedKey;
        private WheelKeyVerdict refusedWhy;

        internal bool ShouldWarn(int key, WheelKeyVerdict verdict)
        {
            // Forgetting the refusal here means a key refused again after a usable one warns
            // again.
            if (verdict == WheelKeyVerdict.Usable)
            {
                refusedKey = HotkeyRules.None;
                refusedWhy = WheelKeyVerdict.Usable;
                return false;
            }
            // The same key with a different verdict, or another key, warns again.
            if (key == refusedKey && verdict == refusedWhy) return false;
            refusedKey = key;
            refusedWhy = verdict;
            return true;
        }
    }
}
