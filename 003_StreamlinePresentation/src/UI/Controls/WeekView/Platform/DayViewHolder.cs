using Android.Graphics;

using AndroidX.RecyclerView.Widget;

using ViewGroup = Android.Views.ViewGroup;

using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

/// <summary>
/// ViewHolder для RecyclerView, отображающий один день
/// </summary>
public class DayViewHolder : RecyclerView.ViewHolder
{
    private readonly DayScrollView _dayScrollView;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="DayViewHolder"/>
    /// </summary>
    /// <param name="dayScrollView">DayScrollView для этого дня</param>
    public DayViewHolder(DayScrollView dayScrollView) : base(dayScrollView)
    {
        // The scroll view is both the holder's itemView and the field kept here, so recycling
        // reuses the same instance.
        _dayScrollView = dayScrollView;
    }

    /// <summary>
    /// Привязывает данные дня к View
    /// </summary>
    public void Bind(DayViewData dayData, WeekViewConfiguration config, double dayColumnWidth)
    {
        float density = _dayScrollView.Resources!.DisplayMetrics!.Density;
        
        // Устанавливаем размер согласно ширине дня
        var layoutParams = new RecyclerView.LayoutParams(
            (int)(dayColumnWidth * density),
            ViewGroup.LayoutParams.MatchParent
        );
        
        _dayScrollView.LayoutParameters = layoutParams;
        _dayScrollView.SetData(dayData, config);
    }

    /// <summary>
    /// Находит индекс события по указанной точке
    /// </summary>
    public int GetEventIndexAtPoint(float x, float y)
    {
        // The coordinates must be local to the DayScrollView, not the RecyclerView.
        return _dayScrollView.GetEventIndexAtPoint(x, y);
    }

    /// <summary>
    /// Получает DayScrollView для этого ViewHolder'a
    /// </summary>
    public DayScrollView GetDayScrollView()
    {
        return _dayScrollView;
    }
}
