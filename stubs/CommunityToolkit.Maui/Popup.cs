// Stand-in for CommunityToolkit.Maui.Views.Popup and its Page.ShowPopup extension (toolkit v1
// API). The toolkit draws a popup as a platform dialog over the page; here a shown popup is the
// content of a modal page pushed over the page, and closing it pops that page.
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
    /// Whether the user may dismiss the popup without its own buttons (the back button here).
    /// </summary>
    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    /// <summary>
    /// The modal page showing this popup, or null while it is not shown.
    /// </summary>
    internal PopupPage Host { get; set; }

    public void Close() => _ = CloseAsync();

    public async Task CloseAsync()
    {
        var host = Host;
        Host = null;
        if (host == null)
            return;

        // A popup is closed only while its page is the top modal page; a page shown over it
        // closes first.
        var navigation = host.Navigation;
        if (navigation.ModalStack.Count > 0 && navigation.ModalStack[^1] == host)
            await navigation.PopModalAsync(false);
    }

    /// <summary>
    /// The modal page that shows a popup.
    /// </summary>
    internal sealed class PopupPage : ContentPage
    {
        private readonly Popup _popup;

        public PopupPage(Popup popup)
        {
            _popup = popup;
            BackgroundColor = popup.Color;
            Content = popup;
        }

        protected override bool OnBackButtonPressed()
        {
            if (_popup.CanBeDismissedByTappingOutsideOfPopup)
                _popup.Close();
            return true;
        }
    }
}

public static class PopupExtensions
{
    /// <summary>
    /// Shows the popup over the page without waiting for it to close.
    /// </summary>
    public static void ShowPopup<TPopup>(this Page page, TPopup popup) where TPopup : Popup
    {
        var host = new Popup.PopupPage(popup);
        popup.Host = host;
        _ = page.Navigation.PushModalAsync(host, false);
    }
}
