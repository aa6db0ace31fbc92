/*
 * Covers sign-in, sign-out, offline re-login, password changes, password reset and session
 * renewal, all against the stub server that each test's AppHost runs. xUnit builds a new instance
 * of the class for each [Fact], so every test gets its own host, and Dispose tears that host down.
 * The Auth and Profile properties ask the container on every access instead of caching a service.
 * Request and Send build a bare request with an empty params object and push it straight through
 * the network manager, past the authorization service.
 */
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Users.Controllers;
using Zenralix.Interfaces.Presenters.ChangePassword;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The login jobs, through AuthorizationService and UserProfileController as the container builds
/// them, against stubs/Server.
/// </summary>
[Collection(DeviceCollection.Name)]
public class LoginJobsTests : IDisposable
{
    /// <summary>
    /// One host per test instance. Tests that stop or restart its server do not affect the other
    /// tests.
    /// </summary>
    private readonly AppHost _app = new();

    private IAuthorizationService Auth => _app.Get<IAuthorizationService>();

    private IUserProfileController Profile => _app.Get<IUserProfileController>();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void LogInWithLoginAndPassword()
    {
        Auth.Login("demo", "demo123");

        Assert.True(Auth.IsUserLogged());
        Assert.Equal("Demo", Profile.UserProfile.Surname);
        // A non-empty Session shows that the login reply's session was stored on the network
        // manager.
        Assert.False(string.IsNullOrEmpty(_app.Get<INetManager>().Session));
        Assert.Equal("Stub server: sign in as demo / demo123", Auth.LoginMessage);
        // Three users are expected as soon as Login returns, with no separate sync call in the
        // test.
        Assert.Equal(3, _app.Get<IUserController>().GetUsers().Count);
    }

    [Fact]
    public void WrongPasswordShowsTheServersMessage()
    {
        Auth.Login("demo", "wrong");

        Assert.False(Auth.IsUserLogged());
        // The message is the one the stub server sends back, not a text built by the app.
        Assert.Equal("Incorrect login or password", Auth.LoginErrorMessage);
    }

    [Fact]
    public void LastUserLogsInAgainWithoutTheNetwork()
    {
        // The successful login and logout must come first, so the device holds the last user
        // before the server and the network go away.
        Auth.Login("demo", "demo123");
        Auth.Logout();
        _app.Server.Stop();
        // Connectivity is a static shared across the collection, which is why the class carries
        // the Collection attribute and does not run in parallel with the other job tests.
        DeviceServices.Connectivity.Set(NetworkAccess.None);

        Assert.True(Auth.LoginAsLastUser());
        Assert.True(Auth.IsUserLogged());
        Assert.Equal("demo", Profile.UserProfile.Login);
    }

    [Fact]
    public void LogOutEndsTheSession()
    {
        Auth.Login("demo", "demo123");
        // The session is kept before Logout so it can be replayed afterwards. Send puts it back on
        // the network manager to check the server no longer accepts it.
        var session = _app.Get<INetManager>().Session;
        Auth.Logout();

        Assert.False(Auth.IsUserLogged());
        Assert.Equal(NetOperation.Unauthorized, Send("users/hash", session).Status);
    }

    [Fact]
    public void ChangePasswordSignedInAndWhenTheServerAsksForIt()
    {
        Auth.Login("demo", "demo123");
        Profile.ChangePassword("better456");
        Auth.Logout();
        Auth.Login("demo", "better456");
        Assert.True(Auth.IsUserLogged());
        Auth.Logout();

        // For this account the login does not complete: the server's error asks for a new
        // password, which ChangePasswordUnsignedUser then sets using the old credentials.
        Auth.Login("newbie", "start123");
        Assert.Equal("Please change password", Auth.LoginErrorMessage);
        Profile.ChangePasswordUnsignedUser("newbie", "start123", "fresh789");
        Auth.Login("newbie", "fresh789");
        Assert.True(Auth.IsUserLogged());

        // The presenter runs while the second account is signed in with its new password. The
        // callbacks count finishes and keep any failure message.
        var presenter = _app.Get<IChangePasswordPresenter>();
        var finished = 0;
        string failure = null;
        presenter.FinishChangePassword = () => finished++;
        presenter.FailChangePassword = message => failure = message;
        presenter.ChangePassword("fresh789", "Better123!", "Better123!");
        // The tuple compares both at once: exactly one finish and no failure.
        Assert.Equal((1, null), (finished, failure));
    }

    [Fact]
    public void ForgottenPasswordIsResetByEmail()
    {
        Assert.Equal(ResourceAccess.Ok, Profile.ResetPassword("demo@example.com").Status);
        // The stub server writes the mail it would send to outbox.json in its data directory.
        Assert.Contains("demo@example.com", File.ReadAllText(Path.Combine(_app.ServerData, "outbox.json")));

        var unknown = Profile.ResetPassword("nobody@example.com");
        Assert.NotEqual(ResourceAccess.Ok, unknown.Status);
        Assert.Equal("No user with this e-mail", unknown.ErrorMessage);
    }

    [Fact]
    public void RequestWithAnExpiredSessionLogsInAgainAndIsResent()
    {
        Auth.Login("demo", "demo123");
        var netManager = _app.Get<INetManager>();
        var oldSession = netManager.Session;
        // After the restart, the session still held by the network manager is stale. The request
        // below can only succeed once a new login has happened and the request has been sent
        // again.
        _app.RestartServer();

        var resent = new ManualResetEventSlim();
        var reply = netManager.PerformRequest(Request("users/hash"), PackagesImportance.Shared);
        // The handler is attached after PerformRequest has started. Only a Success result sets the
        // event, so any other outcome lets the 60-second wait run out and fail.
        reply.FinishedEvent += (_, args) =>
        {
            if (args.Value == NetOperation.Success)
            {
                resent.Set();
            }
        };

        Assert.True(resent.Wait(TimeSpan.FromSeconds(60)));
        Assert.NotEqual(oldSession, netManager.Session);
        Assert.True(Auth.IsUserLogged());
    }

    private IRequestParamsData Request(string cmd)
    {
        // Each call creates a new params object from the container's factory, so requests share no
        // state.
        var data = _app.Get<IRequestParamsData>().Create();
        data.HttpCommand = cmd;
        data.Parser = new ParserFactory().Build();
        data.AddHttpParams("params", new JObject());
        return data;
    }

    private Zenralix.Interfaces.Components.Network.Reply.IReply Send(string cmd, string session)
    {
        var netManager = _app.Get<INetManager>();
        // This overwrites the manager's current session and does not restore it.
        netManager.Session = session;
        var task = netManager.PerformRequestAsync(Request(cmd));
        task.Wait();
        return task.Result;
    }
}
