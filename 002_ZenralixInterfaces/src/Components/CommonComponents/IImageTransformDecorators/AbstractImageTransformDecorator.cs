using System.Threading.Tasks;

namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

public abstract class AbstractImageTransformDecorator(
  IStorageManager storageManager,
  AbstractImageTransformDecorator wrapped
)
{
  protected readonly IStorageManager _storageManager = storageManager;
  private readonly AbstractImageTransformDecorator _wrapped = wrapped;

  /// <summary>
  /// Обработать файл с заранее определенным алгоритмом обработки (выполняет конкретный алгоритм).
  /// </summary>
  /// <param name="fileName">Имя файла изображения, который требуется обработать.</param>
  /// <returns>Результата обработки: имя обработанного файла, EXIF информация, Result = FilePath, ExifData.</returns>
  protected abstract ExifResult DoProcess(string fileName);

  /// <summary>
  /// Обработать изображение.
  /// </summary>
  /// <param name="fileName">Имя файла изображения, который требуется обработать.</param>
  /// <returns>Результата обработки: имя обработанного файла, EXIF информация, Result = FilePath, ExifData.</returns>
  public async Task<ExifResult> ProcessImageAsync(string fileName)
  {
    if (_wrapped == null) //дно декоратора - запускаем выполнение основной функциональности
    {
      // With no wrapped decorator this is the innermost one, so it processes the original file on
      // a worker thread.
      return await Task.Run(() => DoProcess(fileName));
    }
    else
    {
      //обработан декоратор, пора приступить к обработке своей части логики
      ExifResult inner = await _wrapped.ProcessImageAsync(fileName);
      return await Task.Run(() => DoProcess(inner.PhotoPath));
    }
  }

  /// <summary>
  /// Обработать изображение.
  /// </summary>
  /// <param name="fileName">Имя файла изображения, который требуется обработать.</param>
  /// <returns>Результата обработки: имя обработанного файла, EXIF информация, Result = FilePath, ExifData.</returns>
  public ExifResult ProcessImage(string fileName)
  {
    // At the bottom of the chain the input path is used as is and the EXIF data starts empty.
    ExifResult result = new ExifResult { PhotoPath = fileName, ExifData = string.Empty };

    if (_wrapped != null)
    {
      result = _wrapped.ProcessImage(fileName);
    }

    // The synchronous path keeps the same order as the async one: wrapped result first, then this
    // layer.
    return DoProcess(result.PhotoPath);
  }
}
