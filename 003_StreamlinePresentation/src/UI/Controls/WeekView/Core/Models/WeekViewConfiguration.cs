/*
 * Stores sizing, margin and culture settings for the week view; every value has a default and only
 * the column height is derived.
 */
using System.Globalization;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.Models;

public class WeekViewConfiguration
{
    private const double DefaultGridThickness = 0.5;
    private const double DefaultTimeLabelsWidth = 42;
    private const double DefaultHourHeight = 50;
    private const double DefaultDateHeadersHeight = 44;
    private const double TotalDayColumnHours = 24.5;
    
    public double GridThickness { get; set; } = DefaultGridThickness;
    public double TimeLabelsWidth { get; set; } = DefaultTimeLabelsWidth;
    public double HourHeight { get; set; } = DefaultHourHeight;
    /// <summary>
    /// Derived on each read, so changing HourHeight resizes it; with the default 50 it is 50 × 24.5
    /// = 1225.
    /// </summary>
    public double DayColumnHeight => HourHeight * TotalDayColumnHours;
    public double DateHeadersHeight { get; set; } = DefaultDateHeadersHeight;
    
    public Microsoft.Maui.Thickness ContentsMargin { get; set; } = new(0, 10, 0, 10);
    public Microsoft.Maui.Thickness ItemMargin { get; set; } = new(1);
    public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
}
