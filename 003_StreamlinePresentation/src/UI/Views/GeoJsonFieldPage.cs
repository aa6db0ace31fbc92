using Streamline.Presentation.Helpers;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

namespace Streamline.Presentation.UI.Views;

/// <summary>
/// The geo field's drawing, on a modal page over the app, as the geo field presenter loads it: its
/// legend groups with how many objects each holds, and the objects by name. The drawing is edited
/// on a map, which this page does not have; Close goes back to the form.
/// </summary>
public class GeoJsonFieldPage : ContentPage
{
    private readonly IGeoJsonPresenter _presenter;
    private readonly TaskCompletionSource _closed = new();
    private readonly VerticalStackLayout _legend = new() { Spacing = 2 };
    private readonly VerticalStackLayout _objects = new() { Spacing = 2 };
    private readonly ActivityIndicator _loading = new();

    private GeoJsonFieldPage(string title)
    {
        _presenter = MauiProgram.Container.Get<IGeoJsonPresenter>();
        var close = new Button { Text = "Close" };
        close.Clicked += (_, _) => _closed.TrySetResult();
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 20,
                Spacing = 12,
                Children =
                {
                    new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = 16 },
                    _loading,
                    _legend,
                    _objects,
                    close
                }
            }
        };
    }

    public static async Task ShowAsync(string title, int geoJsonId, int coId, int ciId, int fieldId, bool readOnly)
    {
        var navigation = DialogHost.Page?.Navigation;
        if (navigation == null)
            return;

        var page = new GeoJsonFieldPage(title);
        page.Attach();
        await navigation.PushModalAsync(page, false);
        page._presenter.RequestGeoJsonObjects(geoJsonId, coId, ciId, fieldId, readOnly);
        await page._closed.Task;
        if (navigation.ModalStack.Count > 0 && navigation.ModalStack[^1] == page)
            await navigation.PopModalAsync(false);
    }

    protected override bool OnBackButtonPressed()
    {
        _closed.TrySetResult();
        return true;
    }

    private void Attach()
    {
        _presenter.StartLoading = () => MainThread.BeginInvokeOnMainThread(() => _loading.IsRunning = true);
        _presenter.StopLoading = () => MainThread.BeginInvokeOnMainThread(() => _loading.IsRunning = false);
        _presenter.ShowInfoToast = message => _ = Services.ToastService.ShowInfoAsync(message);
        _presenter.BuildLegendItems = items =>
        {
            var lines = items.Select(item => $"{item.Name} ({item.Count})").ToList();
            MainThread.BeginInvokeOnMainThread(() => Fill(_legend, lines));
        };
        _presenter.DrawGeoJsonObjects = objects =>
        {
            var lines = objects.Select(o => string.IsNullOrEmpty(o.Name) ? $"#{o.DataId}" : o.Name).ToList();
            MainThread.BeginInvokeOnMainThread(() => Fill(_objects, lines));
        };
        _presenter.UpdateGeoJsonObjects = _presenter.DrawGeoJsonObjects;
        _presenter.ConfirmAction = (_, _, no) => no?.Invoke();
        _presenter.TouchDiameterInMetersFrom = _ => 0;
    }

    private static void Fill(VerticalStackLayout layout, IEnumerable<string> lines)
    {
        layout.Clear();
        foreach (var line in lines)
            layout.Add(new Label { Text = line });
    }
}
