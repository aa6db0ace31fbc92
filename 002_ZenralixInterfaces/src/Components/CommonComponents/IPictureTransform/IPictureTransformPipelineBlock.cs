/*
 * One step of the picture pipeline: it takes a path string and returns a string.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IPictureTransform;

public interface IPictureTransformPipelineBlock
{
   string Process(string path);
}
