/*
 * Adds a comment to a form field, picked by adapter item or by field id. The view sets the
 * spinner, message and CustomCommentAttached callbacks.
 */
using Zenralix.Interfaces.Presenters.PresenterItems;
using System;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
    public interface ICustomObjectCreateCommentOperation
    {
        /// <summary>
        /// Takes the spinner text, unlike the attachment operations' parameterless ShowSpinner.
        /// </summary>
        Action<string> ShowSpinner { get; set; }
        Action HideSpinner { get; set; }
        Action<string> ShowMessage { get; set; }

        Action CustomCommentAttached { get; set; }

        void CreateComment(string comment, ICustomObjectFormAdapterItem field);
        void CreateComment(string comment, int fieldId);
    }
}
