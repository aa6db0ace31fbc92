/*
 * Adds to the image decorator base only an abstract, settable FileNameAppender string that each
 * concrete subclass must implement.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

public abstract class AbstractCopyImageTransformDecorator(
  IStorageManager storageManager,
  AbstractImageTransformDecorator wrapped
) : AbstractImageTransformDecorator(storageManager, wrapped)
{
  public abstract string FileNameAppender { get; set; }
}
