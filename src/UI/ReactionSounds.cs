using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using LobbyReactions.Core;

namespace LobbyReactions.UI;

// Reaction arrivals. One source per voice instead of one global channel, so a second reaction
// does not cut the first off mid-voice. Four voices is the cap: a sender's own voice is reused
// while it still plays, then a free voice, then the oldest one.
internal static class ReactionSounds
{
    private const int Voices = 4;
    private const float Volume = 0.6f;

    private static readonly Dictionary<string, AudioClip> clips = new(StringComparer.Ordinal);

    private static GameObject root;
    private static readonly AudioSource[] sources = new AudioSource[Voices];
    private static readonly int[] owner = new int[Voices];
    private static readonly float[] startedAt = new float[Voices];
    private static readonly HashSet<string> failed = new(StringComparer.Ordinal);

    // Every clip, loaded up front rather than the first time each reaction arrives.
    internal static void WarmAll()
    {
        foreach (var id in ReactionsCore.Ids) ClipFor(id);
    }

    // Plays a reaction's sound on the voice PickSlot chooses; a missing clip plays nothing.
    internal static void Play(int actor, string id)
    {
        var clip = ClipFor(id);
        if (clip == null) return;
        var slot = PickSlot(actor);
        var source = SourceAt(slot);
        source.Stop();
        // Looked up on every play, since AudioManager.instance may be absent or replaced between
        // plays.
        source.outputAudioMixerGroup = MixerGroup();
        source.clip = clip;
        source.Play();
        owner[slot] = actor;
        // Unscaled time, so a changed time scale does not skew which voice counts as oldest.
        startedAt[slot] = Time.unscaledTime;
    }

    // A sender's own voice again if it is still sounding, then any free voice, then the oldest
    // voice by start time.
    private static int PickSlot(int actor)
    {
        // Unused slots keep owner 0; the null check stops actor 0 from matching them.
        for (var slot = 0; slot < Voices; slot++)
            if (sources[slot] is var source && source != null
                && owner[slot] == actor && source.isPlaying) return slot;
        for (var slot = 0; slot < Voices; slot++)
            if (sources[slot] is var source && (source == null || !source.isPlaying)) return slot;
        // Reached only when all four voices are playing.
        var oldest = 0;
        for (var slot = 1; slot < Voices; slot++)
            if (startedAt[slot] < startedAt[oldest]) oldest = slot;
        return oldest;
    }

    private static AudioSource SourceAt(int slot)
    {
        if (root == null)
        {
            // Hidden, never saved, and kept across scene loads.
            root = new GameObject("LobbyReactionsSounds"){hideFlags = HideFlags.HideAndDontSave};
            UnityEngine.Object.DontDestroyOnLoad(root);
            // Voices built under the old root did not come with it; next press rebuilds its own.
            for (var i = 0; i < Voices; i++) sources[i] = null;
        }
        var existing = sources[slot];
        if (existing != null) return existing;
        var source = root.AddComponent<AudioSource>();
        source.playOnAwake = false;
        // Fully 2D: no distance falloff.
        source.spatialBlend = 0;
        source.volume = Volume;
        // Lower numbers win in Unity, so 64 ranks above the default of 128.
        source.priority = 64;
        sources[slot] = source;
        return source;
    }

    // The persistent sound group when there is one, otherwise the master sound group.
    private static AudioMixerGroup MixerGroup()
    {
        // `??` cannot be used here: these are Unity objects, whose null check is overloaded.
        var manager = AudioManager.instance;
        if (manager == null) return null;
        if (manager.PersistentSoundGroup != null) return manager.PersistentSoundGroup;
        return manager.SoundMasterGroup;
    }

    private static AudioClip ClipFor(string id)
    {
        // A cached clip that Unity has since destroyed compares equal to null, so it is loaded
        // again instead of returned.
        if (clips.TryGetValue(id, out var loaded) && loaded != null) return loaded;
        // Failed ids are not retried, so the warning below is logged once per id.
        if (failed.Contains(id)) return null;
        if (!TryLoad(id, out var samples, out var rate))
        {
            failed.Add(id);
            Plugin.Logger.LogWarning(
                "Reactions: the sound for " + id + " is missing or unreadable - that reaction plays silently");
            return null;
        }
        // Created unstreamed, with the samples set at load time.
        var clip = AudioClip.Create("LR Reaction " + id, samples.Length, 1, rate, false);
        clip.SetData(samples, 0);
        clip.hideFlags = HideFlags.HideAndDontSave;
        clips[id] = clip;
        return clip;
    }

    // Reads the embedded WAV, at most 8 MiB, and parses it with WavPcm.
    private static bool TryLoad(string id, out float[] samples, out int rate)
    {
        samples = Array.Empty<float>();
        rate = 0;
        try
        {
            using var stream = typeof(ReactionSounds).Assembly
                .GetManifestResourceStream(ReactionResources.Sound(id));
            if (stream == null || stream.Length > WavPcm.MaxBytes) return false;
            var bytes = new byte[stream.Length];
            var done = 0;
            while (done < bytes.Length)
            {
                var read = stream.Read(bytes, done, bytes.Length - done);
                // A read of zero before the buffer is full means the stream ended short; failing
                // here keeps the loop from spinning forever.
                if (read <= 0) return false;
                done += read;
            }
            // An empty sample array counts as a failure, so a zero-length clip is never created.
            return WavPcm.TryRead(bytes, out samples, out rate) && samples.Length > 0;
        }
        catch (Exception e)
        {
            Plugin.Logger.LogWarning(
                "Reactions: reading the sound for " + id + " threw: " + e.Message);
            return false;
        }
    }
}
