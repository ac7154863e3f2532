/*
 * Computes everything about the reaction wheel that is plain arithmetic: tile poses, icon spots,
 * page-strip positions, sound pitches, timing curves, colour choices and every flat polygon the
 * wheel is drawn from. Tile outlines start as two point chains from SectorChains in one tile's
 * local space. Loop joins two chains into a closed outline, and each ShapeLayer builds its
 * softened copy through FeatherLoop when it is constructed. Pose and PoppedRadius carry that local
 * space out to a tile's place on the ring, pushing out and growing the hovered one. Hub and
 * TileStyle pick contents and colours from state flags in a fixed order of priority. Nothing here
 * keeps state between calls; besides constants, the class holds only two read-only values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LobbyReactions.UI;

// One flat polygon of the wheel's picture, kept as numbers so a renderer can draw it and a
// test can check it. FeatherPoints is the outline pushed outward by Feather for soft edges.
internal readonly struct ShapeLayer
{
    /// <summary>
    /// Outline as x, y pairs: point i sits at [2i] and [2i+1], and the last point joins back to the
    /// first.
    /// </summary>
    internal readonly float[] Points;
    /// <summary>
    /// Same length as Points; when Feather is zero or less it is the Points array itself, not a
    /// copy.
    /// </summary>
    internal readonly float[] FeatherPoints;
    /// <summary>
    /// How many points of Points belong to the first of two chains joined by Loop (an outer arc,
    /// the plate edge under a lip, or a stroke's left side); shapes not built from two chains pass
    /// zero.
    /// </summary>
    internal readonly int Chain;
    internal readonly float Feather;
    internal readonly ShapeRole Role;
    internal readonly float Alpha;

    internal ShapeLayer(float[] points, int chain, float feather, ShapeRole role, float alpha = 1f)
    {
        Points = points;
        Chain = chain;
        Feather = feather;
        Role = role;
        Alpha = alpha;
        // The feathered outline is worked out once here, so every layer built by the helpers below
        // pays for FeatherLoop at construction.
        FeatherPoints = feather > 0f ? ReactionWheelLayout.FeatherLoop(points, feather) : points;
    }
}

// Where one reaction tile sits, how far it is turned and how it is scaled.
internal readonly struct TilePose
{
    internal readonly float X;
    internal readonly float Y;
    internal readonly float Degrees;
    internal readonly float ScaleX;
    internal readonly float ScaleY;

    internal TilePose(float x, float y, float degrees, float scaleX, float scaleY)
    {
        X = x;
        Y = y;
        Degrees = degrees;
        ScaleX = scaleX;
        ScaleY = scaleY;
    }

    /// <summary>
    /// Exact float comparison of all five fields with no tolerance; a field holding NaN makes a
    /// pose unequal even to itself.
    /// </summary>
    internal bool Same(TilePose other) =>
        X == other.X && Y == other.Y && Degrees == other.Degrees && ScaleX == other.ScaleX && ScaleY == other.ScaleY;
}

// The colours one tile's flat panels wear for a state.
internal readonly struct TileColors
{
    internal readonly int Rim;
    internal readonly int Lip;
    internal readonly int Plate;
    internal readonly float StickerAlpha;

    internal TileColors(int rim, int lip, int plate, float stickerAlpha)
    {
        Rim = rim;
        Lip = lip;
        Plate = plate;
        StickerAlpha = stickerAlpha;
    }

    /// <summary>
    /// Exact comparison of all four fields; a NaN sticker alpha never matches.
    /// </summary>
    internal bool Same(TileColors other) =>
        Rim == other.Rim && Lip == other.Lip && Plate == other.Plate && StickerAlpha == other.StickerAlpha;
}

// What the wheel's middle shows: a refusal, a countdown, the hovered name or the idle name.
internal readonly struct HubLook
{
    internal readonly HubShows Shows;
    internal readonly bool Greyed;
    /// <summary>
    /// Upper-cased by Hub; empty when the countdown shows.
    /// </summary>
    internal readonly string Text;
    internal readonly int TextRgb;
    internal readonly bool Sticker;

    internal HubLook(HubShows shows, bool greyed, string text, int textRgb, bool sticker)
    {
        Shows = shows;
        Greyed = greyed;
        Text = text;
        TextRgb = textRgb;
        Sticker = sticker;
    }
}

// Where the wheel's parts sit and what colours they wear, as functions of numbers. Each tile is
// a sector of the annulus between InnerRadius and OuterRadius with flat ends and cut corners;
// the panels under it are the same sector stepped in or out by a fixed inset.
internal static class ReactionWheelLayout
{
    // The ring.
    internal const float InnerRadius = 166f;
    /// <summary>
    /// Tiles span radii 166 to 340, 174 units deep; Gap is the width of the channel left between
    /// neighbouring tiles and Chamfer the corner cut at zero inset.
    /// </summary>
    internal const float OuterRadius = 340f;
    internal const float Gap = 12f;
    internal const float Chamfer = 12f;

    // Insets of each panel under a tile.
    internal const float KeylineOut = 8f;
    /// <summary>
    /// SectorChains treats a positive inset as moving inward, so TileLayers passes KeylineOut and
    /// RimOut negated to grow past the tile, while InkIn and PlateIn shrink inside it.
    /// </summary>
    internal const float RimOut = 5f;
    internal const float InkIn = 1f;
    internal const float PlateIn = 3f;
    internal const float LipDepth = 26f;
    internal const float LipLine = 3f;

    /// <summary>
    /// Local subtracts this from y, so tile shapes are centred on the point at this radius, and
    /// Pose puts that point back out at the same radius.
    /// </summary>
    internal const float RestRadius = 253f;

    // The glyph.
    internal const float IconRadius = 252f;
    internal const float IconSize = 92f;
    internal const float IconLocalY = -1f;

    // The hovered tile.
    internal const float HotOut = 14f;
    /// <summary>
    /// HotScale grows the hovered tile and its icon; HeldIcon multiplies HeldScale on top, giving
    /// 92 × 1.06 × 1.12 ≈ 109.2 at land zero.
    /// </summary>
    internal const float HotScale = 1.06f;
    internal const float HeldScale = 1.12f;

    // The hub.
    internal const float HubRadius = 128f;
    internal const float HubPreviewSize = 120f;
    internal const float HubPreviewY = 18f;
    internal const float PlateY = -70f;
    internal const float PlateWidth = 184f;
    internal const float PlateHeight = 36f;
    internal const float NameY = -71f;
    internal const float NameFontSize = 28f;
    internal const float NameWidth = 172f;

    internal const float CountdownY = 10f;
    internal const float CountdownFontSize = 84f;

    internal const float RefillWidth = 168f;
    internal const float RefillHeight = 16f;

    // The refusal.
    internal const float RefusalPlateTop = 44f;
    internal const float RefusalTextWidth = 172f;
    internal const float RefusalTextHeight = 120f;
    internal const float RefusalTextY = -22f;
    internal const float RefusalFontSize = 26f;
    internal const float RefusalFontSizeMin = 16f;

    // The soft shadow under the whole wheel.
    internal const float ShadowRadius = 322f;
    internal const float ShadowSoftness = 80f;
    internal const float ShadowAlpha = 0.5f;

    // The page strip under the wheel.
    internal const float MarkerY = -394f;
    internal const float CoinPitch = 64f;
    internal const float CoinRadius = 27f;
    internal const float CoinFontSize = 30f;
    internal const float CoinNumberDy = -2f;
    internal const float TitleDy = -44f;
    internal const float TitleFontSize = 26f;
    internal const float TitleWidth = 320f;
    internal const float ChevronGap = 52f;
    internal const float MouseGap = 40f;
    internal const float ChevronScale = 0.75f;
    internal const float MouseScale = 0.8f;

    // Timing.
    internal const float SpringAmount = 0.18f;
    internal const float SpringFrequency = 5f;
    internal const float SpringSeconds = 0.2f;
    internal const float ClickFlashSeconds = 0.2f;

    // Colours.
    internal const int LootRgb = 0xFCFF00;
    internal const int DangerRgb = 0xDB2C32;
    internal const int TeamRgb = 0x00CCA3;
    internal const int FeelingsRgb = 0xE633B2;
    internal const int RimRgb = 0xF0F0F0;
    internal const int HotRimRgb = 0xFF8E00;
    internal const int PlateRgb = 0x141519;
    internal const int InkRgb = 0x000000;
    internal const int GreyLipRgb = 0x484848;
    internal const int GreyRimRgb = 0x969696;
    internal const int GreyPlateRgb = 0x1E1E20;
    internal const int BeamRgb = 0xFF8E00;
    internal const int BeamCoreRgb = 0xFFC46A;
    internal const int ClickRgb = 0xFF8C00;
    internal const int GlyphRgb = 0x7F7F7F;
    internal const int GlyphBodyRgb = 0x202024;
    internal const int TitleRgb = 0xC9E9E6;
    internal const int NameRgb = 0xFFFFFF;
    internal const int IdleNameRgb = 0x7F7F7F;
    internal const int RefusalRgb = 0xFFFFFF;
    internal const int CoinOnFaceRgb = 0xFF8E00;
    internal const int CoinOnRingRgb = 0xC85A00;
    internal const int CoinOnRimRgb = 0xFFFFFF;
    internal const int CoinOffRimRgb = 0x969696;
    internal const int CoinOffRingRgb = 0x3C3C40;
    internal const int CoinOffFaceRgb = 0x5E5E5E;
    internal const int CoinGreyFaceRgb = 0xAAAAAE;
    internal const int CoinGreyRingRgb = 0x6E6E72;
    internal const int CoinOnNumberRgb = 0x000000;
    internal const int CoinOffNumberRgb = 0x1E1E20;

    // Dimmings.
    internal const float DimLip = 0.2f;
    internal const float DimSticker = 0.72f;
    internal const float GreySticker = 0.4f;

    internal const int RoleCount = 11;

    /// <summary>
    /// Multiplying degrees by this gives radians (π / 180).
    /// </summary>
    private const float Deg = 0.017453292f;
    /// <summary>
    /// Largest angle between arc points in SectorChains; BeamLayers also bends the beam's middle
    /// sideways by this many degrees.
    /// </summary>
    private const float ArcStepDegrees = 1.5f;
    /// <summary>
    /// Feather width passed to nearly every shape; only the shadow and the beam's glow use wider
    /// ones.
    /// </summary>
    private const float EdgeFeather = 0.85f;
    /// <summary>
    /// Chamfer shrinks by this much per unit of inset: inset 3 gives 12 − 1.76 ≈ 10.24, inset −8
    /// gives about 16.69, and any inset above roughly 20.5 gives no cut.
    /// </summary>
    private const float ChamferPerInset = 0.5857864f;

    /// <summary>
    /// Tile 0 sits at 0° and the rest follow at equal steps: with 8 tiles, index 3 gives 135°.
    /// </summary>
    internal static float CentreDegrees(int count, int index) => index * 360f / count;

    /// <summary>
    /// x comes from the sine and y from the cosine, so 0° lies on +y and angles turn toward +x:
    /// Polar(100, 90) is (100, about 0).
    /// </summary>
    internal static (float X, float Y) Polar(float radius, float degrees)
    {
        var angle = degrees * Deg;
        return (radius * MathF.Sin(angle), radius * MathF.Cos(angle));
    }

    // How much of a tile's width is kept as it turns: one at rest, zero a quarter turn in.
    internal static float Squeeze(float turn) => MathF.Cos(Clamp01(turn) * MathF.PI / 2f);

    /// <summary>
    /// Places a tile at its ring angle; a hot tile moves out by HotOut to radius 267 and grows by
    /// HotScale, and land adds a further fraction to both axes. Only the width is squeezed: turn
    /// 0.5 keeps cos(45°) ≈ 0.707 of it, so a hot tile at land 0 gets ScaleX ≈ 0.75 and ScaleY
    /// 1.06.
    /// </summary>
    internal static TilePose Pose(int count, int index, bool hot, float turn, float land)
    {
        var scale = (hot ? HotScale : 1f) * (1f + land);
        var degrees = CentreDegrees(count, index);
        var (sideways, down) = Polar(RestRadius + (hot ? HotOut : 0f), degrees);

        return new TilePose(sideways, down, degrees, Squeeze(turn) * scale, scale);
    }

    // Where a radius on the hovered tile ends up once the tile has moved out and grown.
    internal static float PoppedRadius(float localRadius, float land) =>
        RestRadius + HotOut + (localRadius - RestRadius) * HotScale * (1f + land);

    /// <summary>
    /// The icon's spot at rest, one unit inside the tile's rest radius, whether or not the tile is
    /// hovered.
    /// </summary>
    internal static (float X, float Y, float Size) RestIcon(int count, int index)
    {
        var (sideways, down) = Polar(IconRadius, CentreDegrees(count, index));
        return (sideways, down, IconSize);
    }

    internal static (float X, float Y, float Size) HeldIcon(int count, int index, float land)
    {
        // PoppedRadius maps local radii with the same move and scale as Pose: IconRadius 252 at
        // land 0 lands at 267 − 1.06 ≈ 265.94.
        var (sideways, down) = Polar(PoppedRadius(IconRadius, land), CentreDegrees(count, index));
        return (sideways, down, IconSize * HotScale * HeldScale * (1f + land));
    }

    // The hover click's pitch, higher for tiles nearer the top of the wheel.
    internal static float HoverPitch(int count, int index)
    {
        var (_, down) = Polar(IconRadius, CentreDegrees(count, index));
        // A y of −540 or less maps to pitch 0.5 and 540 or more to 2.0; tile 0 at y 252 gives 0.5
        // + 1.5 × 792 / 1080 = 1.6, and the opposite tile at −252 gives 0.9.
        return 0.5f + 1.5f * Clamp01((540f + down) / 1080f);
    }

    /// <summary>
    /// Zero or positive directions play at normal pitch, negative ones at 0.8.
    /// </summary>
    internal static float FlipPitch(int direction) => direction >= 0 ? 1f : 0.8f;

    /// <summary>
    /// Coins are centred on zero, 64 apart: with 3 pages coins 0, 1 and 2 sit at −64, 0 and 64, and
    /// with 2 pages at −32 and 32.
    /// </summary>
    internal static float CoinX(int coin, int pages) => (coin - (pages - 1) / 2f) * CoinPitch;
    /// <summary>
    /// Only the coin whose number equals the shown page is lit.
    /// </summary>
    internal static bool CoinLit(int coin, int shown) => coin == shown;

    /// <summary>
    /// Only the sign of side matters: with 2 pages the chevrons sit at ±(32 + 52) = ±84, and a side
    /// of zero puts one at 0.
    /// </summary>
    internal static float ChevronX(int side, int pages) =>
        Math.Sign(side) * ((pages - 1) / 2f * CoinPitch + ChevronGap);

    /// <summary>
    /// The mouse sits MouseGap beyond the chevron, at ±124 with 2 pages.
    /// </summary>
    internal static float MouseX(int side, int pages) =>
        Math.Sign(side) * ((pages - 1) / 2f * CoinPitch + ChevronGap + MouseGap);

    /// <summary>
    /// Pages outside the key list get an empty key instead of an exception.
    /// </summary>
    internal static string PageTitleKey(int page)
    {
        if (page < 0 || page >= PageTitleKeys.Count)
            return "";
        return PageTitleKeys[page];
    }

    /// <summary>
    /// Linear fade from 1 at the click to 0 at ClickFlashSeconds: 0.05 s after gives 0.75, and
    /// negative or later times give 0.
    /// </summary>
    internal static float ClickFlash(float since)
    {
        if (since < 0f || since >= ClickFlashSeconds)
            return 0f;
        return 1f - since / ClickFlashSeconds;
    }

    /// <summary>
    /// A damped wobble that is zero at both ends of the duration: the sine's argument rises and
    /// falls with progress × (1 − progress), and the trailing (1 − progress) shrinks it. With 0.18,
    /// 5 and 0.2 at t = 0.1, progress 0.5 gives sin(2.5π) = 1, so the offset is 0.18 × 0.5 = 0.09.
    /// </summary>
    internal static float SpringOffset(float t, float amount, float frequency, float duration)
    {
        if (t <= 0f || t >= duration)
            return 0f;
        var progress = t / duration;
        return amount * MathF.Sin(frequency * (1f - progress) * progress * MathF.PI * 2f) * (1f - progress);
    }

    /// <summary>
    /// Any group other than Loot, Danger and Team gets the feelings colour.
    /// </summary>
    internal static int GroupRgb(ReactionGroup group) => group switch
    {
        ReactionGroup.Loot => LootRgb,
        ReactionGroup.Danger => DangerRgb,
        ReactionGroup.Team => TeamRgb,
        _ => FeelingsRgb
    };

    /// <summary>
    /// Moves each channel of a toward b by t and rounds: Mix(LootRgb, PlateRgb, 0.2) gives red 252
    /// → 205.6 → 206, green 255 → 208.2 → 208 and blue 0 → 5, so 0xCED005.
    /// </summary>
    internal static int Mix(int a, int b, float t)
    {
        int Channel(int shift)
        {
            float from = (a >> shift) & 255;
            float to = (b >> shift) & 255;
            // The mask keeps each result in 8 bits, so channels cannot spill into each other when
            // t leaves 0 to 1.
            return (int)MathF.Round(from + (to - from) * t) & 255;
        }

        return Channel(16) << 16 | Channel(8) << 8 | Channel(0);
    }

    /// <summary>
    /// First match wins: a non-empty refusal, then spent, then a hovered name, then the idle name.
    /// A hovered name that is empty but not null still counts as a name, and idleName must not be
    /// null on the last branch or ToUpperInvariant throws. Greyed is set only for refusal and
    /// countdown, and the sticker shows only with a hovered name.
    /// </summary>
    internal static HubLook Hub(string refusal, bool spent, string hoveredName, string idleName)
    {
        if (!string.IsNullOrEmpty(refusal))
            return new HubLook(HubShows.Refusal, true, refusal.ToUpperInvariant(), RefusalRgb, false);
        if (spent)
            return new HubLook(HubShows.Countdown, true, "", NameRgb, false);
        if (hoveredName != null)
            return new HubLook(HubShows.Name, false, hoveredName.ToUpperInvariant(), NameRgb, true);
        return new HubLook(HubShows.Idle, false, idleName.ToUpperInvariant(), IdleNameRgb, false);
    }

    /// <summary>
    /// Greyed beats everything. The hot tile then gets HotRimRgb and its full group lip, and while
    /// some other tile is hovered the rest keep their rim but their lip fades 20% toward the plate
    /// and their stickers drop to 0.72 alpha.
    /// </summary>
    internal static TileColors TileStyle(ReactionGroup group, bool anyHovered, bool hot, bool greyed)
    {
        if (greyed)
            return new TileColors(GreyRimRgb, GreyLipRgb, GreyPlateRgb, GreySticker);

        var groupRgb = GroupRgb(group);
        if (hot)
            return new TileColors(HotRimRgb, groupRgb, PlateRgb, 1f);
        if (anyHovered)
            return new TileColors(RimRgb, Mix(groupRgb, PlateRgb, DimLip), PlateRgb, DimSticker);
        return new TileColors(RimRgb, groupRgb, PlateRgb, 1f);
    }

    internal static ShapeLayer[] TileLayers(int count)
    {
        var halfAngle = 180f / count;
        // The lip bands reuse the plate's outer chain, so their outer edge matches the plate
        // exactly, chamfer points included.
        var (plateOuter, _) = SectorChains(PlateIn, halfAngle);

        return new[]
        {
            Sector(-KeylineOut, halfAngle, ShapeRole.Ink),
            Sector(-RimOut, halfAngle, ShapeRole.Rim),
            Sector(InkIn, halfAngle, ShapeRole.Ink),
            Sector(PlateIn, halfAngle, ShapeRole.Plate),
            LipBand(plateOuter, 312.5f, halfAngle, ShapeRole.Ink),
            LipBand(plateOuter, 315.5f, halfAngle, ShapeRole.Lip)
        };
    }

    /// <summary>
    /// Three concentric octagons: keyline and rim 8 and 5 units outside an octagon whose corners
    /// lie on HubRadius, and the plate at HubPlateApothem, just inside it.
    /// </summary>
    internal static ShapeLayer[] HubLayers()
    {
        // Distance from the centre to a side for an octagon with corners at radius 128: 128 ×
        // cos(22.5°) ≈ 118.26.
        var apothem = HubRadius * MathF.Cos(MathF.PI / 8f);
        return new[]
        {
            Octagon(apothem + KeylineOut, ShapeRole.Ink),
            Octagon(apothem + RimOut, ShapeRole.Rim),
            Octagon(HubPlateApothem, ShapeRole.Plate)
        };
    }

    /// <summary>
    /// One 96-sided disc under the wheel, softened by an 80-unit feather and drawn at half alpha.
    /// </summary>
    internal static ShapeLayer[] ShadowLayers() =>
        new[] { new ShapeLayer(DiscPoints(0f, 0f, ShadowRadius, 96), 0, ShadowSoftness, ShapeRole.Ink, ShadowAlpha) };

    // The plate behind the countdown, with a refill bar across it when refill is not negative.
    internal static ShapeLayer[] PlateLayers(float refill)
    {
        // Spans x ±92 and y −88 to −52 around PlateY.
        var plate = Rect(-PlateWidth / 2f, PlateY - PlateHeight / 2f, PlateWidth / 2f, PlateY + PlateHeight / 2f, ShapeRole.Ink);
        // A negative refill means no bar at all.
        if (refill < 0f)
            return new[] { plate };

        // The bar grows rightward from x −84: refill 0.5 gives width 84, from −84 to 0, and values
        // above 1 are held at full width.
        var width = RefillWidth * Clamp01(refill);
        // Bars thinner than half a unit are dropped, so a refill below about 0.003 shows the bare
        // plate.
        if (width < 0.5f)
            return new[] { plate };

        var left = -RefillWidth / 2f;
        return new[]
        {
            plate,
            Rect(left, PlateY - RefillHeight / 2f, left + width, PlateY + RefillHeight / 2f, ShapeRole.Accent)
        };
    }

    /// <summary>
    /// Same width and bottom edge as the countdown plate, but reaching up to y 44 to fit the
    /// refusal text.
    /// </summary>
    internal static ShapeLayer[] RefusalPlateLayers() =>
        new[] { Rect(-PlateWidth / 2f, PlateY - PlateHeight / 2f, PlateWidth / 2f, RefusalPlateTop, ShapeRole.Ink) };

    // A tapered curved stroke from the hub's edge out to the held tile's glyph.
    internal static ShapeLayer[] BeamLayers(int count, int index, float land)
    {
        var degrees = CentreDegrees(count, index);
        var popped = PoppedRadius(IconRadius, land);
        // The beam starts 2 units outside the hub's corner radius and stops short of the popped
        // icon's centre by 18% of the icon size: 265.94 − 16.56 ≈ 249.38 at land 0.
        var start = Polar(HubRadius + 2f, degrees);
        var end = Polar(popped - IconSize * 0.18f, degrees);
        // The middle point is nudged ArcStepDegrees sideways, which is what makes the path curve.
        var middle = Polar((HubRadius + popped) / 2f, degrees + ArcStepDegrees);
        // Setting the control point to 2 × middle − (start + end) / 2 makes the quadratic curve
        // pass through middle at t = 0.5.
        var control = (X: 2f * middle.X - (start.X + end.X) / 2f, Y: 2f * middle.Y - (start.Y + end.Y) / 2f);

        // The path is sampled 25 times along the quadratic Bézier.
        const int Samples = 24;
        var xs = new float[Samples + 1];
        var ys = new float[Samples + 1];
        var widths = new float[Samples + 1];
        for (var i = 0; i <= Samples; i++)
        {
            var t = i / (float)Samples;
            var rest = 1f - t;
            xs[i] = rest * rest * start.X + 2f * rest * t * control.X + t * t * end.X;
            ys[i] = rest * rest * start.Y + 2f * rest * t * control.Y + t * t * end.Y;
            // Width starts at 2.5, swells along a quarter sine to 9 at t = 0.67, then drops
            // linearly to about 7 at the end.
            widths[i] = 2.5f + 6.5f * MathF.Sin(MathF.Min(1f, t / 0.67f) * MathF.PI / 2f)
                - 2f * MathF.Max(0f, (t - 0.67f) / 0.33f);
        }

        var layers = new List<ShapeLayer>();
        // Drawn bottom to top: a wide soft glow at 1.6 × width, a dark outline 5 units wider, the
        // beam, and a core about a third as wide; the two discs then mark where the beam leaves
        // the hub.
        AddStroke(layers, xs, ys, widths, 1.6f, 0f, 8f, ShapeRole.Glow, 0.45f);
        AddStroke(layers, xs, ys, widths, 1f, 5f, EdgeFeather, ShapeRole.Ink, 1f);
        AddStroke(layers, xs, ys, widths, 1f, 0f, EdgeFeather, ShapeRole.Beam, 1f);
        AddStroke(layers, xs, ys, widths, 0.35f, 0f, EdgeFeather, ShapeRole.BeamCore, 1f);
        layers.Add(new ShapeLayer(DiscPoints(start.X, start.Y, 9f, 24), 0, EdgeFeather, ShapeRole.Ink));
        layers.Add(new ShapeLayer(DiscPoints(start.X, start.Y, 6f, 24), 0, EdgeFeather, ShapeRole.Beam));
        return layers.ToArray();
    }

    /// <summary>
    /// Four concentric 48-sided discs from radius 27 down to 15, all centred on the origin.
    /// </summary>
    internal static ShapeLayer[] CoinLayers() =>
        new[]
        {
            new ShapeLayer(DiscPoints(0f, 0f, CoinRadius, 48), 0, EdgeFeather, ShapeRole.Ink),
            new ShapeLayer(DiscPoints(0f, 0f, 24f, 48), 0, EdgeFeather, ShapeRole.Rim),
            new ShapeLayer(DiscPoints(0f, 0f, 19f, 48), 0, EdgeFeather, ShapeRole.Ring),
            new ShapeLayer(DiscPoints(0f, 0f, 15f, 48), 0, EdgeFeather, ShapeRole.Face)
        };

    // The arrow and mouse glyph to one side of the page dots.
    internal static ShapeLayer[] GlyphLayers(int side, int pages)
    {
        var layers = new List<ShapeLayer>();
        // The sign of side sets the chevron's pointing direction, and a negative side lights the
        // left mouse button.
        AddChevron(layers, ChevronX(side, pages), 0f, Math.Sign(side), ChevronScale);
        AddMouse(layers, MouseX(side, pages), 0f, side < 0, MouseScale);
        return layers.ToArray();
    }

    // The closed outline pushed outward by width along its corner bisectors.
    internal static float[] FeatherLoop(float[] points, float width)
    {
        // Fewer than three points cannot enclose an area, so they are copied unchanged.
        var count = points.Length / 2;
        var result = new float[points.Length];
        if (count < 3)
        {
            Array.Copy(points, result, points.Length);
            return result;
        }

        // The shoelace sum of the signed area, kept in doubles; its sign tells the winding, and a
        // zero area is treated as positive.
        var area = 0d;
        for (var i = 0; i < count; i++)
        {
            var next = (i + 1) % count;
            area += (double)points[2 * i] * points[2 * next + 1] - (double)points[2 * next] * points[2 * i + 1];
        }
        var winding = area >= 0d ? 1f : -1f;

        var normalX = new float[count];
        var normalY = new float[count];
        var hasNormal = new bool[count];
        for (var i = 0; i < count; i++)
        {
            var next = (i + 1) % count;
            var dx = points[2 * next] - points[2 * i];
            var dy = points[2 * next + 1] - points[2 * i + 1];
            var length = MathF.Sqrt(dx * dx + dy * dy);
            // Edges shorter than 1e-5 get no normal, so repeated points, such as the corners of a
            // zero-radius RoundedRect, add no zero-length normals.
            if (!(length < 1e-5f))
            {
                // Turning the edge direction a quarter turn against the winding gives the outward
                // normal: the rightward bottom edge of a counter-clockwise polygon gets (0, −1).
                normalX[i] = winding * dy / length;
                normalY[i] = -winding * dx / length;
                hasNormal[i] = true;
            }
        }

        for (var i = 0; i < count; i++)
        {
            var before = (i - 1 + count) % count;
            var after = i;
            // Each corner uses the nearest edges with a normal on each side, wrapping round the
            // loop; if no edge has one, both normals stay zero and the point does not move.
            for (var step = 0; step < count && !hasNormal[before]; step++)
                before = (before - 1 + count) % count;
            for (var step = 0; step < count && !hasNormal[after]; step++)
                after = (after + 1) % count;

            var sumX = normalX[before] + normalX[after];
            var sumY = normalY[before] + normalY[after];
            var sumLength = MathF.Sqrt(sumX * sumX + sumY * sumY);
            float offsetX, offsetY;
            // Opposite normals, as at a hairpin, leave no bisector, so the point moves straight
            // out along the next edge's normal.
            if (sumLength < 1e-5f)
            {
                offsetX = normalX[after] * width;
                offsetY = normalY[after] * width;
            }
            else
            {
                sumX /= sumLength;
                sumY /= sumLength;
                var cosine = sumX * normalX[after] + sumY * normalY[after];
                // Moving along the bisector by width / cos keeps both edges exactly width away; a
                // square corner moves 1.414 × width, and the 0.5 floor limits sharp corners to
                // twice width.
                var reach = width / MathF.Max(0.5f, cosine);
                offsetX = sumX * reach;
                offsetY = sumY * reach;
            }

            result[2 * i] = points[2 * i] + offsetX;
            result[2 * i + 1] = points[2 * i + 1] + offsetY;
        }

        return result;
    }

    /// <summary>
    /// One ring sector at the given inset, closed from its outer arc forward and its inner arc
    /// backward.
    /// </summary>
    private static ShapeLayer Sector(float inset, float half, ShapeRole role)
    {
        var (outer, inner) = SectorChains(inset, half);
        return new ShapeLayer(Loop(outer, inner), outer.Count, EdgeFeather, role);
    }

    // The outer and inner arcs of one tile's sector, in the tile's own space, with flat ends
    // parallel to the bisector and cut corners.
    private static (List<(float X, float Y)> outer, List<(float X, float Y)> inner) SectorChains(float inset, float half)
    {
        // A positive inset pulls both arcs in and widens the gap by twice the inset, so each panel
        // keeps a fixed distance from the tile's edges.
        var innerRadius = InnerRadius + inset;
        var outerRadius = OuterRadius - inset;
        var gap = Gap + 2f * inset;

        // Angle at which the tile's end meets a given radius: the end lies gap / 2 from the ray at
        // ±half, so neighbouring tiles leave a channel exactly gap wide. The clamp stops a gap
        // wider than the radius from producing NaN.
        float Side(float radius, int sign) =>
            sign * (half - MathF.Asin(MathF.Max(-1f, MathF.Min(1f, gap / 2f / radius))) / Deg);

        var chamfer = MathF.Max(0f, Chamfer - ChamferPerInset * inset);
        // The chamfer is an arc length, turned into degrees separately at each radius so the cut
        // is the same size on both arcs.
        var outerChamferDegrees = chamfer / outerRadius / Deg;
        var innerChamferDegrees = chamfer / innerRadius / Deg;
        var outerFrom = Side(outerRadius, -1) + outerChamferDegrees;
        var outerTo = Side(outerRadius, 1) - outerChamferDegrees;
        var innerFrom = Side(innerRadius, -1) + innerChamferDegrees;
        var innerTo = Side(innerRadius, 1) - innerChamferDegrees;
        // Both chains share one step count, taken from the outer arc, so they always have equal
        // length; 8 tiles at inset 0 span about ±19.47°, giving 26 steps, 27 arc points and 29
        // points per chain with the two corners.
        var steps = Math.Max(2, (int)MathF.Ceiling((outerTo - outerFrom) / ArcStepDegrees));

        var outer = new List<(float X, float Y)>();
        var inner = new List<(float X, float Y)>();
        // Corner points on the flat end, chamfer units in from each arc, come before and after the
        // arc, so each corner is cut by a straight line; with no chamfer they are left out.
        var cut = chamfer > 0.01f;
        if (cut)
        {
            outer.Add(Local(outerRadius - chamfer, Side(outerRadius - chamfer, -1)));
            inner.Add(Local(innerRadius + chamfer, Side(innerRadius + chamfer, -1)));
        }
        for (var i = 0; i <= steps; i++)
        {
            var t = (float)i / steps;
            outer.Add(Local(outerRadius, outerFrom + (outerTo - outerFrom) * t));
            inner.Add(Local(innerRadius, innerFrom + (innerTo - innerFrom) * t));
        }
        if (cut)
        {
            outer.Add(Local(outerRadius - chamfer, Side(outerRadius - chamfer, 1)));
            inner.Add(Local(innerRadius + chamfer, Side(innerRadius + chamfer, 1)));
        }

        return (outer, inner);
    }

    /// <summary>
    /// A band between the plate's outer chain and an arc at radius from. The arc has one point per
    /// plate point, spread evenly between the ends where the plate's gap line meets that radius, so
    /// Loop pairs them and Chain stays count.
    /// </summary>
    private static ShapeLayer LipBand(List<(float X, float Y)> plateOuter, float from, float half, ShapeRole role)
    {
        var gap = Gap + 2f * PlateIn;
        var end = half - MathF.Asin(gap / 2f / from) / Deg;
        var arc = new List<(float X, float Y)>();
        var count = plateOuter.Count;
        for (var i = 0; i < count; i++)
            arc.Add(Local(from, -end + 2f * end * i / (count - 1)));
        return new ShapeLayer(Loop(plateOuter, arc), count, EdgeFeather, role);
    }

    /// <summary>
    /// Tile-local coordinates: the point at this angle and radius, shifted so the rest point of a
    /// tile at 0° is the origin.
    /// </summary>
    private static (float X, float Y) Local(float radius, float degrees)
    {
        var (sideways, down) = Polar(radius, degrees);
        return (sideways, down - RestRadius);
    }

    /// <summary>
    /// Writes first in order and second in reverse, so two chains that run the same way join into
    /// one ring-shaped loop without crossing.
    /// </summary>
    private static float[] Loop(List<(float X, float Y)> first, List<(float X, float Y)> second)
    {
        var points = new float[2 * (first.Count + second.Count)];
        var at = 0;
        foreach (var point in first)
        {
            points[at++] = point.X;
            points[at++] = point.Y;
        }
        for (var i = second.Count - 1; i >= 0; i--)
        {
            points[at++] = second[i].X;
            points[at++] = second[i].Y;
        }
        return points;
    }

    /// <summary>
    /// Turns the side distance into a corner radius; corners at 22.5° plus 45° steps leave flat
    /// sides facing 0°, 90°, 180° and 270°.
    /// </summary>
    private static ShapeLayer Octagon(float apothem, ShapeRole role)
    {
        var radius = apothem / MathF.Cos(MathF.PI / 8f);
        var points = new float[16];
        for (var i = 0; i < 8; i++)
        {
            var (x, y) = Polar(radius, 22.5f + 45f * i);
            points[2 * i] = x;
            points[2 * i + 1] = y;
        }
        return new ShapeLayer(points, 0, EdgeFeather, role);
    }

    /// <summary>
    /// The four corners in the order (x0, y0), (x1, y0), (x1, y1), (x0, y1).
    /// </summary>
    private static ShapeLayer Rect(float x0, float y0, float x1, float y1, ShapeRole role) =>
        new ShapeLayer(new[] { x0, y0, x1, y0, x1, y1, x0, y1 }, 0, EdgeFeather, role);

    /// <summary>
    /// A regular polygon with segments corners starting at +x; unlike Polar, it takes x from the
    /// cosine.
    /// </summary>
    private static float[] DiscPoints(float cx, float cy, float r, int segments)
    {
        var points = new float[2 * segments];
        for (var i = 0; i < segments; i++)
        {
            var angle = MathF.PI * 2f * i / segments;
            points[2 * i] = cx + r * MathF.Cos(angle);
            points[2 * i + 1] = cy + r * MathF.Sin(angle);
        }
        return points;
    }

    // A stroke along the sampled path, widths scaled by k plus extra, with round caps.
    private static void AddStroke(List<ShapeLayer> layers, float[] xs, float[] ys, float[] widths, float k, float extra,
        float feather, ShapeRole role, float alpha)
    {
        // The direction at each sample comes from its neighbours, one-sided at the two ends, and
        // the half-width is never below 0.25, so thin strokes keep some area.
        var count = xs.Length;
        var left = new List<(float X, float Y)>();
        var right = new List<(float X, float Y)>();
        for (var i = 0; i < count; i++)
        {
            var previous = Math.Max(0, i - 1);
            var next = Math.Min(count - 1, i + 1);
            var dx = xs[next] - xs[previous];
            var dy = ys[next] - ys[previous];
            var length = MathF.Max(1e-5f, MathF.Sqrt(dx * dx + dy * dy));
            var halfWidth = MathF.Max(0.25f, (k * widths[i] + extra) / 2f);
            // Turning the direction a quarter turn gives the side offset: left gets +offset and
            // right −offset.
            var offsetX = -dy / length * halfWidth;
            var offsetY = dx / length * halfWidth;
            left.Add((xs[i] + offsetX, ys[i] + offsetY));
            right.Add((xs[i] - offsetX, ys[i] - offsetY));
        }

        // Loop joins left forward and right backward into a ribbon; Chain is the sample count, 25
        // for the beam.
        layers.Add(new ShapeLayer(Loop(left, right), count, feather, role, alpha));
        // Round caps are 16-sided discs at the first and last samples, each with that sample's
        // half-width.
        foreach (var end in new[] { 0, count - 1 })
        {
            var capRadius = MathF.Max(0.25f, (k * widths[end] + extra) / 2f);
            layers.Add(new ShapeLayer(DiscPoints(xs[end], ys[end], capRadius, 16), 0, feather, role, alpha));
        }
    }

    /// <summary>
    /// A V from the back x to the tip and back, pointing the way direction's sign says; with s 0.75
    /// its centre line spans 13.5 across and 19.5 tall. A dark 13s stroke goes first and a 7s
    /// accent stroke on top, each with a disc rounding the tip.
    /// </summary>
    private static void AddChevron(List<ShapeLayer> layers, float x, float y, int direction, float s)
    {
        var backX = x - 9f * s * direction;
        var tipX = x + 9f * s * direction;
        var upper = (X: backX, Y: y + 13f * s);
        var tip = (X: tipX, Y: y);
        var lower = (X: backX, Y: y - 13f * s);

        foreach (var (width, role) in new[] { (13f * s, ShapeRole.Ink), (7f * s, ShapeRole.Accent) })
        {
            layers.Add(Segment(upper, tip, width, role));
            layers.Add(Segment(tip, lower, width, role));
            layers.Add(new ShapeLayer(DiscPoints(tip.X, tip.Y, width / 2f, 16), 0, EdgeFeather, role));
        }
    }

    /// <summary>
    /// A rectangle of the given width around the segment from a to b, with square ends.
    /// </summary>
    private static ShapeLayer Segment((float X, float Y) a, (float X, float Y) b, float width, ShapeRole role)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        var length = MathF.Max(1e-5f, MathF.Sqrt(dx * dx + dy * dy));
        var offsetX = -dy / length * width / 2f;
        var offsetY = dx / length * width / 2f;
        return new ShapeLayer(new[]
        {
            a.X + offsetX, a.Y + offsetY,
            b.X + offsetX, b.Y + offsetY,
            b.X - offsetX, b.Y - offsetY,
            a.X - offsetX, a.Y - offsetY
        }, 0, EdgeFeather, role);
    }

    // A mouse with the left or right button lit.
    private static void AddMouse(List<ShapeLayer> layers, float x, float y, bool leftButton, float s)
    {
        // At MouseScale 0.8 the body is 24 by 35.2 with corner radius 10.4, outlined by a 2.4
        // border.
        var width = 30f * s;
        var height = 44f * s;
        var corner = 13f * s;
        var border = 3f * s;
        var left = x - width / 2f;
        var right = x + width / 2f;
        var bottom = y - height / 2f;
        var top = y + height / 2f;
        var split = y + 3f * s;

        // A dark outline, the accent shell and the body are stacked, each border units inside the
        // last.
        layers.Add(new ShapeLayer(RoundedRect(left - border, bottom - border, right + border, top + border, corner + border),
            0, EdgeFeather, ShapeRole.Ink));
        var shell = RoundedRect(left, bottom, right, top, corner);
        layers.Add(new ShapeLayer(shell, 0, EdgeFeather, ShapeRole.Accent));
        layers.Add(new ShapeLayer(RoundedRect(left + border, bottom + border, right - border, top - border, corner - border),
            0, EdgeFeather, ShapeRole.Body));

        // The button is the shell clipped to y ≥ split, then to the left or right of the centre
        // line; a result with fewer than three points is skipped.
        var button = ClipConvex(shell, 0f, 1f, -split);
        button = leftButton ? ClipConvex(button, -1f, 0f, x) : ClipConvex(button, 1f, 0f, -x);
        if (button.Length >= 6)
            layers.Add(new ShapeLayer(button, 0, EdgeFeather, ShapeRole.Accent));

        // A vertical line from the top to split and a horizontal one across at split mark the two
        // buttons.
        var line = 2.5f * s;
        layers.Add(Segment((x, top), (x, split), line, ShapeRole.Ink));
        layers.Add(Segment((left, split), (right, split), line, ShapeRole.Ink));
    }

    /// <summary>
    /// The radius is clamped to half the shorter side. Each corner gets 7 points over 90°, starting
    /// at the (x1, y1) corner and going counter-clockwise, for 28 points; a zero radius repeats
    /// each corner point.
    /// </summary>
    private static float[] RoundedRect(float x0, float y0, float x1, float y1, float radius)
    {
        var r = MathF.Max(0f, MathF.Min(radius, MathF.Min(x1 - x0, y1 - y0) / 2f));
        var points = new float[56];
        var centreX = new[] { x1 - r, x0 + r, x0 + r, x1 - r };
        var centreY = new[] { y1 - r, y1 - r, y0 + r, y0 + r };
        var startDegrees = new[] { 0f, 90f, 180f, 270f };
        var at = 0;
        for (var c = 0; c < 4; c++)
        {
            for (var i = 0; i <= 6; i++)
            {
                var angle = (startDegrees[c] + 90f * i / 6f) * Deg;
                points[at++] = centreX[c] + r * MathF.Cos(angle);
                points[at++] = centreY[c] + r * MathF.Sin(angle);
            }
        }
        return points;
    }

    // Keeps the part of a convex polygon where a*x + b*y + c >= 0.
    private static float[] ClipConvex(float[] points, float a, float b, float c)
    {
        // Walks each edge: a point on the kept side is kept, and where an edge crosses the line
        // the crossing is added, so the result stays convex; a polygon wholly outside gives an
        // empty array.
        var count = points.Length / 2;
        var kept = new List<float>();
        for (var i = 0; i < count; i++)
        {
            var next = (i + 1) % count;
            var x0 = points[2 * i];
            var y0 = points[2 * i + 1];
            var x1 = points[2 * next];
            var y1 = points[2 * next + 1];
            var side0 = a * x0 + b * y0 + c;
            var side1 = a * x1 + b * y1 + c;
            if (side0 >= 0f)
            {
                kept.Add(x0);
                kept.Add(y0);
            }
            if (side0 >= 0f != side1 >= 0f)
            {
                // The fraction of the way along the edge where a × x + b × y + c reaches zero.
                var t = side0 / (side0 - side1);
                kept.Add(x0 + (x1 - x0) * t);
                kept.Add(y0 + (y1 - y0) * t);
            }
        }
        return kept.ToArray();
    }

    /// <summary>
    /// NaN fails both comparisons and comes back unchanged.
    /// </summary>
    private static float Clamp01(float v)
    {
        if (v < 0f)
            return 0f;
        if (v > 1f)
            return 1f;
        return v;
    }

    /// <summary>
    /// The plate's side distance, one unit inside HubRadius: 127 × cos(22.5°) ≈ 117.33.
    /// </summary>
    internal static readonly float HubPlateApothem = (HubRadius - 1f) * MathF.Cos(MathF.PI / 8f);

    /// <summary>
    /// Only pages 0 and 1 have keys; PageTitleKey guards other indexes.
    /// </summary>
    internal static readonly IReadOnlyList<string> PageTitleKeys = new[] { "Classics", "Memes" };
}
