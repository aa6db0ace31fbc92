using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;

namespace Streamline.Tests.Jobs;

/// <summary>
/// Records down and up through the record sync service as the app runs it after login: the
/// periodic worker downloads each object's records and deletions and sends what was made or
/// changed on the device, with its field audits.
/// </summary>
[Collection(DeviceCollection.Name)]
public class RecordSyncJobsTests : IDisposable
{
    private const int WorkOrders = 102;
    private readonly AppHost _app = new();

    public RecordSyncJobsTests()
    {
        _app.LoginAndSyncMetadata();
    }

    private ICustomInstanceController Records => _app.Get<ICustomInstanceController>();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void SyncDownloadsTheRecordsOfEachObject()
    {
        // One sync covers every object, including the sites of object 101.
        _app.SyncRecords();

        var local = Records.GetModel();
        Assert.All(new[] { 2001, 2002, 2003, 2004 }, id => Assert.NotNull(local.GetLocalInstanceBy(WorkOrders, id)));
        Assert.Equal("Replace air filters", Value(Records.GetInstanceBy(WorkOrders, 2001), "title"));
        Assert.NotNull(local.GetLocalInstanceBy(101, 301));
    }

    [Fact]
    public void RecordMadeOfflineAndEditedIsSentOnTheNextSyncWithItsAudits()
    {
        GoOffline();
        var record = Records.CreateLocalInstance(WorkOrders);
        Records.SetCustomFieldsValues(WorkOrders, record.CiId, [Text(1021, "title", "Paint the fence")]);
        // The send made offline fails with NoInternetConnection, and the record stays on the
        // device for the sync.
        var offline = Records.CreateInstanceSync(Records.GetInstanceBy(WorkOrders, record.CiId));
        Assert.Equal(ResourceAccess.NoInternetConnection, offline.Status);
        // This edit comes after the failed send, so the sync must send the latest value, not the
        // one tried offline.
        Records.SetCustomFieldsValues(WorkOrders, record.CiId, [Text(1021, "title", "Paint the fence white")]);
        GoOnline();

        _app.SyncRecords();

        var sent = Records.GetInstanceBy(WorkOrders, record.CiId);
        Assert.True(sent.CiId > 0, "the offline id was not replaced by the server's id");
        // The server's id replaces the device's id, and InitialCiId keeps the device's id.
        Assert.Equal(record.CiId, sent.InitialCiId);
        Assert.Equal("Paint the fence white", Value(_app.ServerRecord(WorkOrders, sent.CiId)));
        Assert.Contains(_app.Server.Audits, a => a.Value<int>("ci_id") == sent.CiId);
    }

    [Fact]
    public void LocalChangeWinsOverTheDownloadAndIsSent()
    {
        _app.SyncRecords();
        GoOffline();
        Records.SetCustomFieldsValues(WorkOrders, 2002, [Text(1021, "title", "Changed on the phone")]);
        Records.SetStates(WorkOrders, 2002);
        GoOnline();
        // The server's copy is changed later than the device's, and the device's change must still
        // win.
        EditServerRecord(2002, r => Field(r, "title")["value"] = "Changed on the server");

        _app.SyncRecords();

        Assert.Equal("Changed on the phone", Value(_app.ServerRecord(WorkOrders, 2002)));
        Assert.Equal("Changed on the phone", Value(Records.GetInstanceBy(WorkOrders, 2002), "title"));
    }

    [Fact]
    public void RecordsDeletedOnTheServerAreRemovedLocally()
    {
        _app.SyncRecords();
        var file = Path.Combine(_app.ServerData, "records", $"{WorkOrders}.json");
        var store = JObject.Parse(File.ReadAllText(file));
        // The record leaves the list and is named in deleted with the current time, so the next
        // download sees it as newly deleted.
        store["records"].First(r => r.Value<int>("id") == 2004).Remove();
        ((JArray)store["deleted"]).Add(new JObject { ["id"] = 2004, ["time"] = DateTime.UtcNow.Ticks });
        File.WriteAllText(file, store.ToString());

        _app.SyncRecords();

        var left = Records.GetModel().GetLocalInstanceBy(WorkOrders, 2004);
        // Either removing the record or marking it deleted counts as removed.
        Assert.True(left == null || left.Status == CustomInstanceStatuses.Deleted);
    }

    private static void GoOffline() => DeviceServices.Connectivity.Set(NetworkAccess.None);

    private static void GoOnline() => DeviceServices.Connectivity.Set(NetworkAccess.Internet);

    private void EditServerRecord(int id, Action<JObject> edit)
    {
        var file = Path.Combine(_app.ServerData, "records", $"{WorkOrders}.json");
        var store = JObject.Parse(File.ReadAllText(file));
        var record = (JObject)store["records"].First(r => r.Value<int>("id") == id);
        edit(record);
        // The time is set to now so the next download treats the record as changed since the last
        // sync.
        record["time"] = DateTime.UtcNow.Ticks;
        File.WriteAllText(file, store.ToString());
    }

    private static JObject Field(JObject record, string alias) =>
        (JObject)record["dynamic"].First(d => d.Value<string>("alias") == alias);

    private static string Value(JObject record) => Field(record, "title").Value<string>("value");

    private static string Value(CustomInstance record, string alias) =>
        record.DynamicParams.Single(p => p.Alias == alias).Value;

    private static CustomFieldValueHolder Text(int id, string alias, string value) =>
        new() { DynParamId = id, FieldAlias = alias, FieldType = CustomFieldType.Text, FieldValue = value };
}
