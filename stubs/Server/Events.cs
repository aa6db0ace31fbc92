// The field-event commands of the stand-in server: today's events, the bucket of events to take,
// taking one now, creating, removing and reporting events (events/*), the activities and sites
// with their hashes, the report templates and compilations, and the scheduler items of a calendar
// view (u_schedulers/items). Events live in <data>/events/events.json (each with its user_id and
// bucket flag), the rest in <data>/events/*.json; all are read on every call. Template,
// compilation and event hashes are the SHA-1 of their entries (a compilation's over its templates'
// hashes too), so editing one changes its hash. See README.md.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

public sealed partial class StubServer
{
    /// <summary>Dates in stored events and replies: "2025-03-20 09:00:00 +00:00".</summary>
    private const string EventDateFormat = "yyyy-MM-dd HH:mm:ss zzz";

    /// <summary>Event.States.Sent on the client: the report has arrived.</summary>
    private const int EventStateSent = 3;

    private readonly object _eventsLock = new();

    /// <summary>The stored events, reports included, for tests.</summary>
    public JArray Events
    {
        get
        {
            lock (_eventsLock)
            {
                return ReadDataArray("events/events.json");
            }
        }
    }

    private void RegisterEventCommands()
    {
        RegisterEvents("events", call => Reply.Ok(new JArray(UserEvents(call, bucket: false)
            .Where(e => InRange(e["start_date"], call.Params["start_date"], call.Params["end_date"]))
            .Select(EventReply))));
        RegisterEvents("events/bucket", call => Reply.Ok(new JArray(UserEvents(call, bucket: true)
            .Where(e => InRange(e["due_date"], call.Params["start_date"], call.Params["end_date"]))
            .Where(e => Num(call.Params, "site_id") <= 0 || Num(e["site"], "id") == Num(call.Params, "site_id"))
            .Select(EventReply))));
        RegisterEvents("events/take_now", call => WithEvent(call, (events, entry) =>
        {
            if (entry.Value<bool>("bucket") != true)
            {
                return Reply.Error(Status.Error, $"Event {entry["id"]} is not in the bucket");
            }

            var now = DateTimeOffset.Now;
            var duration = Num(Activity(Num(entry["activity"], "id")), "default_duration");
            entry["bucket"] = false;
            entry["start_date"] = now.ToString(EventDateFormat, CultureInfo.InvariantCulture);
            entry["end_date"] = now.AddSeconds(duration > 0 ? duration : 3600).ToString(EventDateFormat, CultureInfo.InvariantCulture);
            WriteData("events/events.json", events);
            return Reply.Ok(EventReply(entry));
        }));
        RegisterEvents("events/create", CreateEvent);
        RegisterEvents("events/remove", call => WithEvent(call, (events, entry) =>
        {
            if (entry.Value<bool>("closed") || Activity(Num(entry["activity"], "id"))?.Value<bool>("skip_available") != true)
            {
                return Reply.Error(Status.Error, $"Event {entry["id"]} may not be removed");
            }

            entry.Remove();
            WriteData("events/events.json", events);
            return Reply.Ok();
        }));
        RegisterEvents("events/report", call => WithEvent(call, (events, entry) =>
        {
            if (entry.Value<bool>("closed"))
            {
                return Reply.Error(Status.Error, $"Event {entry["id"]} already has a report");
            }

            var p = call.Params;
            var reportIds = events.Select(e => Num(e["report"], "id"));
            entry["report"] = new JObject { ["id"] = NextId("report", reportIds), ["dynamic"] = p["data"] ?? new JArray() };
            entry["end_fill_location"] = p["end_fill_location"];
            entry["wrong_location"] = p["wrong_location"];
            entry["closed"] = true;
            entry["state"] = EventStateSent;
            WriteData("events/events.json", events);
            return Reply.Ok(EventReply(entry));
        }));
        RegisterEvents("activities", _ => Reply.Ok(new JArray(ReadDataArray("events/activities.json").OfType<JObject>().Select(WithCompilationHash))));
        RegisterEvents("activities/hash", _ => Reply.Ok(new JObject { ["hash"] = Sha1(Encoding.UTF8.GetBytes(
            ReadDataArray("events/activities.json").OfType<JObject>().Select(WithCompilationHash).Aggregate("", (s, a) => s + a.ToString(Formatting.None)))) }));
        RegisterEvents("sites", _ => Reply.Ok(ReadDataArray("events/sites.json")));
        RegisterEvents("sites/hash", _ => Reply.Ok(new JObject { ["hash"] = Sha1(Encoding.UTF8.GetBytes(ReadDataArray("events/sites.json").ToString(Formatting.None))) }));
        RegisterEvents("templates", call => Template(Num(call.Params, "id")) is { } template
            ? Reply.Ok(template)
            : Reply.Error(Status.Error, $"Template {Num(call.Params, "id")} not found"));
        RegisterEvents("compilations", call => Compilation(Num(call.Params, "id")) is { } compilation
            ? Reply.Ok(compilation)
            : Reply.Error(Status.Error, $"Compilation {Num(call.Params, "id")} not found"));
        RegisterEvents("u_schedulers/items", SchedulerItems);
    }

    /// <summary>Registers a command that needs a session, run under the events lock.</summary>
    private void RegisterEvents(string cmd, CommandHandler handler) => Register(cmd, call =>
    {
        lock (_eventsLock)
        {
            return handler(call);
        }
    });

    /// <summary>events/create (EventTemplate): a new event of the signed-in user with the
    /// activity's compilation; a site is needed when the activity requires one.</summary>
    private Reply CreateEvent(Call call)
    {
        var p = call.Params;
        if (Activity(Num(p, "activity_id")) is not { } activity)
        {
            return Reply.Error(Status.Error, $"Unknown activity {Num(p, "activity_id")}");
        }

        var siteId = Num(p, "site_id");
        if (activity.Value<bool>("required_site") && !ReadDataArray("events/sites.json").Any(s => Num(s, "id") == siteId))
        {
            return Reply.Error(Status.Error, "Choose a site for this activity");
        }

        var events = ReadDataArray("events/events.json");
        var entry = new JObject
        {
            ["id"] = NextId("event", events.Select(e => Num(e, "id"))),
            ["user_id"] = call.Account.Id,
            ["bucket"] = false,
            ["site"] = new JObject { ["id"] = siteId > 0 ? siteId : -1 },
            ["activity"] = new JObject { ["id"] = activity["id"] },
            ["compilation"] = new JObject { ["id"] = Num(activity["compilation"], "id") },
            ["type"] = "created",
            ["priority"] = 0,
            ["description"] = p["description"],
            ["start_date"] = EventDate(p["start_date"]),
            ["end_date"] = EventDate(p["end_date"]),
            ["due_date"] = EventDate(p["due_date"]),
            ["start_from_date"] = EventDate(p["start_from_date"]),
            ["closed"] = false,
            ["state"] = 0,
        };
        events.Add(entry);
        WriteData("events/events.json", events);
        return Reply.Ok(EventReply(entry));
    }

    /// <summary>u_schedulers/items {co_id, view_id, start_date, end_date}: the records of the view
    /// (its filter) whose start date lies in the range, as [{co_id, co_alias, records [{id, time}]}].
    /// The start date is the field the view's appearance names in start_at_field, else the object's
    /// first date field.</summary>
    private Reply SchedulerItems(Call call)
    {
        var p = call.Params;
        var co = Num(p, "co_id");
        if (ReadMetadata($"{co}/views.json").FirstOrDefault(v => Num(v, "id") == Num(p, "view_id")) is not JObject view)
        {
            return Reply.Error(Status.Error, $"View {Num(p, "view_id")} of object {co} not found");
        }

        var appearance = ReadMetadata($"{co}/appearances.json").FirstOrDefault(a => Num(a, "id") == Num(view, "appearance"));
        var startFieldId = Num(appearance?["start_at_field"], "id");
        var startField = Fields(co).OfType<JObject>().FirstOrDefault(f => startFieldId > 0
            ? Num(f, "id") == startFieldId
            : f.Value<string>("type") is "date" or "datetime");
        var alias = startField?.Value<string>("alias");
        var condition = ViewFilter(co, view);
        var records = Records(LoadStore(co))
            .Where(r => alias != null && Matches(r, condition) && InRange(ValueOf(r, alias), p["start_date"], p["end_date"]));
        var objectAlias = ReadMetadata("objects.json").FirstOrDefault(o => Num(o, "id") == co)?["alias"];
        return Reply.Ok(new JArray(new JObject
        {
            ["co_id"] = co,
            ["co_alias"] = objectAlias,
            ["records"] = new JArray(records.Select(r => new JObject { ["id"] = r["id"], ["time"] = r["time"] })),
        }));
    }

    /// <summary>Runs the handler on the signed-in user's event with params id or event_id.</summary>
    private Reply WithEvent(Call call, Func<JArray, JObject, Reply> handler)
    {
        var id = call.Params["id"] != null ? Num(call.Params, "id") : Num(call.Params, "event_id");
        var events = ReadDataArray("events/events.json");
        return events.OfType<JObject>().FirstOrDefault(e => Num(e, "id") == id && Num(e, "user_id") == call.Account.Id) is { } entry
            ? handler(events, entry)
            : Reply.Error(Status.Error, $"Event {id} not found");
    }

    private IEnumerable<JObject> UserEvents(Call call, bool bucket) => ReadDataArray("events/events.json").OfType<JObject>()
        .Where(e => Num(e, "user_id") == call.Account.Id && e.Value<bool>("bucket") == bucket);

    /// <summary>The event as the client reads it: with its hash and its compilation's hash.</summary>
    private JObject EventReply(JObject entry)
    {
        var reply = (JObject)entry.DeepClone();
        reply["compilation"] = CompilationHead(Num(entry["compilation"], "id"));
        reply["hash"] = Sha1(Encoding.UTF8.GetBytes(entry.ToString(Formatting.None) + reply["compilation"]!.ToString(Formatting.None)));
        return reply;
    }

    private JObject WithCompilationHash(JObject activity)
    {
        activity["compilation"] = CompilationHead(Num(activity["compilation"], "id"));
        return activity;
    }

    private JObject CompilationHead(long id) => new() { ["id"] = id, ["hash"] = Compilation(id)?["hash"] ?? "" };

    private JObject Activity(long id) => ReadDataArray("events/activities.json").OfType<JObject>().FirstOrDefault(a => Num(a, "id") == id);

    private JObject Template(long id)
    {
        var template = ReadDataArray("events/templates.json").OfType<JObject>().FirstOrDefault(t => Num(t, "id") == id);
        if (template != null)
        {
            template["hash"] = Sha1(Encoding.UTF8.GetBytes(template.ToString(Formatting.None)));
        }

        return template;
    }

    /// <summary>The compilation with the hashes of its parent and action templates, and its own
    /// over the entry and those.</summary>
    private JObject Compilation(long id)
    {
        var compilation = ReadDataArray("events/compilations.json").OfType<JObject>().FirstOrDefault(c => Num(c, "id") == id);
        if (compilation == null)
        {
            return null;
        }

        foreach (var template in new[] { compilation["parent"] }.Concat(compilation["actions"] as JArray ?? []).OfType<JObject>())
        {
            template["hash"] = Template(Num(template, "id"))?["hash"] ?? "";
        }

        compilation["hash"] = Sha1(Encoding.UTF8.GetBytes(compilation.ToString(Formatting.None)));
        return compilation;
    }

    /// <summary>Whether a date lies in [start, end); a missing bound is open. Dates without an
    /// offset are local.</summary>
    private static bool InRange(JToken value, JToken start, JToken end)
    {
        if (!TryDate(value, out var date))
        {
            return false;
        }

        return (!TryDate(start, out var from) || date >= from) && (!TryDate(end, out var to) || date < to);
    }

    private static bool TryDate(JToken value, out DateTimeOffset date)
    {
        date = default;
        return value is JValue { Type: not JTokenType.Null } && DateTimeOffset.TryParse(Text(value), CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeLocal, out date);
    }

    private static string EventDate(JToken value) => TryDate(value, out var date)
        ? date.ToString(EventDateFormat, CultureInfo.InvariantCulture)
        : null;
}
