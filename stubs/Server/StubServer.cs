// A stand-in of the company's server for local runs and tests: HTTP on loopback, the JSON
// envelope, routing on the body's "cmd", chunked binary uploads (files/create), GET downloads and
// the single sign-on page (Sso.cs).
// Not the real server; it follows the protocol as the client code (NetManager,
// NetBinaryConnection) shows it. See README.md.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

/// <summary>Reply status codes the client knows (NetBinaryConnection.GetResponseFrom).</summary>
public static class Status
{
    public const int Ok = 0;
    public const int Error = 1;
    public const int SessionInvalid = 6;
    public const int IncorrectNewPassword = 16;
    public const int MustChangePassword = 20;
}

/// <summary>One command call: its params, the signed-in account (null when no valid session),
/// the session token as sent, the envelope's gps point (null when none) and the file bytes for
/// binary uploads (null for JSON calls).</summary>
public sealed class Call
{
    public JObject Params;
    public JObject Gps;
    public Account Account;
    public string Session;
    public byte[] Binary;
}

/// <summary>What a command answers; becomes {status, request_id, response, message}.</summary>
public sealed class Reply
{
    public int Status;
    public JToken Response;
    public string Message = "";

    public static Reply Ok(JToken response = null) => new Reply { Status = 0, Response = response };
    public static Reply Error(int status, string message) => new Reply { Status = status, Message = message };
}

public delegate Reply CommandHandler(Call call);

public sealed partial class StubServer : IDisposable
{
    private const string ApiPrefix = "/api/v1/mc-proxy";

    private readonly Dictionary<string, (CommandHandler Handler, bool NeedsSession)> _commands = new();
    private readonly Dictionary<string, MemoryStream> _uploads = new();
    private HttpListener _listener;

    public StubServer(string dataFolder)
    {
        DataFolder = Path.GetFullPath(dataFolder);
        Accounts = new Accounts(DataFolder);

        Accounts.RegisterCommands(this);
        Register("mobile_clients/settings", _ => JsonFileReply("remote_settings.json"));
        Register("network_statuses", _ => JsonFileReply("network_statuses.json"));
        Register("users", _ => JsonFileReply("users.json"));
        Register("users/hash", _ => UsersHash());
        Register("files/create", StoreFile);
        RegisterMetadataCommands();
        RegisterRecordCommands();
        RegisterMapCommands();
        RegisterEventCommands();
        RegisterDeviceCommands();
    }

    public string DataFolder { get; }
    public Accounts Accounts { get; }
    public int Port { get; private set; }
    /// <summary>The commands received, in order, as the server's log lists them.</summary>
    public System.Collections.Concurrent.ConcurrentQueue<string> Received { get; } = new();
    public string Url => $"http://127.0.0.1:{Port}/";

    /// <summary>Adds or replaces a command. Commands that need a session answer status 6 without
    /// calling the handler when the session is missing or unknown.</summary>
    public void Register(string cmd, CommandHandler handler, bool needsSession = true)
    {
        lock (_commands)
        {
            _commands[cmd] = (handler, needsSession);
        }
    }

    /// <summary>Starts listening on http://127.0.0.1:port/; 0 picks a free port. Returns the port.</summary>
    public int Start(int port = 0)
    {
        for (var attempt = 0; ; attempt++)
        {
            var tryPort = port != 0 ? port : FreeLoopbackPort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{tryPort}/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException) when (port == 0 && attempt < 5)
            {
                continue; // the free port was taken in between; pick another
            }

            _listener = listener;
            Port = tryPort;
            _ = Task.Run(() => AcceptLoop(listener));
            return Port;
        }
    }

    public void Stop()
    {
        var listener = _listener;
        _listener = null;
        if (listener == null)
        {
            return;
        }

        listener.Stop();
        listener.Close();
    }

    public void Dispose() => Stop();

    /// <summary>Reply whose response is the JSON file at a path relative to the data folder,
    /// read on every call so tests can change it. Later data commands can use it too.</summary>
    public Reply JsonFileReply(string relativePath)
    {
        var file = Path.Combine(DataFolder, relativePath);
        return File.Exists(file)
            ? Reply.Ok(JToken.Parse(File.ReadAllText(file)))
            : Reply.Error(Status.Error, $"No data file {relativePath}");
    }

    private Reply UsersHash()
    {
        var file = Path.Combine(DataFolder, "users.json");
        if (!File.Exists(file))
        {
            return Reply.Error(Status.Error, "No data file users.json");
        }

        var hash = Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
        return Reply.Ok(new JObject { ["hash"] = hash });
    }

    private static int FreeLoopbackPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task AcceptLoop(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            catch (HttpListenerException)
            {
                continue;
            }

            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var path = Uri.UnescapeDataString(request.Url!.AbsolutePath);
            if (path == SsoPath && request.HttpMethod is "GET" or "POST")
            {
                ServeSso(context);
            }
            else if (request.HttpMethod is "GET" or "HEAD")
            {
                ServeDownload(context, path);
            }
            else if (request.HttpMethod == "POST" && path.StartsWith(ApiPrefix + "/", StringComparison.OrdinalIgnoreCase))
            {
                var isBinary = (request.ContentType ?? "").StartsWith("application/octet-stream", StringComparison.OrdinalIgnoreCase);
                var (reply, requestId) = isBinary ? HandleChunk(request) : HandleJson(ReadBody(request));
                WriteEnvelope(response, reply, requestId);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"StubServer: {request.HttpMethod} {request.Url}: {e}");
            try
            {
                response.StatusCode = 500;
            }
            catch (InvalidOperationException)
            {
                // headers already sent
            }
        }
        finally
        {
            response.Close();
        }
    }

    // ---- JSON commands ----

    private (Reply, long) HandleJson(byte[] body)
    {
        JObject json;
        try
        {
            json = ParseJson(Encoding.UTF8.GetString(body)) as JObject ?? throw new JsonReaderException();
        }
        catch (JsonException)
        {
            return (Reply.Error(Status.Error, "The request body is not a JSON object"), 0);
        }

        return (Dispatch(json, null), ParseLong(json["request_id"]?.ToString()));
    }

    private Reply Dispatch(JObject json, byte[] binary)
    {
        var cmd = json.Value<string>("cmd") ?? "";
        Received.Enqueue(cmd);
        (CommandHandler Handler, bool NeedsSession) command;
        lock (_commands)
        {
            if (!_commands.TryGetValue(cmd, out command))
            {
                return Reply.Error(Status.Error, $"Unknown command {cmd}");
            }
        }

        var session = json["session"]?.Type == JTokenType.String ? json.Value<string>("session") : null;
        var account = Accounts.FindBySession(session);
        if (command.NeedsSession && account == null)
        {
            return Reply.Error(Status.SessionInvalid, "Session is not valid");
        }

        var call = new Call
        {
            Params = json["params"] as JObject ?? new JObject(),
            Gps = json["gps"] as JObject,
            Account = account,
            Session = session,
            Binary = binary,
        };
        return command.Handler(call);
    }

    private static void WriteEnvelope(HttpListenerResponse response, Reply reply, long requestId)
    {
        var envelope = new JObject
        {
            ["status"] = reply.Status,
            ["request_id"] = requestId,
            ["response"] = reply.Response ?? JValue.CreateNull(),
            ["message"] = reply.Message ?? "",
        };
        var bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
        response.StatusCode = 200;
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    // ---- Binary uploads (files/create) ----

    /// <summary>One chunk of a binary upload. The payload is JSON head + 0x03 + file bytes, cut
    /// into chunks and sent in order; chunks are appended per Streamline-Request-Id. A chunk with
    /// Streamline-Already-Read 0 starts the payload over (a resent upload keeps its header id).</summary>
    private (Reply, long) HandleChunk(HttpListenerRequest request)
    {
        var uploadId = Header(request, "Streamline-Request-Id") ?? "";
        var isFirst = Header(request, "Streamline-Already-Read") is null or "0";
        var isLast = string.Equals(Header(request, "Streamline-Is-Last"), "true", StringComparison.OrdinalIgnoreCase);
        var chunk = ReadBody(request);

        MemoryStream buffer;
        lock (_uploads)
        {
            if (isFirst || !_uploads.TryGetValue(uploadId, out buffer))
            {
                _uploads[uploadId] = buffer = new MemoryStream();
            }

            if (isLast)
            {
                _uploads.Remove(uploadId);
            }
        }

        buffer.Write(chunk, 0, chunk.Length);
        if (!isLast)
        {
            return (Reply.Ok(), ParseLong(uploadId));
        }

        var payload = buffer.ToArray();
        if (long.TryParse(Header(request, "Streamline-Total-Size"), out var total) && total != payload.Length)
        {
            return (Reply.Error(Status.Error, $"Upload incomplete: got {payload.Length} of {total} bytes"), ParseLong(uploadId));
        }

        var separator = Array.IndexOf(payload, (byte)0x03);
        if (separator < 0)
        {
            return (Reply.Error(Status.Error, "Binary request without the 0x03 separator"), ParseLong(uploadId));
        }

        JObject head;
        try
        {
            head = ParseJson(Encoding.UTF8.GetString(payload, 0, separator)) as JObject ?? throw new JsonReaderException();
        }
        catch (JsonException)
        {
            return (Reply.Error(Status.Error, "The binary request head is not a JSON object"), ParseLong(uploadId));
        }

        var requestId = head["request_id"] != null ? ParseLong(head["request_id"].ToString()) : ParseLong(uploadId);
        return (Dispatch(head, payload[(separator + 1)..]), requestId);
    }

    private Reply StoreFile(Call call)
    {
        if (call.Binary == null)
        {
            return Reply.Error(Status.Error, "files/create needs a binary upload");
        }

        var fileName = call.Params.Value<string>("file_name");
        var type = call.Params["type"]?.ToString();
        var id = call.Params["id"]?.ToString();
        if (!IsSafeName(fileName) || !IsSafeName(type) || !IsSafeName(id))
        {
            return Reply.Error(Status.Error, "files/create needs file_name, type and id");
        }

        var folder = Path.Combine(DataFolder, "files", type, id);
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, fileName), call.Binary);
        if (type == AttachmentFileType)
        {
            LinkAttachmentFile(id, fileName);
        }

        return Reply.Ok(new JObject { ["file"] = fileName, ["type"] = type, ["parent_id"] = call.Params["id"] });
    }

    // ---- Downloads ----

    /// <summary>GET/HEAD: "/" answers 200 (reachability check); /files/&lt;type&gt;/&lt;id&gt;/&lt;name&gt;
    /// serves uploads; any other path serves data/public/&lt;path&gt;. Both at the root and under
    /// /api/v1/mc-proxy/.</summary>
    private void ServeDownload(HttpListenerContext context, string path)
    {
        var response = context.Response;
        if (path is "" or "/")
        {
            response.StatusCode = 200;
            return;
        }

        if (path.StartsWith(ApiPrefix + "/", StringComparison.OrdinalIgnoreCase))
        {
            path = path[ApiPrefix.Length..];
        }

        var relative = path.TrimStart('/');
        var root = Path.Combine(DataFolder, "public");
        if (relative.StartsWith("files/", StringComparison.Ordinal))
        {
            root = Path.Combine(DataFolder, "files");
            relative = relative["files/".Length..];
        }

        root = Path.GetFullPath(root) + Path.DirectorySeparatorChar;
        var file = Path.GetFullPath(Path.Combine(root, relative));
        if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
        {
            response.StatusCode = 404;
            return;
        }

        var bytes = File.ReadAllBytes(file);
        response.StatusCode = 200;
        response.ContentType = ContentTypeOf(file);
        response.ContentLength64 = bytes.Length;
        if (context.Request.HttpMethod == "GET")
        {
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    private static string ContentTypeOf(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".json" => "application/json",
        ".txt" => "text/plain; charset=utf-8",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".pdf" => "application/pdf",
        ".zip" => "application/zip",
        _ => "application/octet-stream",
    };

    // ---- Helpers ----

    private static byte[] ReadBody(HttpListenerRequest request)
    {
        using var memory = new MemoryStream();
        request.InputStream.CopyTo(memory);
        return memory.ToArray();
    }

    /// <summary>Header value; when a header was added twice (values joined by commas) the last
    /// one counts.</summary>
    private static string Header(HttpListenerRequest request, string name) =>
        request.Headers[name]?.Split(',').Last().Trim();

    private static long ParseLong(string text) => long.TryParse(text, out var value) ? value : 0;

    private static bool IsSafeName(string name) =>
        !string.IsNullOrWhiteSpace(name) && name != "." && name != ".."
        && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !name.Contains('\\');
}
