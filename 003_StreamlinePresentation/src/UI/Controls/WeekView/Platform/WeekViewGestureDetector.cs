using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;

using Android.Views;

using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels;

using DateTime = System.DateTime;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

/// <summary>
/// Детектор жестов для WeekView
/// </summary>
public class WeekViewGestureDetector : RecyclerView.SimpleOnItemTouchListener
{
    private readonly RecyclerView _recyclerView;
    private readonly WeekViewModel _viewModel;
    private readonly WeekViewConfiguration _config;
    private readonly GestureDetectorCompat _gestureDetector;

    /// <summary>
    /// Событие нажатия на событие
    /// </summary>
    public event Action<WeekViewEvent>? EventTapped;

    /// <summary>
    /// Событие нажатия на пустое пространство
    /// </summary>
    public event Action<DateTime>? EmptySpaceTapped;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="WeekViewGestureDetector"/>
    /// </summary>
    public WeekViewGestureDetector(
        RecyclerView recyclerView,
        WeekViewModel viewModel,
        WeekViewConfiguration config)
    {
        _recyclerView = recyclerView;
        _viewModel = viewModel;
        _config = config;

        _gestureDetector = new GestureDetectorCompat(recyclerView.Context, new TapGestureListener(this));
    }

    /// <summary>
    /// Обрабатывает касание
    /// </summary>
    public override bool OnInterceptTouchEvent(RecyclerView rv, MotionEvent e)
    {
        // Gestures are only observed here; returning false lets RecyclerView keep handling
        // scrolling and flinging.
        _gestureDetector.OnTouchEvent(e);
        return false;
    }

    /// <summary>
    /// Обрабатывает одиночное нажатие
    /// </summary>
    private void OnTap(float x, float y)
    {
        var child = _recyclerView.FindChildViewUnder(x, y);
        if (child == null)
            return;

        int position = _recyclerView.GetChildAdapterPosition(child);
        if (position < 0 || position >= _viewModel.Days.Count)
            return;

        var dayData = _viewModel.Days[position];
        
        // Получаем DayViewHolder для этой позиции
        var dayViewHolder = _recyclerView.FindViewHolderForAdapterPosition(position) as DayViewHolder;
        if (dayViewHolder == null)
            return;

        // Локальные координаты внутри DayScrollView
        float localX = x - child.Left;
        // The view's Left and Top offsets turn RecyclerView coordinates into local ones, matching
        // the pixel space of DayView's hit test.
        float localY = y - child.Top;

        // Проверяем, было ли нажатие на событие
        int eventIndex = dayViewHolder.GetEventIndexAtPoint(localX, localY);
        // The index is checked against the view model's list as well, since the bound view's data
        // might differ from Days.
        if (eventIndex >= 0 && eventIndex < dayData.LayoutedEvents.Count)
        {
            // Нажатие на событие
            var evt = dayData.LayoutedEvents[eventIndex].Event;
            EventTapped?.Invoke(evt);
        }
        else
        {
            // Нажатие на пустое пространство
            var date = GetTapStartDate(localY, dayData.Date);
            EmptySpaceTapped?.Invoke(date);
        }
    }

    /// <summary>
    /// Вычисляет дату начала события из локальной Y-координаты дня
    /// </summary>
    private DateTime GetTapStartDate(float localY, DateTime dayDate)
    {
        float density = _recyclerView.Resources!.DisplayMetrics!.Density;
        double hourHeightPixels = _config.HourHeight * density;

        // Like DayView's grid, this applies the half-hour offset: y = half an hour maps to 00:00. For
        // example, y = 300 px with HourHeight 60 at density 2 gives 2.5 h, which is 02:00.
        double hoursFromStart = localY / hourHeightPixels - 0.5;

        int hour = (int)hoursFromStart;
        int minutes = (int)((hoursFromStart - hour) * 60);

        // Clamping keeps taps in the 24.5 to 25 hour area inside the day, at 23:59 at the latest,
        // rather than rolling over into the next date.
        hour = Math.Clamp(hour, 0, 23);
        minutes = Math.Clamp(minutes, 0, 59);

        // Seconds are always 0, and Kind is Unspecified regardless of what dayDate carries.
        return new DateTime(dayDate.Year, dayDate.Month, dayDate.Day, hour, minutes, 0);
    }

    /// <summary>
    /// Слушатель жестов нажатия
    /// </summary>
    private class TapGestureListener : GestureDetector.SimpleOnGestureListener
    {
        private readonly WeekViewGestureDetector _parent;

        public TapGestureListener(WeekViewGestureDetector parent) => _parent = parent;

        public override bool OnSingleTapUp(MotionEvent? e)
        {
            if (e != null)
                _parent.OnTap(e.GetX(), e.GetY());
            // Returning true consumes the single tap so that the detector treats it as handled.
            return true;
        }
    }
}
