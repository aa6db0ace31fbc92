/*
 * A pipeline block set up with a float rotation angle named in radians.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IPictureTransform
{
   public interface IRotateBlock: IPictureTransformPipelineBlock
   {
      void setAngle(float angleRad);
   }
}
