/*
 * Builds the list of day columns around WeekView.InitDate and fills each with the events from
 * EventsSource that overlap it. Each matching event is cloned and clipped to that day's bounds.
 * The clipped events are then passed with the current column width to the layout manager, whose
 * results are stored beside the events. The paging methods only change InitDate and do not rebuild
 * the days themselves.
 */
using System;
using System.Linq;
using Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels;

public class WeekViewController
{
    private readonly EventLayoutManager _layoutManager;
    private readonly DateTimeCalculator _dateTimeCalculator;
    private readonly ScrollPaginationManager _paginationManager;

    /// <summary>
    /// The window spans five pages of NumOfDays days with two before InitDate; with 7 days it
    /// starts 14 days earlier and holds 35 days.
    /// </summary>
    private const int PreviousPagesCount = 2;
    private const int TotalPagesCount = 5;

    public WeekView WeekView { get; }
    public WeekViewModel ViewModel { get; }

    public WeekViewController(WeekView weekView, WeekViewModel viewModel)
    {
        WeekView = weekView;
        ViewModel = viewModel;
        _layoutManager = new EventLayoutManager(viewModel.Configuration);
        _dateTimeCalculator = new DateTimeCalculator();
        _paginationManager = new ScrollPaginationManager(3);
    }
    
    public void UpdateDaysWindow()
    {
        ViewModel.Days.Clear();
        
        var startDate = WeekView.InitDate.AddDays(-PreviousPagesCount * WeekView.NumOfDays);
        var totalDays = WeekView.NumOfDays * TotalPagesCount;
        
        for (int i = 0; i < totalDays; i++)
        {
            var date = startDate.AddDays(i);
            var dayData = new DayViewData(date);
            ViewModel.Days.Add(dayData);
        }
        
        LoadEventsForVisibleDays();
    }

    public void LoadEventsForVisibleDays()
    {
        // A null source returns before anything is cleared, so any events loaded earlier stay on
        // the days.
        if (WeekView.EventsSource == null)
            return;

        foreach (var dayData in ViewModel.Days)
        {
            dayData.Events.Clear();
            dayData.LayoutedEvents.Clear();

            var dayStart = _dateTimeCalculator.StartOfDay(dayData.Date);
            var dayEnd = _dateTimeCalculator.EndOfDay(dayData.Date);

            // Strict comparisons keep only events that overlap the day: one from 22:00 to the next
            // midnight ends exactly at the next day's start and so is left off that day.
            var dayEvents = WeekView.EventsSource
                .Where(e => e.StartDate < dayEnd && e.EndDate > dayStart)
                .Select(e => SplitEventForDay(e, dayData.Date))
                .ToList();

            foreach (var evt in dayEvents)
            {
                dayData.Events.Add(evt);
            }

            // Positions depend on ViewModel.DayColumnWidth at this moment; changing the width
            // later does not re-run this.
            var layoutedEvents = _layoutManager.LayoutEventsForDay(dayData.Events, ViewModel.DayColumnWidth);
            foreach (var layouted in layoutedEvents)
            {
                dayData.LayoutedEvents.Add(layouted);
            }
        }
    }
    
    /// <summary>
    /// Works on a clone so the source event stays unchanged; for example, 22:00 to 02:00 next day
    /// yields 22:00 to 23:59:59.9999999 on the first day and 00:00 to 02:00 on the second.
    /// </summary>
    private WeekViewEvent SplitEventForDay(WeekViewEvent originalEvent, DateTime targetDate)
    {
        var splitEvent = originalEvent.Clone();
        var dayStart = _dateTimeCalculator.StartOfDay(targetDate);
        var dayEnd = _dateTimeCalculator.EndOfDay(targetDate);
        
        if (splitEvent.StartDate < dayStart)
            splitEvent.IntraStartDate = dayStart;
        else
            splitEvent.IntraStartDate = splitEvent.StartDate;
            
        if (splitEvent.EndDate > dayEnd)
            splitEvent.IntraEndDate = dayEnd;
        else
            splitEvent.IntraEndDate = splitEvent.EndDate;
            
        return splitEvent;
    }
    
    public void HandleViewportSizeChanged(double width, double height)
    {
        ViewModel.UpdateDayColumnWidth(width, WeekView.NumOfDays);        
    }

    public void UpdateDayColumnWidthForCurrentViewport(double viewportWidth)
    {
        ViewModel.UpdateDayColumnWidth(viewportWidth, WeekView.NumOfDays);
    }
    
    public void LoadPreviousPage()
    {
        var newInitDate = _paginationManager.GetPreviousPageInitDate(WeekView.InitDate, WeekView.NumOfDays);
        WeekView.InitDate = newInitDate;
    }
    
    public void LoadNextPage()
    {
        var newInitDate = _paginationManager.GetNextPageInitDate(WeekView.InitDate, WeekView.NumOfDays);
        WeekView.InitDate = newInitDate;
    }
}
