/*
 * Turns typed device, cell-tower and network values into named text fields through the abstract
 * SetField, which a concrete subclass writes into the image metadata. As an
 * AbstractImageTransformDecorator, it can take part in a decorator chain.
 */
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;

/// <summary>
/// Описывает базовую заготовку класса декоратора EXIF информации изображения.
/// <para>Шаблон - Decorator</para>
/// </summary>
public abstract class AbstractExifImageTransformDecorator(
  IStorageManager storageManager,
  AbstractImageTransformDecorator wrapped
) : AbstractImageTransformDecorator(storageManager, wrapped), IExifEnhDecorator
{
  /// <inheritdoc />
  public void SetDeviceIds(string imei, string imsi, int mnc)
  {
    SetField("IMEI", imei);
    SetField("IMSI", imsi);
    SetField("MNC code", mnc.ToString());
  }

  /// <inheritdoc />
  public void SetLocationPropeties(int rssi, int lac, string cellId)
  {
    SetField("RSSI", rssi.ToString());
    SetField("LAC code", lac.ToString());
    SetField("Cell ID", cellId);
  }

  /// <inheritdoc />
  public void SetNetworkPropeties(
    long pingSpeed,
    double networkSpeed,
    NetworkConnectionStatuses networkType
  )
  {
    // A ping of 0 is written as "Request timed out", and 42 becomes "42 milliseconds".
    // Interpolation formats the speed with the current culture, so 1.5 may appear as "1,5".
    SetField("Ping Speed", pingSpeed == 0 ? "Request timed out" : $"{pingSpeed} milliseconds");
    SetField("Network speed", $"{networkSpeed} Kb/sec");
    SetField("Network connection type", networkType.ToString());
  }

  /// <inheritdoc />
  public abstract void SetField(string name, string value);

  /// <inheritdoc />
  public abstract void SetAttribute(ExifTag tag, string value);
}
