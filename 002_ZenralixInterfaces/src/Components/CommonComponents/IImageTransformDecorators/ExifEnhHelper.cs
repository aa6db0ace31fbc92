using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Services.NetworkDiagnostics;

namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

/// <summary>
/// Хелпер для внедрения дополнительных данных в формате Exif
/// </summary>
public static class ExifEnhHelper
{
  /// <summary>
  /// Установить IMEI, IMSI свойства
  /// </summary>
  /// <param name="exifDecorator">Экземпляр декоратора изображения</param>
  /// <param name="deviceManager">Объект диагностики устройства</param>
  public static void PutIds(
    this IExifEnhDecorator exifDecorator,
    IDeviceManager deviceManager
  )
  {
    // The values are read once here and passed on as they stand, with no null or range checks.
    string imei = deviceManager.DeviceIdentifier;
    string imsi = deviceManager.SubscriberId;
    int mnc = deviceManager.Mnc;

    exifDecorator.SetDeviceIds(imei, imsi, mnc);
  }

  /// <summary>
  /// Установить метрики базовых станций
  /// </summary>
  /// <param name="exifDecorator">Экземпляр декоратора изображения</param>
  /// <param name="locationProvider">Объект провайдера данных о местоположении пользователя</param>
  public static void PutLocationProperties(
    this IExifEnhDecorator exifDecorator,
    ILocationProvider locationProvider
  )
  {
    // Получаем точку локации с наилучшими параметрами устройства на данный момент
    LocationPoint locationPoint = locationProvider.GetActualLocationPoint();

    // Uses only the single point the provider reports as best right now, not a history of points.
    int rssi = locationPoint.Rssi;
    int lac = locationPoint.Lac;
    string cellId = locationPoint.Cell;

    exifDecorator.SetLocationPropeties(rssi, lac, cellId);
  }

  /// <summary>
  /// Установить скорости сети и ping
  /// </summary>
  /// <param name="exifDecorator">Экземпляр декоратора изображения</param>
  /// <param name="networkStatusService">Сервис диагностики интернет сети</param>
  public static void PutNetworkProperties(
    this IExifEnhDecorator exifDecorator,
    INetworkDiagnosticService networkStatusService
  )
  {
    // An average ping of 0 shows up in the image as a timeout.
    long pingSpeed = networkStatusService.AveragePingTime;
    double networkSpeed = networkStatusService.NetworkSpeed;
    var networkType = networkStatusService.NetworkConnectionStatus;

    exifDecorator.SetNetworkPropeties(pingSpeed, networkSpeed, networkType);
  }
}
