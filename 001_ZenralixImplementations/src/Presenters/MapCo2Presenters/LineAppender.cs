/*
 * Collects points rounded to eight decimal places into one line and turns them into a GeoJSON
 * LineString feature whose id is the current Id. Reset clears the points and draws a fresh id, so
 * each built line gets its own feature id.
 */
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;

namespace Zenralix.Implementations.Presenters.MapCo2Presenters;

public class LineAppender : ILineAppender {
    public string Id { get; private set; } = Guid.NewGuid().ToString();

    public IReadOnlyList<Coordinates> Coordinates => _coordinates;

    private readonly List<Coordinates> _coordinates = new();

    public void Append(Coordinates coordinates) => _coordinates.Add(
        new Coordinates(
            Math.Round(coordinates.Latitude, 8, MidpointRounding.AwayFromZero),
            Math.Round(coordinates.Longitude, 8, MidpointRounding.AwayFromZero)));

    /// <summary>
    /// A line needs at least two points.
    /// </summary>
    public bool HasPolyline() => _coordinates.Count > 1;
    public bool IsEmpty() => _coordinates.Count is 0;

    public Interfaces.Presenters.MapCo2Presenters.Beans.PolylineMockup Build() {
        // GeoJSON positions put longitude before latitude.
        var lineString = new LineString(Coordinates.Select(x => new List<double> { x.Longitude, x.Latitude }));
        var feature = new Feature(lineString, id: Id);
        return new Interfaces.Presenters.MapCo2Presenters.Beans.PolylineMockup(feature, lineString);
    }

    public void Reset() {
        // A new id keeps the next line's feature distinct from the previous one.
        Id = Guid.NewGuid().ToString();
        _coordinates.Clear();
    }
}
