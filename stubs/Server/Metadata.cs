// The metadata sync commands of the stand-in server: the custom objects with one hash per
// resource, each object's resources, translations, privileges and global scripts, all read from
// <data>/metadata on every call. Every hash is the SHA-1 of the file it stands for, so editing a
// file changes its hash and the client fetches that resource again.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Streamline.StubServer;

public sealed partial class StubServer
{
    /// <summary>Per-object resources, served by custom_objects/&lt;resource&gt; {co_id} from
    /// metadata/&lt;co_id&gt;/&lt;resource&gt;.json; their names are the keys of "hashes".</summary>
    private static readonly string[] ObjectResources =
        ["fields", "forms", "views", "layouts", "ui_rules", "permissions", "actions", "appearances", "filters"];

    private void RegisterMetadataCommands()
    {
        Register("custom_objects", _ => Reply.Ok(new JArray(Objects())));
        Register("custom_objects/updates", _ => Reply.Ok(new JArray(Objects()
            .Select(co => new JObject { ["id"] = co["id"], ["hash"] = co["hash"] }))));
        Register("custom_objects/show", call =>
        {
            var ids = (call.Params["ids"] as JArray)?.Values<long>().ToHashSet() ?? [];
            return Reply.Ok(new JArray(Objects().Where(co => ids.Contains(co.Value<long>("id")))));
        });
        foreach (var resource in ObjectResources)
        {
            Register($"custom_objects/{resource}", call => Reply.Ok(ReadMetadata(ObjectFile(call, resource))));
        }

        Register("custom_objects/translations", call => Reply.Ok(new JObject
        {
            ["hash"] = MetadataHash(ObjectFile(call, "translations")),
            ["items"] = ReadMetadata(ObjectFile(call, "translations")),
        }));
        Register("custom_objects/translations/updates", _ => Reply.Ok(new JArray(Objects()
            .Select(co => new JObject { ["co_id"] = co["id"], ["hash"] = co["hashes"]!["translations"] }))));
        Register("custom_objects/privileges", _ => Reply.Ok(ReadMetadata("privileges.json")));
        Register("custom_objects/privileges/hashes", _ => Reply.Ok(new JArray(ReadMetadata("privileges.json")
            .Select(p => new JObject { ["co_id"] = p["co_id"], ["hash"] = Sha1(Encoding.UTF8.GetBytes(p.ToString(Formatting.None))) }))));
        Register("global_scripts", _ => Reply.Ok(ReadMetadata("global_scripts.json")));
        Register("global_scripts/hash", _ => Reply.Ok(new JObject { ["hash"] = MetadataHash("global_scripts.json") }));
    }

    /// <summary>The objects of metadata/objects.json with "hashes": one per resource file plus
    /// "translations", and "object" over the entry and all of them (also sent as "hash").</summary>
    private IEnumerable<JObject> Objects()
    {
        foreach (var co in ReadMetadata("objects.json").OfType<JObject>())
        {
            var hashes = new JObject();
            foreach (var resource in ObjectResources.Append("translations"))
            {
                hashes[resource] = MetadataHash($"{co["id"]}/{resource}.json");
            }

            var objectHash = Sha1(Encoding.UTF8.GetBytes(co.ToString(Formatting.None) + hashes.ToString(Formatting.None)));
            hashes["object"] = objectHash;
            co["hashes"] = hashes;
            co["hash"] = objectHash;
            yield return co;
        }
    }

    /// <summary>metadata/&lt;co_id&gt;/&lt;resource&gt;.json for the call's numeric co_id.</summary>
    private static string ObjectFile(Call call, string resource) =>
        $"{call.Params["co_id"]?.Value<long>()}/{resource}.json";

    /// <summary>The JSON of a file under metadata/; a missing file reads as an empty array.</summary>
    private JToken ReadMetadata(string relativePath)
    {
        var file = Path.Combine(DataFolder, "metadata", relativePath);
        return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : new JArray();
    }

    /// <summary>SHA-1 of the file's bytes; a missing file hashes as "[]".</summary>
    private string MetadataHash(string relativePath)
    {
        var file = Path.Combine(DataFolder, "metadata", relativePath);
        return Sha1(File.Exists(file) ? File.ReadAllBytes(file) : "[]"u8.ToArray());
    }

    private static string Sha1(byte[] bytes) => Convert.ToHexString(SHA1.HashData(bytes)).ToLowerInvariant();
}
