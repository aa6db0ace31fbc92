using Streamline.StubServer;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Implementations.Presenters.DebugMode.Standard;
using Zenralix.Implementations.Presenters.ServerSync.Standard;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Presenters.ServerSync.Beans;
using Zenralix.Interfaces.Presenters.TabBar;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The metadata sync as the app runs it: log in, then the custom object sync service, reading
/// back what SQLite holds; the hash rules; the server-sync and debug-mode presenters.
/// </summary>
[Collection(DeviceCollection.Name)]
public class MetadataSyncJobsTests : IDisposable
{
    /// <summary>
    /// These are the per-object resource commands, sent as "custom_objects/" plus each name.
    /// ResourceRequests counts only these.
    /// </summary>
    private static readonly string[] ResourceCommands =
        ["fields", "ui_rules", "actions", "forms", "permissions", "layouts", "views", "appearances", "filters"];

    private readonly AppHost _app = new();

    public MetadataSyncJobsTests()
    {
        // Every test starts logged in as demo, and its syncs run under that session.
        _app.Get<IAuthorizationService>().Login("demo", "demo123");
    }

    private ICustomObjectSynchronisationServiceExtended Sync => _app.Get<ICustomObjectSynchronisationServiceExtended>();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void SyncStoresEveryObjectWithItsResourcesAndHashes()
    {
        Assert.True(RunSync());

        var objects = _app.Get<ICustomObjectController>().GetCustomObjects();
        // The aliases are sorted, so the order the controller returns them in does not matter.
        Assert.Equal(new[] { "map_view_cache", "site", "work_order" }, objects.Select(co => co.Alias).OrderBy(a => a));
        Assert.Equal(7, _app.Get<ICustomFieldController>().GetCustomFields(102).Count);
        Assert.Equal(6, _app.Get<ICustomFieldController>().GetCustomFields(101).Count);
        Assert.Equal("Work order", _app.Get<ICustomFormController>().GetEntriesBy(102).Single().Name);
        Assert.Equal(2, _app.Get<ICustomViewController>().GetEntriesBy(102).Count);
        Assert.Single(_app.Get<ICustomLayoutController>().GetEntriesBy(101));
        Assert.Single(_app.Get<ICustomActionController>().GetEntriesBy(102));
        Assert.Single(_app.Get<ICustomUiRuleController>().GetEntriesBy(102));
        Assert.Equal(4, _app.Get<ICustomPermissionController>().GetEntriesBy(101).Count);
        Assert.NotNull(_app.Get<ICustomAppearanceController>().GetEntryBy(102, 1201));
        Assert.Single(_app.Get<ICustomFilterController>().GetEntriesBy(101));
        Assert.Equal("Name", _app.Get<ICustomTranslationController>().GetFieldTranslationBy(101, "fields.1011.name", "en"));
        Assert.Equal(2, _app.Get<ICustomPrivilegeController>().GetCustomPrivileges().Count);
        Assert.Equal(2, _app.Get<IGlobalScriptsResource>().GetGlobalScripts().Count);
        var workOrder = objects.Single(co => co.Id == 102);
        // The stored hash of each resource must equal the one the object list reports. That match
        // is what spares it on the next sync.
        Assert.Equal(workOrder.Hashes.Forms, _app.Get<ICustomFormController>().GetModel().GetHash(102));
        Assert.Equal(workOrder.Hashes.Fields, _app.Get<ICustomFieldController>().GetModel().GetHash(102));
    }

    [Fact]
    public void AnObjectListTheTabBarStoredFirstIsSyncedAndLeftUnmarked()
    {
        // The tab bar stores the object list before any sync, with no fields. The sync must still
        // fetch the resources of those objects.
        _app.Get<ITabBarPresenter>().BuildInitialTabBars().Wait();
        Assert.Empty(_app.Get<ICustomFieldController>().GetCustomFields(102) ?? []);

        Assert.True(RunSync());

        Assert.Equal(7, _app.Get<ICustomFieldController>().GetCustomFields(102).Count);
        Assert.All(_app.Get<ICustomObjectController>().GetCustomObjects(),
            co => Assert.NotEqual(CustomObjectStatuses.NotSynced, co.Status));
    }

    [Fact]
    public void SyncsOfAnObjectsViewsAtOnceLeaveEachViewOnce()
    {
        Assert.True(RunSync());
        var views = _app.Get<ICustomViewController>();

        // Four syncs of object 101's views run at once. Each view id must end up stored exactly
        // once, with no duplicate rows.
        Parallel.For(0, 4, _ => views.SyncForCoBySync(101));

        Assert.Equal(new[] { 1101, 1102, 1103, 1104 }, views.GetEntriesBy(101).Select(view => view.Id).OrderBy(id => id));
    }

    [Fact]
    public void HashesDecideWhatIsFetchedAgain()
    {
        Assert.True(RunSync());

        // Unchanged hashes: no resource of any object is fetched again.
        Assert.True(RunSync());
        Assert.Empty(ResourceRequests());

        // One changed file: only that resource of that object.
        var forms = Path.Combine(_app.ServerData, "metadata", "102", "forms.json");
        // Renaming the form changes the server's forms hash for object 102 alone. Only that
        // request may follow.
        File.WriteAllText(forms, File.ReadAllText(forms).Replace("\"Work order\"", "\"Job\""));
        Assert.True(RunSync());
        Assert.Equal(new[] { "custom_objects/forms" }, ResourceRequests());
        Assert.Equal("Job", _app.Get<ICustomFormController>().GetEntriesBy(102).Single().Name);

        // An object removed on the server is gone after the next sync.
        var objects = Path.Combine(_app.ServerData, "metadata", "objects.json");
        var list = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(objects));
        // This drops the first listed object. The remaining ids show it is 101.
        list.RemoveAt(0);
        File.WriteAllText(objects, list.ToString());
        Assert.True(RunSync());
        Assert.Equal(new[] { 102, 103 }, _app.Get<ICustomObjectController>().GetCustomObjects().Select(co => co.Id).OrderBy(id => id));
    }

    [Fact]
    public void ServerErrorInTheMiddleKeepsWhatCameBeforeAndIsReported()
    {
        // Only object 102's views fail. Every other object still gets its views from the file.
        _app.Server.Register("custom_objects/views", call => call.Params.Value<int>("co_id") == 102
            ? Reply.Error(Status.Error, "Views are not available")
            : _app.Server.JsonFileReply($"metadata/{call.Params["co_id"]}/views.json"));
        var presenter = new ServerSyncPresenterStandard(_app.Get<IResourcesSynchronisationService>(), Sync,
            _app.Get<ICustomRecordSynchronisationService>(), _app.Get<IL10NProvider>());
        var seen = new List<ServerSyncStatus>();
        // The Models status is recorded at every state change. This lets the test see the
        // SYNCHRONIZING state and not only the final one.
        presenter.StatesChangedEvent += (_, _) =>
            seen.Add(presenter.GetItems().Single(i => i.Resource == ServiceStateResource.Models).Status);

        // The sync reports failure. What was stored before the error is kept: object 102's forms
        // and all of object 101.
        Assert.False(RunSync());

        Assert.Contains(ServerSyncStatus.SYNCHRONIZING, seen);
        Assert.Equal(ServerSyncStatus.CHANGED, seen.Last());
        Assert.Empty(_app.Get<ICustomViewController>().GetEntriesBy(102));
        Assert.Single(_app.Get<ICustomFormController>().GetEntriesBy(102));
        Assert.Equal(4, _app.Get<ICustomViewController>().GetEntriesBy(101).Count);
        Assert.Single(_app.Get<ICustomFilterController>().GetEntriesBy(101));
    }

    [Fact]
    public void DebugModeForcesTheSyncOfOneObject()
    {
        Assert.True(RunSync());
        foreach (var co in new[] { "101", "102" })
        {
            var forms = Path.Combine(_app.ServerData, "metadata", co, "forms.json");
            // Every name in both objects' forms gets the "New " prefix, so both objects have a
            // changed forms file on the server.
            File.WriteAllText(forms, File.ReadAllText(forms).Replace("\"name\": \"", "\"name\": \"New "));
        }

        var presenter = new DebugModePresenterStandard(_app.Get<ICustomRecordSynchronisationService>(), Sync,
            _app.Get<ICustomObjectController>(), _app.Get<IL10NProvider>());
        IList<Zenralix.Interfaces.Presenters.DebugMode.Beans.DebugModeModelItem> models = null;
        // RequestDebugMode raises DebugModeData. Choosing "Force sync CO meta" there calls this
        // dialog hook, so models is filled before RunSync runs.
        presenter.ShowChooseCoMetaDialog = items => models = items;
        presenter.DebugModeData += (_, args) => args.Value.First(i => i.Header == "Force sync CO meta").SyncAction();
        presenter.RequestDebugMode();

        // Although both files changed, only the chosen object 102 gets the new names.
        Assert.True(RunSync(() => models.Single(m => m.Header == "Work orders").SyncAction()));
        Assert.StartsWith("New ", _app.Get<ICustomFormController>().GetEntriesBy(102).Single().Name);
        Assert.DoesNotContain("New ", _app.Get<ICustomFormController>().GetEntriesBy(101).Single().Name);
    }

    /// <summary>
    /// Runs the sync from an empty log of received commands; see AppHost.SyncMetadata.
    /// </summary>
    private bool RunSync(Action start = null)
    {
        // Clearing the log of received commands means ResourceRequests sees only the commands of
        // this sync.
        while (_app.Server.Received.TryDequeue(out _))
        {
        }

        return _app.SyncMetadata(start);
    }

    private string[] ResourceRequests() => _app.Server.Received
        .Where(cmd => ResourceCommands.Any(r => cmd == "custom_objects/" + r)).ToArray();
}
