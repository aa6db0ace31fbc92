/*
 * Creates copy, EXIF, reduce and rotate blocks and exposes an ordered block list. Post takes a
 * picture path plus extra blocks and asynchronously yields a string result.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IPictureTransform
{
   using System.Collections.Generic;
   using System.Threading.Tasks;

   public interface IPictureTransformPipeline
   {
      IList<IPictureTransformPipelineBlock> Pipeline { get; }

      ICopyBlock CreateCopyBlock();

      IExifBlock CreateExifBlock();

      IReduceBlock CreateReduceBlock();

      IRotateBlock CreateRotateBlock();

      Task<string> Post(string picturePath,params IPictureTransformPipelineBlock[] additionalBlocks);
   }
}
