/*
 * Handles value entry on form fields. A touch arrives by field alias or by field id, with the
 * section defaulting to Usual, or as an RTL item. The implementation then opens one of the dialog
 * callbacks the view has set. Most dialogs take a continuation that the view calls with the chosen
 * value, which the operation applies. FieldValueChangeEvent reports the changed field as an int.
 * ExecuteOnChangeCallbacks lets the view plug in on-change handling keyed by a string and an int.
 * Text entered outside a dialog is pushed back through SetTextValueBy.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
    public interface ICustomObjectFormEnterValueOperation
    {
        Action<string> ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowErrorMessage { get; set; }
        Action<string> ShowInfoToast { get; set; }
        Action<string> ShowWarningToast { get; set; }
        Action<string> UpdateLoadingMessage { get; set; }
		event EventHandler<IntEventArgs> FieldValueChangeEvent;

        #region dialogs       
        Action UnknownRowType { get; set; }
        Action<string> ShowHint { get; set; }
        /// <summary>
        /// The first argument is a validator with the same Tuple of bool and message shape as
        /// IEnterValueValidator's checks. It is followed by two strings, a KeyboardTypes value,
        /// another string and a nullable int.
        /// </summary>
        Action<Func<string, Tuple<bool, string>>, string, string, KeyboardTypes, string, int?> ShowEditTextDialog { get; set; }
        Action<string, string> ShowReadOnlyTextDialog { get; set; }
        /// <summary>
        /// Yes or no choice; the continuation receives the chosen bool.
        /// </summary>
        Action<Action<bool>, string, string> ShowOptionsDialogBoolean { get; set; }
        /// <summary>
        /// Single choice: the continuation receives one OptionItem picked from the list.
        /// </summary>
        Action<Action<OptionItem>, string, IList<OptionItem>, string> ShowOptionsDialog { get; set; }
        /// <summary>
        /// Multiple choice: the continuation receives the chosen OptionItem list, and the dialog
        /// also gets two lists.
        /// </summary>
        Action<Action<IList<OptionItem>>, string, IList<OptionItem>, IList<OptionItem>> ShowMultiselectOptionsDialog { get; set; }
        Action<Action<string>, string, string, bool> ShowDateTimePickerDialog { get; set; }
        Action<Action<bool>, CustomObjectFormItem, string> ShowTextSignatureDialog { get; set; }
        /// <summary>
        /// Gets the current signature bytes, a flag, a continuation for the new bytes and
        /// WatermarkArgs.
        /// </summary>
        Action<byte[], bool, Action<byte[]>, WatermarkArgs> ShowSignatureDialog { get; set; }
        /// <summary>
        /// Marked Obsolete, so the compiler warns at each use. ShowReferenceGridViewDialog is the
        /// other reference picker here.
        /// </summary>
        [Obsolete]
        Action<Action<FormItemValue>, string, IList<FormItemValue>, Func<string, int, IList<FormItemValue>>, int> ShowReferenceDialog { get; set; }
        Action<Action<int>, int, IList<CustomObjectFormItem>> ShowReferenceGridViewDialog { get; set; }
        Action<Action<string>, string, string, IList<JournalItem>> ShowJournalDialog { get; set; }
        /// <summary>
        /// Same signature as OpenRtlView: one shows the RTL choice as a dialog and the other as a
        /// view. Both hand back an id list and an int.
        /// </summary>
        Action<FormParams, RelatedItemParams, bool, IList<int>, Action<IList<int>, int>> ShowRtlDialog { get; set; }
        Action<FormParams, RelatedItemParams, bool, IList<int>, Action<IList<int>, int>> OpenRtlView { get; set; }
        Action<string, string, IList<DialogAction>> ShowRequestDialog { get; set; }
        /// <summary>
        /// Gets an int, a flag and a continuation that receives a string.
        /// </summary>
        Action<int, bool, Action<string>> ShowFileFieldValue { get; set; }
        Action<int, string, string, bool> ShowGeoJsonDialog { get; set; }
        Action<string, string, string> ShowFormattedTextDialog { get; set; }
        Action<CustomObjectFormItem, Action<string>> ShowConnectorGraphDialog { get; set; }
		/// <summary>
		/// Five-int form navigation, the same shape as ICoReportPresenter's OpenMapCo2View
		/// callback.
		/// </summary>
		Action<int, int, int, int, int> OpenForm { get; set; }
        Action<Action<string>, string, string> ShowFaIconDialog { get; set; }
        #endregion

        #region callbacks
        /// <summary>
        /// Returns a bool for a string and an int. Implementations call it when a value changes.
        /// </summary>
        Func<string, int, bool> ExecuteOnChangeCallbacks { get; set; }
        #endregion

        #region global referencies

        /// <summary>
        /// Global reference flow: first choose a model here; the continuation gets two ints.
        /// </summary>
        Action<FormParams, int, Action<int, int>> ShowGlobalReferenceChooseModelDialog { get; set; }

        /// <summary>
        /// Grid picker for a global reference; its continuation also gets two ints.
        /// </summary>
        Action<FormParams, RelatedItemParams, Action<int, int>> ShowGlobalReferenceGridViewDialog { get; set; }

        #endregion

        /// <summary>
        /// Lookup by alias; the overload below takes the numeric field id. Both default the section
        /// to Usual.
        /// </summary>
        void OnTouchedFormField(string fieldAlias, FormSections section = FormSections.Usual);
        void OnTouchedFormField(int fieldId, FormSections section = FormSections.Usual);
        void OnTouchedFormRtlItem(int fieldId, int rtlItem);
        /// <summary>
        /// Gets the touched field's id and its edited text.
        /// </summary>
        void SetTextValueBy(int fieldIdOfTouchField, string editableText);
    }
}
