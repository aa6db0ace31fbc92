/*
 * Declares the tab bar presenter: it builds the initial tabs asynchronously, builds the more-menu
 * and edit sources, applies tab edits, and raises events for redraws, tab removal, renaming and
 * the notifications badge.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.TabBar.Beans;

namespace Zenralix.Interfaces.Presenters.TabBar
{
    public interface ITabBarPresenter
    {
        event EventHandler NeedUpdateTabBarsEvent;
        event EventHandler SourceUpdatedEvent;
        event EventHandler<IntEventArgs> NeedRemoveTabEvent;
        event EventHandler<StringListEventArgs> NeedUpdateTabsNamesEvent;
        event EventHandler<IntEventArgs> ChangeNotificationsTabBadgeEvent;

        int UnreadNotificationsCount { get; }

        /// <summary>
        /// Async, so callers await the initial tab items before they show the bar.
        /// </summary>
        Task<IList<TabBarSectionItem>> BuildInitialTabBars();

        IList<TabBarSection> ConstructMoreMenu();
        IList<TabBarSection> ConstructEditTabBarSource();

        void UpdateTabBars(IList<TabBarSectionItem> items);
    }
}
