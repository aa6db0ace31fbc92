// Stand-in for MAUI's platform handlers: the phone has no screen here, so the app, its window and
// each page the host shows get this handler, which draws nothing. Through it they find the app's
// MauiContext (shell content and templates are made with its services, dialogs go to the host),
// and a page with a handler counts as shown, so the alerts it asks for go out.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Streamline.Device;

internal sealed class ScreenlessHandler(IMauiContext context) : IViewHandler
{
    public object PlatformView => null;

    public IElement VirtualView { get; private set; }

    IView IViewHandler.VirtualView => VirtualView as IView;

    public IMauiContext MauiContext => context;

    public bool HasContainer { get; set; }

    public object ContainerView => null;

    public void SetMauiContext(IMauiContext mauiContext)
    {
    }

    public void SetVirtualView(IElement view) => VirtualView = view;

    public void UpdateValue(string property)
    {
    }

    public void Invoke(string command, object args = null)
    {
    }

    public void DisconnectHandler() => VirtualView = null;

    /// <summary>
    /// A view without a screen takes the room it is offered, none where that is unbounded.
    /// </summary>
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) =>
        new(double.IsInfinity(widthConstraint) ? 0 : widthConstraint, double.IsInfinity(heightConstraint) ? 0 : heightConstraint);

    public void PlatformArrange(Rect frame)
    {
    }
}

/// <summary>
/// The app's services as the window sees them, plus the platform's dialogs: MAUI asks its keyed
/// services for DisplayAlert, DisplayActionSheet and DisplayPrompt handlers and shows the
/// platform's dialogs only when there are none; here the host answers them.
/// </summary>
internal sealed class WindowServices(IServiceProvider services, DeviceHost host) : IKeyedServiceProvider
{
    private const string DisplayAlert = "Microsoft.Maui.Controls.DisplayAlert";
    private const string DisplayActionSheet = "Microsoft.Maui.Controls.DisplayActionSheet";
    private const string DisplayPrompt = "Microsoft.Maui.Controls.DisplayPrompt";

    public object GetService(Type serviceType) => services.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        DisplayAlert when serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) =>
            (Func<Page, AlertArguments, Task<bool>>)host.ShowAlert,
        DisplayActionSheet when serviceType == typeof(Func<Page, ActionSheetArguments, Task<string>>) =>
            (Func<Page, ActionSheetArguments, Task<string>>)host.ShowActionSheet,
        DisplayPrompt when serviceType == typeof(Func<Page, PromptArguments, Task<string>>) =>
            (Func<Page, PromptArguments, Task<string>>)host.ShowPrompt,
        _ => (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
        ?? throw new InvalidOperationException($"No service for type '{serviceType}' with key '{serviceKey}'.");
}
