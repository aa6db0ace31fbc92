using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Dao;
using Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Reply;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.EventsArgs;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Models;

namespace Streamline.Tests.Records;

/// <summary>
/// The view and notification controllers against the reply shapes written in
/// stubs/Server answers: a first page replaces the stored view, a next page asks from the
/// stored count and is merged, a related reply is stored under its view id, and notifications
/// count their unread records until they are marked read.
/// </summary>
public class InstanceViewControllerTests : IDisposable
{
    private readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory("views");
    private readonly DbManagerSqLiteNetPcl _db;
    private readonly ScriptedNetManager _net = new();

    public InstanceViewControllerTests()
    {
        LoggerFactoryWrapper.LoggerFactory ??= new Network.TestLoggerFactory();
        _db = new DbManagerSqLiteNetPcl(Path.Combine(_folder.FullName, "test.db3"));
    }

    public void Dispose()
    {
        _db.Dispose();
        _folder.Delete(true);
    }

    [Fact]
    public void GridFirstPageReplacesAndNextPageMerges()
    {
        var controller = CreateViewController();
        _net.Replies.Enqueue(Json(new[] { View(5, 3, Group(0, "No group", 3, (11, 300), (12, 200))) }));
        _net.Replies.Enqueue(Json(new[] { View(5, 3, Group(0, "No group", 3, (13, 100))) }));

        Assert.Equal(ResourceAccess.Ok, controller.SyncInstanceViewFromServerByOffsetSync(7, 5, null, null, 2).Status);
        Assert.Equal(ResourceAccess.Ok, controller.SyncNextInstancesOfViewFromServerByOffsetSync(7, 5).Status);

        var (cmd, first) = _net.Requests[0];
        Assert.Equal("custom_instances/views", cmd);
        Assert.Equal((7, 5, 2, 0), ((int)first["co_id"], (int)first["view_ids"][0], (int)first["limit"], (int)first["offset"]));
        var next = _net.Requests[1].Params;
        Assert.Equal((2, 15), ((int)next["offset"], (int)next["limit"]));

        var view = controller.GetInstanceView(7, 5);
        Assert.Equal([11, 12, 13], view.ListGroups.Single().ListCustomInstance.Select(x => x.Id));
        Assert.Equal([11, 12, 13], controller.GetInstancesFromViews(7));

        controller.AddInstance(7, 5, Tuple.Create("No group", 14, 400L));
        controller.RemoveInstances(7, 5, [12]);
        Assert.Equal([14, 11, 13], controller.GetInstanceView(7, 5).ListGroups.Single().ListCustomInstance.Select(x => x.Id));
    }

    [Fact]
    public void RelatedReplyIsStoredUnderItsViewId()
    {
        var controller = CreateViewController();
        _net.Replies.Enqueue(Json(View(9, 1, Group(0, "No group", 1, (21, 50)))));

        var result = controller.SyncRelatedInstanceViewFromServerByTimeSync(100, 8, 11, 7, 33);

        Assert.Equal(ResourceAccess.Ok, result.Status);
        var (cmd, parameters) = _net.Requests.Single();
        Assert.Equal("custom_instances/views/related", cmd);
        Assert.Equal((100, 7, 11), ((int)parameters["id"], (int)parameters["co_id"], (int)parameters["ci_id"]));
        var related = controller.GetRelatedInstanceView(9, 8, 11, 7, 33);
        Assert.Equal(21, related.ListGroups.Single().ListCustomInstance.Single().Id);

        controller.AddInstancesToRelated(9, 8, 11, 7, 33, [Tuple.Create("No group", 22, 60L)]);
        Assert.Equal([21, 22], controller.GetRelatedInstanceView(9, 8, 11, 7, 33).ListGroups.Single().ListCustomInstance.Select(x => x.Id));
    }

    [Fact]
    public void OfflineGivesNotAvailableAndKeepsTheStore()
    {
        var controller = CreateViewController();
        _net.Replies.Enqueue(null);

        Assert.Equal(ResourceAccess.NotAvailable, controller.SyncInstanceViewFromServerByOffsetSync(7, 5, null, null, 2).Status);
        Assert.Null(controller.GetInstanceView(7, 5));
    }

    [Fact]
    public void NotificationsCountUnreadRecordsUntilRead()
    {
        var controller = new CustomInstanceNotificationControllerStandard(
            new CustomInstanceNotificationModelStandard(new CustomInstanceNotificationDaoStandard(_db), new FixedTime()),
            _net, new RequestParamsData(), new ParserFactory());
        _net.Replies.Enqueue(Json(new[]
        {
            new
            {
                id = "n1", co_id = 7, view_id = 5,
                messages = new[]
                {
                    new { guid = "m1", title = "t", text = "Two records", target = "view", count = 2, status = 0, co_id = 7, view_id = 5,
                          records = new[] { new { id = 11, time = 1L, status = 0 }, new { id = 12, time = 1L, status = 0 } } }
                }
            }
        }));
        var raised = 0;
        controller.ResourceItemAccessStatusChangeEvent += (_, _) => raised++;

        Assert.Equal("Two records", controller.GetNewNotifications().Single().Messages.Single().Text);
        Assert.Equal("custom_instances/notifications", _net.Requests.Single().Cmd);
        Assert.Equal((2, 2), (controller.GetInstanceNotificationsCountBy(7, 5), controller.GetInstanceNotificationsCountBy(7)));
        Assert.True(controller.IsInstanceNotifiedBy(7, 5, 12));

        controller.SetReadNotifiedInstanceBy(7, 5, 12);
        Assert.False(controller.IsInstanceNotifiedBy(7, 5, 12));
        Assert.Equal(1, controller.GetInstanceNotificationsCountBy(7, 5));
        Assert.Equal(1, raised);
    }

    private CustomInstanceViewControllerStandard CreateViewController() =>
        new(new CustomInstanceViewModelStandard(new CustomInstanceViewDaoSqLiteNet(_db), new FixedTime()),
            _net, new RequestParamsData(), new ParserFactory(), new FixedRemoteSettings(), new FixedTime());

    private static string Json(object value) => JsonConvert.SerializeObject(value);

    private static object View(int id, int count, object group) => new { id, count, time = DateTime.UtcNow.Ticks, groups = new[] { group } };

    private static object Group(int id, string name, int count, params (int Id, long Time)[] records) =>
        new { id, name, count, records = records.Select(x => new { id = x.Id, time = x.Time }) };

    private sealed class FixedTime : IServerTimeProviderReadOnly
    {
        public DateTime CurrentTime => new(2025, 1, 2);
    }

    private sealed class FixedRemoteSettings : IRemoteSettingsController
    {
        public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
        public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;
        public IRemoteSettingsReadOnly GetRemoteSettings() => new RemoteSettingsStandard();
        public void SyncRemoteSettings() { }
        public ResourceOperationResult SyncRemoteSettingsSync() => throw new NotSupportedException();
    }

    /// <summary>
    /// Answers each request with the next scripted response (null = no connection) and keeps the
    /// command and the params as JSON.
    /// </summary>
    private sealed class ScriptedNetManager : INetManager
    {
        public Queue<string> Replies { get; } = new();
        public List<(string Cmd, JObject Params)> Requests { get; } = new();

        public event EventHandler<NetManagerOperationEventArgs> NetOperationFinishedEvent;
        public IUserProfileModelReadOnly UserProfile { get; set; }
        public string VersionData { get; set; }
        public string Session { get; set; }
        public bool IsOffline => false;

        public Task<IReply> PerformRequestAsync(IRequestParamsData data)
        {
            var parameters = data.Data?.FirstOrDefault(x => x.Name == "params")?.Data;
            Requests.Add((data.HttpCommand, parameters == null ? null : JObject.FromObject(parameters)));
            var response = Replies.Dequeue();
            return Task.FromResult<IReply>(new ReplyImpl
            {
                Status = response == null ? NetOperation.Offline : NetOperation.Ok,
                Data = response,
                Parser = data.Parser
            });
        }

        public IReply PerformRequest(IRequestParamsData data, PackagesImportance importance = PackagesImportance.NotUseful) => PerformRequestAsync(data).Result;
        public IReply PerformRequestWithBinary(IRequestParamsData data, byte[] binaryData) => throw new NotSupportedException();
        public IReply PerformRequestWithBinary(IRequestParamsData data, FileStream stream) => throw new NotSupportedException();
        public Task<IReply> PerformRequestAsyncWithBinary(IRequestParamsData data, byte[] binaryData) => throw new NotSupportedException();
        public void SetNetworkStatuses(Dictionary<int, string> statuses) { }
        public bool StopActiveConnections() => true;
    }
}
