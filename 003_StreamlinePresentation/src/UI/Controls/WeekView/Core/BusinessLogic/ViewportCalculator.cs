/*
 * Converts between horizontal pixel positions and day column indexes, sizes day columns to fit the
 * viewport, and picks the month that most of the visible days fall in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic
{
    public class ViewportCalculator
    {
        public int GetDayIndexFromX(double x, double dayColumnWidth, double timeLabelsWidth, double marginLeft)
        {
            // Removes the time label and margin offsets, then truncates to a whole column.
            // Example: x 250, labels 50, margin 0, width 100 gives 2. Positions left of the first
            // column clamp to 0; there is no upper bound.
            int index = (int)((x - timeLabelsWidth - marginLeft) / dayColumnWidth);
            return Math.Max(0, index);
        }

        public double GetXForDayIndex(int dayIndex, double dayColumnWidth)
        {
            // The result is relative to the first column, without the labels or margin.
            return dayIndex * dayColumnWidth;
        }

        public DateTime GetVisibleMonth(List<DateTime> days, int firstVisibleIndex, int lastVisibleIndex)
        {
            if (days.Count == 0 || firstVisibleIndex < 0 || lastVisibleIndex >= days.Count || firstVisibleIndex > lastVisibleIndex)
            {
                // An empty list or an invalid index range returns today's date, not the first of a
                // month.
                return DateTime.Today;
            }

            var monthCounts = new Dictionary<(int Year, int Month), int>();

            for (int i = firstVisibleIndex; i <= lastVisibleIndex; i++)
            {
                var day = days[i];
                var key = (day.Year, day.Month);

                if (monthCounts.ContainsKey(key))
                {
                    monthCounts[key]++;
                }
                else
                {
                    monthCounts[key] = 1;
                }
            }

            var maxCount = 0;
            (int Year, int Month) dominantMonth = (DateTime.Today.Year, DateTime.Today.Month);

            foreach (var kvp in monthCounts)
            {
                // A strict comparison keeps, on ties, whichever month the dictionary enumerates
                // first.
                if (kvp.Value > maxCount)
                {
                    maxCount = kvp.Value;
                    dominantMonth = kvp.Key;
                }
            }

            return new DateTime(dominantMonth.Year, dominantMonth.Month, 1);
        }

        public double CalculateDayColumnWidth(double viewportWidth, int numOfDays, double timeLabelsWidth, double marginLeft, double marginRight)
        {
            // Example: viewport 800, labels 50, margins of 25 each and 7 days gives 700 / 7 = 100.
            return (viewportWidth - timeLabelsWidth - marginLeft - marginRight) / numOfDays;
        }
    }
}
