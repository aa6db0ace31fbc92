using Streamline.Presentation.Helpers;
using Zenralix.Interfaces.Presenters.ConnectorGraph;
using Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;
using Zenralix.Interfaces.Presenters.ConnectorGraph.EventsArgs;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Streamline.Presentation.UI.Views;

/// <summary>
/// The connector graph field's editor, on a modal page over the app, over the connector graph
/// presenter: the graph's points by side and group, each a button (a selected one marked), and its
/// connections. Tapping one point and then another connects them; tapping a connected point offers
/// to remove its connection. Save gives the graph back when it changed; Cancel asks before changes
/// are dropped.
/// </summary>
public class ConnectorGraphPage : ContentPage
{
    private readonly IConnectorGraphPresenter _presenter;
    private readonly TaskCompletionSource<string> _result = new();
    private readonly VerticalStackLayout _items = new() { Spacing = 4 };
    private readonly VerticalStackLayout _links = new() { Spacing = 2 };

    private ConnectorGraphPage(CustomObjectFormItem item)
    {
        _presenter = MauiProgram.Container.Get<IConnectorGraphPresenter>();
        var save = new Button { Text = "Save", IsEnabled = item.IsEnabled };
        save.Clicked += (_, _) => _presenter.RequestLeavePage(true);
        var cancel = new Button { Text = "Cancel" };
        cancel.Clicked += (_, _) => _presenter.RequestLeavePage(false);
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = 20,
                Spacing = 12,
                Children =
                {
                    new Label { Text = item.FieldName, FontAttributes = FontAttributes.Bold, FontSize = 16 },
                    _items,
                    _links,
                    new HorizontalStackLayout { Spacing = 12, HorizontalOptions = LayoutOptions.End, Children = { cancel, save } }
                }
            }
        };
    }

    /// <summary>
    /// The changed graph as the field stores it, or null when nothing changed or it was cancelled.
    /// </summary>
    public static async Task<string> EditAsync(CustomObjectFormItem item)
    {
        // Without a host page there is nothing to show the editor over, so the field gets null and
        // stays unchanged.
        var navigation = DialogHost.Page?.Navigation;
        if (navigation == null)
            return null;

        var page = new ConnectorGraphPage(item);
        // The callbacks are attached before the presenter is set up, so the first NeedUpdateData
        // it raises is drawn.
        page.Attach();
        await navigation.PushModalAsync(page, false);
        page._presenter.SetUpPresenter(item);
        var graph = await page._result.Task;
        page.Detach();
        // The page is popped only if it is still the top modal, so whatever lies above or below it
        // is left alone.
        if (navigation.ModalStack.Count > 0 && navigation.ModalStack[^1] == page)
            await navigation.PopModalAsync(false);
        return graph;
    }

    protected override bool OnBackButtonPressed()
    {
        _presenter.RequestLeavePage(false);
        // Returning true stops the platform from popping the page; leaving goes through the
        // presenter, which may ask first.
        return true;
    }

    private void Attach()
    {
        _presenter.ShowSpinner = _ => { };
        _presenter.HideSpinner = () => { };
        _presenter.ShowMessage = message => MainThread.BeginInvokeOnMainThread(() => DisplayAlertAsync(string.Empty, message, "OK"));
        _presenter.ConfirmRequest = (question, yes) => MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (await DisplayAlertAsync(string.Empty, question, "Yes", "No"))
                yes();
        });
        // TrySetResult keeps the first close; any later ClosePage is ignored.
        _presenter.ClosePage = (changed, graph) => _result.TrySetResult(changed ? graph : null);
        _presenter.NeedUpdateData += OnGraphChanged;
    }

    private void Detach() => _presenter.NeedUpdateData -= OnGraphChanged;

    private void OnGraphChanged(object sender, ConnectorGraphValueArgs args)
    {
        var graph = args.Value;
        // The lists are copied here, so the main thread draws one fixed state of the graph.
        var points = graph.Graph.ToList();
        var links = graph.Links.ToList();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _items.Clear();
            foreach (var root in points.Where(p => p.Type == GraphItemType.Root))
            {
                _items.Add(new Label { Text = root.Name, FontAttributes = FontAttributes.Bold });
                // Only a root's children and grandchildren are listed; points deeper below a root
                // are not shown.
                foreach (var point in points.Where(p => p.Parent == root.Id || points.Any(m => m.Parent == root.Id && m.Id == p.Parent)))
                    _items.Add(PointButton(point));
            }

            _links.Clear();
            foreach (var link in links)
            {
                // A link to an id with no point shows the bare id.
                var from = points.FirstOrDefault(p => p.Id == link.From)?.Name ?? link.From;
                var to = points.FirstOrDefault(p => p.Id == link.To)?.Name ?? link.To;
                _links.Add(new Label { Text = $"{from} → {to}" });
            }
        });
    }

    private View PointButton(GraphItem point)
    {
        // Only End points can be tapped; other points are indented labels.
        if (point.Type != GraphItemType.End)
            return new Label { Text = point.Name, Margin = new Thickness(12, 0, 0, 0) };
        var button = new Button { Text = point.IsSelected ? $"● {point.Name}" : point.Name, Margin = new Thickness(24, 0, 0, 0) };
        var id = point.Id;
        button.Clicked += (_, _) => _presenter.OnTouched(id);
        return button;
    }
}
