#if __ANDROID__
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

public class DateHeadersView : HorizontalScrollView
{
    private const byte HeaderBackgroundGrayValue = 240;
    private const float DateLabelFontSize = 12f;
    
    private const byte TodayColorRed = 255;
    private const byte TodayColorGreen = 59;
    private const byte TodayColorBlue = 48;

    private readonly WeekViewConfiguration _config;
    private readonly LinearLayout _headersContainer;
    private readonly List<TextView> _dateLabels = new();

    public DateHeadersView(Context context, WeekViewConfiguration config) : base(context)
    {
        _config = config;

        SetBackgroundColor(Color.Rgb(HeaderBackgroundGrayValue, HeaderBackgroundGrayValue, HeaderBackgroundGrayValue));
        HorizontalScrollBarEnabled = false;

        _headersContainer = new LinearLayout(context)
        {
            Orientation = Orientation.Horizontal,
        };

        AddView(_headersContainer);
    }

    public void UpdateDates(List<DateTime> dates, double dayColumnWidth)
    {
        var first = dates.FirstOrDefault();
        var last = dates.LastOrDefault();
        Android.Util.Log.Info("DateHeaders", $"UpdateDates: {first:dd MMM} - {last:dd MMM}, count={dates.Count}");

        _headersContainer.RemoveAllViews();
        _dateLabels.Clear();

        var density = Resources.DisplayMetrics.Density;
        var dayColumnWidthInPixels = (int)(dayColumnWidth * density);

        foreach (var date in dates)
        {
            var label = new TextView(Context)
            {
                Gravity = GravityFlags.Center,
            };

            var dayName = date.ToString("ddd", _config.Culture).ToUpper();
            var dayNumber = date.Day;
            
            label.Text = $"{dayName}\n{dayNumber}";

            if (date.Date == DateTime.Today)
            {
                label.SetTextColor(Color.Rgb(TodayColorRed, TodayColorGreen, TodayColorBlue));
                label.SetTypeface(null, TypefaceStyle.Bold);
            }
            else
            {
                label.SetTextColor(Color.DarkGray);
            }

            label.TextSize = DateLabelFontSize;

            var layoutParams = new LinearLayout.LayoutParams(dayColumnWidthInPixels, LinearLayout.LayoutParams.MatchParent);
            label.LayoutParameters = layoutParams;

            _headersContainer.AddView(label);
            _dateLabels.Add(label);
        }
    }

    public void SetScrollX(int xOffset)
    {
        ScrollTo(xOffset, 0);
    }
}
#endif
