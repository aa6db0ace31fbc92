/*
 * A pair of nullable CoId and CiId, each null when unset.
 */
namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

public struct ParentRecord
{
    public int? CoId { get; set; }
    public int? CiId { get; set; }
}
