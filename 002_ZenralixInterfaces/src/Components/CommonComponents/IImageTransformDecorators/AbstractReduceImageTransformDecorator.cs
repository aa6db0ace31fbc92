/*
 * Adds no members to the image decorator base; each concrete subclass still implements DoProcess.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

public abstract class AbstractReduceImageTransformDecorator(
  IStorageManager storageManager,
  AbstractImageTransformDecorator wrapped
) : AbstractImageTransformDecorator(storageManager, wrapped);
