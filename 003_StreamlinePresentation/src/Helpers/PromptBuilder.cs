namespace Streamline.Presentation.Helpers;

/// <summary>
/// Builds and shows a prompt for one line of text; ShowAsync gives the text entered, or null when
/// the prompt was cancelled or there is no page to show it on.
/// </summary>
public class PromptBuilder
{
    private string _title = string.Empty;
    private string _initialValue = string.Empty;
    private string _accept = "OK";
    private string _cancel = "Cancel";
    private Microsoft.Maui.Keyboard _keyboard = Microsoft.Maui.Keyboard.Default;

    public PromptBuilder Title(string title)
    {
        _title = title;
        return this;
    }

    public PromptBuilder InitialValue(string initialValue)
    {
        _initialValue = initialValue;
        return this;
    }

    public PromptBuilder Accept(string accept)
    {
        _accept = accept;
        return this;
    }

    public PromptBuilder Cancel(string cancel)
    {
        _cancel = cancel;
        return this;
    }

    public PromptBuilder Keyboard(Microsoft.Maui.Keyboard keyboard)
    {
        _keyboard = keyboard;
        return this;
    }

    public Task<string?> ShowAsync()
    {
        var page = DialogHost.Page;
        if (page == null) return Task.FromResult<string?>(null);

        return MainThread.InvokeOnMainThreadAsync(() =>
            page.DisplayPromptAsync(_title, null, _accept, _cancel, keyboard: _keyboard, initialValue: _initialValue));
    }
}
