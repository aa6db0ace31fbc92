// Accounts and sessions of the stand-in of the company's server (for local runs and tests), and
// the users/* commands: login (with a password, or with a one-time single sign-on token), logout,
// change_password, forgot_password. Accounts live in <data>/accounts.json (password changes are
// written back); sessions and single sign-on tokens are random tokens kept in memory;
// forgot_password "letters" are appended to <data>/outbox.json.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

public sealed class Account
{
    [JsonProperty("id")] public long Id;
    [JsonProperty("login")] public string Login;
    [JsonProperty("password")] public string Password;
    [JsonProperty("name")] public string Name;
    [JsonProperty("surname")] public string Surname;
    [JsonProperty("email")] public string Email;
    [JsonProperty("role")] public JObject Role;
    [JsonProperty("workgroups")] public JArray Workgroups;
    [JsonProperty("must_change_password")] public bool MustChangePassword;

    /// <summary>Keys of accounts.json not listed above; kept when the file is written back.</summary>
    [JsonExtensionData] public IDictionary<string, JToken> Extra;
}

public sealed class Accounts
{
    private const string IncorrectLogin = "Incorrect login or password";
    private const string IncorrectNewPassword = "Incorrect new password";
    private const int MinPasswordLength = 6;

    private readonly string _accountsFile;
    private readonly string _outboxFile;
    private readonly List<Account> _accounts;
    private readonly ConcurrentDictionary<string, long> _sessions = new();
    private readonly ConcurrentDictionary<string, long> _ssoTokens = new();
    private readonly object _lock = new();

    public Accounts(string dataFolder)
    {
        _accountsFile = Path.Combine(dataFolder, "accounts.json");
        _outboxFile = Path.Combine(dataFolder, "outbox.json");
        _accounts = File.Exists(_accountsFile)
            ? JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(_accountsFile))
            : new List<Account>();
    }

    public Account FindBySession(string session)
    {
        if (string.IsNullOrEmpty(session) || !_sessions.TryGetValue(session, out var id))
        {
            return null;
        }

        lock (_lock)
        {
            return _accounts.FirstOrDefault(a => a.Id == id);
        }
    }

    public void RegisterCommands(StubServer server)
    {
        server.Register("users/login", Login, needsSession: false);
        // Logout of an unknown session is still OK, so a stale session never triggers re-login.
        server.Register("users/logout", Logout, needsSession: false);
        server.Register("users/change_password", ChangePassword, needsSession: false);
        server.Register("users/forgot_password", ForgotPassword, needsSession: false);
    }

    /// <summary>A one-time token for users/login's sso_token when login and password match an
    /// account (the single sign-on page), else null.</summary>
    public string IssueSsoToken(string login, string password)
    {
        var account = FindByCredentials(new JObject { ["login"] = login, ["passwd"] = password });
        if (account == null)
        {
            return null;
        }

        var token = NewToken();
        _ssoTokens[token] = account.Id;
        return token;
    }

    private Reply Login(Call call)
    {
        var ssoToken = call.Params.Value<string>("sso_token");
        var account = string.IsNullOrEmpty(ssoToken) ? FindByCredentials(call.Params) : FindBySsoToken(ssoToken);
        if (account == null)
        {
            return Reply.Error(Status.Error, IncorrectLogin);
        }

        if (account.MustChangePassword)
        {
            return Reply.Error(Status.MustChangePassword, "Please change password");
        }

        var session = NewToken();
        _sessions[session] = account.Id;
        lock (_lock)
        {
            return Reply.Ok(new JObject
            {
                ["id"] = account.Id,
                ["login"] = account.Login,
                ["name"] = account.Name,
                ["surname"] = account.Surname,
                ["email"] = account.Email,
                ["session"] = session,
                ["time"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss '+0000'", CultureInfo.InvariantCulture),
                ["role"] = account.Role?.DeepClone(),
                ["workgroups"] = account.Workgroups?.DeepClone() ?? new JArray(),
                ["allowed_function"] = new JArray(),
                ["regions"] = new JArray(),
                ["zones"] = new JArray(),
            });
        }
    }

    private Reply Logout(Call call)
    {
        if (!string.IsNullOrEmpty(call.Session))
        {
            _sessions.TryRemove(call.Session, out _);
        }

        return Reply.Ok();
    }

    /// <summary>Signed in or not, login + passwd in params identify the account; a valid session
    /// must belong to that same account. An unknown session is ignored (the unsigned case).</summary>
    private Reply ChangePassword(Call call)
    {
        var account = FindByCredentials(call.Params);
        if (account == null || (call.Account != null && call.Account.Id != account.Id))
        {
            return Reply.Error(Status.Error, IncorrectLogin);
        }

        var newPassword = call.Params.Value<string>("new_passwd");
        var confirm = call.Params.Value<string>("new_passwd_confirm");
        lock (_lock)
        {
            if (string.IsNullOrEmpty(newPassword) || newPassword != confirm
                || newPassword == account.Password || newPassword.Length < MinPasswordLength)
            {
                return Reply.Error(Status.IncorrectNewPassword, IncorrectNewPassword);
            }

            account.Password = newPassword;
            account.MustChangePassword = false;
            File.WriteAllText(_accountsFile, JsonConvert.SerializeObject(_accounts, Formatting.Indented));
        }

        return Reply.Ok();
    }

    private Reply ForgotPassword(Call call)
    {
        var email = call.Params.Value<string>("email")?.Trim();
        lock (_lock)
        {
            var account = string.IsNullOrEmpty(email)
                ? null
                : _accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
            if (account == null)
            {
                return Reply.Error(Status.Error, "No user with this e-mail");
            }

            var outbox = File.Exists(_outboxFile) ? JArray.Parse(File.ReadAllText(_outboxFile)) : new JArray();
            outbox.Add(new JObject
            {
                ["email"] = account.Email,
                ["login"] = account.Login,
                ["time"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss '+0000'", CultureInfo.InvariantCulture),
            });
            File.WriteAllText(_outboxFile, outbox.ToString(Formatting.Indented));
        }

        return Reply.Ok();
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    /// <summary>The account a single sign-on token was issued for; the token is then used up.</summary>
    private Account FindBySsoToken(string token)
    {
        if (!_ssoTokens.TryRemove(token, out var id))
        {
            return null;
        }

        lock (_lock)
        {
            return _accounts.FirstOrDefault(a => a.Id == id);
        }
    }

    private Account FindByCredentials(JObject parameters)
    {
        var login = parameters.Value<string>("login");
        var password = parameters.Value<string>("passwd");
        if (string.IsNullOrEmpty(login) || password == null)
        {
            return null;
        }

        lock (_lock)
        {
            return _accounts.FirstOrDefault(a =>
                string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase) && a.Password == password);
        }
    }
}
