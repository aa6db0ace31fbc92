/*
 * Shows a popup with a replaceable message whose content width is capped from the main display's
 * size.
 */
using CommunityToolkit.Maui.Views;

namespace Streamline.Presentation.UI.Views;

public partial class SpinnerPopup : Popup
{
    public SpinnerPopup(string message)
    {
        InitializeComponent();
        MessageLabel.Text = message;
        ContentBorder.MaximumWidthRequest = CalculateMaxPopupWidth();
    }

    public void ChangeMessage(string message)
    {
        MessageLabel.Text = message;
    }

    private static double CalculateMaxPopupWidth()
    {
        var info = DeviceDisplay.MainDisplayInfo;
        var density = info.Density > 0 ? info.Density : 1;

        var width = info.Width / density;
        var height = info.Height / density;

        var minSide = System.Math.Min(width, height);
        // Pixels are divided by density to get device-independent units. For example, 1080x2400 at
        // density 2.5 gives 432x960, so the cap is 432 - 100 = 332.
        return minSide - 100;
    }
}
