using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

namespace Streamline.Infrastructure.Services;

/// <summary>
/// Builds the phone's image decorators around a wrapped one: a reduce decorator is the
/// ReduceImageTransformDecorator, which takes its sizes from the photo compression settings.
/// </summary>
public class ImageTransformDecoratorFactory : IImageTransformDecoratorFactory
{
    private readonly IStorageManager _storageManager;
    private readonly IPhotosCompressionSettings _photosCompressionSettings;

    public ImageTransformDecoratorFactory(IStorageManager storageManager, IPhotosCompressionSettings photosCompressionSettings)
    {
        _storageManager = storageManager;
        _photosCompressionSettings = photosCompressionSettings;
    }

    public T CreateDecorator<T>(AbstractImageTransformDecorator wrapped) where T : AbstractImageTransformDecorator
    {
        if (typeof(T).IsAssignableFrom(typeof(ReduceImageTransformDecorator)))
        {
            return (T)(AbstractImageTransformDecorator)new ReduceImageTransformDecorator(_storageManager, _photosCompressionSettings, wrapped);
        }

        throw new NotSupportedException($"No image decorator of type {typeof(T).Name} on this device");
    }
}
