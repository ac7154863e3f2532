namespace LobbyReactions.UI;

/// <summary>The bubble's tail: two bowed walls from the body to one tip.</summary>
internal sealed class BubbleTail
{
    /// <summary>
    /// A wall of TailSteps steps has one more point than steps, counting both its springing and the
    /// tip.
    /// </summary>
    internal const int Points = ReactionBubbleLayout.TailSteps + 1;

    /// <summary>Whether the tail shows this frame; the tip is where it stands then.</summary>
    internal bool Visible;
    /// <summary>
    /// TipX and TipY only mean something while Visible is true.
    /// </summary>
    internal float TipX, TipY;

    /// <summary>The side the walls bow to, as a unit vector.</summary>
    internal float CurlX, CurlY;

    /// <summary>
    /// Each wall, from its springing to the tip. <see cref="ReactionBubbleLayout.Build"/>
    /// cuts them where they leave the body's rim.
    /// </summary>
    internal readonly float[] UpperX = new float[Points], UpperY = new float[Points];
    internal readonly float[] LowerX = new float[Points], LowerY = new float[Points];
}

/// <summary>
/// The bubble's mesh (<see cref="ReactionBubbleLayout.Build"/>): the shadow below, the ink
/// keyline and the fill, over one outline of the body with the tail fused in.
/// </summary>
internal sealed class BubbleMesh
{
    // The outline's most points: a wall's crossing, the whole rim, one wall to the tip, the tip's
    // repeats and the other wall back.
    internal const int OutlineMost = 1 + ReactionBubbleLayout.RimPoints + (ReactionBubbleLayout.TailSteps + 1)
        + ReactionBubbleLayout.TipSegments + (ReactionBubbleLayout.TailSteps - 1);

    /// <summary>
    /// Fixed capacity. VertexCount must stay within MaxVertices, since every per-vertex array below
    /// has exactly this length.
    /// </summary>
    internal const int MaxVertices = 1024;

    /// <summary>
    /// Fixed capacity for Indices. IndexCount must not pass it.
    /// </summary>
    internal const int MaxIndices = 4096;

    /// <summary>
    /// The values a vertex's Layer entry can take.
    /// </summary>
    internal const byte ShadowLayer = 0;
    internal const byte InkLayer = 1;
    internal const byte FillLayer = 2;

    /// <summary>
    /// The number of leading entries in use; the arrays themselves always keep their full capacity.
    /// </summary>
    internal int VertexCount, IndexCount;
    internal readonly float[] X = new float[MaxVertices], Y = new float[MaxVertices];
    internal readonly int[] Rgb = new int[MaxVertices];
    internal readonly float[] Alpha = new float[MaxVertices];
    internal readonly byte[] Layer = new byte[MaxVertices]; // 0 shadow, 1 ink, 2 fill
    internal readonly int[] Indices = new int[MaxIndices];

    // ---- the rim -----------------------------------------------------------

    internal readonly float[] RimX = new float[ReactionBubbleLayout.RimPoints];
    internal readonly float[] RimY = new float[ReactionBubbleLayout.RimPoints];
    internal readonly float[] RimNx = new float[ReactionBubbleLayout.RimPoints];
    internal readonly float[] RimNy = new float[ReactionBubbleLayout.RimPoints];

    // ---- the tail's walls, cut at the rim --------------------------------

    internal readonly float[] EdgeUx = new float[BubbleTail.Points];
    internal readonly float[] EdgeUy = new float[BubbleTail.Points];
    internal readonly float[] EdgeLx = new float[BubbleTail.Points];
    internal readonly float[] EdgeLy = new float[BubbleTail.Points];

    // ---- the silhouette --------------------------------------------------

    internal readonly float[] OutX = new float[OutlineMost];
    internal readonly float[] OutY = new float[OutlineMost];
    internal readonly float[] DirX = new float[OutlineMost];
    internal readonly float[] DirY = new float[OutlineMost];
    internal readonly float[] ReachOut = new float[OutlineMost];
    internal readonly float[] ReachIn = new float[OutlineMost];
    internal readonly float[] Clear = new float[OutlineMost];
    internal readonly float[] NormalX = new float[OutlineMost];
    internal readonly float[] NormalY = new float[OutlineMost];
    internal readonly bool[] NormalOk = new bool[OutlineMost];
}
