/*
 * Drives the network layer's failure and chunking paths against a stub server through one
 * StubServerKit per test, which supplies the server, connection checker, storage, login and
 * NetManager instances and is disposed afterwards. Each test turns an event into a task with a
 * TaskCompletionSource and awaits it with the kit's timeout, so a missing event fails the test
 * instead of blocking it. The upload test derives its portion size from the computed head length,
 * so its file sizes land on chunk boundaries, and sets PortionSize back to 0 when it ends.
 */
using Newtonsoft.Json.Linq;
using Xunit;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.TransmissionManagers;
using Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.EventsArgs;
using Zenralix.Interfaces.Components.Network.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;

namespace Streamline.Tests.Network;

/// <summary>
/// The error paths of the network layer (NetManager, NetConnection, NetBinaryConnection,
/// FileTransmissionManager) against the stub server. In the device collection: the portion size
/// it sets is shared by every NetManager.
/// </summary>
[Collection(Platform.DeviceCollection.Name)]
public sealed class NetworkLayerTests : IDisposable
{
    private readonly StubServerKit _kit = new StubServerKit();

    public void Dispose() => _kit.Dispose();

    [Fact]
    public async Task UnknownSessionIsReportedAndTheQueuedRequestGoesAgainWithTheNewSession()
    {
        var net = _kit.CreateNetManager();
        // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread that
        // raises the event, and TrySetResult keeps only the first finish report.
        var unauthorized = new TaskCompletionSource<NetManagerOperationEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        net.NetOperationFinishedEvent += (_, args) => unauthorized.TrySetResult(args);
        // The stub server does not know this session, so the request comes back unauthorized, and
        // the report carries the session that was used.
        net.Session = "expired";

        var reply = net.PerformRequest(StubServerKit.Request("users"), PackagesImportance.Useful);
        var report = await unauthorized.Task.WaitAsync(StubServerKit.Timeout);
        Assert.Equal((NetOperation.Unauthorized, "expired"), (report.Status, report.Session));

        // The handler is attached before the new session is installed and Online is announced, so
        // the resent request's finish cannot be missed.
        var resent = NextFinish(reply);
        net.Session = await _kit.LoginAsync("demo", "demo123");
        // The queued request is expected to go out again only after this announcement, now
        // carrying the logged-in session.
        _kit.Checker.Announce(NetworkConnectionStatuses.Online);

        Assert.Equal(NetOperation.Success, await resent.WaitAsync(StubServerKit.Timeout));
        Assert.NotEmpty(reply.GetParsData<List<JObject>>());
    }

    [Fact]
    public async Task PasswordRefusalsCarryTheServerMessage()
    {
        var net = _kit.CreateNetManager();

        var change = await net.PerformRequestAsync(StubServerKit.Request("users/change_password",
            new UserChangePasswordStandard { Login = "demo", Password = "demo123", NewPassword = "123", NewPasswordConfirm = "123" }));
        var login = await net.PerformRequestAsync(StubServerKit.Request("users/login",
            new UserLoginStandard { Login = "newbie", Password = "start123" }));

        Assert.Equal((NetOperation.Error, "Incorrect new password"), (change.Status, change.ErrorMessage));
        Assert.Equal((NetOperation.Error, "Please change password"), (login.Status, login.ErrorMessage));
    }

    [Fact]
    public async Task UnreachableServerFailsTheRequest()
    {
        var calls = 0;
        // The handler counts its calls, which lets the test prove that the offline request never
        // reached the server; needsSession false lets it answer without a login.
        _kit.Server.Register("probe", _ =>
        {
            Interlocked.Increment(ref calls);
            return Streamline.StubServer.Reply.Ok();
        }, needsSession: false);
        var net = _kit.CreateNetManager();

        // With the checker reporting Offline, the request must fail before any connection is made,
        // so calls stays 0; the server is stopped afterwards so that the second request fails at
        // the connection.
        _kit.Checker.Status = NetworkConnectionStatuses.Offline;
        var offline = await net.PerformRequestAsync(StubServerKit.Request("probe"));
        _kit.Checker.Status = NetworkConnectionStatuses.Online;
        _kit.Server.Stop();
        var refused = await net.PerformRequestAsync(StubServerKit.Request("probe"));

        Assert.Equal((NetOperation.Offline, 0), (offline.Status, calls));
        Assert.Equal(NetOperation.Fail, refused.Status);
    }

    /// <summary>
    /// With h bytes before the file (JSON head and 0x03) and portion P, the first chunk carries
    /// P - h file bytes. The sizes give a payload of exactly one portion, a file that leaves one
    /// byte less than a portion, exactly a portion or one byte more after the first chunk, and
    /// three portions.
    /// </summary>
    [Fact]
    public async Task ChunkedUploadIsStoredByteForByte()
    {
        var net = _kit.CreateNetManager();
        net.Session = await _kit.LoginAsync("demo", "demo123");
        // The first chunk then holds exactly 100 file bytes; for a 300-byte head, P is 400 and the
        // sizes become 100, 101, 499, 500, 501 and 1200.
        net.PortionSize = HeadLength(net.Session) + 100;
        var sizes = new[] { 100, 101, net.PortionSize + 99, net.PortionSize + 100, net.PortionSize + 101, 3 * net.PortionSize };
        // All names have the same length as file0.bin, so the head that HeadLength measures fits
        // every file.
        var files = sizes.Select((size, i) => (Name: $"file{i}.bin", Bytes: RandomBytes(size))).ToList();

        var manager = new FileTransmissionManager(net, new RequestParamsData(), new ParserFactory(), _kit.Storage);
        var finished = 0;
        var allFinished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        manager.ResourceItemAccessStatusChangeEvent += (_, _) =>
        {
            // One status change per file is counted, and the task completes when the count reaches
            // the number of files.
            if (Interlocked.Increment(ref finished) == files.Count)
            {
                allFinished.TrySetResult();
            }
        };

        foreach (var file in files)
        {
            _kit.Storage.WriteFile(file.Name, file.Bytes);
            // The type co_attachment and parent id 7 decide the server folder that is checked
            // below.
            Assert.Equal(1, manager.SendFile(file.Name, "", "co_attachment", 7));
        }

        await allFinished.Task.WaitAsync(StubServerKit.Timeout);
        Assert.All(manager.FileTransmissions, transmission => Assert.Equal(TransmissionStatuses.Ok, transmission.Status));
        foreach (var file in files)
        {
            // The stub server stores each upload under files/type/parent id/name, which is
            // compared with the bytes that were sent.
            Assert.Equal(file.Bytes, File.ReadAllBytes(Path.Combine(_kit.Server.DataFolder, "files", "co_attachment", "7", file.Name)));
        }

        // Restores the default portion size for the tests that follow.
        net.PortionSize = 0;
    }

    [Fact]
    public async Task UploadOfAFileThatCannotBeReadFinishesAsFailed()
    {
        _kit.Storage.WriteFile("empty.bin", []);
        using var stream = _kit.Storage.ReadFileStream("empty.bin");
        // The stream is opened on a zero-length file, and the connection receives a JSON head and
        // a portion of 1000.
        var connection = new NetBinaryConnection(_kit.Checker) { Body = "{}"u8.ToArray(), BodyStream = stream, PortionSize = 1000 };
        // The handler is attached before GetReply so that the finish cannot be missed.
        var finished = NextFinish(connection.Reply);

        connection.GetReply();

        Assert.Equal(NetOperation.Fail, await finished.WaitAsync(StubServerKit.Timeout));
    }

    private static Task<NetOperation> NextFinish(IReply reply)
    {
        var finished = new TaskCompletionSource<NetOperation>(TaskCreationOptions.RunContinuationsAsynchronously);
        reply.FinishedEvent += (_, args) => finished.TrySetResult(args.Value);
        return finished.Task;
    }

    /// <summary>
    /// Bytes before the file in an upload of file0.bin: the JSON head as NetManager builds it (a
    /// request_id has 9 digits for 90 s of every 100 s) and the 0x03.
    /// </summary>
    private static int HeadLength(string session)
    {
        var builder = new RequestParamsBuilderJsonApi();
        builder.HttpCommand = "files/create";
        builder.AddHttpParams("params", new FileCreate { FileName = "file0.bin", Type = "co_attachment", ParentId = 7 });
        builder.AddHttpParams("session", session);
        // Only the length of these values matters: a time in the format the manager sends and a
        // 9-digit request_id.
        builder.AddHttpParams("time", "2026-01-01 00:00:00 +0000");
        builder.AddHttpParams("request_id", "123456789");
        // The serialized point must have the same length as the one the manager adds to the
        // upload.
        builder.AddHttpParams("gps", new TestLocation().GetActualLocationPoint());
        // The separator byte between the head and the file counts toward the first chunk.
        return builder.Build().TransmitData.Length + NetConstantData.Separator.Length;
    }

    private static byte[] RandomBytes(int size)
    {
        // Random content makes a lost, repeated or misordered chunk show up in the byte-for-byte
        // comparison.
        var bytes = new byte[size];
        Random.Shared.NextBytes(bytes);
        return bytes;
    }
}
