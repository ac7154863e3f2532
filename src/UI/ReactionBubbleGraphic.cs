/*
 * Keeps a box extent and a tail aim, and rebuilds a cached vertex and index mesh only when the
 * box, the head position or the scale changes. It then writes those vertices into the UI mesh,
 * tinted by the graphic's color. Show enables the component and Hide disables it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LobbyReactions.UI;

internal sealed class ReactionBubbleGraphic : MaskableGraphic
{
    private readonly BubbleMesh mesh = new();
    private readonly BubbleTail tail = new();
    private ReactionAnimCore.Extent body;
    private bool hasBody;
    private float aimX = float.NaN;
    private float aimY = float.NaN;
    private float aimScale = float.NaN;

    internal void Show(
        in ReactionAnimCore.Extent box,
        float headX,
        float headY,
        float scale,
        float alpha)
    {
        var changed = false;
        if (!hasBody || !Same(in body, in box))
        {
            body = box;
            hasBody = true;
            // A new box reaches the rebuild only through the aim branch below, so the old aim is
            // set to NaN, which equals no coordinate.
            aimX = aimY = float.NaN;
        }
        if (ReactionBubbleLayout.NeedsAim(aimX, aimY, aimScale, headX, headY, scale))
        {
            aimX = headX;
            aimY = headY;
            aimScale = scale;
            ReactionBubbleLayout.AimTail(body, headX, headY, scale, tail);
            changed = true;
        }
        if (changed)
        {
            ReactionBubbleLayout.Build(body, tail, mesh);
            SetVerticesDirty();
        }
        color = new Color(1f, 1f, 1f, alpha);
        if (!enabled) enabled = true;
    }

    internal void Hide()
    {
        if (enabled) enabled = false;
    }

    private static bool Same(in ReactionAnimCore.Extent a, in ReactionAnimCore.Extent b) =>
        a.Left == b.Left && a.Right == b.Right && a.Up == b.Up && a.Down == b.Down;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        var tint = color;
        for (var i = 0; i < mesh.VertexCount; i++)
        {
            var rgb = mesh.Rgb[i];
            // Each packed 0xRRGGBB value is scaled by the tint and rounded. With tint (1, 1, 1,
            // 0.5), rgb 0xFF8000 and vertex alpha 1, the result is (255, 128, 0, 128).
            var color = new Color32(
                (byte)(((rgb >> 16) & 255) * tint.r + 0.5f),
                (byte)(((rgb >> 8) & 255) * tint.g + 0.5f),
                (byte)((rgb & 255) * tint.b + 0.5f),
                (byte)(Mathf.Clamp01(mesh.Alpha[i] * tint.a) * 255f + 0.5f));
            vh.AddVert(new Vector3(mesh.X[i], mesh.Y[i], 0f), color, Vector4.zero);
        }
        // Stopping at i + 2 skips any trailing indices that do not form a whole triangle.
        for (var i = 0; i + 2 < mesh.IndexCount; i += 3)
            vh.AddTriangle(mesh.Indices[i], mesh.Indices[i + 1], mesh.Indices[i + 2]);
    }
}
