/*
 * Adds a comment to a field of a custom object instance. The text is trimmed, a spinner is shown,
 * and a background task posts the comment through the instance controller using the form's object
 * and instance ids. On a success status the comment is also appended to the field's local comment
 * list, using the server's copy when the cached instance already holds it. Afterwards the spinner
 * is hidden, CustomCommentAttached fires and a result message is shown, all from the background
 * task, so these callbacks run off the calling thread.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard
{
    public class CustomObjectCreateCommentOperation : ICustomObjectCreateCommentOperation
    {
        /// <summary>
        /// Timestamp pattern for locally built comments, always formatted with the en-GB culture so
        /// the text does not depend on the device culture.
        /// </summary>
        private const string CommentDateFormat = "yyyy-MM-dd HH:mm";
        readonly ICustomInstanceController _customInstanceController;
        readonly IL10NProvider _l10NProvider;
        readonly ICustomObjectFormPresenterData _formPresenterData;
        readonly IServerTimeProviderReadOnly _serverTimeProvider;
        readonly IUserProfileController _userProfileController;
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectCreateCommentOperation>();

        /// <summary>
        /// Each callback defaults to a no-op action, so the background task can call them directly
        /// even if the presenter never assigns them.
        /// </summary>
        public Action<string> ShowSpinner { get; set; } = ActionStub.NullAction;
        public Action HideSpinner { get; set; } = ActionStub.NullAction;
        public Action<string> ShowMessage { get; set; } = ActionStub.NullAction;
        public Action CustomCommentAttached { get; set; } = ActionStub.NullAction;

        public CustomObjectCreateCommentOperation(
            ICustomInstanceController customInstanceController,
            ICustomObjectFormPresenterData formPresenterData,
            IL10NProvider l10NProvider,
            IServerTimeProviderReadOnly serverTimeProvider,
            IUserProfileController userProfileController
            )
        {
            _customInstanceController = customInstanceController;
            _formPresenterData = formPresenterData;
            _l10NProvider = l10NProvider;
            _serverTimeProvider = serverTimeProvider;
            _userProfileController = userProfileController;
        }

        public void CreateComment(string comment, ICustomObjectFormAdapterItem field)
        {
            var normalizeComment = comment.Trim();

            ShowSpinner?.Invoke(_l10NProvider.GetStringFor("pls_wait_adding_comment", "Please, wait. Adding comment..."));
            Task.Factory.StartNew(() =>
            {
                var resultOp = CreateRemoteComment(normalizeComment, field.FieldId);

                // Ok, Accepted and Created all count as success; any other status skips the local
                // update but still reaches the reporting steps below.
                if (resultOp.Status == Statuses.ResourceAccess.Ok
                    || resultOp.Status == Statuses.ResourceAccess.Accepted
                    || resultOp.Status == Statuses.ResourceAccess.Created)
                {
                    AddCommentToFieldItem(resultOp.Id, normalizeComment, field);
                }

                // These run for every status, so CustomCommentAttached fires even when the server
                // rejected the comment.
                HideSpinner();
                CustomCommentAttached();
                ConstructAndShowMessage(resultOp);
            });
        }

        /// <summary>
        /// Resolves the form item by FieldId; when no item matches, the call returns with no
        /// spinner, request or message.
        /// </summary>
        public void CreateComment(string comment, int fieldId)
        {
            var field = _formPresenterData.FormItems.FirstOrDefault(x => x.FieldId == fieldId);

            if (field != null)
            {
                CreateComment(comment, field);
            }
        }

        private void AddCommentToFieldItem(long id, string comment, ICustomObjectFormAdapterItem field)
        {
            if (field != null)
            {
                try
                {
                    // Display name is the profile's user name and surname joined by one space.
                    var userName = _userProfileController.UserProfile.UserName + " " + _userProfileController.UserProfile.Surname;

                    // Fallback item with a random int id taken from a new Guid's hash; the server
                    // id returned by the request is used only for the lookup below.
                    var commentItem = new CustomCommentItem
                    {
                        Id = Guid.NewGuid().GetHashCode(),
                        Comment = comment,
                        IsCurrentUser = true,
                        CreatedAt = _serverTimeProvider.CurrentTime.ToString(CommentDateFormat, CultureInfo.GetCultureInfo("en-GB")),
                        CreatedBy = userName
                    };

                    // If the cached instance already contains the server-created comment, matched
                    // by the returned id, a copy of it replaces the fallback, with only
                    // IsCurrentUser and CreatedBy overridden.
                    var objInstance = _customInstanceController.GetInstanceBy(_formPresenterData.ObjectId, _formPresenterData.InstanceId);
                    if (objInstance?.Comments?.Any(x => x.Id == id) == true)
                    {
                        var comm = objInstance.Comments?.FirstOrDefault(x => x.Id == id);

                        commentItem = new CustomCommentItem(comm)
                        {
                            IsCurrentUser = true,
                            CreatedBy = userName
                        };
                    }
                    
                    field.FieldComments.Add(commentItem);
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed, so CreateComment still hides the spinner,
                    // raises CustomCommentAttached and shows the message.
                    Logger.Error(e.Message + " " + e.StackTrace, e);
                }
            }
        }

        private void ConstructAndShowMessage(ResourceOperationResult result)
        {
            var message = _l10NProvider.GetStringFor("comment_successfully_added", "Comment successfully added");

            if (result.Status != Statuses.ResourceAccess.Ok
                && result.Status != Statuses.ResourceAccess.Created
                && result.Status != Statuses.ResourceAccess.Accepted)
            {
                // A failure shows the server's error text, or the localized generic error when
                // that text is null or empty.
                message = string.IsNullOrEmpty(result.ErrorMessage) ? _l10NProvider.GetStringFor("error", "Error!") : result.ErrorMessage;
            }

            ShowMessage(message);
        }

        private ResourceOperationResult CreateRemoteComment(string comment, int fieldId)
        {
            // Blocking call, reached only from the background task in CreateComment.
            return _customInstanceController.CreateCommentsSync(_formPresenterData.ObjectId, _formPresenterData.InstanceId, comment, fieldId);
        }

    }
}
