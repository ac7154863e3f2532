using System;

namespace LobbyReactions.UI;

/// <summary>
/// The speech bubble a reaction plays in. It covers the bubble's body at rest, sized from
/// the art and its motion (<see cref="BodyOf"/>, <see cref="For"/>), and the art's point of
/// rest in it (<see cref="Anchor"/>, <see cref="Place"/>). It also gives the head's place in
/// the bubble's own space (<see cref="HeadInBubble"/>), decides when the tail must be
/// re-aimed (<see cref="NeedsAim"/>) and shapes the tail (<see cref="AimTail"/>).
/// <see cref="Build"/> turns the outline into a mesh of three layers: shadow, keyline and fill.
/// </summary>
internal static class ReactionBubbleLayout
{
    // ---- the style ---------------------------------------------------------
    internal const float Pad = 12f;
    internal const float Radius = 36f;

    /// <summary>The keyline, a fixed width all round.</summary>
    internal const float Keyline = 5f;

    /// <summary>The shadow: offset down-and-right of the silhouette, fading over...</summary>
    internal const float ShadowDx = 5f;
    /// <summary>
    /// y grows upward here, so a negative ShadowDy puts the shadow below.
    /// </summary>
    internal const float ShadowDy = -8f;
    /// <summary>... this much.</summary>
    internal const float ShadowSoftness = 12f;
    internal const float ShadowAlpha = 0.43137255f;

    /// <summary>The feather at the keyline's edges.</summary>
    internal const float EdgeFeather = 0.85f;

    internal const int FillRgb = 0x00FFFFFF;
    internal const float FillAlpha = 0.70f;
    internal const int InkRgb = 0x1E1826;

    // ---- the shape's tessellation ----------------------------------------
    // Points per rounded corner, and the tip's repeats in the outline.

    internal const int CornerSegments = 8;
    internal const int TipSegments = 8;

    /// <summary>The keyline's mitre limits, at convex and at concave joins.</summary>
    const float MitreSharp = 2f;

    const float MitreDeep = 4f;

    internal const float HeadClear = 60f;
    internal const float HeadRadius = 33.625f;
    internal const float TailHalfBase = 17f, TailInset = 14f, TailGap = 6f, TailMax = 90f;
    internal const float TailBow = 6f, TailBowInner = 3f, TailBowMost = 6f;
    internal const int TailSteps = 12;
    /// <summary>How far the picture may move before the tail is re-aimed.</summary>
    internal const float AimTolerance = 0.5f;

    const float MinScale = 0.01f;

    /// <summary>Points around the rounded rectangle.</summary>
    internal const int RimPoints = 4 * (CornerSegments + 1);

    // The corner arcs' cos/sin and the tail's bow, traced once.

    static readonly float[] CornerCos = new float[RimPoints], CornerSin = new float[RimPoints];

    static readonly float[] BowAt = new float[TailSteps + 1];

    static ReactionBubbleLayout()
    {
        // These are the arc starts for corners 0 to 3: bottom-left, bottom-right, top-right and
        // top-left. Each sweeps 90° anticlockwise in CornerSegments steps, so the rim runs
        // anticlockwise with 9 points per corner, 36 in all. Neighbouring corners share an end
        // angle, which gives the straight sides.
        var starts = new float[] { 180f, 270f, 0f, 90f };
        for (int corner = 0, k = 0; corner < 4; corner++)
            for (int j = 0; j <= CornerSegments; j++, k++)
            {
                double a = (starts[corner] + 90.0 * j / CornerSegments) * Math.PI / 180.0;
                CornerCos[k] = (float)Math.Cos(a);
                CornerSin[k] = (float)Math.Sin(a);
            }
        // BowAt[0] and BowAt[TailSteps] stay 0, and the middle step peaks at 1.
        for (int i = 1; i < TailSteps; i++) BowAt[i] = (float)Math.Sin(Math.PI * i / TailSteps);
    }

    // ---- the body at rest --------------------------------------------------

    /// <summary>The art's apparent shape in the common frame, from its bounds on the sheet.</summary>
    /// <returns>False if the code has no bounds.</returns>
    internal static bool TryArtExtent(string code, out ReactionAnimCore.Extent art)
    {
        art = default;
        if (code == null || !ReactionArt.ArtBounds.TryGetValue(code, out var bounds)) return false;

        // half is half the 320-pixel sheet. Since ArtBounds' Top is measured downward, it feeds
        // Up. For loot (2, 5, 318, 315), Left and Right are 158 × 0.875 = 138.25, and Up and Down
        // are 155 × 0.875 = 135.625.
        float r = 0.875f, half = 160f; // the art's true span about its centre

        art = new ReactionAnimCore.Extent(
            (half - bounds.Left) * r, (bounds.Right - half) * r,
            (half - bounds.Top) * r, (bounds.Bottom - half) * r);
        return true;
    }

    /// <summary>The art's apparent shape in the common frame, or a stand-in when the code is unknown.</summary>
    internal static ReactionAnimCore.Extent ArtExtent(string code)
    {
        // An unknown or null code gets 140 on every side.
        return TryArtExtent(code, out var e) ? e : new ReactionAnimCore.Extent(140f, 140f, 140f, 140f);
    }

    /// <summary>
    /// The bubble's body at rest: the art's corners as the motion carries them in every
    /// frame at full flight, grown by <see cref="Pad"/>. Without such a frame, the art's
    /// own extent grown by <see cref="Pad"/>.
    /// </summary>
    internal static ReactionAnimCore.Extent BodyOf(
        ReactionAnimCore.Script s, ReactionAnimCore.Extent art)
    {
        // The motion is sampled 600 times a second from LaunchEnd to SettleEnd inclusive. Only
        // frames at full flight, where Flight is exactly 1, count.
        const float Fps = 600f;

        var frame = new ReactionAnimCore.Frame();
        // All four are positive distances out from the centre; MinValue marks that no frame has
        // counted.
        float left = float.MinValue, right = float.MinValue;
        float up = float.MinValue, down = float.MinValue;

        for (int i = (int)Math.Round(ReactionAnimCore.LaunchEnd * Fps), to = (int)Math.Round(ReactionAnimCore.SettleEnd * Fps); i <= to; i++)
        {
            ReactionAnimCore.EvaluateMotion(s, i / Fps, frame);
            if (frame.Flight != 1f) continue;

            double rad = frame.Rotation * Math.PI / 180;
            double cr = Math.Cos(rad), sr = Math.Sin(rad);
            for (int corner = 0; corner < 4; corner++)
            {
                float cx = corner == 0 || corner == 3 ? -art.Left : art.Right;
                // Corners 0 to 3 are top-left, top-right, bottom-right and bottom-left. Scale
                // applies before rotation, then translation.
                double px = (double)cx * frame.ScaleX, py = (double)(corner < 2 ? art.Up : -art.Down) * frame.ScaleY;
                // A positive Rotation turns clockwise in this y-up frame.
                float x = (float)(px * cr + py * sr) + frame.X, y = (float)(-px * sr + py * cr) + frame.Y;
                left = Math.Max(left, -x);
                right = Math.Max(right, x);
                up = Math.Max(up, y);
                down = Math.Max(down, -y);
            }
        }
        if (left == float.MinValue) { left = art.Left; right = art.Right; up = art.Up; down = art.Down; }

        return new ReactionAnimCore.Extent(left + Pad, right + Pad, up + Pad, down + Pad);
    }

    /// <summary>The bubble, fixed at rest: its body, the room the motion and the drawn ink
    /// need, and the anchor's offset.</summary>
    internal static Bubble For(ReactionAnimCore.Script s)
    {
        return For(s, ArtExtent(s.Code));
    }

    internal static Bubble For(ReactionAnimCore.Script s, ReactionAnimCore.Extent art)
    {
        var body = BodyOf(s, art);
        var drawn = Drawn(body);
        var reach = s.Reach;
        // Each side takes the greater of the script's reach and the drawn ink.
        var room = new ReactionAnimCore.Extent(Math.Max(reach.Left, drawn.Left),
            Math.Max(reach.Right, drawn.Right), Math.Max(reach.Up, drawn.Up), Math.Max(reach.Down, drawn.Down));
        // The anchor offset is at least HeadClear (60) beyond the body's left extent: a body.Left
        // of 150 gives 210, unless ReactionAnimCore.AnchorDx is larger.
        return new Bubble(body, room, Math.Max(ReactionAnimCore.AnchorDx, HeadClear + body.Left));
    }

    /// <summary>The body's ink at rest: its keyline and its cast shadow, out from it.</summary>
    internal static ReactionAnimCore.Extent Drawn(ReactionAnimCore.Extent body)
    {
        // With these constants this gives Left 6, Right 16, Up 5 and Down 19. Where the shadow
        // falls inside the keyline, the keyline alone counts.
        float halfCast = ShadowSoftness / 2f;
        return new ReactionAnimCore.Extent(
            body.Left + Math.Max(Keyline, Keyline + halfCast - ShadowDx),
            body.Right + Math.Max(Keyline, Keyline + halfCast + ShadowDx),
            body.Up + Math.Max(Keyline, Keyline + halfCast + ShadowDy),
            body.Down + Math.Max(Keyline, Keyline + halfCast - ShadowDy));
    }

    // ---- the placement -----------------------------------------------------

    /// <summary>Where an art's point of rest sits, fixed at rest.</summary>
    internal static void Anchor(in Bubble b, float headX, float headY, float screenW, float screenH,
        out float ax, out float ay)
    {
        ReactionAnimCore.Anchor(b.Reach, b.AnchorDx, headX, headY, screenW, screenH, out ax, out ay);
    }

    /// <summary>Where and at what scale a frame puts the art.</summary>
    internal static void Place(ReactionAnimCore.Frame f, float headX, float headY,
        float ax, float ay, out float x, out float y, out float scale)
    {
        ReactionAnimCore.FlightPosition(f, headX, headY, ax, ay, out x, out y);
        scale = f.FlightScale;
    }

    // ---- the shape on the head ---------------------------------------------

    /// <summary>
    /// The head's centre in the bubble's local space at a frame: the frame's translation
    /// and scale undone.
    /// </summary>
    internal static void HeadInBubble(
        float headX, float headY, float x, float y, float scale, out float localX, out float localY)
    {
        // The scale is floored at MinScale so a zero scale can't divide by zero; at scale 0 the
        // offset is multiplied by 100.
        float dilate = scale > MinScale ? scale : MinScale;
        localX = (headX - x) / dilate;
        localY = (headY - y) / dilate;
    }

    /// <summary>
    /// The gap left between the tail's tip and the head's centre, in the bubble's local space.
    /// </summary>
    internal static float TipToHead(float scale)
    {
        float dilate = scale > MinScale ? scale : MinScale;
        // At scale 1 this is 6 + 33.625 = 39.625; at scale 0.5 it is 79.25.
        return (TailGap + HeadRadius) / dilate;
    }

    /// <summary>
    /// Whether the bubble's picture has moved past <see cref="AimTolerance"/> and the tail
    /// must be re-aimed.
    /// </summary>
    internal static bool NeedsAim(float lastX, float lastY, float lastScale, float x, float y, float scale)
    {
        float dx = x - lastX, dy = y - lastY;
        float d = TipToHead(scale) - TipToHead(lastScale);
        // These are written as negated comparisons so that a NaN anywhere counts as moved. The gap
        // term re-aims when the scale alone changes.
        return !(dx * dx + dy * dy <= AimTolerance * AimTolerance) ||
               !(Math.Abs(d) <= AimTolerance) || float.IsNaN(lastScale);
    }

    // ---- the tail ----------------------------------------------------------

    /// <summary>
    /// Aims the tail from the face the head is off toward the head, stopping short of it by
    /// <see cref="TipToHead"/>. Both walls run from springings on either side of the face to
    /// the one tip, bowed to the same side. Hidden while the head is over the body.
    /// <see cref="Build"/> reads the result.
    /// </summary>
    internal static void AimTail(ReactionAnimCore.Extent body, float headX, float headY, float scale,
        BubbleTail tail)
    {
        // The tail is hidden first, so every early return leaves no tail.
        tail.Visible = false;

        float left = -body.Left, right = body.Right, down = -body.Down, up = body.Up;
        if (!(right > left) || !(up > down) || float.IsNaN(headX) || float.IsNaN(headY) ||
            float.IsInfinity(headX) || float.IsInfinity(headY)) return;

        float r = CornerRadius(body);
        // dx and dy are how far the head lies outside the body's box on each axis, and 0 inside
        // it.
        float dx = headX < left ? left - headX : headX > right ? headX - right : 0f;
        float dy = headY < down ? down - headY : headY > up ? headY - up : 0f;
        if (dx <= 0f && dy <= 0f) return;

        float along = 0f, across = 0f;
        float plane, facing;
        // Ties go to a side face. On either branch, plane is the base's x and facing its y.
        if (dx >= dy) // off the right or left face
        {
            across = headX < left ? -1f : 1f;
            // The base sits TailInset inside the face so each wall starts inside the rim, as Cut
            // requires. Along keeps the base's half-width plus the corner radius on the straight
            // part of the face.
            plane = (across < 0f ? left : right) - across * TailInset;
            facing = Along(headY, down + r + TailHalfBase, up - r - TailHalfBase);
        }
        else          // off the top or bottom face
        {
            along = headY < down ? -1f : 1f;
            facing = (along < 0f ? down : up) - along * TailInset;
            plane = Along(headX, left + r + TailHalfBase, right - r - TailHalfBase);
        }

        float px = headX - plane, py = headY - facing;
        float dist = (float)Math.Sqrt(px * px + py * py);
        if (!(dist > 0f)) return;

        float ux = px / dist, uy = py / dist;
        // The tip stops TipToHead short of the head, and at most TailInset + TailMax = 104 from
        // the base.
        float clear = Math.Min(dist - TipToHead(scale), TailInset + TailMax);
        // The tip must stand more than 1 past the face, measured along the face's outward normal;
        // otherwise the tail stays hidden.
        if (!(clear * (ux * across + uy * along) - TailInset > 1f)) return;

        float cxTip = plane + ux * clear, cyTip = facing + uy * clear;

        // The bow's side: square to the heading, always the same way round.
        float nx = -uy, ny = ux;
        // Of the two normals to the heading, this takes the one with ny > 0 (or nx < 0 when ny is
        // 0), so the bow's side is fixed by the heading alone.
        if (ny < 0f || (ny == 0f && nx > 0f)) { nx = -nx; ny = -ny; }

        float limbX = -along * TailHalfBase, limbY = across * TailHalfBase;
        // The upper springing is the one on the bow's side.
        if (limbX * nx + limbY * ny < 0f) { limbX = -limbX; limbY = -limbY; }

        float cxHi = plane + limbX, cyHi = facing + limbY;
        float cxLo = plane - limbX, cyLo = facing - limbY;

        for (int i = 0; i <= TailSteps; i++)
        {
            float ti = i / (float)TailSteps, bow = BowAt[i];
            // BowAt is 0 at both ends, so the walls leave the springings and meet the tip unbowed.
            // At the middle the upper wall bows TailBow (6) and the lower TailBowInner (3).
            tail.UpperX[i] = cxHi + (cxTip - cxHi) * ti + nx * TailBow * bow;
            tail.UpperY[i] = cyHi + (cyTip - cyHi) * ti + ny * TailBow * bow;
            tail.LowerX[i] = cxLo + (cxTip - cxLo) * ti + nx * TailBowInner * bow;
            tail.LowerY[i] = cyLo + (cyTip - cyLo) * ti + ny * TailBowInner * bow;
        }
        // The tip is set exactly so that both walls end on the same point.
        tail.UpperX[TailSteps] = tail.LowerX[TailSteps] = tail.TipX = cxTip;
        tail.UpperY[TailSteps] = tail.LowerY[TailSteps] = tail.TipY = cyTip;
        tail.CurlX = nx;
        tail.CurlY = ny;
        tail.Visible = true;
    }

    // ---- the mesh ----------------------------------------------------------

    internal static void Build(ReactionAnimCore.Extent body, BubbleTail tail, BubbleMesh mesh)
    {
        // The counts are reset first, so every early return leaves an empty mesh.
        mesh.VertexCount = mesh.IndexCount = 0;

        float left = -body.Left, right = body.Right, down = -body.Down, up = body.Up;
        if (!(right > left) || !(up > down)) return;

        float r = CornerRadius(body);

        // Order matters here: Directions reads the outline, Clearance reads the directions, and
        // the three layers below read all three.
        int n = Outline(left, down, right, up, r, tail, mesh, out int mouth, out int tipFirst);
        Directions(mesh, n, tipFirst);
        Clearance(mesh, n, mouth >= 0);

        var outX = mesh.OutX; var outY = mesh.OutY;
        var dirX = mesh.DirX; var dirY = mesh.DirY;
        var reachOut = mesh.ReachOut; var reachIn = mesh.ReachIn; var clear = mesh.Clear;
        var drawn = Drawn(body);
        // Only the outline through the mouth, the rim part, is held inside the drawn box. The
        // tail's shadow is bound only by its clearance.
        int lastOpen = mouth < 0 ? n - 1 : mouth;

        // 1. The shadow: from the keyline's outer edge out along the cast, kept within the drawn ink.
        int firstInk = mesh.VertexCount;
        for (int i = 0; i < n; i++)
        {
            float dx = dirX[i], dy = dirY[i];
            float t1 = Math.Min(reachOut[i] * Keyline, clear[i]);
            float tu = Math.Min(reachOut[i], MitreSharp);
            // along is the shadow's offset along the point's direction plus half the softness. On
            // a straight bottom face (direction 0, -1) it is 8 + 6 = 14, giving 2 solid past the
            // keyline (t2u) and then 12 fading to 0 (t2d); Drawn's 5 + 14 = 19 below the body
            // matches this. On the right face it is 11, with no solid part and a fade from 11/12
            // strength. On the top it is -2, which gives no shadow.
            float along = ShadowDx * dx + ShadowDy * dy + ShadowSoftness / 2f;
            float room = i <= lastOpen ? Math.Min(clear[i], Room(outX[i], outY[i], dx, dy, drawn)) : clear[i];
            float t2u = Math.Max(t1, Math.Min(t1 + tu * Math.Max(0f, along - ShadowSoftness), room));
            float t2d = Math.Max(t1, Math.Min(t1 + tu * Math.Max(0f, along), room));
            AddVertex(mesh, outX[i] + dx * t1, outY[i] + dy * t1, InkRgb, ShadowAlpha * Clamp01(along / ShadowSoftness), BubbleMesh.ShadowLayer);
            AddVertex(mesh, outX[i] + dx * t2u, outY[i] + dy * t2u, InkRgb, ShadowAlpha * Clamp01((along - (t2u - t1) / tu) / ShadowSoftness), BubbleMesh.ShadowLayer);
            AddVertex(mesh, outX[i] + dx * t2d, outY[i] + dy * t2d, InkRgb, 0f, BubbleMesh.ShadowLayer);
        }
        Bands(mesh, firstInk, n, 3);

        // 2. The ink: feathered in, solid across the keyline, feathered out.
        firstInk = mesh.VertexCount;
        for (int i = 0; i < n; i++)
        {
            float dx = dirX[i], dy = dirY[i];
            float t1 = Math.Min(reachOut[i] * Keyline, clear[i]);
            float fade = Math.Min(reachOut[i] * (Keyline + EdgeFeather), clear[i]);
            // There are four rings: feathered in from the outline, solid from the outline to the
            // keyline's mitred outer edge, then feathered out. Bands joins them into three strips.
            AddVertex(mesh, outX[i] - dx * reachIn[i] * EdgeFeather, outY[i] - dy * reachIn[i] * EdgeFeather, InkRgb, 0f, BubbleMesh.InkLayer);
            AddVertex(mesh, outX[i], outY[i], InkRgb, 1f, BubbleMesh.InkLayer);
            AddVertex(mesh, outX[i] + dx * t1, outY[i] + dy * t1, InkRgb, 1f, BubbleMesh.InkLayer);
            AddVertex(mesh, outX[i] + dx * fade, outY[i] + dy * fade, InkRgb, 0f, BubbleMesh.InkLayer);
        }
        Bands(mesh, firstInk, n, 4);

        // 3. The fill: the outline at full alpha, a feathered band out from it, and a fan from the centre.
        int firstFill = mesh.VertexCount;
        for (int i = 0; i < n; i++)
        {
            // The fill's feather runs outward, under the keyline's ink.
            float t = Math.Min(reachOut[i] * EdgeFeather, clear[i]);
            AddVertex(mesh, outX[i], outY[i], FillRgb, FillAlpha, BubbleMesh.FillLayer);
            AddVertex(mesh, outX[i] + dirX[i] * t, outY[i] + dirY[i] * t, FillRgb, 0f, BubbleMesh.FillLayer);
        }
        Bands(mesh, firstFill, n, 2);
        int center = AddVertex(mesh, (left + right) / 2f, (down + up) / 2f, FillRgb, FillAlpha, BubbleMesh.FillLayer);
        // Without a tail the fan closes round the loop. With one, it covers the rim through the
        // mouth and closes from the mouth back to point 0, the far wall's crossing, leaving the
        // tail to the quads below.
        if (mouth < 0)
            for (int i = 0; i < n; i++)
                AddTriangle(mesh, center, firstFill + 2 * i, firstFill + 2 * ((i + 1) % n));
        else
        {
            for (int i = 0; i < mouth; i++)
                AddTriangle(mesh, center, firstFill + 2 * i, firstFill + 2 * (i + 1));
            AddTriangle(mesh, center, firstFill + 2 * mouth, firstFill);

            // The tail's fill: quads between its two walls.
            int last = tipFirst + 8 + TailSteps;
            for (int i = 0; i < TailSteps; i++)
            {
                int near = firstFill + 2 * (mouth + i), nearNext = firstFill + 2 * (mouth + i + 1);
                int far = firstFill + 2 * ((last - i) % n), farNext = firstFill + 2 * ((last - i - 1) % n);
                AddTriangle(mesh, near, nearNext, farNext);
                AddTriangle(mesh, near, farNext, far);
            }
        }
    }

    /// <summary>The corner radius: <see cref="Radius"/>, or less on a body too small for it.</summary>
    static float CornerRadius(ReactionAnimCore.Extent body)
    {
        // A body 40 wide, for example, gets a radius of 20.
        return Math.Max(0f, Math.Min(Radius, Math.Min((body.Left + body.Right) / 2f, (body.Up + body.Down) / 2f)));
    }

    /// <summary>v, held in [lo, hi], or the middle when the range is the wrong way round.</summary>
    static float Along(float v, float lo, float hi)
    {
        // When the face is too short for the base and both corners, the base centres on it.
        return lo > hi ? (lo + hi) / 2f : Math.Min(Math.Max(v, lo), hi);
    }

    static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

    // ---- the silhouette: the rim, outlined round the tail ------------------

    /// <summary>
    /// The rounded rectangle, and where the tail shows, the outline with the tail's walls in
    /// it: the far wall's crossing, the rim up to the near wall, the near wall to the tip, the
    /// tip repeated, and the far wall back. Returns the outline's point count.
    /// </summary>
    static int Outline(float x0, float y0, float x1, float y1, float r, BubbleTail tail, BubbleMesh m,
        out int mouth, out int tipFirst)
    {
        // With r of 0 a corner's points coincide; their zero-length edges get a zero normal below,
        // which Outside skips.
        for (int k = 0; k < RimPoints; k++)
        {
            int corner = k / (CornerSegments + 1);
            float cx = corner == 0 || corner == 3 ? x0 + r : x1 - r;
            float cy = corner < 2 ? y0 + r : y1 - r;
            m.RimX[k] = cx + CornerCos[k] * r;
            m.RimY[k] = cy + CornerSin[k] * r;
        }
        for (int k = 0; k < RimPoints; k++)
        {
            int j = (k + 1) % RimPoints;
            float ex = m.RimX[j] - m.RimX[k], ey = m.RimY[j] - m.RimY[k];
            float len = (float)Math.Sqrt(ex * ex + ey * ey);
            // (ey, -ex) is the right-hand normal, which points outward on this anticlockwise rim.
            m.RimNx[k] = len > 1e-6f ? ey / len : 0f;
            m.RimNy[k] = len > 1e-6f ? -ex / len : 0f;
        }

        // -1 in both marks that there is no tail.
        mouth = tipFirst = -1;
        if (tail == null || !tail.Visible ||
            !Cut(m, tail.UpperX, tail.UpperY, m.EdgeUx, m.EdgeUy, out float upperAt) ||
            !Cut(m, tail.LowerX, tail.LowerY, m.EdgeLx, m.EdgeLy, out float lowerAt))
        {
            // If either wall fails to cut, the plain rim is left.
            Array.Copy(m.RimX, m.OutX, RimPoints);
            Array.Copy(m.RimY, m.OutY, RimPoints);
            return RimPoints;
        }

        // Which wall the rim runs up to depends on which way round the two crossings lie.
        float span = lowerAt - upperAt;
        if (span < 0f) span += RimPoints;
        bool upperLeads = span < RimPoints / 2f;
        float[] toX = upperLeads ? m.EdgeUx : m.EdgeLx, toY = upperLeads ? m.EdgeUy : m.EdgeLy;
        float[] fromX = upperLeads ? m.EdgeLx : m.EdgeUx, fromY = upperLeads ? m.EdgeLy : m.EdgeUy;
        int end = (int)(upperLeads ? upperAt : lowerAt);
        int start = (int)(upperLeads ? lowerAt : upperAt);
        int count = (end - start + RimPoints) % RimPoints;
        // If both crossings lie on one rim segment, the rim goes the whole way round.
        if (count == 0) count = RimPoints;
        int skip = 0;

        // Drop the rim points the walls swallow at either end.
        while (count - skip > 1 && Swallowed(m.RimX[(start + count) % RimPoints], m.RimY[(start + count) % RimPoints],
                   toX[0], toY[0], toX[1], toY[1], Keyline + EdgeFeather, true))
            count--;
        while (count - skip > 1 && Swallowed(fromX[1], fromY[1], fromX[0], fromY[0],
                   m.RimX[(start + 1 + skip) % RimPoints], m.RimY[(start + 1 + skip) % RimPoints], Keyline + EdgeFeather, false))
            skip++;

        int n = 0;
        m.OutX[n] = fromX[0];
        m.OutY[n++] = fromY[0];
        for (int k = 1 + skip; k <= count; k++)
        {
            int j = (start + k) % RimPoints;
            m.OutX[n] = m.RimX[j];
            m.OutY[n++] = m.RimY[j];
        }
        // mouth indexes the near wall's crossing, right after the last rim point.
        mouth = n;
        for (int k = 0; k <= TailSteps; k++)
        {
            m.OutX[n] = toX[k];
            m.OutY[n++] = toY[k];
        }
        // tipFirst is the tip. The TipSegments repeats after it give Directions room to turn round
        // it.
        tipFirst = n - 1;
        for (int k = 1; k <= TipSegments; k++)
        {
            m.OutX[n] = toX[TailSteps];
            m.OutY[n++] = toY[TailSteps];
        }
        // The far wall runs back from the tip and stops at sample 1, because sample 0 is point 0.
        for (int k = TailSteps - 1; k >= 1; k--)
        {
            m.OutX[n] = fromX[k];
            m.OutY[n++] = fromY[k];
        }
        return n;
    }

    /// <summary>
    /// Cuts a tail wall where it leaves the rim and resamples it from there to the tip.
    /// <paramref name="at"/> is the crossing's place on the rim, as point index plus fraction.
    /// </summary>
    /// <returns>False where the wall starts outside the rim or never leaves it.</returns>
    static bool Cut(BubbleMesh m, float[] ex, float[] ey, float[] outX, float[] outY, out float at)
    {
        at = 0f;
        // The wall must start inside the rim; AimTail insets the springings by TailInset for this.
        if (Outside(m, ex[0], ey[0]) > 0f) return false;

        for (int b = 1; b <= TailSteps; b++)
        {
            if (!(Outside(m, ex[b], ey[b]) > 0f)) continue;

            float sx0 = ex[b - 1], sy0 = ey[b - 1];
            float dx = ex[b] - sx0, dy = ey[b] - sy0;
            float hit = float.MaxValue;
            int edge = -1;
            // The rim is convex, so the segment leaves it through the first edge line it reaches.
            // That is the least t among the edges whose outward normal points along the segment.
            for (int k = 0; k < RimPoints; k++)
            {
                float toward = m.RimNx[k] * dx + m.RimNy[k] * dy;
                if (toward > 0f)
                {
                    float t = (m.RimNx[k] * (m.RimX[k] - sx0) + m.RimNy[k] * (m.RimY[k] - sy0)) / toward;
                    if (t < hit) { hit = t; edge = k; }
                }
            }
            if (edge < 0) return false;

            hit = Clamp01(hit);
            float cx = sx0 + dx * hit, cy = sy0 + dy * hit;
            int next = (edge + 1) % RimPoints;
            float rx = m.RimX[next] - m.RimX[edge], ry = m.RimY[next] - m.RimY[edge];
            float len2 = rx * rx + ry * ry;
            // The fraction is held under 1 so that (int)at stays on this edge.
            at = edge + (len2 > 0f
                ? Math.Min(Clamp01(((cx - m.RimX[edge]) * rx + (cy - m.RimY[edge]) * ry) / len2), 0.99999f)
                : 0f);

            float from = b - 1 + hit;
            outX[0] = cx;
            outY[0] = cy;
            for (int j = 1; j < TailSteps; j++)
            {
                // The rest of the wall, from the crossing at parameter from to the tip, is
                // resampled in TailSteps even steps. With from = 2.5, j = 6 gives p = 7.25, a
                // quarter of the way along segment 7.
                float p = from + (TailSteps - from) * j / TailSteps;
                // This keeps seg + 1 within the wall's TailSteps + 1 samples.
                int seg = Math.Min((int)p, TailSteps - 1);
                float f = p - seg;
                outX[j] = ex[seg] + (ex[seg + 1] - ex[seg]) * f;
                outY[j] = ey[seg] + (ey[seg + 1] - ey[seg]) * f;
            }
            outX[TailSteps] = ex[TailSteps];
            outY[TailSteps] = ey[TailSteps];
            return true;
        }
        return false;
    }

    /// <summary>Whether the corner at (cx, cy) between a and b folds so sharply that the rim's side
    /// of it lies within the keyline's width.</summary>
    static bool Swallowed(float ax, float ay, float cx, float cy, float bx, float by, float width, bool rimBefore)
    {
        float ux = cx - ax, uy = cy - ay;
        float vx = bx - cx, vy = by - cy;
        float lu = (float)Math.Sqrt(ux * ux + uy * uy);
        float lv = (float)Math.Sqrt(vx * vx + vy * vy);
        float rim = rimBefore ? lu : lv;
        // A leg too short to give a direction is judged by the rim leg's length alone.
        if (!(lu > 1e-5f) || !(lv > 1e-5f)) return rim < width;

        float sin = (ux * vy - uy * vx) / (lu * lv);
        float cos = (ux * vx + uy * vy) / (lu * lv);
        // The rim runs anticlockwise, so only a clockwise turn, the concave notch where a wall
        // meets the rim, can swallow a point.
        if (!(sin < 0f)) return false;

        // -sin / (1 + cos) is the tangent of half the turn, so this is how far along the leg the
        // two keyline offsets meet. A right-angle turn gives the width itself, 5.85. A near
        // reversal gives float.MaxValue, so the rim point always goes.
        float reach = 1f + cos > 1e-4f ? width * -sin / (1f + cos) : float.MaxValue;
        return rim < reach;
    }

    /// <summary>How far a point stands outside the rim: the greatest signed distance past its edges.</summary>
    static float Outside(BubbleMesh m, float x, float y)
    {
        float most = float.MinValue;
        for (int k = 0; k < RimPoints; k++)
        {
            if (m.RimNx[k] != 0f || m.RimNy[k] != 0f)
            {
                float d = m.RimNx[k] * (x - m.RimX[k]) + m.RimNy[k] * (y - m.RimY[k]);
                if (d > most) most = d;
            }
        }
        return most;
    }

    static void Directions(BubbleMesh m, int n, int tipFirst)
    {
        double area = 0; // the loop's signed area: its sense
        for (int i = 0; i < n; i++)
        {
            int j = (i + 1) % n;
            area += (double)m.OutX[i] * m.OutY[j] - (double)m.OutX[j] * m.OutY[i];
        }
        // The area's sign turns each edge's right-hand normal outward, whichever way the loop
        // runs.
        float s = area >= 0 ? 1f : -1f;

        for (int i = 0; i < n; i++)
        {
            int j = (i + 1) % n;
            float ex = m.OutX[j] - m.OutX[i], ey = m.OutY[j] - m.OutY[i];
            float len = (float)Math.Sqrt(ex * ex + ey * ey);
            bool normal = len >= 1e-4f; // not a repeated point
            m.NormalOk[i] = normal;
            m.NormalX[i] = normal ? s * ey / len : 0f;
            m.NormalY[i] = normal ? -s * ex / len : 0f;
        }

        int tipLast = tipFirst < 0 ? -1 : tipFirst + TipSegments;
        for (int i = 0; i < n; i++)
        {
            int prev = (i - 1 + n) % n, next = i;
            // These step back and forth past repeated points to the nearest edges that have a
            // normal.
            for (int k = 0; k < n && !m.NormalOk[prev]; k++, prev = (prev - 1 + n) % n) { }
            for (int k = 0; k < n && !m.NormalOk[next]; k++, next = (next + 1) % n) { }
            float sx = m.NormalX[prev], sy = m.NormalY[prev], ex = m.NormalX[next], ey = m.NormalY[next];
            m.ReachOut[i] = m.ReachIn[i] = 1f;

            if (i >= tipFirst && i <= tipLast && tipFirst >= 0)
            {
                // The tip: the direction turns step by step from one wall's normal to the other's.
                double from = Math.Atan2(sy, sx),
                    curl = Math.Atan2(sx * ey - sy * ex, sx * ex + sy * ey),
                    ang = from + curl * (i - tipFirst) / TipSegments;
                m.DirX[i] = (float)Math.Cos(ang);
                m.DirY[i] = (float)Math.Sin(ang);
            }
            else
            {
                float bisX = sx + ex, bisY = sy + ey, blen = (float)Math.Sqrt(bisX * bisX + bisY * bisY);
                // ReachOut and ReachIn stay at 1 here.
                if (blen < 1e-5f) { m.DirX[i] = ex; m.DirY[i] = ey; continue; } // antiparallel: pick one
                m.DirX[i] = bisX / blen;
                m.DirY[i] = bisY / blen;
                // The half-angle's secant, limited by the mitre, and whether the join is convex.
                float cosha = m.DirX[i] * ex + m.DirY[i] * ey;
                bool convex = s * (sx * ey - sy * ex) > 0f;
                // 1 / max(1/limit, cos) is min(limit, 1/cos), the mitre's length. A 90° convex
                // join has cos 0.7071 and reaches 1.414 both ways. The limits cap sharper joins at
                // 2 outward and 4 inward when convex, and the reverse when concave.
                m.ReachOut[i] = 1f / Math.Max(1f / (convex ? MitreSharp : MitreDeep), cosha);
                m.ReachIn[i] = 1f / Math.Max(1f / (convex ? MitreDeep : MitreSharp), cosha);
            }
        }
    }

    /// <summary>The room along a direction before the drawn ink's box.</summary>
    static float Room(float x, float y, float dx, float dy, ReactionAnimCore.Extent drawn)
    {
        float t = float.MaxValue;
        if (dx > 1e-6f) t = Math.Min(t, (drawn.Right - x) / dx);
        else if (dx < -1e-6f) t = Math.Min(t, (-drawn.Left - x) / dx);
        if (dy > 1e-6f) t = Math.Min(t, (drawn.Up - y) / dy);
        else if (dy < -1e-6f) t = Math.Min(t, (-drawn.Down - y) / dy);
        // This is 0 when the point already stands outside the box.
        return Math.Max(0f, t);
    }

    /// <summary>How far each outline point can move along its direction before it crosses another
    /// edge of the outline. Unlimited without a tail.</summary>
    static void Clearance(BubbleMesh m, int n, bool tailed)
    {
        for (int i = 0; i < n; i++)
        {
            float t = float.MaxValue;
            float ix = m.OutX[i], iy = m.OutY[i], dx = m.DirX[i], dy = m.DirY[i];
            for (int k = 0; tailed && k < n; k++)
            {
                // The point's own two edges and zero-length edges are skipped, and tt above 1e-3
                // ignores hits at the point itself. A lone rounded rectangle is convex, so its
                // outward rays meet no other edge and clearance stays unlimited.
                if (k == i || k == (i - 1 + n) % n || !m.NormalOk[k]) continue;
                int j = (k + 1) % n;
                float sx = m.OutX[j] - m.OutX[k], sy = m.OutY[j] - m.OutY[k];
                float den = dx * sy - dy * sx;
                if (Math.Abs(den) < 1e-6f) continue;
                float px = m.OutX[k] - ix, py = m.OutY[k] - iy;
                float tt = (px * sy - py * sx) / den, u = (px * dy - py * dx) / den;
                if (tt > 1e-3f && u >= 0f && u <= 1f && tt < t) t = tt;
            }

            m.Clear[i] = t;
        }
    }

    // ---- the mesh's primitives ---------------------------------------------

    static int AddVertex(BubbleMesh m, float x, float y, int rgb, float alpha, byte layer)
    {
        int i = m.VertexCount++;
        m.X[i] = x;
        m.Y[i] = y;
        m.Rgb[i] = rgb;
        m.Alpha[i] = alpha;
        m.Layer[i] = layer;
        return i;
    }

    static void AddTriangle(BubbleMesh m, int a, int b, int c)
    {
        m.Indices[m.IndexCount++] = a;
        m.Indices[m.IndexCount++] = b;
        m.Indices[m.IndexCount++] = c;
    }

    /// <summary>Joins each outline point's loops to the next point's with quads.</summary>
    static void Bands(BubbleMesh m, int first, int n, int loops)
    {
        for (int i = 0; i < n; i++)
        {
            int a = first + loops * i, b = first + loops * ((i + 1) % n);
            for (int k = 0; k + 1 < loops; k++)
            {
                AddTriangle(m, a + k, a + k + 1, b + k + 1);
                AddTriangle(m, a + k, b + k + 1, b + k);
            }
        }
    }

    /// <summary>The bubble at rest: its body, the room it needs, and the anchor's offset.</summary>
    internal readonly struct Bubble
    {
        internal readonly ReactionAnimCore.Extent Body;
        internal readonly ReactionAnimCore.Extent Reach;
        internal readonly float AnchorDx;

        internal Bubble(ReactionAnimCore.Extent body, ReactionAnimCore.Extent reach, float anchorDx)
        {
            Body = body;
            Reach = reach;
            AnchorDx = anchorDx;
        }
    }
}
