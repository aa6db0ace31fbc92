using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

namespace Streamline.Infrastructure.Services;

/// <summary>
/// Makes the app's image decorator for the kind asked for: a reduce decorator
/// (<see cref="ReduceImageTransformDecorator"/>) for <see cref="AbstractReduceImageTransformDecorator"/>.
/// The app has no other kinds of decorator.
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

        throw new NotSupportedException($"No image decorator of type {typeof(T).Name}");
    }
}
