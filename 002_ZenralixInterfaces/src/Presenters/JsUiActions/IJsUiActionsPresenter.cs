/*
 * Exposes the UI interactions a script may need as settable delegates: alerts, confirm and prompt
 * dialogs, coordinates, a scanner, a signature, list and record pickers, and opening a form. The
 * Func hooks hand their result straight back to the caller, so whoever assigns them must produce
 * the answer before returning.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Interfaces.Presenters.JsUiActions
{
    public interface IJsUiActionsPresenter
    {
        Action<string, AlertType> AlertAction { get; set; }
        
        Action<string> PopUpAlertAction { get; set; }

        Func<string, bool> ConfirmFunc { get; set; }

        Func<string, object, object> PromptFunc { get; set; }

        Func<IJsCoordinates> GetAccurateCoordinatesFunc { get; set; }

        Func<double, double, string, IJsCoordinates> AskActualCoordinatesFunc { get; set; }

        Func<string, string> QrBarcodeScannerFunc { get; set; }
        
        Func<int, int, bool> SignatureFunc { get; set; }
        
        Func<string, string, IList<KeyValuePair<string, object>>, object> OpenListDialogFunc { get; set; }
        
        Func<IList<ICustomFieldReferenceData>, IdsPair> OpenPickRecordDialogFunc { get; set; }
        
        /// <summary>
        /// Takes two ids and a CustomInstance and returns a CustomActionResult, so the caller gets
        /// the form's outcome as the return value.
        /// </summary>
        Func<int, int, CustomInstance, CustomActionResult> OpenFormAndWaitResultFunc { get; set; }
    }
}
