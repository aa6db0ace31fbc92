// Stand-in for CommunityToolkit.Maui.Views.Popup and its Page.ShowPopup extension (toolkit v1
// API). The toolkit draws a popup as a platform dialog over the window, without navigating: the
// page under it neither disappears nor appears again. Here a shown popup is a logical child of the
// window, the last one shown on top, where the phone's screen finds it; closing it removes it.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    /// <summary>
    /// The colour around the popup's content.
    /// </summary>
    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    /// <summary>
    /// Whether the user may dismiss the popup without its own buttons (the phone's back button).
    /// </summary>
    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>
    /// What the popup closes with, for ShowPopupAsync; null while it is not shown.
    /// </summary>
    internal TaskCompletionSource<object> Result { get; set; }

    /// <summary>
    /// Takes the popup off the screen at once, also when its show has just been asked for, and
    /// hands the result to ShowPopupAsync (null when the user dismisses it).
    /// </summary>
    public void Close(object result = null)
    {
        (Parent as Window)?.RemoveLogicalChild(this);
        Result?.TrySetResult(result);
        Result = null;
    }

    public Task CloseAsync()
    {
        Close();
        return Task.CompletedTask;
    }
}

public static class PopupExtensions
{
    /// <summary>
    /// Shows the popup over the page's window without waiting for it to close.
    /// </summary>
    public static void ShowPopup<TPopup>(this Page page, TPopup popup) where TPopup : Popup
    {
        popup.Result = new TaskCompletionSource<object>();
        page.Window.AddLogicalChild(popup);
    }

    /// <summary>
    /// Shows the popup over the page's window; the task ends with the result it closes with.
    /// </summary>
    public static Task<object> ShowPopupAsync<TPopup>(this Page page, TPopup popup) where TPopup : Popup
    {
        page.ShowPopup(popup);
        return popup.Result.Task;
    }
}
