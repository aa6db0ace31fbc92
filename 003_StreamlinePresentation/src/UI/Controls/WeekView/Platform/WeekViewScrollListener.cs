using Android.Util;
using Android.Views;

using AndroidX.RecyclerView.Widget;

using View = Android.Views.View;
using DateTime = System.DateTime;

using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

/// <summary>
/// Скролл-листенер для RecyclerView в WeekViewControl
/// </summary>
public class WeekViewScrollListener : RecyclerView.OnScrollListener
{
    private readonly RecyclerView _recyclerView;
    private readonly View _containerView;
    private readonly WeekViewController _controller;
    private readonly WeekViewConfiguration _config;
    private readonly TimeLabelsView _timeLabelsView;
    private readonly DateHeadersView _dateHeadersView;
    private readonly float _density;
    /// <summary>
    /// Counted in pages of NumOfDays: the fallback scroll target is position 2 × NumOfDays when the
    /// saved date is not found.
    /// </summary>
    private int _targetPageAfterPagination = 2; // Страница, на которой оказаться после загрузки
    private bool _isPaginationInProgress;
    /// <summary>
    /// This stops the idle state that a programmatic scroll settles into from triggering pagination
    /// again.
    /// </summary>
    private bool _isProgrammaticScroll;
    private DateTime? _dateBeforePagination;

    /// <summary>
    /// Константы для пагинации
    /// </summary>
    private const double PaginationTriggerThreshold = 0.75; // 75%

    /// <summary>
    /// Константы для логирования
    /// </summary>
    private const string LogTag = "WeekViewScroll";

    /// <summary>
    /// Событие, когда видимый месяц/год меняется
    /// </summary>
    public event Action<DateTime>? VisibleMonthChanged;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="WeekViewScrollListener"/>
    /// </summary>
    public WeekViewScrollListener(
        RecyclerView recyclerView,
        View containerView,
        WeekViewController controller,
        WeekViewConfiguration config,
        TimeLabelsView timeLabelsView,
        DateHeadersView dateHeadersView)
    {
        _recyclerView = recyclerView;
        _containerView = containerView;
        _controller = controller;
        _config = config;
        _timeLabelsView = timeLabelsView;
        _dateHeadersView = dateHeadersView;
        _density = recyclerView.Resources!.DisplayMetrics!.Density;
    }

    /// <summary>
    /// Обрабатывает события скролла
    /// </summary>
    public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
    {
        base.OnScrolled(recyclerView, dx, dy);

        // Синхронизируем горизонтальный сдвиг заголовков дат с RecyclerView
        SyncStickyHeaders();

        // Проверяем видимый месяц при горизонтальном скролле
        if (dx != 0)
        {
            CheckVisibleMonthChanged();
        }
    }

    /// <summary>
    /// Обрабатывает изменение состояния скролла
    /// </summary>
    public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
    {
        base.OnScrollStateChanged(recyclerView, newState);

        // Когда скролл остановился (после ручного жеста или программного скролла)
        if (newState == RecyclerView.ScrollStateIdle && !_isProgrammaticScroll)
        {
            CheckScrollPosition();
        }
    }

    /// <summary>
    /// Синхронизирует горизонтальный сдвиг заголовков дат
    /// </summary>
    private void SyncStickyHeaders()
    {
        var layoutManager = _recyclerView.GetLayoutManager() as LinearLayoutManager;
        if (layoutManager == null)
            return;

        // Получаем первую видимую позицию
        int firstVisiblePosition = layoutManager.FindFirstVisibleItemPosition();
        if (firstVisiblePosition < 0)
            return;

        // Получаем View первого элемента
        var firstView = layoutManager.FindViewByPosition(firstVisiblePosition);
        if (firstView == null)
            return;

        // Вычисляем overall scroll offset
        // scrollX = (позиция первого элемента * ширина) - смещение первого элемента
        int itemWidth = firstView.Width;
        // This assumes every item has the same width as the first visible one. For example,
        // position 3 with a width of 200 px and Left = -50 gives scrollX = 650.
        int scrollX = (firstVisiblePosition * itemWidth) - firstView.Left;

        // Сдвигаем контейнер дат с дочерними View'ями
        _dateHeadersView.SetScrollX(scrollX);
    }

    /// <summary>
    /// Проверяет позицию и загружает новую страницу по необходимости
    /// </summary>
    private void CheckScrollPosition()
    {
        // Only one load at a time: the flag is set before LoadPreviousPage or LoadNextPage, and is
        // cleared only in the delayed callback in ReloadAfterPagination.
        if (_isPaginationInProgress)
            return;

        var layoutManager = _recyclerView.GetLayoutManager() as LinearLayoutManager;
        if (layoutManager == null)
            return;

        int firstVisibleItem = layoutManager.FindFirstVisibleItemPosition();
        int lastVisibleItem = layoutManager.FindLastVisibleItemPosition();
        int totalItemCount = layoutManager.ItemCount;
        int numOfDays = _controller.WeekView.NumOfDays;

        if (firstVisibleItem < 0 || numOfDays <= 0 || totalItemCount == 0)
            return;

        // Truncated to an int: with 7 days the threshold is 5, so a first visible item at index 5
        // or below loads the previous page. With 1 day it is 0.
        int triggerThreshold = (int)(numOfDays * PaginationTriggerThreshold);

        // Проверяем близость к началу (предыдущая страница)
        if (firstVisibleItem <= triggerThreshold)
        {
            // Сохраняем дату первого видимого элемента (до remove/append)
            if (firstVisibleItem >= 0 && firstVisibleItem < _controller.ViewModel.Days.Count)
            {
                // The date is captured now, because once days are removed or appended the same
                // index points to another day.
                _dateBeforePagination = _controller.ViewModel.Days[firstVisibleItem].Date;
            }
            
            _targetPageAfterPagination = 2;
            _isPaginationInProgress = true;
            // Nothing here calls ReloadAfterPagination, so the in-progress flag stays set until
            // that method has run.
            _controller.LoadPreviousPage();
        }
        // Проверяем близость к концу (следующая страница)
        else if (lastVisibleItem >= totalItemCount - triggerThreshold - 1)
        {
            // Сохраняем дату первого видимого элемента (до remove/append)
            if (firstVisibleItem >= 0 && firstVisibleItem < _controller.ViewModel.Days.Count)
            {
                _dateBeforePagination = _controller.ViewModel.Days[firstVisibleItem].Date;
            }
            
            _targetPageAfterPagination = 2;
            _isPaginationInProgress = true;
            _controller.LoadNextPage();
        }
    }

    /// <summary>
    /// Проверяет, изменился ли видимый месяц/год
    /// </summary>
    private void CheckVisibleMonthChanged()
    {
        var layoutManager = _recyclerView.GetLayoutManager() as LinearLayoutManager;
        if (layoutManager == null || _controller.ViewModel.Days.Count == 0)
            return;

        int firstVisibleItem = layoutManager.FindFirstVisibleItemPosition();
        int lastVisibleItem = layoutManager.FindLastVisibleItemPosition();

        // Skipped if layout still shows positions past the current Days, which can happen right
        // after the list changes.
        if (firstVisibleItem < 0 || lastVisibleItem >= _controller.ViewModel.Days.Count)
            return;

        // Берем дату из центра видимого диапазона
        int centerItem = (firstVisibleItem + lastVisibleItem) / 2;
        if (centerItem >= 0 && centerItem < _controller.ViewModel.Days.Count)
        {
            var visibleDate = _controller.ViewModel.Days[centerItem].Date;
            // This fires on every horizontal scroll step, even when the month has not changed;
            // subscribers must allow repeats.
            VisibleMonthChanged?.Invoke(visibleDate);
        }
    }

    /// <summary>
    /// Перезагружает RecyclerView после обновления Days массива
    /// </summary>
    public void ReloadAfterPagination()
    {
        var savedFirstDate = _controller.ViewModel.Days.FirstOrDefault()?.Date;
        var savedLastDate = _controller.ViewModel.Days.LastOrDefault()?.Date;
        
        Android.Util.Log.Info(LogTag, $"ReloadAfterPagination START: Days range {savedFirstDate:dd MMM} - {savedLastDate:dd MMM}, total={_controller.ViewModel.Days.Count}");

        // Пересчитываем ширину колонок
        float viewportWidthDp = _containerView.Width / _density;
        // The width has to be recomputed before NotifyDataSetChanged, because the rebind reads
        // DayColumnWidth.
        _controller.UpdateDayColumnWidthForCurrentViewport(viewportWidthDp);

        // Пересчитываем адаптер
        _recyclerView.GetAdapter()?.NotifyDataSetChanged();

        // Обновляем DateHeadersView
        _dateHeadersView.UpdateDates(
            _controller.ViewModel.Days.Select(d => d.Date).ToList(),
            _controller.ViewModel.DayColumnWidth
        );

        // Ищем LinearLayoutManager для программного скролла
        var layoutManager = _recyclerView.GetLayoutManager() as LinearLayoutManager;
        if (layoutManager != null)
        {
            int numOfDays = _controller.WeekView.NumOfDays;
            // This is the fallback when no saved date is found in the new Days.
            int scrollToPosition = _targetPageAfterPagination * numOfDays;
            
            // КРИТИЧНО: Используем СОХРАНЕННУЮ дату ПЕРЕД remove/append, а не текущую firstVisibleItem.
            // После remove/append позиция определяется неправильно.
            if (_dateBeforePagination.HasValue)
            {
                Android.Util.Log.Info(LogTag, $"Looking for date {_dateBeforePagination:dd MMM} in new Days array");
                
                for (int i = 0; i < _controller.ViewModel.Days.Count; i++)
                {
                    // The comparison uses calendar dates, ignoring time-of-day parts.
                    if (_controller.ViewModel.Days[i].Date.Date == _dateBeforePagination.Value.Date)
                    {
                        scrollToPosition = i;
                        Android.Util.Log.Info(LogTag, $"Found at position {i}");
                        break;
                    }
                }
                _dateBeforePagination = null;
            }

            // Подготавливаем программный скролл
            Android.Util.Log.Info(LogTag, $"Scrolling to position {scrollToPosition}");
            
            // This must be set before the posted scroll, so the idle state it produces does not
            // start another page load.
            _isProgrammaticScroll = true;

            // Выполняем программный скролл
            _recyclerView.Post(() =>
            {
                // ScrollToPositionWithOffset ставит элемент в позицию 0px (левый край)
                // После этого CheckVisibleMonthChanged будет читать правильные даты
                layoutManager.ScrollToPositionWithOffset(scrollToPosition, 0);
                
                // Проверяем видимую дату СРАЗУ после скролла, ДО завершения пагинации
                CheckVisibleMonthChanged();
                
                // После программного скролла сбрасываем флаги
                _recyclerView.PostDelayed(() =>
                {
                    _isProgrammaticScroll = false;
                    _isPaginationInProgress = false;
                    Android.Util.Log.Info(LogTag, $"ReloadAfterPagination COMPLETE");
                }, 500);
            });
        }
    }
}
