namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

/// <summary>
/// Результат декоратора, для внедрения данных в формат Exif.
/// </summary>
public class ExifResult
{
  /// <summary>
  /// Путь к файлу для сохранения данных в формат Exif.
  /// </summary>
  public string PhotoPath { get; set; }

  /// <summary>
  /// Данные для внедрения в формат Exif.
  /// </summary>
  public string ExifData { get; set; }
}
