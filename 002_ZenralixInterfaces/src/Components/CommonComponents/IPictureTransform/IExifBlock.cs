/*
 * A pipeline block set up with named EXIF field values and with string attributes keyed by
 * ExifTag.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.CommonComponents.IPictureTransform;

public interface IExifBlock: IPictureTransformPipelineBlock
{
   public void SetField(string name,string value);

   public void SetAttribute(ExifTag tag,string name);
}
