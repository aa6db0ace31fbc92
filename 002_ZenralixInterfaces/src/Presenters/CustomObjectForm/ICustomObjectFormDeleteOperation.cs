/*
 * Deletes a form instance. The view sets a spinner with text, a result callback with
 * DeleteOperationStatus and text, and a confirm dialog. Deletion can go through that dialog, run
 * at once, or use custom start and success messages.
 */
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using System;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
    public interface ICustomObjectFormDeleteOperation
    {
        Action<string> ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<DeleteOperationStatus, string> ShowDeleteOperationResult { get; set; }
        /// <summary>
        /// Gets coId, ciId and a continuation that takes those same two ints, which the view runs
        /// once deletion is confirmed.
        /// </summary>
        Action<int, int, Action<int, int>> ShowConfirmDialog { get; set; }

        void DeleteFormWithConfirm(int coId, int ciId);
        void DeleteForm(int coId, int ciId);
        void DeleteForm(int coId, int ciId, string startOperationMessage, string successResultMessage);
        /// <summary>
        /// Separate entry point for an instance held locally; it takes the same coId and ciId pair.
        /// </summary>
        void CancelLocalInstance(int coId, int ciId);
    }
}
