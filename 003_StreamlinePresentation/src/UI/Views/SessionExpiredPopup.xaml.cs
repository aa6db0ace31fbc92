/*
 * Shows a popup with caller-supplied title, message and button text; pressing the button closes
 * the popup first and then runs the optional callback.
 */
using CommunityToolkit.Maui.Views;

namespace Streamline.Presentation.UI.Views;

public partial class SessionExpiredPopup : Popup
{
    private readonly System.Action _onOk;

    public SessionExpiredPopup(string title, string message, string buttonText, System.Action? onOk = null)
    {
        InitializeComponent();
        TitleLabel.Text = title;
        MessageLabel.Text = message;
        OkButton.Text = buttonText;
        // A no-op default lets OnOkClicked call the callback without a null check.
        _onOk = onOk ?? (() => { });
    }

    private void OnOkClicked(object? sender, System.EventArgs e)
    {
        Close();
        _onOk();
    }
}
