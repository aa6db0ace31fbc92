/*
 * Builds a fixed vertical column of 25 labels, 00:00 through 24:00, once in the constructor from
 * the configuration's HourHeight. Each label is one hour tall and centers its text, so label h is
 * centered at (h + 0.5) * HourHeight, the same offset DayView uses for its grid lines. Later
 * configuration changes do not rebuild the labels.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics;

using View = Android.Views.View;
using Color = Android.Graphics.Color;
using ViewGroup = Android.Views.ViewGroup;
using GravityFlags = Android.Views.GravityFlags;
using LinearLayout = Android.Widget.LinearLayout;

using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

/// <summary>
/// Представляет левую панель с временными метками
/// </summary>
public class TimeLabelsView : LinearLayout
{
    /// <summary>
    /// Read only while the labels are built in the constructor.
    /// </summary>
    private readonly WeekViewConfiguration _config;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="TimeLabelsView"/>
    /// </summary>
    public TimeLabelsView(Context context, WeekViewConfiguration config) : base(context)
    {
        _config = config;
        Orientation = global::Android.Widget.Orientation.Vertical;
        SetBackgroundColor(Color.Rgb(240, 240, 240));

        // Called last, after _config is assigned, because label heights come from it.
        CreateTimeLabels();
    }

    /// <summary>
    /// Создает метки времени
    /// </summary>
    private void CreateTimeLabels()
    {
        float density = Resources!.DisplayMetrics!.Density;
        // The cast truncates; for example, 45 dp at density 1.5 is 67.5 px and becomes 67 px per
        // label.
        int labelHeight = (int)(_config.HourHeight * density);

        // Метки с 00:00 до 24:00
        for (int hour = 0; hour <= 24; hour++)
        {
            // The D2 format pads the hour, so 7 becomes 07:00; TextSize on a TextView is set in
            // scaled pixels.
            var label = new TextView(Context)
            {
                Text = $"{hour:D2}:00",
                TextSize = 10,
                Gravity = GravityFlags.Center
            };

            label.SetTextColor(Color.DarkGray);

            var lp = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                labelHeight
            );

            label.LayoutParameters = lp;
            AddView(label);
        }
    }
}
