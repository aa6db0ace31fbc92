/*
 * Keeps the week view's list of days, its day-column width and the month currently in view.
 * Setting a new width (directly or from a viewport size) re-lays out every day's events at that
 * width. The visible month is worked out from the range of visible day indices and is announced
 * only when its year or month changes. Geometry is delegated to the viewport calculator and event
 * placement to the layout manager.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels
{
    public class WeekViewModel : INotifyPropertyChanged
    {
        private readonly EventLayoutManager _layoutManager;
        private readonly DateTimeCalculator _dateTimeCalculator;
        private readonly ViewportCalculator _viewportCalculator;
        
        // Floating-point tolerance for property change notifications
        private const double FloatingPointTolerance = 0.01;
        
        /// <summary>
        /// Starts at 0 until a width is set, so layout before that uses a zero-width column.
        /// </summary>
        private double _dayColumnWidth;
        private DateTime _visibleMonth;
        
        public event PropertyChangedEventHandler? PropertyChanged;
        public event Action<DateTime>? VisibleMonthChanged;
        
        public WeekViewConfiguration Configuration { get; }
        public ObservableCollection<DayViewData> Days { get; }
        
        public double DayColumnWidth
        {
            get => _dayColumnWidth;
            set
            {
                // Use tolerance for double comparison to avoid floating-point precision issues
                if (Math.Abs(_dayColumnWidth - value) > FloatingPointTolerance)
                {
                    // With the 0.01 tolerance, going from 120.0 to 120.005 does nothing, while
                    // 120.0 to 120.5 stores, notifies and re-lays out.
                    _dayColumnWidth = value;
                    OnPropertyChanged();
                    // Runs after the field is updated, so each day is laid out with the new width.
                    RelayoutAllDays();
                }
            }
        }
        
        public DateTime VisibleMonth
        {
            get => _visibleMonth;
            private set
            {
                // Only year and month are compared: going from 3 March to 28 March raises nothing
                // and keeps the stored day.
                if (_visibleMonth.Year != value.Year || _visibleMonth.Month != value.Month)
                {
                    _visibleMonth = value;
                    OnPropertyChanged();
                    // Raised after PropertyChanged, with the new value.
                    VisibleMonthChanged?.Invoke(value);
                }
            }
        }
        
        public WeekViewModel(WeekViewConfiguration configuration)
        {
            Configuration = configuration;
            _layoutManager = new EventLayoutManager(configuration);
            _dateTimeCalculator = new DateTimeCalculator();
            _viewportCalculator = new ViewportCalculator();
            Days = new ObservableCollection<DayViewData>();
            // Starting at today means the first update to a date in the current month raises no
            // events.
            _visibleMonth = DateTime.Today;
        }
        
        public void UpdateVisibleMonth(int firstVisibleIndex, int lastVisibleIndex)
        {
            // The index range refers to positions in Days, so dates are passed in collection
            // order.
            var dates = Days.Select(d => d.Date).ToList();
            var month = _viewportCalculator.GetVisibleMonth(dates, firstVisibleIndex, lastVisibleIndex);
            VisibleMonth = month;
        }
        
        public void UpdateDayColumnWidth(double viewportWidth, int numOfDays)
        {
            // Assigning through the setter applies the tolerance check and the re-layout.
            DayColumnWidth = _viewportCalculator.CalculateDayColumnWidth(
                viewportWidth,
                numOfDays,
                Configuration.TimeLabelsWidth,
                Configuration.ContentsMargin.Left,
                Configuration.ContentsMargin.Right);
        }
        
        private void RelayoutAllDays()
        {
            foreach (var day in Days)
            {
                var layoutedEvents = _layoutManager.LayoutEventsForDay(day.Events, DayColumnWidth);
                // Clearing first drops the layout computed for the previous width before the new
                // results are added.
                day.LayoutedEvents.Clear();
                foreach (var evt in layoutedEvents)
                {
                    day.LayoutedEvents.Add(evt);
                }
            }
        }
        
        public int GetDayIndexFromX(double x)
        {
            // Passes the time-label width and left margin here, but GetXForDayIndex gets only the
            // column width.
            return _viewportCalculator.GetDayIndexFromX(x, DayColumnWidth, Configuration.TimeLabelsWidth, Configuration.ContentsMargin.Left);
        }
        
        public double GetXForDayIndex(int dayIndex)
        {
            return _viewportCalculator.GetXForDayIndex(dayIndex, DayColumnWidth);
        }
        
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName fills in the calling property's name when none is given.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
