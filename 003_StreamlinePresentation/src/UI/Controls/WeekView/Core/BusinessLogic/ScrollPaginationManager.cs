/*
 * Computes where the previous or next page of days begins by shifting the current page's first
 * date by the page size, backward or forward.
 */
using System;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic
{
    public class ScrollPaginationManager
    {
        /// <summary>
        /// A preload threshold of three days is used when the constructor gets no value.
        /// </summary>
        private const int DefaultPreloadDaysThreshold = 3;

        private readonly int _preloadDaysThreshold;

        public ScrollPaginationManager(int preloadDaysThreshold = DefaultPreloadDaysThreshold)
        {
            _preloadDaysThreshold = preloadDaysThreshold;
        }

        public DateTime GetPreviousPageInitDate(DateTime currentInitDate, int pageSize)
        {             
            // A page size of 7 moves the start one week back.
            return currentInitDate.AddDays(-pageSize);
        }

        public DateTime GetNextPageInitDate(DateTime currentInitDate, int pageSize)
        {         
            return currentInitDate.AddDays(pageSize);
        }
    }
}
