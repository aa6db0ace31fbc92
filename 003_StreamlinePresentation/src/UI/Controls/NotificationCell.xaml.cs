/*
 * A content view whose constructor loads its layout from the paired XAML through
 * InitializeComponent.
 */
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Controls;

public partial class NotificationCell : ContentView
{
	public NotificationCell()
	{
		InitializeComponent();
	}
}
