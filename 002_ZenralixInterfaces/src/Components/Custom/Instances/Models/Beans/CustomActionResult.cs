/*
 * Carries the result of a custom action as JSON: target, URL, ids, message, instances, map and
 * form settings, extra data and sync scopes. DataContract attributes map most properties to
 * snake_case keys. Two serialization callbacks convert FormMode to and from the form_mode string
 * kept in a private field. CustomActionResultConverter is a write-only Json.NET converter that
 * writes a fixed set of keys by hand. It nests message, instances and additional info as
 * JSON-encoded strings rather than objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CustomActionResult
{
    private const string KeyTarget = "target";
    private const string KeyUrl = "url";
    private const string KeyCoId = "co_id";
    private const string KeyViewId = "view_id";
    private const string KeyReadOnly = "read_only";
    private const string KeyMessage = "message";
    protected const string KeyInstance = "instance";
    protected const string KeySavedInstance = "saved_instance";
    private const string KeyField = "field";
    private const string KeyConditions = "conditions";
    private const string KeyMapLayers = "sysdef_maplayers";
    private const string KeySaved = "saved";
    private const string KeyMapMode = "map_mode";
    private const string KeyFormMode = "form_mode";
    private const string KeyMapRecord = "map_record";
    private const string KeyTab = "tab";
    private const string KeyAdditionalInfo = "additional_info";
    private const string KeyGeoData = "sysdef_geodata";
    private const string KeyCoreTable = "core_table";
    private const string KeyCoreTableRecordId = "core_table_record_id";
    private const string KeyOptions = "options";
    private const string KeyData = "data";
    private const string KeyMcForceSync = "mc_force_sync";

    [DataMember(Name = KeyTarget)]
    public string Target { get; set; }

    [DataMember(Name = KeyUrl)]
    public string Url { get; set; }

    [DataMember(Name = KeyCoId)]
    public int CoId { get; set; }

    [DataMember(Name = KeyViewId)]
    public int ViewId { get; set; }

    [DataMember(Name = KeyReadOnly)]
    public bool ReadOnly { get; set; }

    [DataMember(Name = KeyMessage)]
    public CustomActionMessage Message { get; set; }

    [DataMember(Name = KeyField)]
    public string Field { get; set; }

    [DataMember(Name = KeyConditions)]
    public string Conditions { get; set; }

    [DataMember(Name = KeyMapLayers)]
    public string MapLayers { get; set; }

    [DataMember(Name = KeySaved)]
    public bool Saved { get; set; }

    /// <summary>
    /// Instance and SavedInstance have no DataMember, so the DataContract mapping leaves them out;
    /// only the converter below writes them, under instance and saved_instance.
    /// </summary>
    public virtual CustomInstance Instance { get; set; }

    public virtual CustomInstance SavedInstance { get; set; }

    [DataMember(Name = KeyMapMode)]
    public string MapMode { get; set; }

    /// <summary>
    /// Wire form of FormMode. The property itself is not a data member, so this string is what gets
    /// written and read.
    /// </summary>
    [DataMember(Name = KeyFormMode)]
    private string _formModeStr;

    public FormModes FormMode { get; set; }

    [DataMember(Name = KeyMapRecord)]
    public int MapRecord { get; set; }

    [DataMember(Name = KeyTab)]
    public string Tab { get; set; }

    [DataMember(Name = KeyAdditionalInfo)]
    public IList<CustomActionAdditionalInfo> AdditionalInfo { get; set; }

    [DataMember(Name = KeyCoreTable)]
    public string CoreTable { get; set; }

    [DataMember(Name = KeyCoreTableRecordId)]
    public int CoreTableRecordId { get; set; }

    [DataMember(Name = KeyOptions)]
    public string Options { get; set; }

    [DataMember(Name = KeyData)]
    public Dictionary<string, object> Data { get; set; }

    [DataMember(Name = KeyMcForceSync)]
    public IList<CSyncScope> McForceSync { get; set; }

    /// <summary>
    /// Runs after deserialization despite its name, mapping "normal" and "actions_only" to
    /// FormModes. Any other or missing string leaves FormMode at whatever it held, which is the
    /// enum default for a fresh object.
    /// </summary>
    [OnDeserialized]
    private void OnDeserializing(StreamingContext context)
    {
        switch (_formModeStr)
        {
            case "normal":
                FormMode = FormModes.Normal;
                break;
            case "actions_only":
                FormMode = FormModes.ActionsOnly;
                break;
        }
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context)
    {
        // Uses the enum's description text, falling back to "normal" when GetDescription returns
        // null.
        _formModeStr = FormMode.GetDescription() ?? "normal";
    }
}

/// <summary>
/// Opt-in Json.NET converter for CustomActionResult and any type derived from it.
/// </summary>
public class CustomActionResultConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return typeof(CustomActionResult).IsAssignableFrom(objectType);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Values that are not a CustomActionResult are skipped without writing.
        CustomActionResult result = value as CustomActionResult;
        if (result == null)
            return;

        writer.WriteStartObject();
        writer.WritePropertyName("target");
        writer.WriteValue(result.Target);
        writer.WritePropertyName("url");
        writer.WriteValue(result.Url);
        writer.WritePropertyName("co_id");
        writer.WriteValue(result.CoId);
        writer.WritePropertyName("view_id");
        writer.WriteValue(result.ViewId);
        writer.WritePropertyName("read_only");
        writer.WriteValue(result.ReadOnly);
        if (result.Message != null)
        {
            writer.WritePropertyName("message");
            // WriteValue of the serialized string makes message a JSON string holding escaped JSON
            // rather than a nested object, so readers must parse it a second time.
            writer.WriteValue(JsonConvert.SerializeObject(result.Message, Formatting.None));
        }

        if (result.Instance != null)
        {
            writer.WritePropertyName("instance");
            // Serializing a string yields a quoted string too, so instance, like saved_instance
            // and additional_info below, arrives as JSON text inside a string.
            serializer.Serialize(writer, JsonConvert.SerializeObject(result.Instance, Formatting.None));
        }

        if (result.SavedInstance != null)
        {
            writer.WritePropertyName("saved_instance");
            serializer.Serialize(writer, JsonConvert.SerializeObject(result.SavedInstance, Formatting.None));
        }

        // The keys from field through options are written even when their values are null,
        // producing explicit null values. Data and McForceSync are never written by this
        // converter.
        writer.WritePropertyName("field");
        serializer.Serialize(writer, result.Field);
        writer.WritePropertyName("conditions");
        serializer.Serialize(writer, result.Conditions);
        writer.WritePropertyName("sysdef_maplayers");
        serializer.Serialize(writer, result.MapLayers);
        writer.WritePropertyName("saved");
        serializer.Serialize(writer, result.Saved);
        writer.WritePropertyName("map_mode");
        serializer.Serialize(writer, result.MapMode);
        writer.WritePropertyName("form_mode");
        // Writes the literal names rather than using GetDescription, so any value other than
        // ActionsOnly becomes "normal".
        serializer.Serialize(writer, result.FormMode == FormModes.ActionsOnly ? "actions_only" : "normal");
        writer.WritePropertyName("map_record");
        serializer.Serialize(writer, result.MapRecord);
        writer.WritePropertyName("tab");
        serializer.Serialize(writer, result.Tab);
        if (result.AdditionalInfo != null)
        {
            writer.WritePropertyName("additional_info");
            serializer.Serialize(writer, JsonConvert.SerializeObject(result.AdditionalInfo, Formatting.None));
        }

        writer.WritePropertyName("core_table");
        serializer.Serialize(writer, result.CoreTable);
        writer.WritePropertyName("core_table_record_id");
        serializer.Serialize(writer, result.CoreTableRecordId);
        writer.WritePropertyName("options");
        serializer.Serialize(writer, result.Options);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Reading is not supported. Because CanRead returns false, Json.NET uses its default
    /// deserialization for this type instead of calling here.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override bool CanRead
    {
        get { return false; }
    }
}
