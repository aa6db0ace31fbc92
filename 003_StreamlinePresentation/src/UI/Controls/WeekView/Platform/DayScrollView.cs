#if __ANDROID__
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

public class DayScrollView : FrameLayout
{
    private readonly DayView _dayView;

    public DayView DayView => _dayView;

    public DayScrollView(Context context) : base(context)
    {
        _dayView = new DayView(context);
        AddView(_dayView);
    }

    public void SetData(DayViewData dayData, WeekViewConfiguration config)
    {
        var density = Resources.DisplayMetrics.Density;
        var dayColumnHeightInPixels = (int)(config.DayColumnHeight * density);

        var layoutParams = new FrameLayout.LayoutParams(
            FrameLayout.LayoutParams.MatchParent,
            dayColumnHeightInPixels);
        _dayView.LayoutParameters = layoutParams;

        _dayView.SetData(dayData, config);
    }

    public int GetEventIndexAtPoint(float x, float y)
    {
        return _dayView.GetEventIndexAtPoint(x, y);
    }
}
#endif
