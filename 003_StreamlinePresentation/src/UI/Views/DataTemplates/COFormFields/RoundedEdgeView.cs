/*
 * Draws a filled rectangle with an outline whose top pair and bottom pair of corners can each be
 * rounded or square. Each public property is a bindable property that registers
 * OnDrawablePropertyChanged, so any change calls Invalidate and the view is redrawn. The nested
 * drawable keeps a reference to its owning view and reads the current values on every Draw call.
 * Each Draw fills the background first and then strokes the outline line by line and arc by arc,
 * so the stroke sits on top of the fill.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using static Microsoft.Maui.Graphics.CanvasExtensions;

namespace Streamline.Presentation.UI.Views.DataTemplates.COFormFields;

public class RoundedEdgeView : GraphicsView
{
    /// <summary>
    /// Requested corner radius, default 8. Draw reduces it to at most half the smaller side of the
    /// drawing area.
    /// </summary>
    public static readonly BindableProperty RadiusProperty =
    BindableProperty.Create(
        nameof(Radius),
        typeof(float),
        typeof(RoundedEdgeView),
        defaultValue: 8f,
        propertyChanged: OnDrawablePropertyChanged);

    public static readonly BindableProperty StrokeColorProperty =
        BindableProperty.Create(
            nameof(StrokeColor),
            typeof(Color),
            typeof(RoundedEdgeView),
            defaultValue: Color.FromArgb("#3A3A3A"),
            propertyChanged: OnDrawablePropertyChanged);

    public static readonly BindableProperty FillColorProperty =
        BindableProperty.Create(
            nameof(FillColor),
            typeof(Color),
            typeof(RoundedEdgeView),
            defaultValue: Colors.White,
            propertyChanged: OnDrawablePropertyChanged);

    public static readonly BindableProperty StrokeThicknessProperty =
        BindableProperty.Create(
            nameof(StrokeThickness),
            typeof(float),
            typeof(RoundedEdgeView),
            defaultValue: 1f,
            propertyChanged: OnDrawablePropertyChanged);

    /// <summary>
    /// With these defaults the top corners are square and the bottom corners are rounded, so an
    /// instance left at its defaults is rounded only along the bottom.
    /// </summary>
    public static readonly BindableProperty RoundTopCornersProperty =
        BindableProperty.Create(
            nameof(RoundTopCorners),
            typeof(bool),
            typeof(RoundedEdgeView),
            defaultValue: false,
            propertyChanged: OnDrawablePropertyChanged);

    public static readonly BindableProperty RoundBottomCornersProperty =
        BindableProperty.Create(
            nameof(RoundBottomCorners),
            typeof(bool),
            typeof(RoundedEdgeView),
            defaultValue: true,
            propertyChanged: OnDrawablePropertyChanged);

    public float Radius
    {
        get => (float)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public Color StrokeColor
    {
        get => (Color)GetValue(StrokeColorProperty);
        set => SetValue(StrokeColorProperty, value);
    }

    public Color FillColor
    {
        get => (Color)GetValue(FillColorProperty);
        set => SetValue(FillColorProperty, value);
    }

    public float StrokeThickness
    {
        get => (float)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public bool RoundTopCorners
    {
        get => (bool)GetValue(RoundTopCornersProperty);
        set => SetValue(RoundTopCornersProperty, value);
    }

    public bool RoundBottomCorners
    {
        get => (bool)GetValue(RoundBottomCornersProperty);
        set => SetValue(RoundBottomCornersProperty, value);
    }

    class RoundedEdgeDrawable : IDrawable
    {
        private readonly RoundedEdgeView _view;

        public RoundedEdgeDrawable(RoundedEdgeView view)
        {
            _view = view;
        }

        public void Draw(ICanvas canvas, RectF rect)
        {
            // The clamp keeps opposite corners from overlapping. For example, with Radius 8 in a
            // 100 by 10 area, half the smaller side is 5, so radius becomes 5 and each bottom
            // corner square is 10 by 10, exactly the full height.
            float radius = Math.Min(_view.Radius, Math.Min(rect.Width, rect.Height) / 2f);
            bool roundTop = _view.RoundTopCorners;
            bool roundBottom = _view.RoundBottomCorners;

            // 1) Fill background.
            canvas.FillColor = _view.FillColor;
            // Both top corners get the radius only when roundTop is set, and both bottom corners
            // only when roundBottom is set. A flag that is off passes 0, which gives a square
            // corner.
            canvas.FillRoundedRectangle(0, 0, rect.Width, rect.Height,
                roundTop ? radius : 0, roundTop ? radius : 0,
                roundBottom ? radius : 0, roundBottom ? radius : 0);

            // 2) Draw the outline path manually.
            canvas.StrokeColor = _view.StrokeColor;
            canvas.StrokeSize = _view.StrokeThickness;

            // Start at top-left (after top-left corner if rounded).
            if (roundTop)
            {
                // Top edge → top right corner
                canvas.DrawLine(radius, 0, rect.Width - radius, 0);
                // With rounded top corners, the top edge is shortened by radius at both ends. Each
                // corner arc is drawn in a square of side 2 * radius placed flush against its
                // corner.
                canvas.DrawArc(
                    rect.Width - 2 * radius, 0, 2 * radius, 2 * radius,
                    90, 0, true, false);
                canvas.DrawArc(0, 0, 2 * radius, 2 * radius, 90, 180, false, false);
            }
            else
            {
                canvas.DrawLine(0, 0, rect.Width, 0);
            }

            // Right edge down to bottom-right corner
            canvas.DrawLine(
                   rect.Width,
                   roundTop
                       ? radius
                       : 0,
                   rect.Width,
                   roundBottom
                       ? rect.Height - radius
                       : rect.Height);

            // Bottom edge → bottom left corner
            if (roundBottom)
            {
                // Mirrors the top case: the bottom edge stops radius short of each side, and the
                // corner arcs use squares of side 2 * radius placed against the bottom corners.
                canvas.DrawLine(radius, rect.Height, rect.Width - radius, rect.Height);
                canvas.DrawArc(
                    rect.Width - 2 * radius, rect.Height - 2 * radius,
                    2 * radius, 2 * radius,
                    0, 270, true, false);
                canvas.DrawArc(
                    0, rect.Height - 2 * radius,
                    2 * radius, 2 * radius,
                    180, 270, false, false);
            }
            else
            {
                canvas.DrawLine(0, rect.Height, rect.Width, rect.Height);
            }

            // Left edge, drawn from bottom to top. Like the right edge, it stops radius inside the
            // rectangle at each end whose corners are rounded, leaving room for the arcs.
            canvas.DrawLine(
                0,
                roundBottom
                    ? rect.Height - radius
                    : rect.Height,
                  0,
                roundTop
                    ? radius
                    : 0);
        }
    }

    /// <summary>
    /// Shared change callback for every bindable property of this view. The type check limits it to
    /// RoundedEdgeView instances before asking for a redraw.
    /// </summary>
    private static void OnDrawablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is RoundedEdgeView roundedEdgeView)
        {
            roundedEdgeView.Invalidate();
        }
    }

    /// <summary>
    /// The drawable is created here so that it holds this instance, and Draw depends on that
    /// reference for every value it paints.
    /// </summary>
    public RoundedEdgeView()
    {
        Drawable = new RoundedEdgeDrawable(this);
    }
}
