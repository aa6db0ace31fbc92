/*
 * String aliases for system and record values, kept as constants in one place. Several quantities
 * have both a Co1 and a Co2 form, for example latitude as sys_position_lat or p_lat.
 */
namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public static class Consts
{
   /// <summary>
   /// The only key here with a double-underscore prefix, which sets it apart from the snake_case
   /// field aliases.
   /// </summary>
   public const string LastDbOperationAlias = "__last_db_op";
   /// <summary>
   /// The Co1 and Co2 pairs cover file name, altitude, longitude and latitude, so a lookup must use
   /// the alias of the matching kind.
   /// </summary>
   public const string FileNameCo1Alias = "file_file_name";
   public const string FileNameCo2Alias = "file_name";
   public const string AltitudeCo1Alias = "sys_position_alt";
   public const string AltitudeCo2Alias = "p_alt";
   public const string LongitudeCo1Alias = "sys_position_long";
   public const string LongitudeCo2Alias = "p_lon";
   public const string LatitudeCo1Alias = "sys_position_lat";
   public const string LatitudeCo2Alias = "p_lat";
   /// <summary>
   /// File content type, file size and EXIF data have one alias each, with no Co2 form.
   /// </summary>
   public const string FileContentTypeAlias = "file_content_type";
   public const string FileSizeAlias = "file_size";
   public const string ExifDataAlias = "sys_exif_data";
   public const string ParentObjectIdAlias = "parent_object_id";
   public const string ParentRecordIdAlias = "parent_record_id";
   public const string FieldAlias = "field";
   public const string TargetRecordAlias = "target_record";
   public const string CreatedAtAlias = "created_at";
   public const string CreatedByAlias = "created_by";
   public const string UpdatedAtAlias = "updated_at";
   public const string UpdatedByAlias = "updated_by";
   public const string ModelIdAlias = "model_id";
   public const string FieldIdAlias = "field_id";
   public const string PointAAlias = "point_a";
   public const string PointBAlias = "point_b";
   public const string StatusAlias = "status";
   public const string UserAlias = "user";
   public const string ObsolescenceTimeAlias = "obsolescence_time";
   public const string SyncStartedAtAlias = "sync_started_at";
   public const string ConditionAlias = "condition";
   public const string ErrorAlias = "error";
   public const string ScopeAlias = "scope";
   public const string DurationAlias = "duration";
   public const string DataAlias = "data";
   public const string ExpiryDateAlias = "expiry_date";
   public const string ViewIdAlias = "view_id";
   public const string ParentIdAlias = "parent_id";
   public const string ParentModelAlias = "parent_model";
   /// <summary>
   /// These strings are const, so they are copied into each calling assembly at compile time, and a
   /// changed value needs its callers rebuilt.
   /// </summary>
   public const string IdAlias = "id";
}
