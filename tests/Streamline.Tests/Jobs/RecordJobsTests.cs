/*
 * Checks record operations of the instance, notification and view controllers against the stub
 * server's sample work orders. Results are read back from the device side and from the server's
 * stored JSON through AppHost.ServerRecord and ServerData. The constructor logs in and syncs
 * metadata. Most tests then sync the records they need onto the device first, since update,
 * comment and attachment calls start from stored records. Find without its last argument asks the
 * server; the local-search test passes true. Title reads the text field "title" out of a server
 * record, and Value builds a text field value for an update.
 */
using Microsoft.Maui.Networking;
using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;

namespace Streamline.Tests.Jobs;

/// <summary>
/// Record jobs through the record controller and its neighbours as the container joins them,
/// against stubs/Server and its sample records (work orders 2001-2004 of object 102).
/// </summary>
[Collection(DeviceCollection.Name)]
public class RecordJobsTests : IDisposable
{
    private const int WorkOrders = 102;
    private readonly AppHost _app = new();

    public RecordJobsTests()
    {
        _app.LoginAndSyncMetadata();
    }

    private ICustomInstanceController Records => _app.Get<ICustomInstanceController>();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void UpdateAndDeleteReachTheServer()
    {
        // The record must be on the device before UpdateInstanceSync can change it.
        Assert.Equal(ResourceAccess.Success, Records.SyncInstancesForSync([2001, 2002], WorkOrders).Status);

        var result = Records.UpdateInstanceSync(2002, WorkOrders, [Value(1021, "title", "Fix the gate")]);

        Assert.Equal(ResourceAccess.Success, result.Status);
        // The server's copy carries the new title, so the update was uploaded and not only saved
        // locally.
        Assert.Equal("Fix the gate", Title(_app.ServerRecord(WorkOrders, 2002)));
        // Synchronized shows nothing is left to upload for 2002.
        Assert.Equal(CustomInstanceStatuses.Synchronized, Records.GetInstanceBy(WorkOrders, 2002).Status);

        Assert.Equal(ResourceAccess.Success, Records.DeleteInstanceSync(WorkOrders, 2001).Status);
        // A null ServerRecord means the server no longer holds record 2001.
        Assert.Null(_app.ServerRecord(WorkOrders, 2001));
    }

    [Fact]
    public void CommentIsAddedToTheRecord()
    {
        Records.SyncInstancesForSync([2002], WorkOrders);

        Assert.Equal(ResourceAccess.Success, Records.CreateCommentsSync(WorkOrders, 2002, "Gate is locked").Status);

        // The comment is checked on both sides: in the server record's comments and in the stored
        // instance.
        Assert.Contains(_app.ServerRecord(WorkOrders, 2002)["comments"], c => c.Value<string>("text") == "Gate is locked");
        Assert.Contains(Records.GetInstanceBy(WorkOrders, 2002).Comments, c => c.Comment == "Gate is locked");

        // A record that is not stored on the device
        Assert.Equal(ResourceAccess.Success, Records.CreateCommentsSync(WorkOrders, 2003, "Parts ordered").Status);
        // Record 2003 was never synced, so only the server copy can be checked.
        Assert.Contains(_app.ServerRecord(WorkOrders, 2003)["comments"], c => c.Value<string>("text") == "Parts ordered");
    }

    [Fact]
    public void SearchRequestsReturnTheServersRecords()
    {
        // A list as the value asks for any of its entries. Every record returned must be closed.
        var found = Records.Find(WorkOrders, new Dictionary<string, object> { ["status"] = new[] { "closed" } });
        Assert.NotEmpty(found);
        Assert.All(found, r => Assert.Equal("closed", r.DynamicParams.Single(p => p.Alias == "status").Value));

        // The autocomplete, related list and reference calls all go through field 1022 of work
        // order 2001 and resolve to site 301, Head office.
        var sites = Records.GetAutocompleteInstancesSync(WorkOrders, 2001, [], 1022, 101, 1101, "head", 0, 10);
        Assert.Equal("Head office", Assert.Single(sites).Name);
        Assert.Contains(Records.GetRtlInstancesSync(WorkOrders, 2001, 1022, 0, [], "", null, 0, 10), s => s.Id == 301);
        Assert.Equal("Head office", Records.GetReferenceFieldSync(WorkOrders, 301, 1022).Name);
        // Field 1021, the title, keeps a journal. The sample has exactly one entry for 2001.
        Assert.Equal("Filters ordered", Assert.Single(Records.GetJournalFieldSync(WorkOrders, 2001, 1021)).Text);
    }

    [Fact]
    public void LocalSearchExcludesAListAndIncludesASingleValue()
    {
        Records.SyncInstancesForSync([2001, 2002, 2003, 2004], WorkOrders);
        // Local function so the asserts below read each record's status the same way.
        string Status(CustomInstance r) => r.DynamicParams.Single(p => p.Alias == "status").Value;

        // "!=" with a list excludes both values. "IN" with one value keeps only it. The last
        // argument true searches the four synced records on the device.
        var notOpenOrClosed = Records.Find(WorkOrders, new Dictionary<string, object>
            { ["status"] = new Dictionary<string, object> { ["!="] = new object[] { "open", "closed" } } }, true);
        var closed = Records.Find(WorkOrders, new Dictionary<string, object>
            { ["status"] = new Dictionary<string, object> { ["IN"] = new object[] { "closed" } } }, true);

        // Of the four work orders, exactly one is neither open nor closed.
        Assert.Equal(["in_progress"], notOpenOrClosed.Select(Status));
        Assert.NotEmpty(closed);
        Assert.All(closed, r => Assert.Equal("closed", Status(r)));
        // An empty operand list for "!@>" is expected to match no record.
        Assert.Empty(Records.Find(WorkOrders, new Dictionary<string, object>
            { ["title"] = new Dictionary<string, object> { ["!@>"] = Array.Empty<object>() } }, true));
    }

    [Fact]
    public void NotificationsAreFetchedAndMarkedRead()
    {
        var notifications = _app.Get<ICustomInstanceNotificationController>();

        Assert.NotEmpty(notifications.GetNewNotifications());
        Assert.True(notifications.IsInstanceNotifiedBy(WorkOrders, 1201, 2004));
        // One unread notification for object 102 before marking, none after.
        Assert.Equal(1, notifications.GetInstanceNotificationsCountBy(WorkOrders));

        notifications.SetReadNotifiedInstanceBy(WorkOrders, 1201, 2004);

        // Marking record 2004 read clears the flag, the per-object count and the list of new
        // notifications.
        Assert.False(notifications.IsInstanceNotifiedBy(WorkOrders, 1201, 2004));
        Assert.Equal(0, notifications.GetInstanceNotificationsCountBy(WorkOrders));
        Assert.Empty(notifications.GetNewNotifications());
    }

    [Fact]
    public void InstanceViewListsTheServersRecordsOfTheView()
    {
        var views = _app.Get<ICustomInstanceViewController>();

        // A page size of 20 fetches the whole view in one page. The next test uses 2 to force a
        // second page.
        Assert.Equal(ResourceAccess.Success, views.SyncInstanceViewFromServerByOffsetSync(WorkOrders, 1201, null, null, 20).Status);

        var ids = views.GetInstanceView(WorkOrders, 1201).ListGroups.SelectMany(g => g.ListCustomInstance).Select(i => i.Id);
        // Order() sorts the ids, since the server's group order is not part of the check.
        Assert.Equal([2001, 2002, 2004], ids.Order());
    }

    [Fact]
    public void ViewPagesAreMergedAndARelatedListIsStoredUnderItsView()
    {
        var views = _app.Get<ICustomInstanceViewController>();

        Assert.Equal(ResourceAccess.Success, views.SyncInstanceViewFromServerByOffsetSync(WorkOrders, 1201, null, null, 2).Status);
        // The first page holds just two records.
        Assert.Equal(2, views.GetInstancesFromViews(WorkOrders).Count);
        Assert.Equal(ResourceAccess.Success, views.SyncNextInstancesOfViewFromServerByOffsetSync(WorkOrders, 1201).Status);
        // The next page is merged with the first instead of replacing it, giving all three records
        // of the view.
        Assert.Equal([2001, 2002, 2004], views.GetInstancesFromViews(WorkOrders).Order());

        // The related list of site 303 through field 1022 is stored under its view 1201, where
        // GetRelatedInstanceView finds it.
        Assert.Equal(ResourceAccess.Success, views.SyncRelatedInstanceViewFromServerByTimeSync(1, WorkOrders, 303, 101, 1022).Status);
        var related = views.GetRelatedInstanceView(1201, WorkOrders, 303, 101, 1022);
        Assert.Equal([2004], related.ListGroups.SelectMany(g => g.ListCustomInstance).Select(i => i.Id));
    }

    [Fact]
    public void ViewOfflineIsNotAvailableAndKeepsWhatWasStored()
    {
        var views = _app.Get<ICustomInstanceViewController>();
        views.SyncInstanceViewFromServerByOffsetSync(WorkOrders, 1201, null, null, 20);
        // Connectivity is a static of the device layer, so this switch affects everything the host
        // does from here on.
        DeviceServices.Connectivity.Set(NetworkAccess.None);

        // NotAvailable is the status when there is no network. The three records stored by the
        // first sync stay readable.
        Assert.Equal(ResourceAccess.NotAvailable, views.SyncInstanceViewFromServerByOffsetSync(WorkOrders, 1201, null, null, 20).Status);
        Assert.Equal(3, views.GetInstancesFromViews(WorkOrders).Count);
    }

    [Fact]
    public void AttachmentIsUploadedAndARecordsAttachmentDownloaded()
    {
        Records.SyncInstancesForSync([2001, 2002], WorkOrders);
        var storage = _app.Get<IStorageManager>();
        // TempId -7 ties the info to the file written next under the origin attachment path with
        // the same id. Size 5 matches the five bytes of "hello".
        var info = new AttachmentInfo("photo.txt", 5, 0, 0, 0) { TempId = -7 };
        storage.WriteFile(PathHelper.GetOriginAttachmentSubPath(-7, WorkOrders, 2002, "photo.txt"), "hello"u8.ToArray());

        // Returns once the record call succeeds. The file itself arrives later, so the check below
        // polls.
        var result = Records.CreateAttachmentSync(WorkOrders, 2002, info);

        Assert.Equal(ResourceAccess.Success, result.Status);
        var uploaded = Path.Combine(_app.ServerData, "files", "co_attachment", result.Id.ToString(), "photo.txt");
        // Polls until the file exists with all five bytes, allowing up to 60 seconds for the
        // upload.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(uploaded) && new FileInfo(uploaded).Length == 5, TimeSpan.FromSeconds(60)), "the file did not arrive");
        Assert.Equal("hello", File.ReadAllText(uploaded));

        // Work order 2001 has one sample attachment, stored by the server as attachment 5001,
        // checklist.txt.
        var attachment = Records.GetInstanceBy(WorkOrders, 2001).Attachments.Single();
        var done = new TaskCompletionSource<bool>();
        // The full URL is the stub server's local port plus the attachment's relative path. The
        // callback completes the task with the success flag.
        _app.Get<IFileTransmissionManager>().DownloadFileAsync($"http://127.0.0.1:{_app.Server.Port}{attachment.ServerRelativePath}",
            "download.txt", (ok, _) => done.SetResult(ok), null);
        Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)) && done.Task.Result);
        // The downloaded bytes must equal the server's file exactly.
        Assert.Equal(File.ReadAllBytes(Path.Combine(_app.ServerData, "files", "co_attachment", "5001", "checklist.txt")),
            File.ReadAllBytes(storage.GetAbsolutePath("download.txt")));
    }

    private static string Title(Newtonsoft.Json.Linq.JObject record) =>
        record["dynamic"].First(d => d.Value<string>("alias") == "title").Value<string>("value");

    private static CustomFieldValueHolder Value(int id, string alias, string value) =>
        new() { DynParamId = id, FieldAlias = alias, FieldType = CustomFieldType.Text, FieldValue = value };
}
