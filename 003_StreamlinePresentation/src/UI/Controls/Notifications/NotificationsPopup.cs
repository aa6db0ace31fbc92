using Microsoft.Maui.Controls;
using System;
using Streamline.Presentation.UI.ViewModels;
using Streamline.Presentation.UI.ViewModels.Beans;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using Zenralix.Interfaces.Components.Services.Notification.Beans;

namespace Streamline.Presentation.UI.Controls.Notifications;

public class NotificationsPopup : View, INotificationsPopupController
{
    private readonly NotificationsPopupViewModel _viewModel;
    
    public NotificationsPopup()
    {
        _viewModel = new NotificationsPopupViewModel();
        ItemsSource = _viewModel.Notifications;
   }

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IEnumerable<NotificationDisplayItem>),
            typeof(NotificationsPopup),
            null,
            BindingMode.OneWay);

    public IEnumerable<NotificationDisplayItem> ItemsSource
    {
        get => (IEnumerable<NotificationDisplayItem>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(
            nameof(ItemTemplate),
            typeof(DataTemplate),
            typeof(NotificationsPopup),
            null,
            BindingMode.OneWay);

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public void OnAppearing()
    {
        _viewModel.CloseRequested += OnViewModelCloseRequested;
        _viewModel.OnAppearing();
    }

    public void OnDisappearing()
    {
        _viewModel.CloseRequested -= OnViewModelCloseRequested;
        _viewModel.OnDisappearing();
    }

    public void AddItem(CustomLocalNotificationItem notificationItem) =>
         _viewModel.AddNotification(notificationItem);
    
    public event EventHandler? CloseRequested;

    private void OnViewModelCloseRequested(object? sender, EventArgs e) => CloseRequested?.Invoke(sender, e);

    public void OnItemSelected(NotificationDisplayItem item) => _viewModel.SelectNotification(item);
    public void OnSwipeUp() => _viewModel.SwipeUpCommand.Execute(null);
    public object? ToPlatformView()
    {
        var context = Application.Current?.Handler?.MauiContext;

        #if ANDROID
        if (context != null)
            return this.ToPlatform(context);
        return null;
        #else               
        return null;
        #endif
    }
}
