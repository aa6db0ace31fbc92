/*
 * Lays out one day's events in a column. Each event becomes an EventLayoutInfo. Its Y and Height
 * come from its start and end time of day, scaled by the configured hour height and inset by the
 * item margins. A sweep over those vertical spans then collects groups of events that overlap in
 * time. The largest group splits the column width evenly, and each later group fits its unplaced
 * events into the horizontal gaps its already placed members leave.
 */
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic
{
    public class EventLayoutManager
    {
        /// <summary>
        /// Supplies HourHeight and ItemMargin for every position and size computed here.
        /// </summary>
        private readonly WeekViewConfiguration _config;

        public EventLayoutManager(WeekViewConfiguration config)
        {
            _config = config;
        }

        public List<EventLayoutInfo> LayoutEventsForDay(List<WeekViewEvent> events, double dayColumnWidth)
        {
            var layoutInfos = new List<EventLayoutInfo>();
            if (events.Count == 0)
            {
                return layoutInfos;
            }

            foreach (var e in events)
            {
                var layoutInfo = new EventLayoutInfo(e);

                // Time of day as fractional hours, e.g. 9:30 gives 9.5; seconds are dropped.
                double start = e.IntraStartDate.Hour + (double)e.IntraStartDate.Minute / 60;
                double end = e.IntraEndDate.Hour + (double)e.IntraEndDate.Minute / 60;

                // An event whose end falls on another day of the month is cut at midnight, so its
                // box stops at the column's bottom.
                if (e.IntraEndDate.Day != e.IntraStartDate.Day)
                {
                    end = 24;
                }

                layoutInfo.X = _config.ItemMargin.Left;
                // With HourHeight 60 and margins of 2, an event from 9:30 to 11:00 gets Y = 9.5 ×
                // 60 + 2 = 572 and Height = 1.5 × 60 − 4 = 86.
                layoutInfo.Y = (start * _config.HourHeight) + _config.ItemMargin.Top;
                layoutInfo.Width = dayColumnWidth - _config.ItemMargin.Left - _config.ItemMargin.Right;
                layoutInfo.Height = ((end - start) * _config.HourHeight) - _config.ItemMargin.Top - _config.ItemMargin.Bottom;

                layoutInfos.Add(layoutInfo);
            }

            // Up to here every event spans the full column width; overlap handling narrows and
            // shifts them in place.
            AdjustForOverlaps(layoutInfos, dayColumnWidth);

            return layoutInfos;
        }

        private void AdjustForOverlaps(List<EventLayoutInfo> layoutInfos, double dayColumnWidth)
        {
            if (layoutInfos.Count <= 1)
            {
                return;
            }

            var (maxOverlapsCount, overlappedGroups) = GroupOverlappingEvents(layoutInfos);

            // A peak of one concurrent event means nothing overlaps, so each event keeps the full
            // width.
            if (maxOverlapsCount <= 1)
            {
                return;
            }

            // The largest group is placed first, and its size sets the slot width for every later
            // group; equal sizes keep sweep order because the sort is stable.
            var overlappedGroupsOrdered = overlappedGroups
                .OrderByDescending(group => group.Count)
                .ToList();

            var adjustedItems = new HashSet<EventLayoutInfo>();

            var initialOverlappedItems = overlappedGroupsOrdered[0];

            SetAdjustedLayout(dayColumnWidth, initialOverlappedItems, 0, adjustedItems);

            for (int i = 1; i < overlappedGroupsOrdered.Count; i++)
            {
                var group = overlappedGroupsOrdered[i];
                var newItems = new List<EventLayoutInfo>();
                var adjustedRanges = new List<(double Start, double End)>();

                foreach (var item in group)
                {
                    // Members placed by an earlier group keep their position, and their X spans
                    // mark space this group must leave free.
                    if (adjustedItems.Contains(item))
                    {
                        adjustedRanges.Add((item.X, item.X + item.Width));
                    }
                    else
                    {
                        newItems.Add(item);
                    }
                }

                if (adjustedRanges.Count == 0)
                {
                    SetAdjustedLayout(dayColumnWidth, group, 0, adjustedItems);
                    continue;
                }

                // Every member of this group is already placed, so nothing is left to do.
                if (newItems.Count == 0)
                {
                    continue;
                }

                var availableRanges = GetAvailableRanges(0, dayColumnWidth, adjustedRanges);

                // Slot width comes from the largest group, e.g. 300 / 2 = 150.
                var maxOverlap = dayColumnWidth / initialOverlappedItems.Count;

                var itemIdx = 0;
                int rangeIdx;
                for (rangeIdx = 0; itemIdx < newItems.Count && rangeIdx < availableRanges.Count; rangeIdx++)
                {
                    var (Start, End) = availableRanges[rangeIdx];
                    double width = End - Start;
                    // This gives how many new items this gap holds, rounded. A 152-wide gap with
                    // 150-wide slots holds 1. A gap narrower than half a slot holds 0 and is
                    // passed over.
                    int itemsToFit = (int)Math.Round(width / maxOverlap);

                    // If all remaining items fit, they share the gap's whole width. Otherwise this
                    // gap takes its count and the loop moves to the next gap. Items still left
                    // when the gaps run out keep their earlier X and Width.
                    if (newItems.Count - itemIdx <= itemsToFit)
                    {
                        var startPointItems = newItems.Skip(itemIdx).ToList();
                        SetAdjustedLayout(width, startPointItems, Start, adjustedItems);
                        break;
                    }
                    else
                    {
                        var endPointItems = newItems.Skip(itemIdx).Take(itemsToFit).ToList();
                        SetAdjustedLayout(width, endPointItems, Start, adjustedItems);
                        itemIdx += itemsToFit;
                    }
                }
            }
        }

        private (int MaxOverlaps, List<List<EventLayoutInfo>> OverlappedGroups) GroupOverlappingEvents(List<EventLayoutInfo> events)
        {
            int maxOverlaps = 0;
            int current = 0;
            // This is a sweep line: starts are sorted by top edge and ends by bottom edge. A start
            // before the next end adds an active event; otherwise the earliest-ending event
            // leaves. A start equal to an end is handled as the end first, so touching events do
            // not overlap.
            var eventsStart = events.OrderBy(e => e.Y).ToList();
            var eventsEnd = events.OrderBy(e => e.Y + e.Height).ToList();
            int i = 0, j = 0;

            var pairs = new List<List<EventLayoutInfo>>();
            var tmp = new List<EventLayoutInfo>();

            bool wasOvelapped = false;

            // Example: A 9–11, B 10–12 and C 11:30–13 give groups [A,B] and [B,C] and a peak of 2.
            while (i < events.Count && j < events.Count)
            {
                if (eventsStart[i].Y < eventsEnd[j].Y + eventsEnd[j].Height)
                {
                    current++;
                    maxOverlaps = Math.Max(maxOverlaps, current);

                    wasOvelapped = true;

                    tmp.Add(eventsStart[i]);
                    i++;
                }
                else
                {
                    current--;

                    // On the first end after new starts, the active set is saved if it holds at
                    // least two events. The flag then blocks further saves until another event
                    // starts.
                    if (wasOvelapped && tmp.Count > 1)
                    {
                        pairs.Add(new List<EventLayoutInfo>(tmp));
                        wasOvelapped = false;
                    }

                    tmp.Remove(eventsEnd[j]);
                    j++;
                }
            }

            // The loop stops once all starts are consumed, so the events still active form the
            // last group.
            if (tmp.Count > 1)
            {
                pairs.Add(tmp);
            }

            return (maxOverlaps, pairs);
        }

        private void SetAdjustedLayout(double fullWidth, List<EventLayoutInfo> items, double startX, HashSet<EventLayoutInfo> adjustedItems)
        {
            // Splits fullWidth into equal slots from startX. With 300 over two items and margins
            // of 2, the items get X = 2 and X = 152, each 146 wide.
            double itemWidth = fullWidth / items.Count;
            double itemWidthWithMargin = itemWidth - _config.ItemMargin.Left - _config.ItemMargin.Right;

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];

                item.X = startX + _config.ItemMargin.Left + (i * itemWidth);
                item.Width = itemWidthWithMargin;

                adjustedItems.Add(item);
            }
        }

        private List<(double, double)> GetAvailableRanges(double sectionMin, double sectionMax, List<(double Start, double End)> adjustedRanges)
        {
            var availableRanges = new List<(double Start, double End)>
            {
                (sectionMin, sectionMax),
            };

            var sortedRanges = adjustedRanges
                .OrderBy(r => r.Start)
                .ToList();

            // Each occupied span, taken in order of start, cuts the last free range. If it starts
            // more than both margins past that range's start, the part before it stays free. The
            // part after it stays free too, unless the span reaches the range end within the right
            // margin. If it starts earlier but ends inside, the free range starts at its end
            // instead.
            foreach (var (rangeStart, rangeEnd) in sortedRanges)
            {
                var (lastRangeStart, lastRangeEnd) = availableRanges[availableRanges.Count - 1];
                double minRangeWidth = _config.ItemMargin.Left + _config.ItemMargin.Right;

                if (rangeStart > lastRangeStart + minRangeWidth)
                {
                    availableRanges.RemoveAt(availableRanges.Count - 1);

                    // Example: free (0, 300) and occupied (152, 298) with margins of 2 leave only
                    // (0, 152).
                    if (rangeEnd + _config.ItemMargin.Right >= lastRangeEnd)
                    {
                        availableRanges.Add((lastRangeStart, rangeStart));
                    }
                    else
                    {
                        availableRanges.Add((lastRangeStart, rangeStart));
                        availableRanges.Add((rangeEnd, lastRangeEnd));
                    }
                }
                else if (rangeEnd > lastRangeStart)
                {
                    availableRanges.RemoveAt(availableRanges.Count - 1);
                    availableRanges.Add((rangeEnd, lastRangeEnd));
                }
            }

            return availableRanges;
        }
    }
}
