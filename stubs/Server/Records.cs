// The record commands of the stand-in server (custom_instances/*): records with their values,
// attachments, comments and journals, deletion marks, audits, actions, instance views and
// notifications. Records live in <data>/records/<co_id>.json ({records, deleted}), ids in
// <data>/records/sequences.json, audits in <data>/audits.json, notifications in
// <data>/notifications.json; all are read on every call. Field ids, aliases and types come from
// metadata/<co_id>/fields.json. Times are UTC ticks. See README.md.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

public sealed partial class StubServer
{
    /// <summary>The files/create type of attachment uploads; its id is the attachment id.</summary>
    private const string AttachmentFileType = "co_attachment";

    private readonly object _recordsLock = new();
    private long _lastTime;

    /// <summary>The audits the client sent ({co_id, ci_id, user, time, changes}), for tests.</summary>
    public JArray Audits
    {
        get
        {
            lock (_recordsLock)
            {
                return ReadDataArray("audits.json");
            }
        }
    }

    /// <summary>Stores a notification for custom_instances/notifications; one with the same id
    /// is replaced and is delivered again.</summary>
    public void AddNotification(JObject notification)
    {
        lock (_recordsLock)
        {
            var all = ReadDataArray("notifications.json");
            all.Where(n => n.Value<string>("id") == notification.Value<string>("id")).ToList().ForEach(n => n.Remove());
            all.Add(notification.DeepClone());
            WriteData("notifications.json", all);
        }
    }

    private void RegisterRecordCommands()
    {
        RegisterRecords("updates", _ => Reply.Ok(new JArray(ObjectIds().Select(co =>
        {
            var store = LoadStore(co);
            var last = Records(store).Concat(Deleted(store)).Select(TimeOf).DefaultIfEmpty(0).Max();
            return new JObject { ["co_id"] = co, ["time"] = last, ["count"] = Records(store).Count() };
        }))));
        RegisterRecords("by_date", call =>
        {
            var p = call.Params;
            var found = InDirection(Records(LoadStore(Num(p, "co_id"))), p)
                .Where(r => Matches(r, p.Value<string>("conditions"))).OrderBy(TimeOf).ToList();
            return Reply.Ok(new JObject { ["count"] = found.Count, ["records"] = new JArray(found) });
        });
        RegisterRecords("deleted", call =>
        {
            var p = call.Params;
            var marks = InDirection(Deleted(LoadStore(Num(p, "co_id"))), p).OrderBy(TimeOf).ToList();
            var page = marks.Skip((int)Num(p, "offset")).Take(Num(p, "limit") > 0 ? (int)Num(p, "limit") : int.MaxValue);
            return Reply.Ok(new JObject { ["count"] = marks.Count, ["records"] = new JArray(page.Select(m => m["id"])) });
        });
        RegisterRecords("check_deleted", call =>
        {
            var store = LoadStore(Num(call.Params, "co_id"));
            return Reply.Ok(new JArray(Ids(call.Params["instances"]).Where(id => Find(store, id) == null)));
        });
        RegisterRecords("show", call =>
        {
            var ids = Ids(call.Params["ids"]).ToHashSet();
            return Reply.Ok(new JArray(Records(LoadStore(Num(call.Params, "co_id"))).Where(r => ids.Contains(Num(r, "id")))));
        });
        RegisterRecords("hashes", call => Reply.Ok(new JArray((call.Params["data"] as JArray ?? []).Select(scope =>
        {
            var store = LoadStore(Num(scope, "co_id"));
            var found = Ids(scope["ids"]).Select(id => Find(store, id)).Where(r => r != null);
            return new JObject { ["co_id"] = Num(scope, "co_id"), ["ids"] = new JArray(found.Select(r => new JObject { ["id"] = r["id"], ["time"] = r["time"] })) };
        }))));
        RegisterRecords("archives", _ => Reply.Ok(new JObject { ["count"] = 0, ["archives"] = new JArray() }));
        RegisterRecords("create", call => CreateRecord(call, Num(call.Params, "co_id"), call.Params["dynamic"]));
        RegisterRecords("update", call => WithRecord(call.Params, (co, store, record) =>
            Reply.Ok(SaveValues(co, store, record, call.Params["dynamic"], call.Account))));
        RegisterRecords("delete", call =>
        {
            var (co, id) = (Num(call.Params, "co_id"), Num(call.Params, "ci_id"));
            var store = LoadStore(co);
            if (Find(store, id) is not { } record)
            {
                return Deleted(store).Any(m => Num(m, "id") == id) ? Reply.Ok() : NotFound(co, id);
            }

            record.Remove();
            ((JArray)store["deleted"]).Add(new JObject { ["id"] = id, ["time"] = NextTime() });
            SaveStore(co, store);
            return Reply.Ok();
        });
        RegisterRecords("find", call =>
        {
            var where = call.Params.Value<string>("where_condition");
            return Reply.Ok(new JArray(Records(LoadStore(Num(call.Params, "co_id"))).Where(r => Matches(r, string.IsNullOrWhiteSpace(where) ? null : where))));
        });
        RegisterRecords("fields/autocomplete", call => ReferenceList(call.Params, Num(call.Params, "reference_co_id"), Num(call.Params, "reference_view_id")));
        RegisterRecords("fields/rtl", call => ReferenceList(call.Params, 0, 0));
        RegisterRecords("fields/reference", call =>
        {
            var p = call.Params;
            var field = Field(Num(p, "co_id"), Num(p, "field_id"));
            var refCo = Num(field, "co_id");
            return Find(LoadStore(refCo), Num(p, "resource_id")) is { } target
                ? Reply.Ok(new JObject { ["id"] = target["id"], ["name"] = DisplayName(refCo, target, field?.Value<string>("display_format")) })
                : NotFound(refCo, Num(p, "resource_id"));
        });
        RegisterRecords("fields/journal", call => WithRecord(call.Params, (_, _, record) =>
            Reply.Ok(record["journal"]?[Num(call.Params, "field_id").ToString()] ?? new JArray())));
        RegisterRecords("comments/create", call => WithRecord(call.Params, (co, store, record) =>
        {
            var p = call.Params;
            var comment = new JObject
            {
                ["id"] = NextId("comment", AllRecords().SelectMany(r => r["comments"] ?? new JArray()).Select(c => Num(c, "id"))),
                ["text"] = p["text"], ["parent_id"] = 0, ["field_id"] = p["field_id"], ["created_by"] = UserOf(call),
                ["created_at"] = Now(), ["co_id"] = co, ["ci_id"] = record["id"],
            };
            ((JArray)(record["comments"] ??= new JArray())).Add(comment);
            Touch(co, store, record);
            var commentCo = ObjectIdByAlias("sys_comment");
            return Reply.Ok(SystemRecord(commentCo, Num(comment, "id"), record, ("text", p["text"]), ("field", p["field_id"]),
                ("target_record", $"{co}/{record["id"]}"), ("created_by", comment["created_by"]), ("created_at", comment["created_at"])));
        }));
        RegisterRecords("attachments/create", call => WithRecord(call.Params, (co, store, record) =>
        {
            var p = call.Params;
            var sent = p["dynamic"] as JArray ?? [];
            var attachment = new JObject
            {
                ["id"] = NextId("attachment", AllAttachments().Select(a => Num(a, "id"))),
                ["link"] = "", ["thumb"] = "", ["created_by"] = UserOf(call), ["created_at"] = Now(),
                ["field_id"] = p["field_id"], ["file_field"] = p["file_field"], ["dynamic"] = sent,
                ["file_name"] = sent.FirstOrDefault(d => d.Value<string>("alias") is "file_name" or "file_file_name")?["value"],
            };
            return AddAttachment(co, store, record, attachment);
        }));
        RegisterRecords("attachments/duplicate", call => CopyAttachment(call, true));
        RegisterRecords("attachments/link", call => CopyAttachment(call, false));
        RegisterRecords("attachments/delete", call =>
        {
            var p = call.Params;
            var (id, model, owner) = (Num(p, "id"), Num(p["embedded_to"], "model"), Num(p["embedded_to"], "record_id"));
            var found = false;
            foreach (var (co, store) in AllStores().Where(s => model == 0 || s.Co == model))
            {
                var records = Records(store).Where(r => owner == 0 || Num(r, "id") == owner)
                    .Where(r => Attachments(r).Any(a => Num(a, "id") == id)).ToList();
                records.ForEach(r => Attachments(r).Where(a => Num(a, "id") == id).ToList().ForEach(a => a.Remove()));
                records.ForEach(r => r["time"] = NextTime());
                if (records.Count > 0)
                {
                    SaveStore(co, store);
                    found = true;
                }
            }

            return found ? Reply.Ok() : Reply.Error(Status.Error, $"Attachment {id} not found");
        });
        RegisterRecords("audits", call =>
        {
            var audits = ReadDataArray("audits.json");
            var p = call.Params;
            audits.Add(new JObject { ["co_id"] = p["co_id"], ["ci_id"] = p["ci_id"], ["user"] = call.Account.Id, ["time"] = Now(), ["changes"] = p["changes"] ?? new JArray() });
            WriteData("audits.json", audits);
            return Reply.Ok();
        });
        RegisterRecords("audits/delete", call =>
        {
            var audits = ReadDataArray("audits.json");
            audits.Where(a => Num(a, "co_id") == Num(call.Params, "co_id") && Num(a, "ci_id") == Num(call.Params, "ci_id")).ToList().ForEach(a => a.Remove());
            WriteData("audits.json", audits);
            return Reply.Ok();
        });
        RegisterRecords("action", ExecuteAction);
        RegisterRecords("global_action", call =>
        {
            var type = call.Params.Value<string>("type");
            var hit = ObjectIds().SelectMany(co => ReadMetadata($"{co}/actions.json").OfType<JObject>().Select(a => (Co: co, Action: a)))
                .FirstOrDefault(x => x.Action.Value<string>("type") == type || x.Action.Value<string>("alias") == type);
            return hit.Action == null
                ? Reply.Error(Status.Error, $"Unknown global action {type}")
                : Reply.Ok(new JObject { ["co_id"] = hit.Co, ["view_id"] = 0, ["saved"] = false, ["form_mode"] = "normal" });
        });
        RegisterRecords("views", call =>
        {
            var p = call.Params;
            var co = Num(p, "co_id");
            var now = NextTime();
            var records = Records(LoadStore(co)).Where(r => Matches(r, p.Value<string>("conditions")) && Searched(r, p.Value<string>("search"))).ToList();
            var byOffset = p["offset"] is { Type: not JTokenType.Null };
            return Reply.Ok(new JArray(Ids(p["view_ids"]).Select(viewId => ViewReply(co, viewId, records,
                byOffset ? (int)Num(p, "offset") : 0, byOffset ? 0 : Num(p, "time"), Num(p, "group"), Num(p, "limit"), now))));
        });
        RegisterRecords("views/related", call =>
        {
            var p = call.Params;
            var entry = ReadMetadata($"{Num(p, "co_id")}/forms.json").SelectMany(f => f["related"] as JArray ?? [])
                .FirstOrDefault(r => Num(r, "id") == Num(p, "id"));
            if (entry == null)
            {
                return Reply.Error(Status.Error, $"Unknown related list {p["id"]} of object {p["co_id"]}");
            }

            var co = Num(entry, "co_id");
            var alias = Field(co, Num(entry, "field_id"))?.Value<string>("alias");
            var records = Records(LoadStore(co))
                .Where(r => alias != null && Text(ValueOf(r, alias)) == Num(p, "ci_id").ToString() && Searched(r, p.Value<string>("search")));
            return Reply.Ok(ViewReply(co, Num(entry, "view_id"), records, (int)Num(p, "offset"), Num(p, "time"), Num(p, "group"), Num(p, "limit"), NextTime()));
        });
        RegisterRecords("notifications", call =>
        {
            var all = ReadDataArray("notifications.json");
            var user = call.Account.Id;
            var fresh = all.OfType<JObject>().Where(n => !(n["delivered_to"] as JArray ?? []).Any(u => (long)u == user)
                && (n["users"] is not JArray users || users.Any(u => (long)u == user))).ToList();
            fresh.ForEach(n => ((JArray)(n["delivered_to"] ??= new JArray())).Add(user));
            WriteData("notifications.json", all);
            return Reply.Ok(new JArray(fresh.Select(n =>
            {
                var copy = (JObject)n.DeepClone();
                copy.Remove("delivered_to");
                copy.Remove("users");
                return copy;
            })));
        });
    }

    /// <summary>Registers custom_instances/&lt;cmd&gt;; record commands run one at a time.</summary>
    private void RegisterRecords(string cmd, CommandHandler handler) => Register($"custom_instances/{cmd}", call =>
    {
        lock (_recordsLock)
        {
            return handler(call);
        }
    });

    // ---- Records ----

    private Reply CreateRecord(Call call, long co, JToken values)
    {
        if (!ObjectIds().Contains(co))
        {
            return Reply.Error(Status.Error, $"Unknown custom object {co}");
        }

        var store = LoadStore(co);
        var record = new JObject
        {
            ["id"] = NextId(co.ToString(), Records(store).Concat(Deleted(store)).Select(r => Num(r, "id"))),
            ["co_id"] = co, ["time"] = 0, ["inserted"] = true,
            ["dynamic"] = new JArray(), ["attachments"] = new JArray(), ["comments"] = new JArray(), ["related"] = new JArray(),
        };
        foreach (var key in new[] { "parent_co_id", "parent_ci_id", "parent_field_id" }.Where(k => Num(call.Params, k) != 0))
        {
            record[key] = Num(call.Params, key);
        }

        ((JArray)store["records"]).Add(record);
        return Reply.Ok(SaveValues(co, store, record, values, call.Account));
    }

    /// <summary>Sets the sent values ([{id, alias, value}], by field id or alias) on the record,
    /// gives reference values their {id, co_id, name}, appends journal values to the field's
    /// journal, stamps the record and saves the store. Returns a copy of the record.</summary>
    private JObject SaveValues(long co, JObject store, JObject record, JToken values, Account account)
    {
        var fields = Fields(co);
        var dynamic = (JArray)(record["dynamic"] ??= new JArray());
        foreach (var sent in (values as JArray ?? []).OfType<JObject>())
        {
            var field = fields.FirstOrDefault(f => sent["id"]?.Type == JTokenType.Integer ? Num(f, "id") == Num(sent, "id") : f.Value<string>("alias") == sent.Value<string>("alias"));
            var entry = new JObject
            {
                ["id"] = field?["id"] ?? Num(sent, "id"),
                ["alias"] = field?["alias"] ?? sent["alias"],
                ["value"] = sent["value"]?.DeepClone() ?? JValue.CreateNull(),
            };
            dynamic.Where(d => Num(entry, "id") != 0 ? Num(d, "id") == Num(entry, "id") : d.Value<string>("alias") == entry.Value<string>("alias"))
                .ToList().ForEach(d => d.Remove());
            var text = Text(entry["value"]);
            if (field?.Value<string>("type") == "reference" && Find(LoadStore(Num(field, "co_id")), Num(entry, "value")) is { } target)
            {
                entry["default_value"] = new JObject { ["id"] = target["id"], ["co_id"] = field["co_id"], ["name"] = DisplayName(Num(field, "co_id"), target, field.Value<string>("display_format")) };
            }
            else if (field?.Value<string>("type") == "journal" && text != "")
            {
                var journal = (JObject)(record["journal"] ??= new JObject());
                ((JArray)(journal[Num(field, "id").ToString()] ??= new JArray())).Add(new JObject { ["text"] = text, ["date"] = Now(), ["user"] = new JObject { ["id"] = account.Id } });
            }

            dynamic.Add(entry);
        }

        Touch(co, store, record);
        return (JObject)record.DeepClone();
    }

    /// <summary>Runs the handler on the record {co_id, ci_id} of the params, or answers not found.</summary>
    private Reply WithRecord(JObject p, Func<long, JObject, JObject, Reply> handler)
    {
        var co = Num(p, "co_id");
        var store = LoadStore(co);
        return Find(store, Num(p, "ci_id")) is { } record ? handler(co, store, record) : NotFound(co, Num(p, "ci_id"));
    }

    private static Reply NotFound(long co, long id) => Reply.Error(Status.Error, $"Record {id} of object {co} not found");

    private void Touch(long co, JObject store, JObject record)
    {
        record["time"] = NextTime();
        SaveStore(co, store);
    }

    /// <summary>UTC ticks, strictly growing, so every change gets its own time.</summary>
    private long NextTime() => _lastTime = Math.Max(DateTime.UtcNow.Ticks, _lastTime + 1);

    private static string Now() => DateTimeOffset.UtcNow.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture);

    private static string UserOf(Call call) => call.Account.Id.ToString();

    /// <summary>Records or marks after "time" (direction "up"; all when time &lt;= 0) or before it
    /// ("down"; all when time &lt;= 0).</summary>
    private static IEnumerable<JObject> InDirection(IEnumerable<JObject> items, JObject p)
    {
        var time = Num(p, "time");
        return p.Value<string>("direction") == "down"
            ? items.Where(r => time <= 0 || TimeOf(r) < time)
            : items.Where(r => TimeOf(r) > time);
    }

    // ---- Attachments ----

    private Reply AddAttachment(long co, JObject store, JObject record, JObject attachment)
    {
        ((JArray)(record["attachments"] ??= new JArray())).Add(attachment);
        Touch(co, store, record);
        return Reply.Ok(AttachmentRecord(co, record, attachment));
    }

    /// <summary>attachments/duplicate (a new attachment with a copy of the file) and
    /// attachments/link (the same attachment also shown on the record).</summary>
    private Reply CopyAttachment(Call call, bool duplicate)
    {
        var p = call.Params;
        return WithRecord(p, (co, store, record) =>
        {
            var sourceId = Num(p, "attachment_id");
            if (AllAttachments().FirstOrDefault(a => Num(a, "id") == sourceId)?.DeepClone() is not JObject attachment)
            {
                return Reply.Error(Status.Error, $"Attachment {sourceId} not found");
            }

            attachment["field_id"] = p["field_id"];
            if (!duplicate)
            {
                return Attachments(record).FirstOrDefault(a => Num(a, "id") == sourceId) is { } linked
                    ? Reply.Ok(AttachmentRecord(co, record, linked))
                    : AddAttachment(co, store, record, attachment);
            }

            var id = NextId("attachment", AllAttachments().Select(a => Num(a, "id")));
            attachment["id"] = id;
            attachment["created_at"] = Now();
            attachment["created_by"] = UserOf(call);
            var from = Path.Combine(DataFolder, "files", AttachmentFileType, sourceId.ToString());
            if (Directory.Exists(from))
            {
                var to = Directory.CreateDirectory(Path.Combine(DataFolder, "files", AttachmentFileType, id.ToString())).FullName;
                foreach (var file in Directory.GetFiles(from))
                {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
                }

                if (attachment.Value<string>("file_name") is { Length: > 0 } name)
                {
                    attachment["link"] = AttachmentLink(id, name);
                }
            }

            return AddAttachment(co, store, record, attachment);
        });
    }

    /// <summary>Called when files/create stored an attachment's file: the attachment gets its file
    /// name and the download link, and its records a new time.</summary>
    private void LinkAttachmentFile(string id, string fileName)
    {
        lock (_recordsLock)
        {
            foreach (var (co, store) in AllStores())
            {
                var hits = Records(store).SelectMany(r => Attachments(r).Where(a => a["id"]?.ToString() == id).Select(a => (Record: r, Attachment: a))).ToList();
                foreach (var (record, attachment) in hits)
                {
                    attachment["file_name"] = fileName;
                    attachment["link"] = AttachmentLink(long.Parse(id), fileName);
                    record["time"] = NextTime();
                }

                if (hits.Count > 0)
                {
                    SaveStore(co, store);
                }
            }
        }
    }

    /// <summary>An absolute path, so the client uses it as is: GET host + link serves the upload.</summary>
    private static string AttachmentLink(long id, string fileName) => $"/files/{AttachmentFileType}/{id}/{fileName}";

    /// <summary>The attachment as a record of the "attachment" object (co_id 0 when there is none):
    /// the values the client sent plus file name, parent object/record and field.</summary>
    private JObject AttachmentRecord(long co, JObject record, JObject attachment)
    {
        var fileAlias = ReadData("remote_settings.json")?.Value<float?>("co_engine") >= 2 ? "file_name" : "file_file_name";
        var result = SystemRecord(ObjectIdByAlias("attachment"), Num(attachment, "id"), record, (fileAlias, attachment["file_name"]),
            ("parent_object_id", co), ("parent_record_id", record["id"]), ("field", attachment["field_id"]));
        var dynamic = (JArray)result["dynamic"];
        foreach (var sent in (attachment["dynamic"] as JArray ?? []).Where(s => dynamic.All(d => d.Value<string>("alias") != s.Value<string>("alias"))))
        {
            dynamic.Add(sent.DeepClone());
        }

        return result;
    }

    /// <summary>A record of a system object (attachment, sys_comment) built from alias/value pairs;
    /// field ids come from that object's fields when it has any.</summary>
    private JObject SystemRecord(long co, long id, JObject owner, params (string Alias, JToken Value)[] values)
    {
        var fields = Fields(co);
        return new JObject
        {
            ["id"] = id, ["co_id"] = co, ["time"] = owner["time"], ["inserted"] = true,
            ["dynamic"] = new JArray(values.Where(v => v.Value is { Type: not JTokenType.Null }).Select(v => new JObject
            {
                ["id"] = Num(fields.FirstOrDefault(f => f.Value<string>("alias") == v.Alias), "id"),
                ["alias"] = v.Alias,
                ["value"] = Text(v.Value),
            })),
        };
    }

    private IEnumerable<JObject> AllAttachments() => AllRecords().SelectMany(Attachments);

    private static IEnumerable<JObject> Attachments(JObject record) => (record["attachments"] as JArray ?? []).OfType<JObject>();

    // ---- References, actions, views ----

    /// <summary>fields/autocomplete and fields/rtl: records of the object the field refers to (or
    /// reference_co_id), in the reference view's filter, whose display name (or search_fields
    /// template, "{{alias}} {{alias}}") contains "input"; offset/limit paging.</summary>
    private Reply ReferenceList(JObject p, long refCo, long viewId)
    {
        var field = Field(Num(p, "co_id"), Num(p, "field_id"));
        refCo = refCo > 0 ? refCo : Num(field, "co_id");
        if (refCo == 0)
        {
            return Reply.Error(Status.Error, $"Field {p["field_id"]} of object {p["co_id"]} refers to no object");
        }

        viewId = viewId > 0 ? viewId : Num(field, "view_id");
        var view = ReadMetadata($"{refCo}/views.json").FirstOrDefault(v => Num(v, "id") == viewId);
        var input = p.Value<string>("input") ?? "";
        var format = field?.Value<string>("display_format");
        var items = Records(LoadStore(refCo)).Where(r => view == null || Matches(r, ViewFilter(refCo, view)))
            .Select(r => (Record: r, Name: DisplayName(refCo, r, format)))
            .Where(x => (p.Value<string>("search_fields") is { Length: > 0 } search ? Format(x.Record, search) : x.Name).Contains(input, StringComparison.OrdinalIgnoreCase))
            .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .Skip((int)Num(p, "offset")).Take(Num(p, "limit") > 0 ? (int)Num(p, "limit") : int.MaxValue);
        return Reply.Ok(new JArray(items.Select(x => new JObject { ["id"] = x.Record["id"], ["name"] = x.Name, ["dynamic"] = x.Record["dynamic"] })));
    }

    /// <summary>The action of actions.json named by action_id. Sent values are saved first (a new
    /// record when ci_id is missing or negative); the reply carries the record as instance and
    /// saved_instance. The action's optional "result" stands for what its server script decides:
    /// its target, message and options go into the reply, and its ci_id (of its co_id, else the
    /// action's object) names the record the reply points at.</summary>
    private Reply ExecuteAction(Call call)
    {
        var p = call.Params;
        var co = Num(p, "co_id");
        var action = ReadMetadata($"{co}/actions.json").FirstOrDefault(a => Num(a, "id") == Num(p, "action_id"));
        if (action == null)
        {
            return Reply.Error(Status.Error, $"Unknown action {p["action_id"]} of object {co}");
        }

        var store = LoadStore(co);
        var record = Num(p, "ci_id") > 0 ? Find(store, Num(p, "ci_id")) : null;
        if (Num(p, "ci_id") > 0 && record == null)
        {
            return NotFound(co, Num(p, "ci_id"));
        }

        var values = p["dynamic"] as JArray ?? [];
        var saved = values.Count > 0 ? record == null ? CreateRecord(call, co, values).Response : SaveValues(co, store, record, values, call.Account) : record;
        var result = new JObject { ["co_id"] = co, ["view_id"] = Num(p, "view_id"), ["saved"] = values.Count > 0, ["form_mode"] = "normal" };
        if (saved != null)
        {
            result["instance"] = saved.DeepClone();
            result["saved_instance"] = saved.DeepClone();
        }

        if (action["result"] is JObject scripted)
        {
            foreach (var key in new[] { "target", "message", "options" })
            {
                if (scripted[key] != null) result[key] = scripted[key].DeepClone();
            }

            if (Num(scripted, "ci_id") > 0)
            {
                var target = Num(scripted, "co_id") > 0 ? Num(scripted, "co_id") : co;
                var shown = Find(LoadStore(target), Num(scripted, "ci_id"));
                if (shown == null)
                {
                    return NotFound(target, Num(scripted, "ci_id"));
                }

                result["co_id"] = target;
                result["instance"] = shown.DeepClone();
            }
        }

        return Reply.Ok(result);
    }

    /// <summary>One instance view {id, count, time, groups[{id, name, count, records[{id, time}]}]}:
    /// the records in the view's filter (and group when group != 0), newest first; the page skips
    /// "offset" and keeps those older than "before" (when &gt; 0), at most "limit".</summary>
    private JObject ViewReply(long co, long viewId, IEnumerable<JObject> records, int offset, long before, long group, long limit, long now)
    {
        var view = ReadMetadata($"{co}/views.json").FirstOrDefault(v => Num(v, "id") == viewId);
        var layout = ReadMetadata($"{co}/layouts.json").FirstOrDefault(l => view != null && Num(l, "id") == Num(view["layout"], "id"));
        var groupField = layout?.Value<bool?>("is_grouped") == true ? Field(co, Num(layout, "group_by")) : null;
        var matching = records.Where(r => view != null && Matches(r, ViewFilter(co, view)) && (group == 0 || GroupOf(groupField, r).Id == group))
            .OrderByDescending(TimeOf).ThenByDescending(r => Num(r, "id")).ToList();
        var page = matching.Skip(offset).Where(r => before <= 0 || TimeOf(r) < before).Take(limit > 0 ? (int)limit : int.MaxValue).ToList();
        List<JObject> groups = groupField == null
            ? [new JObject { ["id"] = 0, ["name"] = "No group", ["count"] = matching.Count, ["records"] = Items(page) }]
            : page.GroupBy(r => GroupOf(groupField, r)).Select(g => new JObject
            {
                ["id"] = g.Key.Id, ["name"] = g.Key.Name, ["count"] = matching.Count(r => GroupOf(groupField, r) == g.Key), ["records"] = Items(g),
            }).ToList();
        return new JObject { ["id"] = viewId, ["count"] = matching.Count, ["time"] = now, ["groups"] = new JArray(groups) };

        static JArray Items(IEnumerable<JObject> list) => new(list.Select(r => new JObject { ["id"] = r["id"], ["time"] = r["time"] }));
    }

    /// <summary>Group of a record by the layout's group field: an option's position (1-based) and
    /// name, else the value itself (its number as id).</summary>
    private static (long Id, string Name) GroupOf(JObject field, JObject record)
    {
        var value = Text(ValueOf(record, field?.Value<string>("alias")));
        var option = (field?["options"] as JArray ?? []).Select((o, i) => (Option: o, Index: i)).FirstOrDefault(x => x.Option.Value<string>("value") == value);
        return option.Option != null
            ? (option.Index + 1, option.Option.Value<string>("name"))
            : (long.TryParse(value, out var n) ? n : 0, value == "" ? "No group" : value);
    }

    /// <summary>The condition of the view's filter (filters.json).</summary>
    private string ViewFilter(long co, JToken view) =>
        ReadMetadata($"{co}/filters.json").FirstOrDefault(f => Num(f, "id") == Num(view["filter"], "id"))?.Value<string>("condition");

    // ---- Values and conditions ----

    /// <summary>Whether the record meets a condition: empty; {"alias": value or [values]} (every
    /// alias has one of its values; find's where_condition); or terms joined by AND / &amp;&amp;, each
    /// alias (=, !=, &lt;&gt;, &gt;, &lt;, &gt;=, &lt;=) value, with backticks and quotes allowed. Values
    /// compare as numbers, then dates, then text (case-insensitive).</summary>
    private static bool Matches(JObject record, string condition)
    {
        condition = condition?.Trim();
        if (string.IsNullOrEmpty(condition))
        {
            return true;
        }

        if (condition.StartsWith('{'))
        {
            return JObject.Parse(condition).Properties().All(p => (p.Value as JArray ?? new JArray(p.Value))
                .Any(v => string.Equals(Text(ValueOf(record, p.Name)), Text(v), StringComparison.OrdinalIgnoreCase)));
        }

        return Regex.Split(condition, @"\s+AND\s+|\s*&&\s*", RegexOptions.IgnoreCase).All(term =>
        {
            var m = Regex.Match(term, @"^\s*`?(\w+)`?\s*(!=|<>|>=|<=|=|>|<)\s*(.*?)\s*$");
            if (!m.Success)
            {
                return true;
            }

            var c = Compare(Text(ValueOf(record, m.Groups[1].Value)), m.Groups[3].Value.Trim('\'', '"'));
            return m.Groups[2].Value switch
            {
                "=" => c == 0, "!=" or "<>" => c != 0, ">" => c > 0, "<" => c < 0, ">=" => c >= 0, _ => c <= 0,
            };
        });
    }

    private static int Compare(string a, string b)
    {
        const NumberStyles number = NumberStyles.Float;
        if (double.TryParse(a, number, CultureInfo.InvariantCulture, out var x) && double.TryParse(b, number, CultureInfo.InvariantCulture, out var y))
        {
            return x.CompareTo(y);
        }

        return DateTimeOffset.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d)
            && DateTimeOffset.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var e)
            ? d.CompareTo(e)
            : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    private static bool Searched(JObject record, string search) => string.IsNullOrEmpty(search)
        || (record["dynamic"] as JArray ?? []).Any(d => Text(d["value"]).Contains(search, StringComparison.OrdinalIgnoreCase));

    /// <summary>The value of a field alias ("id" is the record id), or null.</summary>
    private static JToken ValueOf(JObject record, string alias) => alias == "id"
        ? record["id"]
        : (record["dynamic"] as JArray ?? []).FirstOrDefault(d => d.Value<string>("alias") == alias)?["value"];

    /// <summary>A value as text: null is "", arrays and objects are compact JSON, numbers invariant.</summary>
    private static string Text(JToken value) => value switch
    {
        null or { Type: JTokenType.Null } => "",
        JValue { Type: JTokenType.Boolean } b => (bool)b ? "true" : "false",
        JValue v => Convert.ToString(v.Value, CultureInfo.InvariantCulture),
        _ => value.ToString(Formatting.None),
    };

    /// <summary>The record's name by the field's display_format ("{alias}"); without one, the first
    /// text field's value, else "#id".</summary>
    private string DisplayName(long co, JObject record, string format)
    {
        if (!string.IsNullOrEmpty(format))
        {
            return Format(record, format);
        }

        var alias = Fields(co).FirstOrDefault(f => f.Value<string>("type") == "text")?.Value<string>("alias");
        return Text(ValueOf(record, alias)) is { Length: > 0 } name ? name : $"#{record["id"]}";
    }

    /// <summary>The template with each {alias} or {{alias}} replaced by the record's value.</summary>
    private static string Format(JObject record, string template) =>
        Regex.Replace(template, @"\{\{?(\w+)\}?\}", m => Text(ValueOf(record, m.Groups[1].Value)));

    // ---- Storage ----

    private string RecordsFolder => Path.Combine(DataFolder, "records");

    private JObject LoadStore(long co)
    {
        var file = Path.Combine(RecordsFolder, $"{co}.json");
        var store = File.Exists(file) ? (JObject)ParseJson(File.ReadAllText(file)) : new JObject();
        store["records"] ??= new JArray();
        store["deleted"] ??= new JArray();
        return store;
    }

    private void SaveStore(long co, JObject store)
    {
        Directory.CreateDirectory(RecordsFolder);
        File.WriteAllText(Path.Combine(RecordsFolder, $"{co}.json"), store.ToString());
    }

    private IEnumerable<(long Co, JObject Store)> AllStores() => !Directory.Exists(RecordsFolder)
        ? []
        : Directory.GetFiles(RecordsFolder, "*.json").Select(f => Path.GetFileNameWithoutExtension(f))
            .Where(n => long.TryParse(n, out _)).Select(n => (long.Parse(n), LoadStore(long.Parse(n)))).ToList();

    private IEnumerable<JObject> AllRecords() => AllStores().SelectMany(s => Records(s.Store));

    private static IEnumerable<JObject> Records(JObject store) => store["records"].OfType<JObject>();

    private static IEnumerable<JObject> Deleted(JObject store) => store["deleted"].OfType<JObject>();

    private static JObject Find(JObject store, long id) => Records(store).FirstOrDefault(r => Num(r, "id") == id);

    private static long TimeOf(JObject item) => Num(item, "time");

    /// <summary>The next id of a sequence (records/sequences.json): above the last one given and
    /// above every id in use.</summary>
    private long NextId(string sequence, IEnumerable<long> inUse)
    {
        var file = Path.Combine(RecordsFolder, "sequences.json");
        var sequences = File.Exists(file) ? (JObject)ParseJson(File.ReadAllText(file)) : new JObject();
        var id = Math.Max(Num(sequences, sequence), inUse.DefaultIfEmpty(0).Max()) + 1;
        sequences[sequence] = id;
        Directory.CreateDirectory(RecordsFolder);
        File.WriteAllText(file, sequences.ToString());
        return id;
    }

    private JArray Fields(long co) => ReadMetadata($"{co}/fields.json") as JArray ?? [];

    private JObject Field(long co, long fieldId) => Fields(co).OfType<JObject>().FirstOrDefault(f => Num(f, "id") == fieldId);

    private List<long> ObjectIds() => ReadMetadata("objects.json").Select(o => Num(o, "id")).ToList();

    private long ObjectIdByAlias(string alias) => Num(ReadMetadata("objects.json").FirstOrDefault(o => o.Value<string>("alias") == alias), "id");

    private JToken ReadData(string name)
    {
        var file = Path.Combine(DataFolder, name);
        return File.Exists(file) ? ParseJson(File.ReadAllText(file)) : null;
    }

    /// <summary>JSON with strings kept as sent (no date conversion), so values go back unchanged.</summary>
    private static JToken ParseJson(string json) =>
        JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

    private JArray ReadDataArray(string name) => ReadData(name) as JArray ?? [];

    private void WriteData(string name, JToken data) => File.WriteAllText(Path.Combine(DataFolder, name), data.ToString());

    private static IEnumerable<long> Ids(JToken list) => (list as JArray ?? []).Select(t => long.TryParse(t.ToString(), out var id) ? id : 0);

    /// <summary>A whole number under the key (number or numeric text), else 0.</summary>
    private static long Num(JToken item, string key) =>
        item is JObject o && long.TryParse(o[key]?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
}
