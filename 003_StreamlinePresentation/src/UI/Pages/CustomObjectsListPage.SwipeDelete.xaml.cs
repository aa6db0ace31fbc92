/*
 * Deletes a custom object when its swipe item is invoked. The constructor sets the view model as
 * the binding context, and the swipe handler later casts it back to that type.
 */
using Microsoft.Maui.Graphics;
using Plugin.Firebase.CloudMessaging;
using Streamline.Presentation.Messaging;
using Streamline.Services;
using Streamline.Services.Activities;
using Streamline.UseCases.Activities;
using Streamline.UseCases.Activities.Interfaces;
using Streamline.utils;
using Streamline.Services.UseCase.Activities;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : ContentPage
{

    public CustomObjectsListPage(PageContext pageContext, SharedState sharedState, NavigationService navigationService, CustomObjectsListPageViewModel customObjectsListPageViewModel)
    {
        InitializeComponent();
        BindingContext = customObjectsListPageViewModel;
    }
    
    private async void OnSwipeInvoked(object? sender, EventArgs e)
    {
        // Returns early unless the swipe item's parameter is a CustomObject with a non-null id, so
        // Delete never gets a null id.
        if (sender is not SwipeItem { CommandParameter: CustomObject co } || co.CustomObjectId == null)
            return;
        // This is a direct cast, so it throws if the binding context has been replaced with
        // another type.
        CustomObjectsListPageViewModel cpvm = (CustomObjectsListPageViewModel)this.BindingContext;

        await cpvm.Delete(co.CustomObjectId, co.CustomObjectName);
    }

}
