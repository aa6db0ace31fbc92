/*
 * Stacks cards down the given rectangle: Draw works out one card's height and stride, DrawCard
 * paints its frame and row dividers, and DrawRow paints the bones. Each draw recomputes everything
 * from dirtyRect alone.
 */
using Microsoft.Maui.Graphics;

namespace Streamline.Presentation.UI.Controls;

/// <summary>
/// Paints a column of card-shaped placeholders, each containing four labeled bone rows,
/// repeated until the surface is filled. No shimmer gradient, no per-frame layout work: the
/// parent view's opacity pulse is the only motion.
/// </summary>
internal sealed class SkeletonDrawable : IDrawable
{
    private const float CardMargin = 8;
    private const float CardGap = 8;
    private const float CardCorner = 8;

    private const float RowHeight = 54;
    private const float RowVPad = 12;
    private const float DividerHeight = 1;
    private const float Pad = 16;
    private const float BoneCorner = 4;
    private const int RowsPerCard = 4;

    private static readonly Color CardColor = Color.FromArgb("#FFFFFF");
    private static readonly Color BoneColor = Color.FromArgb("#E0E0E0");
    private static readonly Color CardStroke = Color.FromArgb("#E2E8F0");

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // 4 × (54 + 1) − 1 = 219: a divider sits only between rows, so the last row has none.
        float cardHeight = (RowsPerCard * (RowHeight + DividerHeight)) - DividerHeight;

        float width = dirtyRect.Width;
        // Stride 219 + 8 = 227, so cards start at 8, 235, 462…; any card starting above the bottom
        // is drawn, so the last may be cut off.
        float step = cardHeight + CardGap;

        for (float top = CardMargin; top < dirtyRect.Height; top += step)
            DrawCard(canvas, top, width, cardHeight);
    }

    private static void DrawCard(ICanvas canvas, float top, float width, float cardHeight)
    {
        // The card starts at CardMargin 8, so subtracting Pad 16 leaves the same 8 gap on the
        // right.
        float cardWidth = width - Pad;

        canvas.FillColor = CardColor;
        canvas.FillRoundedRectangle(CardMargin, top, cardWidth, cardHeight, CardCorner);
        canvas.StrokeColor = CardStroke;
        canvas.StrokeSize = 1;
        canvas.DrawRoundedRectangle(CardMargin, top, cardWidth, cardHeight, CardCorner);

        float rowTop = top;

        for (int i = 0; i < RowsPerCard; i++)
        {
            DrawRow(canvas, rowTop, width);

            // Skips the divider after the last row, matching the subtraction in cardHeight.
            if (i < RowsPerCard - 1)
            {
                canvas.FillColor = BoneColor;
                canvas.FillRectangle(Pad, rowTop + RowHeight, width - 2 * Pad, DividerHeight);
            }

            rowTop += RowHeight + DividerHeight;
        }
    }

    private static void DrawRow(ICanvas canvas, float top, float width)
    {
        canvas.FillColor = BoneColor;

        // Label bones sit 12 below the row top and value bones 18 lower; right-hand bones are
        // placed from width − Pad, so they stay 16 from the right edge.
        canvas.FillRoundedRectangle(Pad, top + RowVPad, 80, 14, BoneCorner);
        canvas.FillRoundedRectangle(width - Pad - 14, top + RowVPad, 14, 14, BoneCorner);

        canvas.FillRoundedRectangle(Pad, top + RowVPad + 18, 200, RowVPad, BoneCorner);
        canvas.FillRoundedRectangle(width - Pad - 100, top + RowVPad + 18, 100, RowVPad, BoneCorner);
    }
}
