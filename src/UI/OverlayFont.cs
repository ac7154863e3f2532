using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using LobbyReactions.Core;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;

namespace LobbyReactions.UI
{
    /// <summary>
    /// The native menu's typeface for the reaction wheel, learned from the game's own TMP
    /// labels. Once it is known, an OS font with the Cyrillic alphabet is built into a
    /// TMP_FontAsset at runtime and joins TMP's global fallback list
    /// (TMP_Settings.fallbackFontAssets) - the layer TMP consults for every character a
    /// primary face misses - unless the same shared fallback is already registered there.
    /// </summary>
    internal static class OverlayFont
    {
        // Upper- and lowercase А-я plus Ё ё - the sixty-six characters of the Russian alphabet.
        private static readonly string CyrillicAlphabet = BuildCyrillicAlphabet();

        private static string BuildCyrillicAlphabet()
        {
            var sb = new StringBuilder();
            // U+0410 to U+044F are the 64 letters А to я. Ё and ё sit outside that block, which
            // makes 66.
            for (var c = 0x0410; c <= 0x044F; c++) sb.Append((char)c);
            sb.Append('Ё').Append('ё');
            return sb.ToString();
        }

        /// <summary>The OS font families tried for the fallback, in order.</summary>
        private static readonly string[] FallbackOsFonts = {
            "Segoe UI", "Arial", "Tahoma",
        };

        /// <summary>The window's own TMP typeface, once learned; null until then.</summary>
        private static TMP_FontAsset nativeFont;

        /// <summary>The matching atlas material, its shader the fallback's model.</summary>
        private static Material nativeFontMaterial;

        /// <summary>Whether the one-shot OS-font build has run this process.</summary>
        private static bool fallbackTried;

        /// <summary>The earliest unscaled time of the next probe.</summary>
        private static float nextProbeAt;

        /// <summary>Our own Canvas roots, excluded by transform from the native-label sample.</summary>
        private static readonly List<Transform> ownRoots = new List<Transform>();

        /// <summary>
        /// Marks a Canvas as ours - native-label sampling then skips any label under the root.
        /// Re-registering the same root is harmless.
        /// </summary>
        internal static void RegisterOwnRoot(Transform root)
        {
            // Unity's null test also rejects a destroyed Transform.
            if (root != null && !ownRoots.Contains(root)) ownRoots.Add(root);
        }

        /// <summary>The window's font once learned, else null.</summary>
        internal static TMP_FontAsset Font => nativeFont;

        /// <summary>
        /// Bumps once when the native font resolves - renderers capture this at build and
        /// rebuild when it moves.
        /// </summary>
        internal static int Generation { get; private set; }

        /// <summary>
        /// Probes for the native menu's TMP typeface (bounded: until found, at most one
        /// scan per half-second), then joins the Cyrillic fallback once.
        /// </summary>
        internal static void Pump()
        {
            // Once a font is known Pump does nothing more, so the fallback join and the Generation
            // bump happen at most once.
            if (nativeFont != null) return;
            if (Time.unscaledTime < nextProbeAt) return;
            // The next probe time is set before probing, so a probe that throws still waits half a
            // second.
            nextProbeAt = Time.unscaledTime + 0.5f;
            try { ResolveRaw(); }
            catch { /* probe failed this beat - bounded by nextProbeAt cadence */ }
            if (nativeFont == null) return;
            // A failed fallback does not undo the resolved font. Generation still moves, and the
            // wheel uses the game font alone.
            try { RegisterGlobalFallbackRaw(); }
            catch (Exception e)
            {
                Plugin.Logger.LogInfo("Cyrillic fallback font not registered (" + e.GetType().Name
                                    + ": " + e.Message + ") - the wheel's text uses the game font only");
            }
            Generation++;
            Plugin.Logger.LogInfo("Overlay font resolved: " + nativeFont.name);
        }

        /// <summary>
        /// Takes the font of the first game label (not one of ours) whose shared material is
        /// its font's own material; failing that, the first game label's font at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ResolveRaw()
        {
            TMP_FontAsset anySeen = null;
            foreach (TextMeshProUGUI label in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>())
            {
                // Labels without a font or font material are skipped outright and cannot become
                // the any-font choice either.
                if (label == null || label.font == null || label.font.material == null) continue;
                // Labels under our own roots are skipped so the wheel never learns its own font
                // back.
                if (IsOwnLabel(label.transform)) continue;
                // The first usable game label is remembered in case no label's material matches.
                if (anySeen == null) anySeen = label.font;
                // sharedMaterial, never the `material` getter, which instantiates a material.
                if (label.fontSharedMaterial == null) continue;
                // The instance IDs match only when the label renders with its font's own material
                // rather than another one.
                if (label.fontSharedMaterial.GetInstanceID() == label.font.material.GetInstanceID())
                {
                    nativeFont = label.font;
                    nativeFontMaterial = label.font.material;
                    break;
                }
            }
            if (nativeFont == null && anySeen != null)
            {
                nativeFont = anySeen;
                nativeFontMaterial = anySeen.material;
            }
        }

        private static bool IsOwnLabel(Transform t)
        {
            for (int i = 0; i < ownRoots.Count; i++)
            {
                Transform r = ownRoots[i];
                // IsChildOf also counts the root itself, and a destroyed root is passed over.
                if (r != null && t.IsChildOf(r)) return true;
            }
            return false;
        }

        /// <summary>
        /// The names in TMP_Settings.fallbackFontAssets, in order; null when there is no list.
        /// </summary>
        private static List<string> GlobalFallbackNames()
        {
            List<TMP_FontAsset> list = TMP_Settings.fallbackFontAssets;
            // A missing list gives null, unlike an empty list, which gives an empty name list.
            if (list == null) return null;
            var names = new List<string>(list.Count);
            foreach (TMP_FontAsset f in list)
                names.Add(f == null ? null : f.name);
            return names;
        }

        /// <summary>
        /// Builds the fallback from the first OS font that has every Cyrillic character and
        /// puts it at the head of TMP's global fallback list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterGlobalFallbackRaw()
        {
            if (nativeFont == null) { return; }
            // The old flag is read before it is set, so the already-registered note logs only on
            // the first attempt.
            bool triedBefore = fallbackTried;
            fallbackTried = true;
            if (!FallbackFontRules.ShouldRegister(triedBefore, GlobalFallbackNames()))
            {
                if (!triedBefore)
                    Plugin.Logger.LogInfo("Cyrillic fallback font already in TMP's global list "
                                        + "(" + FallbackFontRules.SharedName + ", registered by "
                                        + "SharePermissions) - using that one");
                return;
            }
            // Families are tried in FallbackOsFonts order against the installed font files.
            string[] fonts = UnityEngine.Font.GetPathsToOSFonts();
            for (int i = 0; i < FallbackOsFonts.Length; i++)
            {
                string path = ResolveInstalledPath(fonts, FallbackOsFonts[i]);
                if (path == null) continue;
                UnityEngine.Font osFont = new UnityEngine.Font();
                try { UnityEngine.Font.Internal_CreateFontFromPath(osFont, path); }
                catch (Exception e)
                {
                    Plugin.Logger.LogInfo("Internal_CreateFontFromPath threw for " + path + ": " + e.Message);
                    // Each failed candidate destroys what it made before the next family is tried.
                    UnityEngine.Object.Destroy(osFont);
                    continue;
                }
                TMP_FontAsset fallback = TMP_FontAsset.CreateFontAsset(osFont);
                if (fallback == null)
                {
                    Plugin.Logger.LogInfo("CreateFontAsset returned null: " + path);
                    UnityEngine.Object.Destroy(osFont);
                    continue;
                }
                // Hidden and never saved; the name is the one other mods look for.
                fallback.hideFlags = HideFlags.HideAndDontSave;
                fallback.name = FallbackFontRules.SharedName;
                // The fallback renders with the native font's shader.
                if (nativeFontMaterial != null && fallback.material != null)
                {
                    fallback.material.shader = nativeFontMaterial.shader;
                }
                // The font must yield every one of the 66 characters; a partial one is dropped and
                // the next family is tried.
                if (!fallback.TryAddCharacters(CyrillicAlphabet, out string missing, false))
                {
                    Plugin.Logger.LogInfo("OS font missing Cyrillic characters [" + missing + "]: " + path);
                    UnityEngine.Object.Destroy(fallback);
                    UnityEngine.Object.Destroy(osFont);
                    continue;
                }
                // Metrics are clamped before the font joins the list.
                ClampFace(fallback);
                if (!AddToGlobalFallbacks(fallback))
                {
                    Plugin.Logger.LogInfo("Could not reach TMP_Settings.fallbackFontAssets - "
                                        + "Cyrillic stays unavailable: " + path);
                    UnityEngine.Object.Destroy(fallback);
                    UnityEngine.Object.Destroy(osFont);
                }
                else
                {
                    Plugin.Logger.LogInfo(string.Format(
                        "Cyrillic fallback font registered globally: {0} (chars={1} pointSize={2} globalList=[{3}])",
                        path, fallback.characterTable.Count, fallback.faceInfo.pointSize,
                        DescribeGlobalFallbacks()));
                    // The first family that works ends the search, so at most one fallback is
                    // built.
                    return;
                }
            }
            // Reached only when every family was missing or failed.
            Plugin.Logger.LogInfo("No OS fallback font found - the wheel's text uses the game font only");
        }

        /// <summary>
        /// Keeps the fallback's ascent and descent, relative to its point size, within the
        /// primary face's, so a taller fallback does not push the line around.
        /// No point size means no line metrics; the clamp simply does not apply.
        /// </summary>
        private static void ClampFace(TMP_FontAsset fallback)
        {
            try
            {
                FaceInfo primary = nativeFont.faceInfo;
                FaceInfo secondary = fallback.faceInfo;
                // A zero or negative point size would break the ratios below.
                if (primary.pointSize <= 0 || secondary.pointSize <= 0) { return; }
                // With a primary ascent of 80 at point size 100 the limit is 0.8. A fallback
                // ascent of 95 at 100 is then cut to 80.
                float ascentLimit = primary.ascentLine / primary.pointSize;
                float descentLimit = primary.descentLine / primary.pointSize;
                bool changed = false;
                if (secondary.ascentLine / secondary.pointSize > ascentLimit)
                {
                    secondary.ascentLine = ascentLimit * secondary.pointSize;
                    changed = true;
                }
                // Descent lines are negative, so a smaller ratio means a deeper descent, and that
                // is what gets raised to the limit.
                if (secondary.descentLine / secondary.pointSize < descentLimit)
                {
                    secondary.descentLine = descentLimit * secondary.pointSize;
                    changed = true;
                }
                if (changed)
                {
                    // FaceInfo is a struct, so the edited copy must be assigned back to take
                    // effect.
                    fallback.faceInfo = secondary;
                }
            }
            catch (Exception e) { Plugin.Logger.LogInfo("Fallback face clamp skipped: " + e.Message); }
        }

        /// <summary>
        /// Joins the fallback at the head of TMP_Settings.fallbackFontAssets. When there is no
        /// list yet, a new one is set on the settings instance's private m_fallbackFontAssets
        /// field; false when that cannot be reached.
        /// </summary>
        private static bool AddToGlobalFallbacks(TMP_FontAsset fallback)
        {
            List<TMP_FontAsset> list = TMP_Settings.fallbackFontAssets;
            if (list == null)
            {
                TMP_Settings settings = TMP_Settings.instance;
                if (settings == null) { return false; }
                FieldInfo field = typeof(TMP_Settings).GetField(
                    "m_fallbackFontAssets", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null)
                {
                    return false;
                }
                list = new List<TMP_FontAsset>();
                field.SetValue(settings, list);
            }
            // Contains stops a repeat call from listing the asset twice. The head position puts it
            // ahead of every other global fallback.
            if (!list.Contains(fallback)) list.Insert(0, fallback);
            return true;
        }

        /// <summary>
        /// Lists the whole global fallback list by name, in order, for the log.
        /// </summary>
        private static string DescribeGlobalFallbacks()
        {
            List<TMP_FontAsset> list = TMP_Settings.fallbackFontAssets;
            if (list == null) return "<null>";
            var sb = new StringBuilder(list.Count * 32);
            sb.Append("n=").Append(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(i == 0 ? ": " : ", ");
                TMP_FontAsset f = list[i];
                sb.Append(f == null ? "<null>" : (string.IsNullOrEmpty(f.name) ? "<unnamed>" : f.name));
            }
            return sb.ToString();
        }

        /// <summary>
        /// First path whose basename matches the wanted family, ignoring spaces and case;
        /// failing that, the first path whose basename contains it.
        /// </summary>
        private static string ResolveInstalledPath(string[] paths, string wanted)
        {
            // Spaces are dropped from the family name too, so Segoe UI compares as SegoeUI.
            string compact = wanted.Replace(" ", "");
            string partialMatch = null;
            foreach (string p in paths)
            {
                string basename = Path.GetFileNameWithoutExtension(p).Replace(" ", "");
                // An exact name returns at once, even after a partial match. Arial returns the
                // arial file although an arialbd file was seen first.
                if (string.Equals(basename, compact, StringComparison.OrdinalIgnoreCase)) return p;
                // A substring match wins only when no basename matches exactly.
                if (partialMatch == null
                    && basename.IndexOf(compact, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    partialMatch = p;
                }
            }
            // Null when no basename even contains the name.
            return partialMatch;
        }
    }
}
