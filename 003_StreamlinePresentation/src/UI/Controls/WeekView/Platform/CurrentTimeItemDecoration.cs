#if __ANDROID__
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;


namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

public class CurrentTimeItemDecoration : RecyclerView.ItemDecoration
{
    private const double GridAlignmentHourOffset = 0.5;
    private const float LineStrokeWidthMultiplier = 2f;
    private const float CircleRadiusMultiplier = 4f;

    private const byte TodayColorRed = 255;
    private const byte TodayColorGreen = 59;
    private const byte TodayColorBlue = 48;

    private readonly WeekViewConfiguration _config;
    private readonly Paint _linePaint;
    private readonly Paint _circlePaint;

    private DateTime _currentTime;
    private int _todayIndex = -1;

    public CurrentTimeItemDecoration(WeekViewConfiguration config)
    {
        _config = config;

        _currentTime = DateTime.Now;

        _linePaint = new Paint
        {
            Color = Color.Rgb(TodayColorRed, TodayColorGreen, TodayColorBlue),
            AntiAlias = true
        };
        _linePaint.SetStyle(Paint.Style.Stroke);

        _circlePaint = new Paint
        {
            Color = Color.Rgb(TodayColorRed, TodayColorGreen, TodayColorBlue),
            AntiAlias = true
        };
        _circlePaint.SetStyle(Paint.Style.Fill);
    }

    public void UpdateTime(DateTime currentTime, int todayIndex)
    {
        _currentTime = currentTime;
        _todayIndex = todayIndex;
    }

    public override void OnDrawOver(Android.Graphics.Canvas? c, RecyclerView? parent, RecyclerView.State? state)
    {
        base.OnDrawOver(c, parent, state);

        if (c == null || parent == null || _todayIndex < 0)
        {
            return;
        }

        var todayView = parent.GetLayoutManager()?.FindViewByPosition(_todayIndex);
        if (todayView == null)
        {
            return;
        }

        var density = parent.Resources.DisplayMetrics.Density;
        var yOffsetInPixels = CalculateYOffset(density);

        var startX = todayView.Left;
        var endX = todayView.Right;
        var lineY = todayView.Top + yOffsetInPixels;

        _linePaint.StrokeWidth = LineStrokeWidthMultiplier * density;
        c.DrawLine(startX, lineY, endX, lineY, _linePaint);

        var circleRadius = CircleRadiusMultiplier * density;
        c.DrawCircle(startX, lineY, circleRadius, _circlePaint);
    }

    private float CalculateYOffset(float density)
    {
        return (float)(((_currentTime.Hour * 60 + _currentTime.Minute) / 60.0 + GridAlignmentHourOffset) * _config.HourHeight * density);
    }
}
#endif
