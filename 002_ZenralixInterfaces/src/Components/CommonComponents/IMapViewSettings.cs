/*
 * Two read-write switches: map tile caching and background map updating.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IMapViewSettings
    {
        bool MapTilesCaching { get; set; }

        bool BgMapUpdating { get; set; }
    }
}
