/*
 * Declares a menu source: RequestLoad asks for data, SourceUpdatedEvent signals updates, and
 * GetItems and GetUserInfo read them.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.MoreMenu.Beans;

namespace Zenralix.Interfaces.Presenters.MoreMenu
{
    public interface IMoreMenuPresenter
    {
        event EventHandler SourceUpdatedEvent;

        void RequestLoad();
        IReadOnlyList<MoreMenuItemInfo> GetItems();
        MoreMenuUserInfo GetUserInfo();
    }
}
