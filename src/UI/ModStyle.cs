using LobbyReactions.Core;
using UnityEngine;

namespace LobbyReactions.UI
{
    /// <summary>
    /// Shared visual constants and style builders — one source of truth for
    /// depth and color so no two surfaces can drift apart.
    /// </summary>
    internal static class ModStyle
    {
        /// <summary>Sorting order of the reaction wheel's canvas.</summary>
        internal const int ReactionWheelSortingOrder = 110;

        /// <summary>Sorting order of the reaction visuals.</summary>
        internal const int ReactionStageSortingOrder = 105;
        internal const float ReactionWheelBackdropAlpha = 0.2f;

        /// <summary>
        /// A 0xRRGGBB wire color as a Color, each channel divided by 255.
        /// </summary>
        internal static Color ReactionWheelColor(int rgb)
            => new Color(((rgb >> 16) & 0xFF) / 255f,
                         ((rgb >> 8) & 0xFF) / 255f,
                         (rgb & 0xFF) / 255f);

        /// <summary>
        /// Makes a label single-line: no word wrapping, clipped text ends in an ellipsis,
        /// and the vertical margins are set to the negative font size.
        /// </summary>
        internal static void ConfigureSingleLineEllipsis(TMPro.TextMeshProUGUI label)
        {
            label.enableWordWrapping = false;
            // With wrapping off, text wider than the rect ends in an ellipsis instead of breaking
            // onto a second line.
            label.overflowMode = TMPro.TextOverflowModes.Ellipsis;
            // Negative top and bottom margins grow the text area by one font size above and below
            // the rect.
            label.margin = new Vector4(0f, -label.fontSize, 0f, -label.fontSize);
        }
    }
}
