/*
 * Integer settings for the maximum size of the bigger photo side and the resolution quality level.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IPhotosCompressionSettings
    {
        int MaxSizeBiggerSide { get; set; }

        int PhotoResolutionQualityLevel { get; set; }
    }
}
