/*
 * Exposes the week view's inputs as bindable properties and its user-facing notifications as
 * events. A change to InitDate, NumOfDays or EventsSource goes from a static property-changed
 * callback to an instance method. That method invokes the matching internal delegate with the new
 * value, so code in the same assembly can react. The Raise methods let other code fire the public
 * events.
 */
using System;
using System.Collections.Generic;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView;

public class WeekView : Microsoft.Maui.Controls.View
{
    /// <summary>
    /// The default DateTime.Today is read once when this static field is initialized, not for each
    /// view.
    /// </summary>
    public static readonly Microsoft.Maui.Controls.BindableProperty InitDateProperty =
        Microsoft.Maui.Controls.BindableProperty.Create(
            nameof(InitDate),
            typeof(DateTime),
            typeof(WeekView),
            DateTime.Today,
            Microsoft.Maui.Controls.BindingMode.TwoWay,
            propertyChanged: OnInitDateChanged);

    /// <summary>
    /// The controller multiplies this by five to size its day window, so the default of 7 gives 35
    /// columns.
    /// </summary>
    public static readonly Microsoft.Maui.Controls.BindableProperty NumOfDaysProperty =
        Microsoft.Maui.Controls.BindableProperty.Create(
            nameof(NumOfDays),
            typeof(int),
            typeof(WeekView),
            7,
            Microsoft.Maui.Controls.BindingMode.TwoWay,
            propertyChanged: OnNumOfDaysChanged);

    /// <summary>
    /// The change callback fires when a different collection is assigned, not when items inside the
    /// current one change.
    /// </summary>
    public static readonly Microsoft.Maui.Controls.BindableProperty EventsSourceProperty =
        Microsoft.Maui.Controls.BindableProperty.Create(
            nameof(EventsSource),
            typeof(IEnumerable<WeekViewEvent>),
            typeof(WeekView),
            null,
            Microsoft.Maui.Controls.BindingMode.TwoWay,
            propertyChanged: OnEventsSourceChanged);

    public DateTime InitDate
    {
        get => (DateTime)GetValue(InitDateProperty);
        set => SetValue(InitDateProperty, value);
    }

    public int NumOfDays
    {
        get => (int)GetValue(NumOfDaysProperty);
        set => SetValue(NumOfDaysProperty, value);
    }

    public IEnumerable<WeekViewEvent>? EventsSource
    {
        get => (IEnumerable<WeekViewEvent>?)GetValue(EventsSourceProperty);
        set => SetValue(EventsSourceProperty, value);
    }

    public event Action<WeekViewEvent>? EventSelected;
    public event Action<DateTime>? TapFreeSpace;
    public event Action<DateTime>? VisibleMonthChanged;
    
    /// <summary>
    /// These are plain delegate fields rather than events, so assigning one replaces any earlier
    /// handler; each is invoked only when non-null.
    /// </summary>
    internal Action<DateTime>? InitDateChanged;
    internal Action<int>? NumOfDaysChanged;
    internal Action? EventsSourceChanged;

    /// <summary>
    /// MAUI calls this only after the stored value has changed; the type check skips other bindable
    /// objects.
    /// </summary>
    private static void OnInitDateChanged(Microsoft.Maui.Controls.BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is WeekView weekView)
        {
            weekView.OnInitDateChangedInternal();
        }
    }
    
    private static void OnNumOfDaysChanged(Microsoft.Maui.Controls.BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is WeekView weekView)
        {
            weekView.OnNumOfDaysChangedInternal();
        }
    }
    
    private static void OnEventsSourceChanged(Microsoft.Maui.Controls.BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is WeekView weekView)
        {
            weekView.OnEventsSourceChangedInternal();
        }
    }

    private void OnInitDateChangedInternal()
    {
        InitDateChanged?.Invoke(InitDate);
    }
    
    private void OnNumOfDaysChangedInternal()
    {
        NumOfDaysChanged?.Invoke(NumOfDays);
    }
    
    private void OnEventsSourceChangedInternal()
    {
        EventsSourceChanged?.Invoke();
    }

    /// <summary>
    /// Invokes the handlers on the calling thread and does nothing when no handler is subscribed.
    /// </summary>
    public void RaiseEventSelected(WeekViewEvent eventData)
    {
        EventSelected?.Invoke(eventData);
    }

    public void RaiseTapFreeSpace(DateTime dateTime)
    {
        TapFreeSpace?.Invoke(dateTime);
    }

    public void RaiseVisibleMonthChanged(DateTime date)
    {
        VisibleMonthChanged?.Invoke(date);
    }
}
