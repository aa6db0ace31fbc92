/*
 * Maps one custom field definition to a row of CustomFieldsTable. SQLite uses the parameterless
 * constructor to build instances when reading rows. The other constructor copies the settings
 * shared by every field from an ICustomField, then, by field type, fills only the columns that
 * type uses, leaving the others at null, 0 or false. Lists, enums and nested objects are stored as
 * JSON text via Newtonsoft.Json, so whoever reads a row must deserialize those columns with
 * matching types. PrKey is generated by the database, while Id and CoId are what the queries
 * filter on.
 */
using System.Collections.Generic;
using Zenralix.Implementations.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao
{
    [Table("CustomFieldsTable")]
    public class CustomFieldDto
    {

        /// <summary>
        /// SQLite assigns this key on insert, so it is the only unique column; nothing here stops
        /// two rows from having the same Id and CoId.
        /// </summary>
        [PrimaryKey][AutoIncrement][Unique]
        public int PrKey { get; set; }

        public int Id { get; set; }
        
        public int CoId { get; set; }

        /// <summary>
        /// Reference and ReferenceToList both write ReferenceViewId, ReferenceCoId and
        /// DisplayFormat. Only Reference writes RefSyncViewId.
        /// </summary>
        public int ReferenceViewId { get; set; }

        public int RefSyncViewId { get; set; }

        public int ReferenceCoId { get; set; }

        public string DisplayFormat { get; set; }

        public string Alias { get; set; }

        public string DefaultValueScript { get; set; }

        /// <summary>
        /// DependentFrom and DependentFields hold JSON arrays of ints. A missing list is stored as
        /// an empty array, for example "[]".
        /// </summary>
        public string DependentFrom { get; set; }
        
        public string DependentFields { get; set; }
        
        public string HiddenScript { get; set; }
        
        public string CellEditScript { get; set; }

        public bool Hide { get; set; }

        public bool Lock { get; set; }

        public bool Mandatory { get; set; }
        
        public string ReadOnlyScript { get; set; }
        
        public string RequiredScript { get; set; }

        /// <summary>
        /// Holds the CustomFieldType enum as JSON text, written and read with JsonConvert so both
        /// sides use the same form. The DAO chooses the concrete field class from it.
        /// </summary>
        public string FieldType { get; set; }

        public string DefaultValue { get; set; }

        public string InitialDefaultValue { get; set; }

        public string InitialValue { get; set; }

        /// <summary>
        /// MinValue and MaxValue are shared by Float and Integer fields. An unset bound is the
        /// empty string, not "null"; for example, an integer minimum of 10 is stored as "10".
        /// </summary>
        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public string Name { get; set; }

        public string DisplayType { get; set; }

        public bool OnlyDate { get; set; }

        public string Options { get; set; }

        public bool Multiselect { get; set; }
        
        /// <summary>
        /// SubType is shared by Array, Float, Integer and ConnectorGraph, and each writes its own
        /// enum as JSON, so its meaning depends on FieldType.
        /// </summary>
        public string SubType { get; set; }

        public int MaxLength { get; set; }

        public bool IsAudit { get; set; }

        public bool IsComment { get; set; }

        public bool IsPhoto { get; set; }
        
        public bool IsVideo { get; set; }
        
        public bool IsBarcode { get; set; }
        
        public bool IsSignature { get; set; }

        public bool IsSystem { get; set; }
        
        public string FieldOptions { get; set; }

        public string SignatureHeader { get; set; }
        
        public string SignatureText { get; set; }

        public string Hint { get; set; }
        
        public int ArticleId { get; set; }

        public string ActionIds { get; set; }

        public string ViewName { get; set; }

        public bool AutoDeletePhoto { get; set; }

        public bool AutoDeleteFile { get; set; }

        public string GeoJsonType { get; set; }

        public int AppearanceId { get; set; }

        public string DefaultObjectTypePoints { get; set; }

        public string DefaultObjectTypeLinks { get; set; }

        public string SearchDataSource { get; set; }

        public bool SearchOnMap { get; set; }

        public string LinkPoints { get; set; }
        
        public string Qualifier { get; set; }

        public string References { get; set; }

       /// <summary>
       /// SQLite needs this parameterless constructor to create rows when Query or table reads load
       /// data.
       /// </summary>
       public CustomFieldDto() { }

        /// <summary>
        /// Copies shared settings first, then type-specific ones. CoId comes from the caller, not
        /// from data, so the same field can be stored under any owner.
        /// </summary>
        public CustomFieldDto(ICustomField data, int coId)
        {
            Id = data.Id;
            CoId = coId;
            Alias = data.Alias;
            DefaultValueScript = data.DefaultValueScript;
            HiddenScript = data.HiddenScript;
            CellEditScript = data.CellEditScript;
            Hide = data.Hide;
            Lock = data.Lock;
            Mandatory = data.Mandatory;
            ReadOnlyScript = data.ReadOnlyScript;
            RequiredScript = data.RequiredScript;
            // Serialized rather than cast to a number, which matches the DeserializeObject call
            // the DAO uses when reading.
            FieldType = JsonConvert.SerializeObject(data.FieldType);
            DefaultValue = data.DefaultValue;
            InitialDefaultValue = data.InitialDefaultValue;
            InitialValue = data.InitialValue;
            Name = data.Name;
            Hint = data.Hint;
            ArticleId = data.ArticleId;
            IsAudit = data.IsAudit;
            IsComment = data.IsComment;
            IsPhoto = data.IsPhoto;
            IsVideo = data.IsVideo;
            IsSystem = data.IsSystem;
            FieldOptions = data.FieldOptions;
            AutoDeletePhoto = data.AutoDeletePhoto;
            // Has no fallback, so a null ActionIds list is stored as the JSON text "null".
            ActionIds = JsonConvert.SerializeObject(data.ActionIds);
            // Each case casts data to that type's interface. If data does not implement it, the
            // cast yields null and the ?? default is stored instead; for example, a Boolean field
            // without ICustomFieldBoolean gets Checkbox.
            switch (data.FieldType)
            {
                case CustomFieldType.Boolean:
                    DisplayType = JsonConvert.SerializeObject((data as ICustomFieldBoolean)?.DisplayType
                        ?? CustomFieldBooleanType.Checkbox);
                    break;

                case CustomFieldType.DateTime:
                    OnlyDate = (data as ICustomFieldDateTime)?.OnlyDate ?? false;
                    break;

                case CustomFieldType.Array:
                    Options = JsonConvert.SerializeObject((data as ICustomFieldArray)?.Options
                        ?? new List<CustomFieldArrayItem>());
                    SubType = JsonConvert.SerializeObject((data as ICustomFieldArray)?.SubType
                        ?? CustomFieldArrayType.String);
                    Multiselect = (data as ICustomFieldArray)?.Multiselect ?? false;
                    break;

                case CustomFieldType.Float:
                    SubType = JsonConvert.SerializeObject((data as ICustomFieldFloat)?.SubType
                        ?? CustomFieldFloatType.Float);
                    MinValue = (data as ICustomFieldFloat)is ICustomFieldFloat floatFieldMin
                        ? floatFieldMin.MinValue?.ToDoubleString() ?? string.Empty
                        : string.Empty;
                    MaxValue = (data as ICustomFieldFloat)is ICustomFieldFloat floatFieldMax
                        ? floatFieldMax.MaxValue?.ToDoubleString() ?? string.Empty
                        : string.Empty;
                    break;

                case CustomFieldType.Integer:
                    SubType = JsonConvert.SerializeObject((data as ICustomFieldInteger)?.SubType
                        ?? CustomFieldIntegerType.Integer);
                    // An int? bound becomes its ToString text, for example -5 becomes "-5", and
                    // null becomes the empty string.
                    MinValue = (data as ICustomFieldInteger)is ICustomFieldInteger integerFieldMin
                        ? integerFieldMin.MinValue?.ToString() ?? string.Empty
                        : string.Empty;
                    MaxValue = (data as ICustomFieldInteger)is ICustomFieldInteger integerFieldMax
                        ? integerFieldMax.MaxValue?.ToString() ?? string.Empty
                        : string.Empty;
                    break;

                case CustomFieldType.Reference:
                    DependentFrom = JsonConvert.SerializeObject(((data as ICustomFieldReference)
                        ?.DependentFrom ?? new List<int>()));
                    DependentFields = JsonConvert.SerializeObject(((data as ICustomFieldReference)
                        ?.DependentFields ?? new List<int>()));
                    // A failed cast stores 0 for these ids.
                    ReferenceCoId = (data as ICustomFieldReference)?.ReferenceCoId ?? 0;
                    ReferenceViewId = (data as ICustomFieldReference)?.ReferenceViewId ?? 0;
                    RefSyncViewId = (data as ICustomFieldReference)?.RefSyncViewId ?? 0;
                    DisplayFormat = (data as ICustomFieldReference)?.DisplayFormat ?? string.Empty;
                    Qualifier = (data as ICustomFieldReference)?.Qualifier ?? string.Empty;
                    break;

                case CustomFieldType.Text:
                    // A non-Text source leaves MaxLength at 0 and both flags false.
                    MaxLength = (data as ICustomFieldText)?.MaxLength ?? 0;
                    IsBarcode = (data as ICustomFieldText)?.IsBarcode ?? false;
                    IsSignature = (data as ICustomFieldText)?.IsSignature ?? false;
                    SignatureHeader = (data as ICustomFieldText)?.SignatureHeader ?? string.Empty;
                    SignatureText = (data as ICustomFieldText)?.SignatureText ?? string.Empty;
                    break;

                case CustomFieldType.ReferenceToList:
                    ReferenceViewId = (data as ICustomFieldReferenceToList)?.ReferenceViewId ?? 0;
                    ReferenceCoId = (data as ICustomFieldReferenceToList)?.ReferenceCoId ?? 0;
                    DisplayFormat = (data as ICustomFieldReferenceToList)?.DisplayFormat ?? string.Empty;
                    ViewName = (data as ICustomFieldReferenceToList)?.ViewName ?? string.Empty;
                    Qualifier = (data as ICustomFieldReferenceToList)?.Qualifier ?? string.Empty;
                    DependentFrom = JsonConvert.SerializeObject((data as ICustomFieldReferenceToList)
                        ?.DependentFrom ?? new List<int>());
                    DependentFields = JsonConvert.SerializeObject((data as ICustomFieldReferenceToList)
                        ?.DependentFields ?? new List<int>());
                    break;

                case CustomFieldType.File:
                    // Only this flag is saved for File fields.
                    AutoDeleteFile = (data as ICustomFieldFile)?.AutoDeleteFile ?? false;
                    break;

                case CustomFieldType.GeoJson:
                    // Unlike the other cases, these GeoJson values have no ?? fallback, so a
                    // missing value is stored as the JSON text "null". AppearanceId defaults to
                    // -1, not 0.
                    GeoJsonType = JsonConvert.SerializeObject((data as ICustomFieldGeoJson)?.GeoJsonType);
                    AppearanceId = (data as ICustomFieldGeoJson)?.AppearanceId ?? -1;
                    DefaultObjectTypePoints = JsonConvert.SerializeObject(
                        (data as ICustomFieldGeoJson)?.DefaultObjectTypePoints);
                    DefaultObjectTypeLinks = JsonConvert.SerializeObject(
                        (data as ICustomFieldGeoJson)?.DefaultObjectTypeLinks);
                    SearchDataSource = JsonConvert.SerializeObject((data as ICustomFieldGeoJson)?.SearchDataSource);
                    SearchOnMap = (data as ICustomFieldGeoJson)?.SearchOnMap ?? false;
                    LinkPoints = JsonConvert.SerializeObject((data as ICustomFieldGeoJson)?.LinkPoints);
                    break;

                case CustomFieldType.ConnectorGraph:
                    // Defaults to Graph when data is not an ICustomFieldConnectorGraph or its
                    // SubType is null.
                    SubType = JsonConvert.SerializeObject((data as ICustomFieldConnectorGraph)?.SubType
                        ?? CustomFieldConnectorGraphType.Graph);
                    break;

                case CustomFieldType.GlobalReference:
                    // A missing list is stored as "[]", which keeps the column a valid JSON array.
                    References = JsonConvert.SerializeObject((data as ICustomFieldGlobalReference)
                                                             ?.References
                                                             ?? new List<ICustomFieldReferenceData>());
                    break;
            }
        }
    }
}
