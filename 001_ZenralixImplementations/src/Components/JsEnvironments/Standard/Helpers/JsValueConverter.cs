using Jint;
using Jint.Native;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

/// <summary>
///     Специальный конвертер C# структуры для сериализатора в JS
/// </summary>
internal class JsValueConverter : JsonConverter<JsValue?> {
    /// <summary>
    /// One engine per converter instance; every JsValue read by this converter belongs to it, not
    /// to the engine of the running script.
    /// </summary>
    private readonly Engine _engine = new();

    public override void WriteJson(JsonWriter writer, JsValue? value, JsonSerializer serializer) {
        // Преобразуем JsValue в обычный объект (например, Dictionary)
        var obj = value?.ToObject();
        // A null JsValue serializes as JSON null.
        serializer.Serialize(writer, obj);
    }

    public override JsValue ReadJson(JsonReader reader, Type objectType, JsValue? existingValue,
                                     bool hasExistingValue,
                                     JsonSerializer serializer) {
        // Десериализуем в обычный объект .NET, а потом переводим в JsValue
        var obj = serializer.Deserialize<object>(reader);
        return JsValue.FromObject(_engine, obj);
    }
}
