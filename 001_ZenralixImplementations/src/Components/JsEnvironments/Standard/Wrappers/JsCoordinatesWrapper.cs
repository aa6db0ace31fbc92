/*
 * Holds one location reading for scripts. All values are fixed at construction.
 */
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsCoordinatesWrapper : IJsCoordinates
{
    public double longitude { get; private set; }
    public double latitude { get; private set; }
    public double altitude { get; private set; }
    public double accuracy { get; private set; }
    public string type { get; private set; }
    public int rssi { get; private set; }
    public string cellData { get; private set; }

    /// <summary>
    /// Arguments left out default to zero, the type `"manual"` and an empty `cellData`.
    /// </summary>
    public JsCoordinatesWrapper(double longitude = 0.0, double latitude = 0.0, 
        double altitude = 0.0, double accuracy = 0.0, string type = "manual",
        int rssi = 0, string cellData = "")
    {
        this.longitude = longitude;
        this.latitude = latitude;
        this.altitude = altitude;
        this.accuracy = accuracy;
        this.type = type;
        this.rssi = rssi;
        this.cellData = cellData;
    }
    /// <summary>
    /// The `get` methods return the same values as the properties. `accuracy` and `type` have no
    /// `get` method, so they can only be read as properties.
    /// </summary>
    public double getLat()
    {
        return latitude;
    }

    public double getLong()
    {
        return longitude;
    }

    public double getAlt()
    {
        return altitude;
    }

    public int getRssi()
    {
        return rssi;
    }

    public string getCellData()
    {
        return cellData;
    }
}
