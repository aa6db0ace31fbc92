/*
 * Builds the grid page by creating GridGroups from _gridGroups, binding it to the grid's items,
 * and assigning the tablet tab buttons their tab indexes.
 */
using System.Threading.Channels;
using Plugin.Firebase.Crashlytics;
using Streamline.Presentation.UI.Utilities;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.Pages;

[QueryProperty(nameof(CoId), "coId")]
public partial class GridViewPage : ContentPage
{

    public GridViewPage()
    {
        InitializeComponent();
        
        // Must be assigned before the next step binds it as the grid's items source.
        GridGroups = new(_gridGroups);
        
        GridCV.ItemsSource = GridGroups;

        #region tab bar tablet view settings

        RightTabButton.SetTabIndex(this, (int)MainViewTabs.Tabs.Recent);
        LeftTabButton.SetTabIndex(this, (int)MainViewTabs.Tabs.Owned);

        #endregion
        
    }
}
