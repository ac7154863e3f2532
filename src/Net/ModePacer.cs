using System.Collections.Generic;
using LobbyReactions.UI;

namespace LobbyReactions.Net
{
    // When the host's mode announcement actually goes out: when asked, or
    // when the mode or the moderator list changed since the last send - and
    // never sooner than the minimum interval after it.
    internal sealed class ModePacer
    {
        internal const float MinIntervalSeconds = 1f;

        private ReactionsMode? lastSent;
        /// <summary>
        /// NegativeInfinity makes the first interval check pass at once, whatever the clock reads.
        /// </summary>
        private float lastSentAt = float.NegativeInfinity;
        private bool asked;
        private readonly HashSet<int> lastModerators = new HashSet<int>();

        internal void Ask() { asked = true; }

        internal bool Due(ReactionsMode current, float now, IReadOnlyList<int> moderators = null)
        {
            // Nothing asked for and nothing changed means no send. Even a change still waits out
            // the minimum interval below.
            if (!asked && lastSent == current && SameModerators(moderators)) return false;
            return now - lastSentAt >= MinIntervalSeconds;
        }

        internal void Sent(ReactionsMode mode, float now, IReadOnlyList<int> moderators = null)
        {
            lastSent = mode;
            lastSentAt = now;
            lastModerators.Clear();
            if (moderators != null) for (int i = 0; i < moderators.Count; i++) lastModerators.Add(moderators[i]);
            // A send settles any pending request.
            asked = false;
        }

        private bool SameModerators(IReadOnlyList<int> moderators)
        {
            if (moderators == null) return lastModerators.Count == 0;
            for (int i = 0; i < moderators.Count; i++)
                if (!lastModerators.Contains(moderators[i])) return false;
            // Order is ignored. Each listed actor must be in the last set, and the counts must
            // match.
            return moderators.Count == lastModerators.Count;
        }

        // A fresh room starts fresh: the next announcement is due at once.
        internal void Reset()
        {
            lastSentAt = float.NegativeInfinity;
            lastSent = null;
            lastModerators.Clear();
            asked = false;
        }
    }
}
