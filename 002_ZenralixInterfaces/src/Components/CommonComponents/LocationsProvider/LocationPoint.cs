/*
 * Holds one geolocation sample: latitude, longitude, altitude, accuracy, signal strength and a
 * cell string, plus a timestamp, a lac value and two on/off flags. Only the six DataMember fields
 * are serialized, under their short keys. The getters read a null nullable as 0. IsLocationEmpty
 * reports a point whose two coordinates both lie within Eps of zero.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.CommonComponents.LocationsProvider
{
  /// <summary>
  /// Момент в котором мы получали геолокацию
  /// </summary>
  [DataContract]
  public class LocationPoint
  {
    #region Константы и поля

    /// <summary>
    /// Tolerance for IsLocationEmpty: a coordinate counts as zero when its absolute value is at
    /// most 0.001.
    /// </summary>
    protected const double Eps = 0.001;

    private const string KeyLongitude = "long";
    private const string KeyLatitude = "lat";
    private const string KeyCell = "cgi";
    private const string KeyAltitude = "alt";
    private const string KeyRSSI = "rssi";
    private const string KeyAccuracy = "accuracy";
    private const string KeyTimestamp = "timestamp";
    private const string KeyLac = "lac";
    #endregion

    #region Члены описывающие сериализацию в Json

    [DataMember(Name = KeyLongitude)]
    protected double? _longitude;

    [DataMember(Name = KeyLatitude)]
    protected double? _latitude;

    [DataMember(Name = KeyAltitude)]
    protected double? _altitude;

    [DataMember(Name = KeyRSSI)]
    protected int? _rssi;

    [DataMember(Name = KeyCell)]
    protected string _cell;

    [DataMember(Name = KeyAccuracy)]
    protected double? _accuracy;
    #endregion

    #region Поля которые содержат информацию которая передается при обмене, но не участвует в отправке по REST и для перемещения при миграции
    /// <summary>
    /// These two fields have no DataMember, so the timestamp and lac stay in memory only and are
    /// never serialized.
    /// </summary>
    protected DateTime _timestamp;
    protected int? _lac;
    #endregion

    #region Конструктор

    /// <summary>
    /// Shortcut for a point with coordinates only: rssi and lac become 0, cell becomes an empty
    /// string, both flags are false and the timestamp is default(DateTime).
    /// </summary>
    public LocationPoint(double latitude, double longitude, double altitude, double accuracy)
      : this(latitude, longitude, altitude, 0, "", accuracy, 0, false, false, new DateTime())
    {
    }

    public LocationPoint(double latitude = 0, double longitude = 0, double altitude = 0, int rssi = 0, string cell = "",
      double accuracy = 0, int lac = 0, bool isGpsOn = false, bool isGlsOn = false, DateTime timestamp = new DateTime())
    {
      _altitude = altitude;
      _cell = cell;
      _rssi = rssi;
      _longitude = longitude;
      _latitude = latitude;
      _accuracy = accuracy;
      _timestamp = timestamp;
      _lac = lac;
      IsGpsOn = isGpsOn;
      IsGlsOn = isGlsOn;
    }
    #endregion

    #region Свойства

    /// <summary>
    /// A null field reads as 0, so a missing longitude looks the same as a real 0.
    /// </summary>
    public double Longitude
    {
      get { return _longitude.GetValueOrDefault(0); }
    }

    public double Latitude
    {
      get { return _latitude.GetValueOrDefault(0); }
    }

    public double Altitude
    {
      get { return _altitude.GetValueOrDefault(0); }
    }

    public int Rssi
    {
      get { return _rssi.GetValueOrDefault(0); }
    }

    public string Cell
    {
      get { return _cell; }
    }

    public double Accuracy
    {
      get { return _accuracy.GetValueOrDefault(0); }
    }

    public DateTime Timestamp
    {
      get { return _timestamp; }
    }

    public int Lac
    {
      get { return _lac.GetValueOrDefault(0); }
    }

    public bool IsGpsOn { get; set; }

    public bool IsGlsOn { get; set; }
    #endregion

    #region Интерфейсные методы

    /// <summary>
    /// Both coordinates must have values: a null one gives false, even though the getters read it
    /// as 0. Example: latitude 0.0005 with longitude -0.0009 gives true; latitude 0.002 gives
    /// false.
    /// </summary>
    public bool IsLocationEmpty()
    {
      return _latitude.HasValue && _longitude.HasValue &&
             Math.Abs(_latitude.Value) <= Eps && Math.Abs(_longitude.Value) <= Eps;
    }

    public override string ToString()
    {
      return $"[LocationPoint: Latitude={Latitude}, Longitude={Longitude}, " +
             $"Altitude={Altitude}, Rssi={Rssi}, Cell={Cell}, Accuracy={Accuracy}, Timestamp={Timestamp}]";
    }
    #endregion
  }
}
