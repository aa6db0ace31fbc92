using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels;
using Streamline.Presentation.UI.Controls.WeekView.Platform;
using View = Android.Views.View;
using ScrollView = Android.Widget.ScrollView;

namespace Streamline.Presentation.UI.Controls.WeekView.Handlers;

/// <summary>
/// Android handler for the week view: a scroll view holding hour labels and a horizontal day
/// RecyclerView sits under a date header strip, and taps, month changes and the now-line are routed
/// back to the MAUI control.
/// </summary>
public class WeekViewHandler : ViewHandler<Controls.WeekView.WeekView, View>
{
    private FrameLayout _containerView;
    private ScrollView _sharedScrollView;

    // RecyclerView for days
    private RecyclerView _recyclerView;

    private WeekViewAdapter _adapter;

    // Supporting views
    private TimeLabelsView _timeLabelsView;
    private DateHeadersView _dateHeadersView;

    // Gesture handling
    private WeekViewGestureDetector _gestureDetector;

    // Scroll handling
    private WeekViewScrollListener _scrollListener;
    /// <summary>
    /// A System.Threading.Timer fires on a pool thread, so its callback must post to the UI thread
    /// before touching views.
    /// </summary>
    private Timer _timeIndicatorUpdateTimer;

    // Core data - initialized in CreatePlatformView
    protected WeekViewModel _weekViewModel;
    protected WeekViewController _controller;
    protected WeekViewConfiguration _configuration;

    #region Time Indicator Update Timer

    /// <summary>
    /// Starts a timer that updates only the current time indicator line every 5 minutes.
    /// This is more efficient than refreshing the entire view every minute.
    /// </summary>
    private void StartTimeIndicatorUpdateTimer()
    {
        var interval = TimeSpan.FromMinutes(5);

        // The first tick comes one interval after start, so the line is first moved five minutes
        // after creation.
        _timeIndicatorUpdateTimer = new Timer(_ => UpdateTimeIndicator(), null, interval, interval);
    }

    /// <summary>
    /// Updates only the current time indicator line position without refreshing the entire view hierarchy.
    /// This is much more efficient than NotifyDataSetChanged() which recreates all views.
    /// </summary>
    private void UpdateTimeIndicator()
    {
        // The timer can still fire after cleanup has nulled the view, so this check stops the post
        // from throwing.
        if (_recyclerView == null || _weekViewModel == null) return;

        // Post to UI thread
        _recyclerView.Post(() =>
        {
            if (_recyclerView == null || _weekViewModel == null) return;

            // Find today's position in adapter
            var todayPosition = _weekViewModel.Days.ToList().FindIndex(d => d.Date.Date == DateTime.Today);
            // If today is not in the loaded days, or its column is off screen, nothing is redrawn.
            if (todayPosition >= 0)
            {
                // Get visible ViewHolder for today
                var viewHolder = _recyclerView.GetLayoutManager() is LinearLayoutManager layoutManager
                    ? layoutManager.FindViewByPosition(todayPosition) as DayScrollView
                    : null;

                // Only update time indicator, not the entire overlay with events
                viewHolder?.DayView.Invalidate();
            }
        });
    }
    #endregion

    private void OnEventTapped(WeekViewEvent weekViewEvent)
    {
        VirtualView?.RaiseEventSelected(weekViewEvent);
    }

    private void OnEmptySpaceTapped(DateTime dateTime)
    {
        VirtualView?.RaiseTapFreeSpace(dateTime);
    }

    private void OnVisibleMonthChanged(DateTime visibleDate)
    {
        VirtualView?.RaiseVisibleMonthChanged(visibleDate);
    }

    private void ScrollToCurrentTime()
    {
        if (_sharedScrollView == null || _configuration == null) return;

        // HourHeight is in dp, so it is multiplied by density to get pixels.
        var density = Context.Resources.DisplayMetrics.Density;
        var now = DateTime.Now;

        // Calculate time in hours and minutes
        var timeInHours = (now.Hour * 60 + now.Minute) / 60.0 + 0.5; // +0.5 for better aesthetic spacing

        // Calculate Y position for current time (in pixels)
        var currentTimeY = (int)(timeInHours * _configuration.HourHeight * density);

        // Post to ensure layout is complete
        _sharedScrollView.Post(() =>
        {
            // Get scroll view height
            var scrollViewHeight = _sharedScrollView.Height;

            // Calculate scroll position to center current time in viewport
            var targetScrollY = currentTimeY - (scrollViewHeight / 2);

            // Ensure we don't scroll beyond bounds
            var maxScrollY = 0; // Top of the content
            // Content height is taken as 25 hours, not 24; for example HourHeight 60 at density 2
            // gives 3000 px, so a 1000 px viewport can scroll at most 2000 px.
            var minScrollY = (int)(25 * _configuration.HourHeight * density) - scrollViewHeight; // Bottom of the content
            // When the content is shorter than the viewport the limit goes negative, so it is
            // clamped to 0 to keep the scroll at the top.
            minScrollY = Math.Max(0, minScrollY);

            // Clamp the target position
            targetScrollY = Math.Max(maxScrollY, Math.Min(targetScrollY, minScrollY));

            // Smooth scroll to the calculated position
            _sharedScrollView.SmoothScrollTo(0, targetScrollY);
        });
    }

    public WeekViewHandler() : base(Mapper, CommandMapper)
    {
    }

    #region handler props

    public static IPropertyMapper<Controls.WeekView.WeekView, WeekViewHandler> Mapper =
        new PropertyMapper<Controls.WeekView.WeekView, WeekViewHandler>(ViewMapper);

    public static CommandMapper<Controls.WeekView.WeekView, WeekViewHandler> CommandMapper = new();

    #endregion

    #region Handler lifecycle methods

    protected override View CreatePlatformView()
    {
        // Normalize InitDate to center the visible window only if it's different
        if (VirtualView != null)
        {
            // Integer division centres today in the window: 7 days gives an InitDate three days
            // back, and 4 days gives one day back.
            var normalizedInitDate = DateTime.Today.AddDays(-(VirtualView.NumOfDays - 1) / 2);
            // The value is only written when it differs, so the changed event does not fire again
            // for the same date.
            if (VirtualView.InitDate.Date != normalizedInitDate.Date)
            {
                VirtualView.InitDate = normalizedInitDate;
            }
        }

        // A configuration from the service container is changed in place when Culture is set here,
        // so every handler that shares it sees the change.
        _configuration = MauiContext?.Services.GetService<WeekViewConfiguration>() ?? new WeekViewConfiguration();
        _configuration.Culture = AppCultureProvider.Current;

        _weekViewModel = new WeekViewModel(_configuration);

        // Initialize controller when virtual view is available
        if (VirtualView != null)
        {
            // If VirtualView is null the controller stays null, and ConnectHandler then throws.
            _controller = new WeekViewController(VirtualView, _weekViewModel);
        }

        return CreatePlatformViewInternal();
    }

    protected override void ConnectHandler(View platformView)
    {
        base.ConnectHandler(platformView);

        if (_controller == null)
        {
            // Ensure controller was initialized in CreatePlatformView
            throw new InvalidOperationException("Controller should be initialized in CreatePlatformView");
        }

        // Connect internal events
        ConnectHandlerInternal();

        // Subscribe to ViewModel events for two-way synchronization
        _weekViewModel.VisibleMonthChanged += OnVisibleMonthChanged;

        // Subscribe to virtual view property changes to trigger controller updates
        VirtualView.InitDateChanged += OnInitDateChanged;
        // Each subscription here has a matching unsubscribe in DisconnectHandler; otherwise the
        // virtual view would keep this handler alive.
        VirtualView.NumOfDaysChanged += OnNumOfDaysChanged;
        VirtualView.EventsSourceChanged += OnEventsSourceChanged;

        // Perform initial setup after handlers are connected
        _controller.UpdateDaysWindow();
    }

    protected override void DisconnectHandler(View platformView)
    {
        // Unsubscribe from ViewModel events before cleanup
        if (_weekViewModel != null)
        {
            _weekViewModel.VisibleMonthChanged -= OnVisibleMonthChanged;
        }

        // Unsubscribe from virtual view property changes
        if (VirtualView != null)
        {
            VirtualView.InitDateChanged -= OnInitDateChanged;
            VirtualView.NumOfDaysChanged -= OnNumOfDaysChanged;
            VirtualView.EventsSourceChanged -= OnEventsSourceChanged;
        }

        // Cleanup runs before the base disconnect, while the platform view is still attached.
        CleanupPlatformResources();
        base.DisconnectHandler(platformView);
    }

    #endregion

    #region Property Change Handlers

    private void OnInitDateChanged(DateTime newDate)
    {
        _controller?.UpdateDaysWindow();
        UpdateDaysOnPlatform();
    }

    private void OnNumOfDaysChanged(int newNumOfDays)
    {
        _controller?.UpdateDaysWindow();
        UpdateDaysOnPlatform();
        // Only a change in the number of days changes the column width, so only this handler
        // rebuilds the adapter and the headers.
        UpdateDayColumnWidthOnPlatform();
    }

    private void OnEventsSourceChanged()
    {
        _controller?.LoadEventsForVisibleDays();
        UpdateDaysOnPlatform();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Handles event tap events from the platform gesture detector (internal use only)
    /// </summary>
    public void RaiseEventTapped(WeekViewEvent eventData)
    {
        VirtualView?.RaiseEventSelected(eventData);
    }

    /// <summary>
    /// Handles tap free space events from the platform gesture detector (internal use only)
    /// </summary>
    public void RaiseTapFreeSpace(DateTime dateTime)
    {
        VirtualView?.RaiseTapFreeSpace(dateTime);
    }

    /// <summary>
    /// Handles visible month changed events from the scroll listener (internal use only)
    /// </summary>
    public void RaiseVisibleMonthChanged(DateTime date)
    {
        VirtualView?.RaiseVisibleMonthChanged(date);
    }

    #endregion

    #region Private Methods

    private View CreatePlatformViewInternal()
    {
        if (_weekViewModel == null || _configuration == null || _controller == null)
            throw new InvalidOperationException("ViewModel, Configuration, or Controller is not initialized");

        var density = Context.Resources.DisplayMetrics.Density;

        // Container view that holds all components
        _containerView = new FrameLayout(Context)
        {
            LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent
            )
        };

        // Create SharedScrollView that will handle vertical scrolling for both time labels and days
        _sharedScrollView = new ScrollView(Context)
        {
            LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent)
            {
                TopMargin = (int)(_configuration.DateHeadersHeight * density)
            },
            FillViewport = false
        };

        // Create horizontal container for time labels and days RecyclerView
        var horizontalContainer = new LinearLayout(Context)
        {
            Orientation = Orientation.Horizontal,
            LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent)
        };

        // Time labels view
        _timeLabelsView = new TimeLabelsView(Context, _configuration)
        {
            LayoutParameters = new LinearLayout.LayoutParams(
                (int)(_configuration.TimeLabelsWidth * density),
                LinearLayout.LayoutParams.WrapContent)
        };

        // Days RecyclerView for horizontal layout - takes remaining width
        _recyclerView = new RecyclerView(Context)
        {
            LayoutParameters = new LinearLayout.LayoutParams(
                0, // Use weight instead of MatchParent to take remaining space
                LinearLayout.LayoutParams.WrapContent,
                1.0f) // weight = 1
        };

        // Disable nested scrolling so SharedScrollView handles vertical scroll
        _recyclerView.NestedScrollingEnabled = false;

        var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false);
        _recyclerView.SetLayoutManager(layoutManager);

        // Enable snap scrolling for day-by-day navigation
        var snapHelper = new AndroidX.RecyclerView.Widget.LinearSnapHelper();
        snapHelper.AttachToRecyclerView(_recyclerView);

        // Create adapter
        _adapter = new WeekViewAdapter(_weekViewModel);
        _recyclerView.SetAdapter(_adapter);

        // Add time labels and days RecyclerView to horizontal layout
        horizontalContainer.AddView(_timeLabelsView);
        horizontalContainer.AddView(_recyclerView);

        // Add horizontal layout to SharedScrollView
        _sharedScrollView.AddView(horizontalContainer);

        // Date headers view
        _dateHeadersView = new DateHeadersView(Context, _configuration)
        {
            LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                (int)(_configuration.DateHeadersHeight * density))
            {
                LeftMargin = (int)(_configuration.TimeLabelsWidth * density),
            },
        };
        // The width at this point is the one from before layout; it is set again once the
        // container has been measured.
        _dateHeadersView.UpdateDates(_weekViewModel.Days
            .Select(d => d.Date)
            .ToList(), _weekViewModel.DayColumnWidth);

        // Create gesture detector
        _gestureDetector = new WeekViewGestureDetector(_recyclerView, _weekViewModel, _configuration);
        _gestureDetector.EventTapped += OnEventTapped;
        _gestureDetector.EmptySpaceTapped += OnEmptySpaceTapped;

        // Add gesture detector to days RecyclerView
        _recyclerView.AddOnItemTouchListener(_gestureDetector);

        // Create scroll listener
        _scrollListener = new WeekViewScrollListener(_recyclerView, _containerView, _controller, _configuration, null,
            _dateHeadersView);
        _scrollListener.VisibleMonthChanged += OnVisibleMonthChanged;

        // Add scroll listener to days RecyclerView
        _recyclerView.AddOnScrollListener(_scrollListener);

        // Start timer for current time indicator updates
        StartTimeIndicatorUpdateTimer();

        // Add components to container: SharedScrollView with time labels and days first (behind), then headers on top
        _containerView.AddView(_sharedScrollView);
        _containerView.AddView(_dateHeadersView);

        return _containerView;
    }

    private void ConnectHandlerInternal()
    {
        // These are all set in CreatePlatformViewInternal, so the check only trips if cleanup has
        // already run.
        if (_containerView == null || _controller == null || _recyclerView == null)
            return;

        // Initialize layout and set up adapter
        _containerView.Post(() =>
        {
            if (_containerView == null || _recyclerView == null) return;
            var containerWidth = _containerView.Width;
            // If the container has not been measured yet, the width, adapter refresh and initial
            // scroll are all skipped, and nothing tries again later.
            if (containerWidth <= 0) return;

            var density = Context.Resources.DisplayMetrics.Density;

            // Update day column width from the container width
            _controller!.UpdateDayColumnWidthForCurrentViewport(containerWidth / density);

            // Now that we have correct dayColumnWidth, update adapter
            _adapter?.NotifyDataSetChanged();

            // Update date headers with correct width
            _dateHeadersView?.UpdateDates(_weekViewModel?.Days
                .Select(d => d.Date)
                .ToList() ?? new List<DateTime>(), _weekViewModel?.DayColumnWidth ?? 0);

            // Set initial scroll position to center (Today)
            var numOfDays = _controller.WeekView.NumOfDays;
            // Position 2 * NumOfDays is taken as the start of the middle block, where today sits;
            // for example with 7 days it is position 14.
            var middleSetStartIndex = 2 * numOfDays;
            var scrollToPosition = middleSetStartIndex;

            // Scroll to center day (Today) horizontally
            _recyclerView.Post(() =>
            {
                if (_recyclerView?.GetLayoutManager() is LinearLayoutManager rlm)
                {
                    // The vertical scroll waits for this horizontal jump because both run in order
                    // on the same queue.
                    rlm.ScrollToPositionWithOffset(scrollToPosition, 0);
                    // Scroll to current time
                    ScrollToCurrentTime();
                }
            });
        });
    }

    private void UpdateDaysOnPlatform()
    {
        _scrollListener?.ReloadAfterPagination();
    }

    private void UpdateDayColumnWidthOnPlatform()
    {
        // Refresh adapter when day column width changes
        _adapter?.NotifyDataSetChanged();

        // Reinit date headers as date count and width of the days could have changed
        _dateHeadersView?.UpdateDates(_weekViewModel?.Days
            .Select(d => d.Date)
            .ToList() ?? new List<DateTime>(), _weekViewModel?.DayColumnWidth ?? 0);
    }

    private void CleanupPlatformResources()
    {
        // The timer is disposed first so no new tick posts work while the views are being torn
        // down.
        _timeIndicatorUpdateTimer?.Dispose();
        _timeIndicatorUpdateTimer = null;

        // Unsubscribe from gesture detector events
        if (_gestureDetector != null)
        {
            _gestureDetector.EventTapped -= OnEventTapped;
            _gestureDetector.EmptySpaceTapped -= OnEmptySpaceTapped;
        }

        // Unsubscribe from scroll listener events
        if (_scrollListener != null)
        {
            _scrollListener.VisibleMonthChanged -= OnVisibleMonthChanged;
        }

        // The scroll listener holds the container, header and controller, so it is detached before
        // those references are dropped.
        _recyclerView?.ClearOnScrollListeners();
        _containerView?.RemoveAllViews();

        // Views are removed before disposal so the container no longer references its Java
        // children.
        _containerView?.Dispose();
        _containerView = null;
        _recyclerView = null;
        _adapter = null;
        _timeLabelsView = null;
        _dateHeadersView = null;
        _gestureDetector = null;
        _scrollListener = null;
    }

    #endregion
}
