using Streamline.Presentation.Services;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using FileInfo = Zenralix.Interfaces.Presenters.PresenterItems.Beans.FileInfo;

namespace Streamline.Presentation.UI.ViewModels.COForm;

/// <summary>
/// What is done with the record: the form's actions (update sends the record, delete asks first,
/// attachments lists the record's files to open or add to, the object's own actions), the comments
/// and files added to a field, and the related lists opened from the form.
/// </summary>
public partial class COFormViewModel
{
    /// <summary>
    /// Local ids of the files attached here until the server gives theirs.
    /// </summary>
    private static int _lastTempAttachmentId;

    private void AttachActions()
    {
        _actions.ShowSpinner = message => SpinnerService.Instance.ShowSpinner(message);
        _actions.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        _actions.ShowLockMessage = message => OnMain(() => ShowAlert(string.Empty, message));
        // Only messages of type "error" get a title.
        _actions.ShowMessage = (message, type) => OnMain(() => ShowAlert(type == "error" ? L("error", "Error") : string.Empty, message));
        _actions.OpenForm = (coId, ciId, viewId, _, _, _, _, _) => OpenForm(coId, ciId, viewId);
        // replace: true, so the form opened again takes this one's place.
        _actions.ReOpenForm = (coId, ciId, viewId, _, _, _, _, _, _) => OpenForm(coId, ciId, viewId, replace: true);
        _actions.OpenView = (coId, viewId, _) => OpenView(coId, viewId);
        _actions.OpenMapView = OpenMapView;
        _actions.GoBack = Close;
        _actions.CloseForm = Close;
        _actions.RefreshForm = () => OnMain(() => SetUp(SetUpPresenterSource.FormSync));
        // Send leaves the main thread before the form is sent.
        _actions.CustomActionUpdate = () => Send(false);
        _actions.CustomActionCreate = () => Send(true);
        _actions.CustomActionDelete = (coId, ciId) =>
        {
            // The question goes over the form, not under the action's spinner.
            SpinnerService.Instance.HideSpinner();
            _presenter.CoFormDeleteOperation.DeleteFormWithConfirm(coId, ciId);
        };
        _actions.OpenAttachments = (coId, ciId) => OnMain(() => ShowAttachmentsAsync(coId, ciId));
        // The actions are checked with the send operation's required-fields test.
        _actions.SysDefBeforeFunc = _presenter.CoFormSendOperation.AllRequiredFieldAreFilled;
        _related.ShowSpinner = message => SpinnerService.Instance.ShowSpinner(message);
        _related.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        _related.ShowMessage = (title, message) => OnMain(() => ShowAlert(title, message));
        // The title is dropped; the message is shown as an error toast.
        _related.ShowToast = (title, message) => _ = ToastService.ShowErrorAsync(message);
        _related.OpenRelatedView = (list, formId) => Navigate(
            $"{GridRoute}?coId={list.CoId}&viewId={list.ViewId}&relatedId={list.Id}&parentCoId={CoId}&parentCiId={CiId}&fieldId={list.FieldId}&formId={formId}");
    }

    private void AttachRecordOperations()
    {
        var send = _presenter.CoFormSendOperation;
        send.ShowSpinner = message => SpinnerService.Instance.ShowSpinner(message);
        send.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        send.ShowSendOperationResult = (status, message) => OnMain(async () =>
        {
            // On failure the form stays open with its edits; on success a toast is shown and the
            // form closes.
            if (status != SendOperationStatus.Success)
            {
                await ShowAlert(L("error", "Error"), message);
                return;
            }

            _ = ToastService.ShowSuccessAsync(message);
            Close();
        });

        var delete = _presenter.CoFormDeleteOperation;
        delete.ShowSpinner = message => SpinnerService.Instance.ShowSpinner(message);
        delete.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        delete.ShowConfirmDialog = (coId, ciId, proceed) => OnMain(async () =>
        {
            // The delete goes ahead only on "Yes"; "No", or no page to ask on, does nothing.
            if (await AskAsync(L("delete", "Delete"), L("delete_record_confirm", "Delete this record?")))
                proceed(coId, ciId);
        });
        delete.ShowDeleteOperationResult = (status, message) => OnMain(async () =>
        {
            // A delete kept offline closes the form just as a sent one does.
            if (status is DeleteOperationStatus.Success or DeleteOperationStatus.SuccessOffline)
            {
                _ = ToastService.ShowSuccessAsync(message);
                Close();
                return;
            }

            await ShowAlert(L("error", "Error"), message);
        });

        var attach = _presenter.CoCreateAttachmentOperation;
        attach.ShowSpinner = () => SpinnerService.Instance.ShowSpinner(L("please_wait", "Please wait..."));
        attach.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        attach.ShowMessage = message => _ = ToastService.ShowInfoAsync(message);

        var comment = _presenter.CoCreateCommentOperation;
        comment.ShowSpinner = message => SpinnerService.Instance.ShowSpinner(message);
        comment.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        comment.ShowMessage = message => _ = ToastService.ShowInfoAsync(message);
        comment.CustomCommentAttached = () => _ = ToastService.ShowSuccessAsync(L("comment_added", "Comment added"));

        _attachments.StartLoading = () => SpinnerService.Instance.ShowSpinner(L("loading", "Loading..."));
        _attachments.UpdateLoadingMessage = message => SpinnerService.Instance.ChangeMessage(message);
        _attachments.StopLoading = () => SpinnerService.Instance.HideSpinner();
        _attachments.ShowMessage = (title, message) => OnMain(() => ShowAlert(title, message));
    }

    private void Send(bool create) => Task.Run(() =>
    {
        if (create)
            _presenter.CoFormSendOperation.SendCreateForm();
        else
            _presenter.CoFormSendOperation.SendUpdateForm();
    });

    private async Task AddCommentAsync(int fieldId, string fieldName)
    {
        var text = await PromptAsync(L("comment", "Comment"), fieldName, string.Empty, Keyboard.Text);
        // An empty or whitespace-only comment is not sent.
        if (!string.IsNullOrWhiteSpace(text))
            _ = Task.Run(() => _presenter.CoCreateCommentOperation.CreateComment(text, fieldId));
    }

    /// <summary>
    /// A file the user picks, attached to the field (0: to the record).
    /// </summary>
    private async Task AddAttachmentAsync(int fieldId)
    {
        var picked = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = L("add_attachment", "Add attachment") });
        if (picked == null)
            return;
        var file = new FileInfo
        {
            TempId = Interlocked.Decrement(ref _lastTempAttachmentId),
            Name = picked.FileName,
            AbsolutePath = picked.FullPath,
            FileBytes = await File.ReadAllBytesAsync(picked.FullPath)
        };
        _ = Task.Run(() => _presenter.CoCreateAttachmentOperation.CreateAttachments([file], fieldId));
    }

    /// <summary>
    /// The record's files by name, to open one, or to add one to the record.
    /// </summary>
    private async Task ShowAttachmentsAsync(int coId, int ciId)
    {
        var items = await Task.Run(() => _attachments.MakeAttachmentItems(coId, ciId));
        var add = L("add_attachment", "Add attachment");
        var names = items.Select(AttachmentName).ToList();
        // Add is listed last, after the files.
        var choice = await ChooseAsync(L("attachments", "Attachments"), [.. names, add]);
        if (choice == add)
            await AddAttachmentAsync(0);
        else if (choice != null)
            await OpenAttachmentAsync(items[names.IndexOf(choice)], coId, ciId);
    }

    /// <summary>
    /// Opens the file with the phone's viewer, after downloading it when it is not on the phone yet.
    /// </summary>
    private async Task OpenAttachmentAsync(CustomAttachmentItem item, int coId, int ciId)
    {
        if (!File.Exists(item.LocalAbsolutePath))
        {
            var downloaded = new TaskCompletionSource();
            // The download reports back through NeedUpdate, which this replaces.
            _attachments.NeedUpdate = () => downloaded.TrySetResult();
            await Task.Run(() => _attachments.DownloadAttachmentFile(item.Id, coId, ciId));
            try
            {
                await downloaded.Task.WaitAsync(PickerPatience);
            }
            catch (TimeoutException)
            {
                // If the download does not finish in time, nothing is opened.
                return;
            }

            // The list is built again to read the downloaded file's path; if the item is gone or
            // its file is still missing, nothing opens.
            item = (await Task.Run(() => _attachments.MakeAttachmentItems(coId, ciId))).FirstOrDefault(i => i.Id == item.Id);
            if (!File.Exists(item?.LocalAbsolutePath))
                return;
        }

        await Launcher.Default.OpenAsync(new OpenFileRequest(AttachmentName(item), new ReadOnlyFile(item.LocalAbsolutePath)));
    }

    private static string AttachmentName(CustomAttachmentItem item) =>
        Path.GetFileName(!string.IsNullOrEmpty(item.LocalAbsolutePath) ? item.LocalAbsolutePath : item.Url ?? $"#{item.Id}");
}
