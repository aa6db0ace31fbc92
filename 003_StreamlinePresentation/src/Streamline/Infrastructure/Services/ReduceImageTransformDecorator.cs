/*
 * Shrinks and recompresses a photo file in place as one step in a chain of image transforms. The
 * file is read, scaled down so its longer side fits the configured maximum, and encoded as JPEG at
 * a quality taken from settings. The result is written back to the same path through the storage
 * manager. Any failure is logged and the original path is still returned, so the chain continues
 * with whatever file is on disk.
 */
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;
using Zenralix.Interfaces.Components.Logger;
using Microsoft.Maui.Graphics.Platform;

namespace Streamline.Infrastructure.Services;

public class ReduceImageTransformDecorator : AbstractReduceImageTransformDecorator
{
    private readonly IPhotosCompressionSettings _photosCompressionSettings;
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ReduceImageTransformDecorator>();

    public ReduceImageTransformDecorator(
        IStorageManager storageManager,
        IPhotosCompressionSettings photosCompressionSettings,
        AbstractImageTransformDecorator wrapped) : base(storageManager, wrapped)
    {
        this._photosCompressionSettings = photosCompressionSettings;
    }

    protected override ExifResult DoProcess(string path)
    {
        try
        {
            DoProcessUnsafe(path);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }

        return new ExifResult() { PhotoPath = path };
    }

    private void DoProcessUnsafe(string path)
    {
        using (var image = File.OpenRead(path))
        {
            // If decoding fails and returns null, the method returns early and the file on disk is
            // left unchanged.
            var loaded = PlatformImage.FromStream(image, Microsoft.Maui.Graphics.ImageFormat.Png);

            // Проверить, что loaded не null
            if (loaded == null)
            {
                Logger.Warn($"Failed to load image from path: {path}");
                return;
            }

            var processedImage = ProcessImage(loaded);
            // Quality is the percentage setting scaled to 0..1, so 80 gives 0.8. Zero or negative
            // means full quality (1), and any value reaching 1, such as 100, is capped at 0.99.
            var quality = this._photosCompressionSettings.PhotoResolutionQualityLevel > 0
                ? this._photosCompressionSettings.PhotoResolutionQualityLevel * 0.01f
                : 1;
            if (quality >= 1)
            {
                quality = 0.99f;
            }

            SaveImage(processedImage, path, quality);
        }
    }

    private Microsoft.Maui.Graphics.IImage ProcessImage(Microsoft.Maui.Graphics.IImage image)
    {
        // MaxSizeBiggerSide 0 - не ограничиваем
        var maxSide = this._photosCompressionSettings.MaxSizeBiggerSide;
        if (maxSide <= 0)
        {
            return image;
        }

        var originalWidth = image.Width;
        var originalHeight = image.Height;
        float newWidth;
        float newHeight;
        // Makes the longer side equal maxSide and keeps the aspect ratio: 4000x3000 with maxSide
        // 1000 gives 1000x750. Square images take the else branch. The sizes are truncated to
        // whole pixels.
        if (originalWidth > originalHeight)
        {
            newWidth = maxSide;
            newHeight = maxSide * originalHeight / originalWidth;
        }
        else
        {
            newWidth = maxSide * originalWidth / originalHeight;
            newHeight = maxSide;
        }

        return image.Downsize((int)newWidth, (int)newHeight, false);
    }

    private void SaveImage(Microsoft.Maui.Graphics.IImage image, string path, float quality)
    {
        using (var stream = new MemoryStream())
        {
            image.Save(stream, Microsoft.Maui.Graphics.ImageFormat.Jpeg, quality);
            var imageByte = stream.ToArray();
            // Overwrites the source path with the JPEG bytes, whatever format the file had before.
            this._storageManager.WriteFile(path, imageByte);
        }
    }
}
