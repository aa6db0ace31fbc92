namespace Streamline.Presentation.Helpers;

/// <summary>
/// Builds and shows an action sheet; ShowAsync gives the text of the button chosen, the cancel
/// text when it was cancelled, or null when it was dismissed or there is no page to show it on.
/// </summary>
public class ActionSheetBuilder
{
    private readonly List<string> _buttons = new();
    private string? _title;
    private string _cancel = "Cancel";

    public ActionSheetBuilder WithTitle(string title)
    {
        _title = title;
        return this;
    }

    public ActionSheetBuilder WithCancel(string cancel)
    {
        _cancel = cancel;
        return this;
    }

    public ActionSheetBuilder AddButtons(string[] buttons)
    {
        _buttons.AddRange(buttons);
        return this;
    }

    public Task<string?> ShowAsync()
    {
        var page = DialogHost.Page;
        if (page == null) return Task.FromResult<string?>(null);

        return MainThread.InvokeOnMainThreadAsync(() =>
            page.DisplayActionSheetAsync(_title, _cancel, null, _buttons.ToArray()));
    }
}
