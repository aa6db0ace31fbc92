/*
 * Declares the event table presenter: it builds row data, an empty-list message and the event for
 * a touched row.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Events.Models;

namespace Zenralix.Interfaces.Presenters.SchedulerFe
{
    public interface ISchedulerFePresenter
    {
        string EmptySchedulerMessage { get; }

        IList<ISchedulerFeTableItem> PrepareEventViewData();

        Event GetCurTouchedEvent(int row);
    }
}
