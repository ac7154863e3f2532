using System;
using UnityEngine;
using UnityEngine.UI;

namespace LobbyReactions.UI
{
    // Draws the wheel's shape layers: each layer is a polygon given as Points,
    // filled in its role's colour, with an optional fringe that fades out to
    // its FeatherPoints.
    internal sealed class WheelShapeGraphic : MaskableGraphic
    {
        /// <summary>
        /// Starts empty rather than null, so a graphic with no layers assigned draws nothing.
        /// </summary>
        internal ShapeLayer[] Layers = Array.Empty<ShapeLayer>();

        // Colour per layer role, tinted by the graphic's own colour.
        internal readonly Color[] RoleColors = new Color[ReactionWheelLayout.RoleCount];

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Color tint = color;

            foreach (ShapeLayer layer in Layers)
            {
                // Colours multiply per channel, so the graphic's own alpha scales every layer.
                Color shade = RoleColors[(int)layer.Role] * tint;
                shade.a *= layer.Alpha;
                // A fully transparent layer adds no vertices at all.
                if (shade.a <= 0f) continue;
                AddLayer(vh, layer, shade);
            }
        }

        private static void AddLayer(VertexHelper vh, ShapeLayer layer, Color32 solid)
        {
            float[] points = layer.Points;
            // Points holds x, y pairs. A trailing odd value is ignored.
            int n = points.Length / 2;
            if (n < 3) return;

            int from = vh.currentVertCount;
            for (int i = 0; i < n; i++)
                vh.AddVert(new Vector3(points[2 * i], points[2 * i + 1]), solid, Vector4.zero);

            // A chained layer is a quad strip between its two halves, which
            // follows a concave piece; otherwise a fan from the first point.
            if (layer.Chain > 0)
            {
                // Point k on one side pairs with point n-1-k on the other. With n = 8 and Chain =
                // 4, the quads are 0-1-6-7, 1-2-5-6 and 2-3-4-5.
                int half = layer.Chain;
                for (int k = 0; k < half - 1; k++)
                {
                    int a = from + k, b = from + k + 1;
                    int c = from + n - 1 - k, d = from + n - 2 - k;
                    vh.AddTriangle(a, b, d);
                    vh.AddTriangle(a, d, c);
                }
            }
            else
            {
                // n - 2 triangles, which covers the polygon only when it is convex from the first
                // point.
                for (int i = 1; i < n - 1; i++)
                    vh.AddTriangle(from, from + i, from + i + 1);
            }

            if (layer.Feather <= 0f) return;

            // Each edge's fringe is its own quad out to the feather rim,
            // fading to zero alpha.
            float[] rim = layer.FeatherPoints;
            Color32 clear = solid;
            clear.a = 0;
            // Rim vertices follow the inner ones index for index, so FeatherPoints needs at least
            // as many pairs as Points.
            int far = vh.currentVertCount;
            for (int i = 0; i < n; i++)
                vh.AddVert(new Vector3(rim[2 * i], rim[2 * i + 1]), clear, Vector4.zero);

            for (int i = 0; i < n; i++)
            {
                // The wrap to 0 closes the edge from the last point back to the first.
                int j = (i + 1) % n;
                vh.AddTriangle(from + i, far + i, far + j);
                vh.AddTriangle(from + i, far + j, from + j);
            }
        }
    }
}
