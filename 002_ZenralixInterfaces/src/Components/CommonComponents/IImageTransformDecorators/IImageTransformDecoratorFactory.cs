/*
 * Builds a decorator of a requested subtype that wraps an existing decorator.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators
{
   public interface IImageTransformDecoratorFactory
   {
      T CreateDecorator<T>(AbstractImageTransformDecorator wrapped) where T: AbstractImageTransformDecorator;
   }
}
