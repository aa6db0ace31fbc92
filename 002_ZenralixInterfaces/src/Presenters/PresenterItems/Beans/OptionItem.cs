/*
 * Builds selectable options from custom field array items and converts them to and from JSON
 * through the IOptionItemWrapper interface. An OptionItem takes its value from the item id and its
 * name from a translation dictionary keyed by that id, when the dictionary has that key. It also
 * recurses into nested items to form Body, which JSON serialization skips.
 * OptionItemWrapperConverter reads any IOptionItemWrapper JSON object as an OptionItem, and writes
 * a value by serializing its properties with a separate serializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans;

public class OptionItem
     : IOptionItemWrapper
{
    /// <summary>
    /// Used by OptionItemWrapperConverter, which fills in the properties afterwards.
    /// </summary>
    public OptionItem() { }

    public OptionItem(CustomFieldArrayItem item,
                      ICustomField? field,
                      Dictionary<string, string?>? options = null)
    {
        // With options {"a1": "Red"} and item Id "a1", Name becomes "Red". With no dictionary, or
        // no matching key, it falls back to item.Name. A key mapped to null gives a null Name.
        Name = options?.TryGetValue(item.Id, out var translatedName) == true
                   ? translatedName
                   : item.Name;

        Value = item.Id;
        // Options built from items start out visible.
        IsVisible = true;
        Body = GetBody(item, field, options);
    }

    public string? Value { get; set; }
    public string? Name { get; set; }
    public bool IsVisible { get; set; }

    /// <summary>
    /// Excluded from JSON, so nested options are neither written nor read back by the converter.
    /// </summary>
    [JsonIgnore]
    public IList<OptionItem?>? Body { get; set; }

    /// <summary>
    /// Returns null when the item has no nested list. For a field whose SubType is StringValue,
    /// children come from the string-typed body. For any other field, including a null or non-array
    /// field, they come from the int-typed body, and a body of the other type yields null. Each
    /// child is built with the same field and translations, so translation applies at every nesting
    /// depth.
    /// </summary>
    private IList<OptionItem?>? GetBody(CustomFieldArrayItem item,
                                        ICustomField? field,
                                        Dictionary<string, string?>? options)
    {
        var refItemsStr = (item as CustomFieldArrayItemType<string>)?.Body;
        var refItemsInt = (item as CustomFieldArrayItemType<int>)?.Body;

        if (refItemsStr == null && refItemsInt == null)
        {
            return null;
        }

        if ((field as ICustomFieldArray)?.SubType != CustomFieldArrayType.StringValue)
        {
            return refItemsInt?.Select(x => new OptionItem(x, field, options))
                              .ToList();
        }

        return refItemsStr?.Select(x => new OptionItem(x, field, options))
                          .ToList();
    }
}

public class OptionItemWrapperConverter
     : JsonConverter<IOptionItemWrapper>
{
    public override IOptionItemWrapper? ReadJson(JsonReader reader,
                                                 Type objectType,
                                                 IOptionItemWrapper? existingValue,
                                                 bool hasExistingValue,
                                                 JsonSerializer serializer)
    {
        // A JSON null token yields null without reading an object.
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var jObject = JObject.Load(reader);

        // Whatever concrete type wrote the JSON, it is read back as an OptionItem.
        var target = new OptionItem();

        serializer.Populate(jObject.CreateReader(), target);

        return target;
    }

    public override void WriteJson(JsonWriter writer,
                                  IOptionItemWrapper? value,
                                  JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // The separate serializer copies only null handling and the contract resolver from the
        // caller and has no converters in its list, so serializing the value does not call
        // WriteJson again. Reference loops are skipped instead of raising an error.
        var jObject = JObject.FromObject(value, new JsonSerializer
        {
            NullValueHandling = serializer.NullValueHandling,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = serializer.ContractResolver
        });

        jObject.WriteTo(writer);
    }
}
