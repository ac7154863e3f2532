namespace LobbyReactions.Core
{
    using System.Collections.Generic;

    // Per-key log rate limit without per-message formatting. For a key already logged within the
    // window the hit is only counted: a key flooded once per frame costs a dictionary probe per hit
    // and nothing more.
    //
    // Single-threaded - Unity's main thread. Deliberately no thread-safety.
    internal sealed class LogThrottle<TKey>
    {
        private readonly float windowSeconds;
        private readonly Dictionary<TKey, Entry> entries = new Dictionary<TKey, Entry>();

        private sealed class Entry
        {
            internal float LastAt;
            internal int Suppressed;
        }

        internal LogThrottle(float windowSeconds)
        {
            this.windowSeconds = windowSeconds;
        }

        // The map is bounded: once it holds this many keys it is cleared before a new key is added, so a
        // writer that logs a fresh key every frame cannot grow it without limit.
        internal const int MaxKeys = 256;

        internal int Count => this.entries.Count;

        // Whether to log now. Takes the clock as an argument rather than reading `Time.unscaledTime`
        // itself, so the logic has no Unity dependency and the tests can drive it directly. `suppressed`
        // is how many identical messages arrived since this one was last shown - the caller can say
        // "(×42)" instead of silently dropping.
        internal bool TryTake(TKey key, float now, out int suppressed)
        {
            if (this.entries.TryGetValue(key, out Entry entry))
            {
                if (now - entry.LastAt < this.windowSeconds)
                {
                    entry.Suppressed++;
                    suppressed = 0;
                    return false;
                }
                suppressed = entry.Suppressed;
                entry.Suppressed = 0;
                entry.LastAt = now;
                return true;
            }

            if (this.entries.Count >= MaxKeys)
            {
                this.entries.Clear();
            }
            this.entries[key] = new Entry { LastAt = now };
            suppressed = 0;
            return true;
        }

        // For callers that know a message condition has cleared, so its next occurrence is shown at once.
        internal void Forget(TKey key) => this.entries.Remove(key);

        internal void Clear() => this.entries.Clear();
    }
}
