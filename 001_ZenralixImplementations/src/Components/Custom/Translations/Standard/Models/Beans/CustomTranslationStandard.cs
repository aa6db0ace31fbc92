using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Beans;

/// <summary>
/// Translation bean built from a server item, from JSON ({name, value}) or from a stored row.
/// </summary>
[DataContract]
public class CustomTranslationStandard : CustomTranslation
{
    public CustomTranslationStandard()
    {
    }

    public CustomTranslationStandard(int coId, string name, Dictionary<string, string> value)
    {
        _coId = coId;
        _name = name;
        _value = value;
    }

    /// <summary>
    /// A Value column that is not a JSON object throws; the DAO logs it and returns null.
    /// </summary>
    public CustomTranslationStandard(CustomTranslationDto dto)
        : this(dto.CoId, dto.Name, JsonConvert.DeserializeObject<Dictionary<string, string>>(dto.Value ?? "null"))
    {
    }
}
