/*
 * A pipeline block that takes a string to append to file names.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IPictureTransform
{
   public interface ICopyBlock: IPictureTransformPipelineBlock
   {
      void SetFileNameAppender(string appender);
   }
}
