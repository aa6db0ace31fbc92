/*
 * Two plain structs with no serialization attributes. GeoObjectElement ties a typed geometry,
 * stored as coordinate JSON text, to its own and its parent CoId and CiId pairs. GeoObjectInfo
 * keeps only ids.
 */
using System;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans
{
    public struct GeoObjectElement
    {
        public int Id { get; set; }
        public GeoObjectElementType Type { get; set; }
        public string CoordinatesJson { get; set; }
        public int CoId { get; set; }
        public int CiId { get; set; }
        public int ParentCoId { get; set; }
        public int ParentCiId { get; set; }
    }

    public struct GeoObjectInfo
    {
        public int Id { get; set; }
        public int FieldId { get; set; }
        public int ParentCoId { get; set; }
        public int ParentCiId { get; set; }
    }
}
