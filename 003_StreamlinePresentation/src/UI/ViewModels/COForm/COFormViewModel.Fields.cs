using System.Globalization;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Implementations;
using Streamline.Presentation.UI.Views;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Streamline.Presentation.UI.ViewModels.COForm;

/// <summary>
/// Editing the fields: a tap on a row goes to the form's value entry, which asks through the
/// dialogs set here (a prompt for text and numbers, a list for options, yes/no and references, the
/// date and time pickers, the signature pad, the journal, the connector graph and geo editors) and
/// takes the answer.
/// </summary>
public partial class COFormViewModel
{
    /// <summary>
    /// How long the reference list or a file download may take before the wait gives up and nothing
    /// is chosen or opened.
    /// </summary>
    private static readonly TimeSpan PickerPatience = TimeSpan.FromSeconds(30);

    private readonly DateTimePickerService _dateTimePicker = new();

    /// <summary>
    /// An option tapped in a row, which the options dialog of that touch answers at once.
    /// </summary>
    private string _tappedOption;

    private ICustomObjectFormEnterValueOperation Enter => _presenter.CoFormEnterValueOperation;

    /// <summary>
    /// The touch runs off the main thread; the form answers through the dialogs set in
    /// AttachFields, which come back to the main thread through OnMain.
    /// </summary>
    private void TouchField(int fieldId, FormSections section) => Task.Run(() => Enter.OnTouchedFormField(fieldId, section));

    private void OnOptionSelected(object sender, string value)
    {
        // Set before the touch, so the options dialog this touch opens takes the tapped value
        // instead of showing the list.
        _tappedOption = value;
        TouchField(((COFormItemViewModel)sender).FieldId, FormSections.Header);
    }

    private void AttachFields()
    {
        var enter = Enter;
        enter.ShowSpinner = message => SpinnerService.Instance.ShowSpinner(message);
        enter.HideSpinner = () => SpinnerService.Instance.HideSpinner();
        enter.UpdateLoadingMessage = message => SpinnerService.Instance.ChangeMessage(message);
        enter.ShowErrorMessage = message => OnMain(() => ShowAlert(L("error", "Error"), message));
        enter.ShowInfoToast = message => _ = ToastService.ShowInfoAsync(message);
        enter.ShowWarningToast = message => _ = ToastService.ShowWarningAsync(message);
        enter.ShowHint = message => _ = ToastService.ShowInfoAsync(message);
        enter.UnknownRowType = () => { };
        // The dialog's last argument is not used.
        enter.ShowEditTextDialog = (check, title, subtitle, keyboard, value, _) => OnMain(() => EditTextAsync(check, title, subtitle, keyboard, value));
        enter.ShowReadOnlyTextDialog = (title, text) => OnMain(() => ShowAlert(title, text));
        enter.ShowOptionsDialogBoolean = (ok, title, value) => OnMain(async () =>
        {
            var yes = L("yes", "Yes");
            var choice = await ChooseAsync(title, [yes, L("no", "No")]);
            // A cancelled list gives null and calls nothing; the answer is handed back off the
            // main thread.
            if (choice != null)
                _ = Task.Run(() => ok(choice == yes));
        });
        enter.ShowOptionsDialog = (ok, title, options, value) => OnMain(async () =>
        {
            // Exchange clears the tapped value, so it answers only the first options dialog after
            // the tap. A tapped value that matches no option chooses nothing, and ok is not
            // called.
            var tapped = Interlocked.Exchange(ref _tappedOption, null);
            var option = tapped != null
                ? options.FirstOrDefault(o => o?.Value == tapped)
                : await ChooseAsync(title, options, o => o.Name);
            if (option != null)
                _ = Task.Run(() => ok(option));
        });
        enter.ShowMultiselectOptionsDialog = (ok, title, options, selected) => OnMain(async () =>
        {
            // The set starts from the values already selected and is changed in place as items are
            // ticked.
            var chosen = await ChooseManyAsync(title, options, o => o.Name, selected.Select(s => s.Value).ToHashSet(), o => o.Value);
            if (chosen != null)
                _ = Task.Run(() => ok(chosen));
        });
        enter.ShowDateTimePickerDialog = (ok, title, value, onlyDate) => OnMain(() => PickDateTimeAsync(ok, title, value, onlyDate));
        enter.ShowTextSignatureDialog = (ok, item, text) => OnMain(async () =>
        {
            var signed = await AskAsync(item.SignatureHeader ?? item.FieldName, string.IsNullOrEmpty(text) ? item.SignatureText : text);
            // Unlike the other dialogs, ok is called on a "No" as well, and with false when no
            // page can host the question.
            _ = Task.Run(() => ok(signed));
        });
        enter.ShowSignatureDialog = (image, readOnly, save, watermark) => OnMain(async () =>
        {
            var signature = await SignaturePadPage.SignAsync(watermark.Title, image, readOnly);
            if (signature != null)
                _ = Task.Run(() => save(signature));
        });
        enter.ShowReferenceGridViewDialog = (ok, fieldId, formItems) => OnMain(() => PickReferenceAsync(ok, fieldId, formItems));
        enter.ShowJournalDialog = (ok, title, value, entries) => OnMain(async () =>
        {
            // One line per entry, to the minute, with the author's name before the text.
            var journal = string.Join(Environment.NewLine, entries.Select(e => $"{e.Date:yyyy-MM-dd HH:mm} {e.Name} {e.Surname}: {e.Text}"));
            var message = await PromptAsync(title, journal, string.Empty, Keyboard.Text);
            // Only a non-empty new entry is passed on; cancel and an empty answer both add
            // nothing.
            if (!string.IsNullOrEmpty(message))
                _ = Task.Run(() => ok(message));
        });
        enter.ShowRtlDialog = (form, list, readOnly, selected, ok) => OnMain(() => PickRecordsAsync(form, list, readOnly, selected, ok));
        // Opening the list view uses the same picker as the dialog.
        enter.OpenRtlView = enter.ShowRtlDialog;
        enter.ShowRequestDialog = (title, message, actions) => OnMain(async () =>
        {
            var choice = await ChooseAsync(string.IsNullOrEmpty(message) ? title : $"{title}{Environment.NewLine}{message}", actions, a => a.Title);
            choice?.ItemAction?.Invoke();
        });
        enter.ShowGeoJsonDialog = (fieldId, title, value, readOnly) => OnMain(() =>
            int.TryParse(value, out var geoJsonId) ? GeoJsonFieldPage.ShowAsync(title, geoJsonId, CoId, CiId, fieldId, readOnly) : Task.CompletedTask);
        enter.ShowConnectorGraphDialog = (item, ok) => OnMain(async () =>
        {
            var graph = await ConnectorGraphPage.EditAsync(item);
            if (graph != null)
                _ = Task.Run(() => ok(graph));
        });
        enter.ShowFaIconDialog = (ok, title, value) => OnMain(async () =>
        {
            var icon = await PromptAsync(title, L("fa_icon_name", "FontAwesome icon name"), value ?? string.Empty, Keyboard.Text);
            // Only cancel skips; OK with nothing typed still passes an empty name.
            if (icon != null)
                _ = Task.Run(() => ok(icon.Trim()));
        });
        enter.OpenForm = (coId, ciId, viewId, _, _) => OpenForm(coId, ciId, viewId);
    }

    /// <summary>
    /// Asks for the text until the field takes it (or the prompt is cancelled); a refusal is shown
    /// with the field's reason and the text is asked for again.
    /// </summary>
    private async Task EditTextAsync(Func<string, Tuple<bool, string>> check, string title, string subtitle, KeyboardTypes keyboard, string value)
    {
        var text = value ?? string.Empty;
        while (true)
        {
            // After a refusal the prompt starts from the refused text, so it can be corrected
            // rather than retyped.
            text = await PromptAsync(title, subtitle, text, keyboard == KeyboardTypes.Text ? Keyboard.Text : Keyboard.Numeric);
            if (text == null)
                return;
            var answer = text;
            // The check runs off the main thread. Item1 accepts the text; otherwise Item2 is the
            // reason shown.
            var result = await Task.Run(() => check(answer));
            if (result.Item1)
                return;
            await ShowAlert(title, result.Item2);
        }
    }

    private async Task PickDateTimeAsync(Action<string> ok, string title, string value, bool onlyDate)
    {
        // An empty or unreadable value starts the pickers at now.
        var initial = !string.IsNullOrEmpty(value) && value.IsDateTime() ? value.ToDateTime() : DateTime.Now;
        var date = await _dateTimePicker.ShowDatePickerAsync(title, initial);
        if (date == null)
            return;
        // The time picker starts on the chosen date with the starting time of day; with onlyDate
        // the date picker's value is used as it is.
        var picked = onlyDate ? date : await _dateTimePicker.ShowTimePickerAsync(title, date.Value.Date + initial.TimeOfDay);
        if (picked == null)
            return;
        // Invariant culture, so the text does not follow the phone's calendar or separators.
        var text = picked.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        _ = Task.Run(() => ok(text));
    }

    /// <summary>
    /// The records the reference field may point to, as the reference view lists them, to choose
    /// one from.
    /// </summary>
    private async Task PickReferenceAsync(Action<int> ok, int fieldId, IList<CustomObjectFormItem> formItems)
    {
        var view = MauiProgram.Container.Get<ICustomReferenceViewPresenter>();
        var built = new TaskCompletionSource();
        var changed = false;
        // The list counts as built only when the spinner is hidden after the data set has changed;
        // a spinner hidden with no change keeps the wait going.
        void OnChanged(object sender, int count) => changed = true;
        view.DataSetChangedEvent += OnChanged;
        view.ShowSpinner = () => { };
        view.HideSpinner = () =>
        {
            if (changed)
                built.TrySetResult();
        };
        view.UpdateTitle = (_, _, _) => { };
        // The ids are read here, before the work leaves the main thread.
        var (coId, ciId) = (CoId, CiId);
        try
        {
            await Task.Run(() => view.RequestReferenceItems(coId, ciId, fieldId, 0, 0, string.Empty, 0, formItems));
            // On timeout the warning is logged and nothing is chosen.
            await built.Task.WaitAsync(PickerPatience);
        }
        catch (TimeoutException)
        {
            Logger.Warn($"The reference list of field {fieldId} was not built");
            return;
        }
        finally
        {
            // Unhooked on every path, the timeout included.
            view.DataSetChangedEvent -= OnChanged;
        }

        var rows = view.ViewSections.SelectMany(section => section.Items).ToList();
        var row = await ChooseAsync(L("select", "Select"), rows,
            r => r.Fields?.Select(f => f.VisibleValue).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? $"#{r.InstanceId}");
        if (row != null)
            _ = Task.Run(() => ok(row.InstanceId));
    }

    /// <summary>
    /// The records a reference-to-list field may hold, to tick; read-only, they are only shown.
    /// </summary>
    private async Task PickRecordsAsync(FormParams form, RelatedItemParams list, bool readOnly, IList<int> selected, Action<IList<int>, int> ok)
    {
        var picker = MauiProgram.Container.Get<ICustomRtlViewPresenter>();
        var records = await Task.Run(() => picker.RequestRtlInstances(form.CoId, form.CiId, form.ParentCoId, form.ParentCiId,
            list.FieldId, form.FormId, true, string.Empty, 0, form.FormItems ?? []));
        if (readOnly)
        {
            // Read-only, only the names of the records already selected are listed.
            await ShowAlert(list.FieldName, string.Join(Environment.NewLine, records.Where(r => selected.Contains(r.Id)).Select(r => r.Name)));
            return;
        }

        // The selection is copied, so ticking does not change the caller's list.
        var chosen = await ChooseManyAsync(list.FieldName, records, r => r.Name, selected.ToHashSet(), r => r.Id);
        if (chosen != null)
            _ = Task.Run(() => ok(chosen.Select(r => r.Id).ToList(), list.FieldId));
    }

    private void OnFieldActionTapped(COFormItemViewModel row) => OnMain(async () =>
    {
        var item = row.Item;
        if (item.FieldActions?.Count > 0)
        {
            // A single action runs at once, without a list.
            var action = item.FieldActions.Count == 1
                ? item.FieldActions[0]
                : await ChooseAsync(item.FieldName, item.FieldActions, a => a.Name);
            if (action != null)
                RunAction(action);
            return;
        }

        var comment = L("add_comment", "Add comment");
        var attachment = L("add_attachment", "Add attachment");
        var choices = new List<string>();
        if (item.IsCommentEnabled)
            choices.Add(comment);
        if (item.IsAttachmentEnabled)
            choices.Add(attachment);
        // With neither comments nor attachments enabled, the list holds only Cancel.
        var choice = await ChooseAsync(item.FieldName, choices);
        if (choice == comment)
            await AddCommentAsync(item.FieldId, item.FieldName);
        else if (choice == attachment)
            await AddAttachmentAsync(item.FieldId);
    });

    /// <summary>
    /// With no page to host it, the prompt counts as cancelled.
    /// </summary>
    private static Task<string> PromptAsync(string title, string message, string initialValue, Keyboard keyboard) =>
        DialogHost.Page?.DisplayPromptAsync(title, message, "OK", "Cancel", keyboard: keyboard, initialValue: initialValue)
        ?? Task.FromResult<string>(null);

    private static Task ShowAlert(string title, string message) =>
        new AlertBuilder().WithTitle(title).WithMessage(message).ShowAsync();

    private Task<bool> AskAsync(string title, string question) =>
        DialogHost.Page?.DisplayAlertAsync(title, question, L("yes", "Yes"), L("no", "No")) ?? Task.FromResult(false);

    private Task<string> ChooseAsync(string title, IList<string> choices) => ChooseAsync(title, choices, choice => choice);

    /// <summary>
    /// One of the items by its text, or null when the list is cancelled.
    /// </summary>
    private async Task<T> ChooseAsync<T>(string title, IList<T> items, Func<T, string> text) where T : class
    {
        var texts = items.Select(text).ToList();
        var choice = await new ActionSheetBuilder().WithTitle(title).WithCancel(L("cancel", "Cancel")).AddButtons(texts.ToArray()).ShowAsync();
        // Items are found by their text: of two items with the same text, the first is returned.
        var index = choice == null ? -1 : texts.IndexOf(choice);
        return index < 0 ? null : items[index];
    }

    /// <summary>
    /// Items ticked one at a time in a list that comes back after each tick, until Done (or null
    /// when it is cancelled).
    /// </summary>
    private async Task<IList<T>> ChooseManyAsync<T, TKey>(string title, IList<T> items, Func<T, string> text, ISet<TKey> selected, Func<T, TKey> key)
    {
        var done = L("done", "Done");
        while (true)
        {
            // The labels are rebuilt each round, so the text that comes back is looked up against
            // this round's marks.
            var texts = items.Select(item => (selected.Contains(key(item)) ? "[x] " : "[ ] ") + text(item)).ToList();
            var choice = await new ActionSheetBuilder().WithTitle(title).WithCancel(L("cancel", "Cancel"))
                .AddButtons([.. texts, done]).ShowAsync();
            // Every item's label starts with a tick mark, so no item can be taken for Done.
            if (choice == done)
                return items.Where(item => selected.Contains(key(item))).ToList();
            var index = choice == null ? -1 : texts.IndexOf(choice);
            // Cancel returns null, but the ticks made so far stay in the set passed in.
            if (index < 0)
                return null;
            var tapped = key(items[index]);
            // Remove fails when the item was not ticked, so a tap toggles it.
            if (!selected.Remove(tapped))
                selected.Add(tapped);
        }
    }
}
