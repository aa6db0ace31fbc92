using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.JsUiActions;

namespace Zenralix.Implementations.Presenters.JsUiActions.Standard
{
    /// <summary>
    /// Every property starts with a handler that shows nothing and returns an empty answer, so a
    /// script's UI calls work before the host assigns real dialogs.
    /// </summary>
    public class JsUiActionsPresenterStandard : IJsUiActionsPresenter
    {
        public Action<String, AlertType> AlertAction { get; set; } = (m, t) => { };
        public Action<String> PopUpAlertAction { get; set; } = ActionStub.NullAction;
        /// <summary>
        /// The default confirmation is whatever ActionStub.NullFunc returns.
        /// </summary>
        public Func<String, Boolean> ConfirmFunc { get; set; } = ActionStub.NullFunc;
        public Func<String, Object, Object> PromptFunc { get; set; } = ActionStub.NullFunc;

        /// <summary>
        /// Both location handlers return null until replaced, so callers must handle a missing
        /// position.
        /// </summary>
        public Func<IJsCoordinates> GetAccurateCoordinatesFunc { get; set; } = () => null;
        public Func<Double, Double, String, IJsCoordinates> AskActualCoordinatesFunc { get; set; } = (lat, lng, msg) => null;

        public Func<String, String> QrBarcodeScannerFunc { get; set; } = (str) => null;
        /// <summary>
        /// By default the signature request reports false.
        /// </summary>
        public Func<Int32, Int32, Boolean> SignatureFunc { get; set; } = (coId, ciId) => false;
        public Func<String, String, IList<KeyValuePair<String, Object>>, Object> OpenListDialogFunc { get; set; } = (title, subtitle, items) => null;

        public Func<IList<ICustomFieldReferenceData>, IdsPair> OpenPickRecordDialogFunc { get; set; } = (data) => null;
        /// <summary>
        /// By default opening a form returns null, with no result to wait for.
        /// </summary>
        public Func<Int32, Int32, CustomInstance, CustomActionResult> OpenFormAndWaitResultFunc { get; set; } = (coId, ciId, instance) => null;
    }
}
