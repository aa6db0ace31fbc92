/*
 * Extends a custom view with a global reference picker. Models are requested from a list of
 * reference field data, AddGlobalReferenceModelItem takes GlobalReferenceInfo, and items are
 * requested by object, view, qualifier and query.
 */
using System;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Presenters.CustomViews.Beans;

namespace Zenralix.Interfaces.Presenters.CustomViews
{
    public interface ICustomJsGlobalReferenceViewPresenter : ICustomViewPresenter
    {
        Action<GlobalReferenceInfo> AddGlobalReferenceModelItem { get; set; }

        void RequestModelsList(IList<ICustomFieldReferenceData> data);
        void RequestGlobalReferenceItems(int coId, int viewId, string qualifier, string query);
    }
}
