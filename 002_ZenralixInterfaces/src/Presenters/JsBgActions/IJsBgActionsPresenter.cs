/*
 * Declares a presenter for actions started from JavaScript. It pairs settable delegate hooks for
 * map mode, forms, views, back navigation and map coordinates with methods that create or open
 * records on a view. The host assigns the delegates, and the methods take object, view and record
 * ids plus input parameters.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Interfaces.Presenters.JsBgActions
{
    public interface IJsBgActionsPresenter
    {
        string FormMode { get; set; }

        Action<string> SetMapMode { get; set; }
        Action<int, int, string> OpenFormOnMap { get; set; }

        Action<int, int, int, int, string, AccessMode> OpenForm { get; set; }
        Action CloseFormOnMap { get; set; }

        Action GoBack { get; set; }

        Action<int, int, string, IDictionary<string, object>, AccessMode> OpenView { get; set; }

        Func<IJsCoordinates> GetMapViewCoordinates { get; set; }

        Func<string> GetMapMode { get; set; }

        /// <summary>
        /// The form mode is passed explicitly here, beside the settable FormMode property.
        /// </summary>
        void CreateOnView(int coId, int viewId, IList<KeyValuePair<string, object>> inputParams, string formMode);

        void OpenRecord(int coId, int ciId, int viewId, IList<KeyValuePair<string, object>> inputParams);

        void ResetActions();

        void SetParentIds(int parentCoId, int parentCiId, int parentFieldId);
    }
}
