using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LobbyReactions.UI
{
    /// <summary>
    /// The reactions' pictures, read from the assembly on first use and checked before they are
    /// loaded: a file that is missing, not a PNG or not its size is refused with one warning, and
    /// a flipbook draws the nearest frame that did load in its place.
    /// </summary>
    internal static class ReactionTextures
    {
        /// <summary>Every file asked for, by resource name; null for one that was refused.</summary>
        private static readonly Dictionary<string, Texture2D> loaded = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

        /// <summary>Each code's test for a frame that did not load, made once.</summary>
        private static readonly Dictionary<string, Func<int, int, bool>> gone = new Dictionary<string, Func<int, int, bool>>(StringComparer.Ordinal);

        /// <summary>A sticker frame, or null when it was refused.</summary>
        internal static Texture2D Sticker(string file)
        {
            // The size is the one the PNG header must declare.
            return Load(ReactionResources.Sticker(file), ReactionArt.StickerSize);
        }

        /// <summary>A particle's picture, or null when it was refused.</summary>
        internal static Texture2D Particle(string file)
        {
            return Load(ReactionResources.Particle(file), ReactionArt.ParticleSize);
        }

        /// <summary>The frame a reaction's tile shows, or null when it did not load.</summary>
        internal static Texture2D IconIfLoaded(string code)
        {
            if (!ReactionArt.Frames.TryGetValue(code, out string[][] files))
            {
                return null;
            }
            (int phase, int index) = IconFrame(code);
            return Sticker(files[phase][index]);
        }

        /// <summary>The frame counts of a reaction's three phases, its rate, and whether its moment plays once.</summary>
        internal static bool TryFlipbook(string code, out int[] frames, out float fps, out bool momentOnce)
        {
            frames = null;
            fps = 0f;
            momentOnce = false;
            // A null code is turned away here, since a Dictionary lookup throws on a null key.
            if (code == null || !ReactionArt.Frames.TryGetValue(code, out string[][] files))
            {
                return false;
            }
            frames = new int[files.Length];
            for (int phase = 0; phase < files.Length; phase++)
            {
                frames[phase] = files[phase].Length;
            }
            // When no rate is listed, TryGetValue leaves fps at 0.
            ReactionArt.FrameRate.TryGetValue(code, out fps);
            momentOnce = ((IList<string>)ReactionArt.MomentOnce).Contains(code);
            return true;
        }

        /// <summary>The (phase, index) of the frame a reaction's icon is.</summary>
        internal static (int, int) IconFrame(string code)
        {
            // With no icon listed, phase 1 frame 0 is used, the same phase the hub plays as the
            // moment.
            return ReactionArt.Icon.TryGetValue(code, out (int, int) frame) ? frame : (1, 0);
        }

        /// <summary>The frame to draw for (phase, index): that one, or the nearest that loaded.</summary>
        internal static Texture2D FrameToDraw(string code, int phase, int index)
        {
            if (!TryFlipbook(code, out int[] frames, out _, out _))
            {
                return null;
            }
            string[][] files = ReactionArt.Frames[code];
            if (!gone.TryGetValue(code, out Func<int, int, bool> missing))
            {
                // One closure per code, so later lookups allocate nothing. A frame counts as gone
                // when its load was refused.
                gone[code] = missing = (p, i) => Sticker(files[p][i]) == null;
            }
            // A negative index means no frame of the reaction loaded.
            int drawn = ReactionAnimCore.FrameToDraw(phase, index, missing, frames, out int drawPhase);
            return drawn < 0 ? null : Sticker(files[drawPhase][drawn]);
        }

        private static Texture2D Load(string resource, int size)
        {
            // A refused file is cached as null too, so it is never read again and is warned about
            // only once.
            if (!loaded.TryGetValue(resource, out Texture2D texture))
            {
                string unread = Read(resource, out byte[] png);
                loaded[resource] = texture = Decode(resource, png, size, unread);
            }
            return texture;
        }

        /// <summary>The bytes as a texture, or null with one warning when they are unread or refused.</summary>
        internal static Texture2D Decode(string resource, byte[] png, int size, string unread = null)
        {
            // A read failure is reported as it stands. Otherwise the header is checked before
            // LoadImage ever sees the bytes.
            string refusal = unread ?? PngHeader.Refusal(png, size);
            Texture2D texture = null;
            if (refusal == null)
            {
                // LoadImage resizes the texture to the image, so 2 x 2 is only a start.
                texture = new Texture2D(2, 2) { name = resource, hideFlags = HideFlags.HideAndDontSave };
                if (!texture.LoadImage(png))
                {
                    texture = null;
                    refusal = "could not be decoded";
                }
            }
            if (refusal != null)
            {
                Plugin.Logger.LogWarning($"Reactions: {resource} {refusal} - refused");
            }
            return texture;
        }

        /// <summary>The resource's bytes, or why they cannot be read.</summary>
        private static string Read(string resource, out byte[] bytes)
        {
            bytes = null;
            try
            {
                using Stream stream = typeof(ReactionTextures).Assembly.GetManifestResourceStream(resource);
                if (stream == null)
                {
                    return "is missing from the assembly";
                }
                // The size cap is checked before the buffer is allocated.
                if (stream.Length > PngHeader.MaxBytes)
                {
                    return "is larger than " + PngHeader.MaxBytes + " bytes";
                }
                bytes = new byte[stream.Length];
                // ReadExactly throws on a short stream, which lands in the catch below.
                stream.ReadExactly(bytes, 0, bytes.Length);
                return null;
            }
            catch (Exception e)
            {
                // Any failure becomes a reason string, so Load caches null and the file is not
                // tried again.
                return "could not be read (" + e.Message + ")";
            }
        }
    }
}
