// Stand-in for TextMeshPro (TMPro) and the face metrics of UnityEngine.TextCore: labels hold their
// settings and text, font assets their characters, and the settings the global fallback list.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize { get; set; }
        public float ascentLine { get; set; }
        public float descentLine { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center = 514,
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
    }

    public sealed class TMP_Character
    {
        public uint unicode;
    }

    public class TMP_FontAsset : Object
    {
        public Material material { get; set; } = new Material();
        public UnityEngine.TextCore.FaceInfo faceInfo { get; set; }
        public List<TMP_Character> characterTable { get; } = new List<TMP_Character>();

        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            return font == null ? null : new TMP_FontAsset { name = font.name };
        }

        // Every character is taken: no glyphs are rasterised here.
        public bool TryAddCharacters(string characters, out string missingCharacters, bool includeFontFeatures)
        {
            // Each call appends every character again, duplicates included. TextMesh Pro skips
            // characters already in the table and lists those the source font lacks.
            foreach (char c in characters)
            {
                characterTable.Add(new TMP_Character { unicode = c });
            }
            missingCharacters = "";
            return true;
        }
    }

    public class TMP_Settings : Object
    {
        private List<TMP_FontAsset> m_fallbackFontAssets;

        public static TMP_Settings instance { get; } = new TMP_Settings();

        public static List<TMP_FontAsset> fallbackFontAssets
        {
            get => instance.m_fallbackFontAssets;
            set => instance.m_fallbackFontAssets = value;
        }
    }

    public class TMP_Text : MaskableGraphic
    {
        private Material sharedMaterial;

        public string text { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public TMP_FontAsset font { get; set; }
        public Vector4 margin { get; set; }

        public Material fontSharedMaterial
        {
            get => sharedMaterial ?? font?.material;
            set => sharedMaterial = value;
        }

        /// <summary>
        /// This does nothing here and TMP_Text builds no mesh, so a label's HostMesh is empty.
        /// TextMesh Pro rebuilds the text's geometry at once.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
