using AndroidX.RecyclerView.Widget;

using Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels;

using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

/// <summary>
/// Адаптер для RecyclerView в WeekViewControl
/// </summary>
public class WeekViewAdapter : RecyclerView.Adapter
{
    private readonly WeekViewModel _viewModel;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="WeekViewAdapter"/>
    /// </summary>
    public WeekViewAdapter(WeekViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Количество дней в адаптере
    /// </summary>
    public override int ItemCount => _viewModel.Days.Count;

    /// <summary>
    /// Привязывает данные к ViewHolder'у
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        // The bounds check guards against a stale position if Days shrinks before a pending bind
        // runs.
        if (holder is DayViewHolder dayHolder && position < _viewModel.Days.Count)
        {
            var dayData = _viewModel.Days[position];
            dayHolder.Bind(dayData, _viewModel.Configuration, _viewModel.DayColumnWidth);
        }
    }

    /// <summary>
    /// Создает ViewHolder для отображения дня
    /// </summary>
    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        // Every item shares a single view type, so any recycled holder can show any day.
        var dayScrollView = new DayScrollView(parent.Context);
        return new DayViewHolder(dayScrollView);
    }

    /// <summary>
    /// Получает дату для позиции в адаптере
    /// </summary>
    public DateTime GetDateForPosition(int position)
    {
        if (position < 0 || position >= _viewModel.Days.Count)
            return DateTime.MinValue;

        return _viewModel.Days[position].Date;
    }
}
