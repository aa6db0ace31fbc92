namespace Streamline.Presentation.Helpers;

/// <summary>
/// Builds and shows an alert with a title, a message and one button that closes it.
/// </summary>
public class AlertBuilder
{
    private string? _title;
    private string? _message;
    private string _cancel = "OK";

    public AlertBuilder WithTitle(string title)
    {
        _title = title;
        return this;
    }

    public AlertBuilder WithMessage(string message)
    {
        _message = message;
        return this;
    }

    public AlertBuilder WithCancel(string cancel)
    {
        _cancel = cancel;
        return this;
    }

    /// <summary>
    /// Completes when the alert is closed; without a page nothing is shown.
    /// </summary>
    public Task ShowAsync()
    {
        var page = DialogHost.Page;
        if (page == null) return Task.CompletedTask;

        return MainThread.InvokeOnMainThreadAsync(() => page.DisplayAlertAsync(_title, _message, _cancel));
    }
}
