/*
 * Presenter for the new-event table. The view reads rows, activity names and site suggestions from
 * the read-only lists, and sets its own callbacks. It then pushes edits back by row index, picks a
 * site by int value and finally calls CreateEvent.
 */
using Zenralix.Interfaces.Presenters.CreateNewEvent.Beans;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CreateNewEvent
{
    public interface ICreateNewEventPresenter
    {
        Action UpdateTableView { get; set; }
        Action<string> SearchSite { get; set; }
        Action<string> ShowErrorMessage { get; set; }
        Action BackToScheduler { get; set; }
        IList<CreateNewEventTableItem> CreateNewEventTableItems { get; }
        IList<string> ActivitiesNames { get; }
        IList<AutoCompleteTableItem> SitesForAutocomplete { get; }

        void UpdateTableSource();
        void SetChosenSite(int value);
        void CreateEvent();
        /// <summary>
        /// The row is the index into CreateNewEventTableItems, and text is the new raw value.
        /// </summary>
        void ChangeTableItemValue(int row, string text);
    }
}
