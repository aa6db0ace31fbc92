/*
 * A pipeline block set up with a minimum size and a target byte count.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IPictureTransform
{
   public interface IReduceBlock: IPictureTransformPipelineBlock
   {
      void setMinSize(int minSize);

      void setTargetBytes(int bytes);
   }
}
