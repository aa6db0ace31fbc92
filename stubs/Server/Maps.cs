// The map, geo and report commands of the stand-in server. Geo objects live in
// <data>/geo_json.json: {geo_jsons: [{id, custom_object_id, field_id, created_at, drawing}], elements:
// [{id, geo_json_id, coordinates, parent, parents, co_id, record_id, field_id, cid, permissions}]}. A geo JSON
// is sent as its feature collections: the drawing (free figures, as the client saved it) and, when
// it has elements, one collection of its elements (points and lines with data ids, parents,
// children and the records they are associated with). Map views are made from the records that
// have a position (sys_position_lat/long): one layer per map view; the hashes the client holds are
// kept in <data>/map_views.json so a diff can name the points deleted since. The map view cache
// (custom_instances/views/cache) is a GeoJSON feature collection of those records, gzip+Base64.
// CO reports come from metadata/reports.json; a report's hash is the SHA-1 of its entry.
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

public sealed partial class StubServer
{
    /// <summary>The status that asks the client to repeat a request with force.</summary>
    private const int NeedAdditionalForce = 1401;

    private void RegisterMapCommands()
    {
        RegisterRecords("geo_json/create", call =>
        {
            var store = LoadGeo();
            var geoJson = new JObject
            {
                ["id"] = NextId("geo_json", GeoIds(store)),
                ["custom_object_id"] = Num(call.Params, "custom_object_id"),
                ["field_id"] = Num(call.Params, "field_id"),
                ["created_at"] = Now(),
                ["drawing"] = new JObject { ["type"] = "FeatureCollection", ["features"] = new JArray() },
            };
            ((JArray)store["geo_jsons"]).Add(geoJson);
            SaveGeo(store);
            return Reply.Ok(new JObject
            {
                ["id"] = geoJson["id"], ["geo_json"] = Collections(store, geoJson).ToString(Formatting.None),
                ["created_at"] = geoJson["created_at"], ["custom_object_id"] = geoJson["custom_object_id"], ["field_id"] = geoJson["field_id"],
            });
        });
        RegisterRecords("geo_json", call => WithGeoJson(call.Params, "geo_json_id", (store, geoJson) =>
            Reply.Ok(new JObject { ["geo_json"] = Collections(store, geoJson).ToString(Formatting.None) })));
        RegisterRecords("geo_json/update", call =>
        {
            var store = LoadGeo();
            if (call.Params["geo_json"] is { Type: JTokenType.String } sent)
            {
                // The drawing collection: only its free figures are kept; elements live apart.
                return WithGeoJson(call.Params, "data_id", (_, geoJson) =>
                {
                    var drawing = (JObject)JToken.Parse(sent.Value<string>());
                    drawing["features"] = new JArray((drawing["features"] as JArray ?? []).Where(f => f["properties"]?["data_id"] == null));
                    geoJson["drawing"] = drawing;
                    SaveGeo(store);
                    return Reply.Ok();
                }, store);
            }

            return WithElement(store, Num(call.Params, "data_id"), element =>
            {
                element["coordinates"] = JToken.Parse(call.Params.Value<string>("coordinates"));
                element["updated_at"] = Now();
                return Reply.Ok();
            });
        });
        RegisterRecords("geo_json/associate", Associate);
        RegisterRecords("geo_json/delete", call =>
        {
            var store = LoadGeo();
            return WithElement(store, Num(call.Params, "data_id"), element =>
            {
                var id = Num(element, "id");
                element.Remove();
                foreach (var other in Elements(store))
                {
                    other["parents"] = new JArray(Ids(other["parents"]).Where(p => p != id));
                    if (Num(other, "parent") == id)
                    {
                        other["parent"] = other["geo_json_id"];
                    }
                }

                return Reply.Ok();
            });
        });
        RegisterRecords("geo_json/bulk_create", call => WithGeoJson(call.Params, "data_id", (store, geoJson) =>
        {
            var created = new JArray();
            foreach (var piece in JArray.Parse(call.Params.Value<string>("collection_json") ?? "[]").OfType<JObject>())
            {
                var coordinates = JToken.Parse(piece.Value<string>("coordinates"));
                var element = NewElement(store, geoJson, coordinates, piece["cid"]);
                var parent = Num(piece, "parent_data_id");
                if (parent != 0 && parent != Num(geoJson, "id"))
                {
                    element[IsLine(coordinates) ? "parent" : "parents"] = IsLine(coordinates) ? parent : new JArray(parent);
                }

                created.Add(ElementReply(element));
            }

            SaveGeo(store);
            return Reply.Ok(created);
        }));
        RegisterRecords("geo_json/add_parents", call => ChangeParents(call.Params, (parents, ids) => parents.Union(ids)));
        RegisterRecords("geo_json/remove_from_parents", call => ChangeParents(call.Params, (parents, ids) => parents.Except(ids)));
        RegisterRecords("geo_json/break", call =>
        {
            // An associated line is broken at its child point: the line keeps its part up to the
            // point, a new line (associated with nothing) takes the rest.
            var store = LoadGeo();
            var point = FindElement(store, Num(call.Params, "point_data_id"));
            var line = FindElement(store, Num(call.Params, "segment_data_id"));
            if (point == null || line == null || !IsLine(line["coordinates"]))
            {
                return Reply.Error(Status.Error, "Break: point or line not found");
            }

            var vertices = (JArray)line["coordinates"];
            var index = vertices.ToList().FindIndex(v => JToken.DeepEquals(v, point["coordinates"]));
            if (index <= 0 || index >= vertices.Count - 1)
            {
                return Reply.Error(Status.Error, "Break: the point is not an inner vertex of the line");
            }

            var rest = new JArray(vertices.Skip(index).Select(v => v.DeepClone()));
            line["coordinates"] = new JArray(vertices.Take(index + 1).Select(v => v.DeepClone()));
            var geoJson = FindGeoJson(store, Num(line, "geo_json_id"));
            var second = NewElement(store, geoJson, rest, null);
            point["parents"] = new JArray(Ids(point["parents"]).Append(Num(second, "id")).Distinct());
            SaveGeo(store);
            return Reply.Ok();
        });
        RegisterRecords("geo_json/merge", call =>
        {
            // Two lines that meet at the point become the first one; the second is deleted.
            var store = LoadGeo();
            var point = FindElement(store, Num(call.Params, "point_data_id"));
            var lines = Ids(call.Params["segment_data_ids"]).Select(id => FindElement(store, id)).ToList();
            if (point == null || lines.Count != 2 || lines.Any(l => l == null))
            {
                return Reply.Error(Status.Error, "Merge: point or lines not found");
            }

            var first = ((JArray)lines[0]["coordinates"]).ToList();
            var second = ((JArray)lines[1]["coordinates"]).ToList();
            if (JToken.DeepEquals(first[0], point["coordinates"])) first.Reverse();
            if (!JToken.DeepEquals(second[0], point["coordinates"])) second.Reverse();
            lines[0]["coordinates"] = new JArray(first.Concat(second.Skip(1)).Select(v => v.DeepClone()));
            var removed = Num(lines[1], "id");
            lines[1].Remove();
            foreach (var other in Elements(store))
            {
                other["parents"] = new JArray(Ids(other["parents"]).Select(p => p == removed ? Num(lines[0], "id") : p).Distinct());
            }

            SaveGeo(store);
            return Reply.Ok();
        });

        RegisterRecords("views/map", call => MapView(call.Params));
        RegisterRecords("views/map/groups", call => Reply.Ok(MapGroups(call.Params, InArea(call.Params))));
        RegisterRecords("views/map/layers", call => Reply.Ok(new JArray(MapGroups(call.Params, InArea(call.Params)).SelectMany(g => g["items"]))));
        RegisterRecords("views/map/search", MapSearch);
        RegisterRecords("views/cache", call => MapViewCache(call.Params));
        Register("custom_objects/reports", call =>
        {
            var alias = call.Params.Value<string>("alias");
            if (ReadMetadata("reports.json").OfType<JObject>().FirstOrDefault(r => r.Value<string>("alias") == alias) is not { } report)
            {
                return Reply.Error(Status.Error, $"Report {alias} not found");
            }

            var hash = Sha1(Encoding.UTF8.GetBytes(report.ToString(Formatting.None)));
            if (call.Params.Value<string>("hash") == hash)
            {
                return Reply.Ok();
            }

            var copy = (JObject)report.DeepClone();
            copy["hash"] = hash;
            return Reply.Ok(copy);
        });
    }

    // ---- Geo objects ----

    /// <summary>Associates an element (the one named by current_data_id, or a new one made from the
    /// sent coordinates) with the record. A point places a record whose object has position fields:
    /// a record already placed elsewhere asks for force, and with force takes the point's place.</summary>
    private Reply Associate(Call call)
    {
        var p = call.Params;
        var store = LoadGeo();
        if (FindGeoJson(store, Num(p, "geo_json_id")) is not { } geoJson)
        {
            return Reply.Error(Status.Error, $"Geo JSON {Num(p, "geo_json_id")} not found");
        }

        var (co, ci) = (Num(p, "associated_co_id"), Num(p, "associated_ci_id"));
        var recordStore = LoadStore(co);
        if (Find(recordStore, ci) is not { } record)
        {
            return NotFound(co, ci);
        }

        var coordinates = JToken.Parse(p.Value<string>("coordinates"));
        var placed = Fields(co).Any(f => f.Value<string>("alias") == "sys_position_lat");
        var position = IsLine(coordinates) || !placed ? null : (JArray)coordinates;
        var (lat, lon) = (Text(ValueOf(record, "sys_position_lat")), Text(ValueOf(record, "sys_position_long")));
        if (position != null && lat != "" && (lat != Coordinate(position[1]) || lon != Coordinate(position[0])) && p.Value<bool?>("force") != true)
        {
            return Reply.Error(NeedAdditionalForce, "You are going to change coordinates in target object. Are you sure you want to proceed?");
        }

        var element = Num(p, "current_data_id") is var current and > 0 ? FindElement(store, current) : null;
        if (element == null)
        {
            element = NewElement(store, geoJson, coordinates, null);
            if (position != null && Ids(p["parent_data_id"]).Where(x => x != Num(geoJson, "id")).ToList() is { Count: > 0 } parents)
            {
                element["parents"] = new JArray(parents);
            }
        }

        element["coordinates"] = coordinates;
        element["co_id"] = co;
        element["record_id"] = ci;
        element["field_id"] = Num(p, "field_id");
        element["updated_at"] = Now();
        if (position != null)
        {
            SaveValues(co, recordStore, record, new JArray(
                new JObject { ["alias"] = "sys_position_lat", ["value"] = Coordinate(position[1]) },
                new JObject { ["alias"] = "sys_position_long", ["value"] = Coordinate(position[0]) }), call.Account);
        }

        SaveGeo(store);
        return Reply.Ok(new JObject { ["data"] = ElementReply(element) });
    }

    private Reply ChangeParents(JObject p, Func<IEnumerable<long>, IEnumerable<long>, IEnumerable<long>> change) =>
        WithGeoJson(p, "data_id", (store, _) =>
        {
            foreach (var child in JArray.Parse(p.Value<string>("child_parents_data_json") ?? "[]").OfType<JObject>())
            {
                if (FindElement(store, Num(child, "data_id")) is not { } element)
                {
                    return Reply.Error(Status.Error, $"Element {Num(child, "data_id")} not found");
                }

                element["parents"] = new JArray(change(Ids(element["parents"]), Ids(child["parents_ids"])).Distinct());
            }

            SaveGeo(store);
            return Reply.Ok();
        });

    /// <summary>The feature collections of a geo JSON as the client reads them.</summary>
    private JArray Collections(JObject store, JObject geoJson)
    {
        var drawing = (JObject)geoJson["drawing"].DeepClone();
        drawing["properties"] = new JObject { ["type"] = "drawing", ["data_id"] = geoJson["id"] };
        var collections = new JArray(drawing);
        var elements = Elements(store).Where(e => Num(e, "geo_json_id") == Num(geoJson, "id")).ToList();
        if (elements.Count == 0)
        {
            return collections;
        }

        var features = new JArray();
        foreach (var element in elements)
        {
            var id = Num(element, "id");
            var line = IsLine(element["coordinates"]);
            var properties = new JObject { ["data_id"] = id };
            if (Num(element, "record_id") != 0)
            {
                properties["id"] = element["record_id"];
                properties["co_id"] = element["co_id"];
                properties["field_id"] = element["field_id"];
                properties["name"] = Find(LoadStore(Num(element, "co_id")), Num(element, "record_id")) is { } record
                    ? DisplayName(Num(element, "co_id"), record, null) : "";
            }

            if (element["permissions"] is JObject permissions)
            {
                properties["permissions"] = permissions.DeepClone();
            }

            if (line)
            {
                properties["data_children"] = new JArray(elements.Where(e => Ids(e["parents"]).Contains(id)).Select(e => e["id"]));
                if (Num(element, "parent") is var parent and not 0 && parent != Num(geoJson, "id"))
                {
                    properties["data_parent"] = parent;
                }
            }
            else if (Ids(element["parents"]).Any())
            {
                properties["data_parents"] = new JArray(Ids(element["parents"]));
            }

            features.Add(new JObject
            {
                ["type"] = "Feature",
                ["geometry"] = new JObject { ["type"] = line ? "LineString" : "Point", ["coordinates"] = element["coordinates"].DeepClone() },
                ["properties"] = properties,
            });
        }

        collections.Add(new JObject
        {
            ["type"] = "FeatureCollection",
            ["properties"] = new JObject { ["name"] = "Objects", ["type"] = "objects" },
            ["features"] = features,
        });
        return collections;
    }

    private JObject NewElement(JObject store, JObject geoJson, JToken coordinates, JToken cid)
    {
        var element = new JObject
        {
            ["id"] = NextId("geo_json", GeoIds(store)),
            ["geo_json_id"] = geoJson["id"],
            ["coordinates"] = coordinates,
            ["parent"] = geoJson["id"],
            ["parents"] = new JArray(),
            ["co_id"] = geoJson["custom_object_id"],
            ["field_id"] = geoJson["field_id"],
            ["created_at"] = Now(),
            ["updated_at"] = Now(),
        };
        if (cid != null && cid.Type != JTokenType.Null)
        {
            element["cid"] = cid;
        }

        ((JArray)store["elements"]).Add(element);
        return element;
    }

    private static JObject ElementReply(JObject element) => new()
    {
        ["id"] = element["id"],
        ["cid"] = element["cid"],
        ["coordinates"] = element["coordinates"].ToString(Formatting.None),
        ["custom_object_id"] = element["co_id"],
        ["record_id"] = Num(element, "record_id") == 0 ? null : element["record_id"],
        ["field_id"] = element["field_id"],
        ["created_at"] = element["created_at"],
        ["updated_at"] = element["updated_at"],
    };

    private Reply WithGeoJson(JObject p, string key, Func<JObject, JObject, Reply> handler, JObject store = null)
    {
        store ??= LoadGeo();
        return FindGeoJson(store, Num(p, key)) is { } geoJson
            ? handler(store, geoJson)
            : Reply.Error(Status.Error, $"Geo JSON {Num(p, key)} not found");
    }

    private Reply WithElement(JObject store, long id, Func<JObject, Reply> handler)
    {
        if (FindElement(store, id) is not { } element)
        {
            return Reply.Error(Status.Error, $"Element {id} not found");
        }

        var reply = handler(element);
        SaveGeo(store);
        return reply;
    }

    private static bool IsLine(JToken coordinates) => coordinates is JArray { Count: > 0 } list && list[0] is JArray;

    private static string Coordinate(JToken value) => value.Value<double>().ToString("R", System.Globalization.CultureInfo.InvariantCulture);

    private static JObject FindGeoJson(JObject store, long id) => store["geo_jsons"].OfType<JObject>().FirstOrDefault(g => Num(g, "id") == id);

    private static JObject FindElement(JObject store, long id) => Elements(store).FirstOrDefault(e => Num(e, "id") == id);

    private static IEnumerable<JObject> Elements(JObject store) => store["elements"].OfType<JObject>().ToList();

    private static IEnumerable<long> GeoIds(JObject store) =>
        store["geo_jsons"].OfType<JObject>().Concat(Elements(store)).Select(x => Num(x, "id"));

    private JObject LoadGeo()
    {
        var store = ReadData("geo_json.json") as JObject ?? new JObject();
        store["geo_jsons"] ??= new JArray();
        store["elements"] ??= new JArray();
        return store;
    }

    private void SaveGeo(JObject store) => WriteData("geo_json.json", store);

    // ---- Map views ----

    /// <summary>{deleted, updated, hash}: with the client's hash current, nothing; otherwise the
    /// whole view, and the points of the client's state that are gone.</summary>
    private Reply MapView(JObject p)
    {
        var groups = MapGroups(p, _ => true);
        var points = groups.SelectMany(g => g["items"]).SelectMany(l => l["points"]).Select(x => Num(x, "id")).ToList();
        var hash = Sha1(Encoding.UTF8.GetBytes(groups.ToString(Formatting.None)));
        var known = ReadData("map_views.json") as JObject ?? new JObject();
        var sent = p.Value<string>("hash");
        var diff = new JObject { ["deleted"] = new JArray(), ["updated"] = new JArray(), ["hash"] = hash };
        if (sent != hash)
        {
            diff["updated"] = groups;
            if (sent != null && known[sent] is JArray before)
            {
                diff["deleted"] = new JArray(new JObject
                {
                    ["resource"] = 2,
                    ["points"] = new JArray(Ids(before).Except(points)),
                });
            }
        }

        known[hash] = new JArray(points);
        WriteData("map_views.json", known);
        return Reply.Ok(diff);
    }

    /// <summary>One group ("Records") with one layer per map view of the object: the records that
    /// match the conditions and have a position inside the filter.</summary>
    private JArray MapGroups(JObject p, Func<JObject, bool> filter)
    {
        var co = Num(p, "co_id");
        var view = ReadMetadata($"{co}/views.json").OfType<JObject>().FirstOrDefault(v => Num(v, "id") == Num(p, "id"));
        if (view == null)
        {
            return new JArray();
        }

        var appearance = ReadMetadata($"{co}/appearances.json").OfType<JObject>().FirstOrDefault(a => Num(a, "id") == Num(view, "appearance"));
        var conditions = p.Value<string>("conditions");
        var points = Records(LoadStore(co))
            .Where(r => Matches(r, string.IsNullOrWhiteSpace(conditions) ? null : conditions))
            .Where(r => Text(ValueOf(r, "sys_position_lat")) != "" && Text(ValueOf(r, "sys_position_long")) != "")
            .Select(r => new JObject
            {
                ["id"] = r["id"], ["name"] = DisplayName(co, r, null), ["status"] = 0,
                ["latitude"] = double.Parse(Text(ValueOf(r, "sys_position_lat")), System.Globalization.CultureInfo.InvariantCulture),
                ["longitude"] = double.Parse(Text(ValueOf(r, "sys_position_long")), System.Globalization.CultureInfo.InvariantCulture),
            })
            .Where(filter).OrderBy(x => Num(x, "id"));
        var layer = new JObject
        {
            ["name"] = view.Value<string>("alias"), ["alias"] = view.Value<string>("name"), ["resource"] = 2,
            ["group"] = "Records", ["checked"] = true, ["co_id"] = co,
            ["color"] = appearance?["color"] ?? "#000000", ["icon"] = appearance?["pin_icon"] ?? 0,
            ["points"] = new JArray(points),
        };
        return new JArray(new JObject { ["group"] = "Records", ["order"] = 0, ["items"] = new JArray(layer) });
    }

    private static Func<JObject, bool> InArea(JObject p)
    {
        if (p["right_top"] is not JObject ne || p["left_bottom"] is not JObject sw)
        {
            return _ => true;
        }

        return x => x.Value<double>("latitude") <= ne.Value<double>("latitude") && x.Value<double>("latitude") >= sw.Value<double>("latitude")
                    && x.Value<double>("longitude") <= ne.Value<double>("longitude") && x.Value<double>("longitude") >= sw.Value<double>("longitude");
    }

    /// <summary>The points of the asked layers whose record has a value containing the search
    /// text (ignoring case), with those values as search_result; offset and limit page the points.</summary>
    private Reply MapSearch(Call call)
    {
        var p = call.Params;
        var search = p.Value<string>("search") ?? "";
        var asked = (p["layers"] as JArray ?? []).SelectMany(l => l["layers"] ?? new JArray()).Select(x => x.ToString()).ToHashSet();
        var store = LoadStore(Num(p, "co_id"));
        var groups = MapGroups(p, _ => true);
        var skip = (int)Num(p, "offset");
        var take = Num(p, "limit") > 0 ? (int)Num(p, "limit") : int.MaxValue;
        foreach (var layer in groups.SelectMany(g => g["items"]).OfType<JObject>().ToList())
        {
            if (!asked.Contains(layer.Value<string>("name")))
            {
                layer.Remove();
                continue;
            }

            var found = new JArray();
            foreach (var point in layer["points"].OfType<JObject>())
            {
                var values = (Find(store, Num(point, "id"))?["dynamic"] as JArray ?? [])
                    .Select(d => Text(d["value"])).Where(v => v.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                if (search != "" && values.Count > 0)
                {
                    point["search_result"] = new JArray(values);
                    found.Add(point);
                }
            }

            layer["points"] = new JArray(found.Skip(skip).Take(take));
        }

        return Reply.Ok(groups);
    }

    /// <summary>{no_cache, expiry_date, data}: the records of the view's object that have a
    /// position, as GeoJSON points in one section, gzip-compressed and Base64-encoded.</summary>
    private Reply MapViewCache(JObject p)
    {
        var co = Num(p, "co_id");
        var viewId = Num(p["view"], "id");
        var view = ReadMetadata($"{co}/views.json").OfType<JObject>().FirstOrDefault(v => Num(v, "id") == viewId);
        if (view == null)
        {
            return Reply.Error(Status.Error, $"View {viewId} of object {co} not found");
        }

        var layer = MapGroups(new JObject { ["co_id"] = co, ["id"] = viewId }, _ => true).SelectMany(g => g["items"]).FirstOrDefault();
        var features = new JArray((layer?["points"] ?? new JArray()).Select(point => new JObject
        {
            ["type"] = "Feature",
            ["id"] = $"{co}_{point["id"]}",
            ["geometry"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(point["longitude"], point["latitude"]) },
            ["properties"] = new JObject
            {
                ["id"] = point["id"], ["co_id"] = co, ["p-name"] = point["name"], ["section"] = "records",
                ["group"] = "default", ["marker-color"] = layer["color"],
            },
        }));
        var collection = new JObject
        {
            ["type"] = "FeatureCollection",
            ["features"] = features,
            ["sections"] = new JArray(new JObject { ["id"] = "records", ["name"] = view.Value<string>("name") }),
            ["groups"] = new JArray(),
        };
        using var buffer = new MemoryStream();
        using (var gzip = new GZipStream(buffer, CompressionMode.Compress))
        {
            gzip.Write(Encoding.UTF8.GetBytes(collection.ToString(Formatting.None)));
        }

        return Reply.Ok(new JObject
        {
            ["no_cache"] = false,
            ["expiry_date"] = DateTimeOffset.UtcNow.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture),
            ["data"] = Convert.ToBase64String(buffer.ToArray()),
        });
    }
}
