/*
 * Fixed string aliases that name special objects or resources, such as the map view cache,
 * attachments, system comments, users, static translations, the custom sync entry and geo JSON
 * object types. They are compile-time constants.
 */
namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Beans
{
    public static class Consts
    {
        public const string MapViewCacheAlias = "map_view_cache";
        
        public const string AttachmentsAlias = "attachment";
        public const string SysCommentAlias = "sys_comment";

        public const string UserAlias = "user";
        public const string SelfAlias = "__self";

        public const string StaticTranslationAlias = "static_translation";
        
        public const string CustomSyncAlias = "mc_custom_sync";

        public const string GeoJsonObjectTypesAlias = "geo_json_object_types";

        /// <summary>
        /// Производственный объект, который запустил создание остальных производственных объектов (относится к управленцам)
        /// </summary>
        public const string MajorModelAlias = "major_model";
    }
}
