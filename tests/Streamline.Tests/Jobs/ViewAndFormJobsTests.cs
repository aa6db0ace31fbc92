using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Streamline.Tests.Jobs;

/// <summary>
/// View-list and record-form jobs through their presenters as the container joins them, against
/// stubs/Server and its sample data (sites 301-303 of object 101, work orders 2001-2004 of 102).
/// </summary>
[Collection(DeviceCollection.Name)]
public class ViewAndFormJobsTests : IDisposable
{
    private const int Sites = 101;
    private const int WorkOrders = 102;
    private const int OpenOrders = 1201;
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
    private readonly AppHost _app = new();

    public ViewAndFormJobsTests()
    {
        _app.LoginAndSyncMetadata();
    }

    public void Dispose() => _app.Dispose();

    [Fact]
    public void RecordFormOpensWithItsTabsAndValues()
    {
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([2001], WorkOrders);
        var form = _app.Get<ICustomObjectFormPresenter>();

        var tabs = OpenForm(form, WorkOrders, 2001);

        Assert.Equal(["Order"], tabs.Value);
        var items = form.RequestCustomObjectFormItems(0);
        Assert.Equal("Replace air filters", items.Single(i => i.FieldAlias == "title").FieldValue);
    }

    private static CustomObjectFormTabsArgs OpenForm(ICustomObjectFormPresenter form, int coId, int ciId)
    {
        var tabs = new TaskCompletionSource<CustomObjectFormTabsArgs>();
        form.CompletedCustomObjectFormTabsEvent += (_, args) => tabs.TrySetResult(args);
        form.SetUpPresenter(coId, ciId, OpenOrders);
        form.RequestTabTitles();
        Assert.True(tabs.Task.Wait(Wait), "the form did not complete");
        return tabs.Task.Result;
    }
}
