/*
 * Checks the SQLite geo store and how GeoJsonObj handles sections. One test adds a section with no
 * id to a parsed GeoJSON and expects it listed after the existing one. The other runs one store
 * through an offline create, a sync to a server id, a retrieved save, an element save and
 * ClearLocal, asserting after each step. Drawing builds the one-point collections the store is
 * given, PointLongitude reads the point back, and the database sits in a temp folder that the
 * finally block deletes.
 */
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Xunit;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models.Dao;
using Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;
using Zenralix.Implementations.Components.JsEnvironments.Standard;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;
using Zenralix.Interfaces.Components.Logger;

namespace Streamline.Tests.Records;

/// <summary>
/// The geo store in SQLite: a GeoJSON made offline gets a negative id, keeps its shapes, moves to
/// the server's id and stays reachable under the old one; elements and server GeoJSONs are kept
/// by id, and ClearLocal drops only what the server has no id for.
/// </summary>
public class GeoJsonsModelTests
{
    [Fact]
    public void SectionAddedWithoutAnIdIsKeptBesideTheOthers()
    {
        // The logger factory is process-wide; ??= keeps one another test already set.
        LoggerFactoryWrapper.LoggerFactory ??= new Network.TestLoggerFactory();
        var geo = new GeoJsonObj("""{ "type": "FeatureCollection", "features": [], "sections": [ { "id": "a", "name": "A" } ] }""");

        geo.AddOrReplaceSection(new Dictionary<string, object> { ["name"] = "B" });

        Assert.Equal(["A", "B"], geo.Sections.Select(s => s["name"]));
    }

    [Fact]
    public void OfflineGeoJsonIsKeptMovedToServerIdAndCleared()
    {
        LoggerFactoryWrapper.LoggerFactory ??= new Network.TestLoggerFactory();
        var folder = Directory.CreateTempSubdirectory("geo");
        try
        {
            var db = new DbManagerSqLiteNetPcl(Path.Combine(folder.FullName, "test.db3"));
            var model = new GeoJsonsModelStandard(new GeoObjectsDaoSQLiteNet(db));

            int offlineId = model.CreateNewGeoJson();
            Assert.Equal(-1, offlineId);
            // A new offline GeoJSON reads as an empty list, not null.
            Assert.Empty(model.GetGeoJson(offlineId));

            model.AddLocalGeoJson(offlineId, [Drawing(30.5, 50.4)]);
            Assert.Equal(30.5, PointLongitude(model.GetGeoJson(offlineId)));

            model.SyncLocalGeoJson(offlineId, 40, [Drawing(31, 51)]);
            Assert.Equal(31, PointLongitude(model.GetGeoJson(40)));
            // Looking up the old offline id gives the info of the server id it moved to.
            Assert.Equal(40, model.GetInfo(offlineId)?.Id);
            // Offline ids count down from -1, and the sync did not reset the counter, so the next
            // one is -2.
            Assert.Equal(-2, model.CreateNewGeoJson());

            model.SaveRetrievedGeoJson(41, [Drawing(32, 52)]);
            model.SaveGeoElement(new GeoObjectElement
            {
                Id = 42, Type = GeoObjectElementType.FreePoint, CoordinatesJson = "[32,52]", CoId = 5, CiId = 6
            });
            GeoObjectElement? element = model.GetElement(42);
            Assert.Equal((GeoObjectElementType.FreePoint, "[32,52]", 5, 6),
                         (element?.Type, element?.CoordinatesJson, element?.CoId, element?.CiId));

            // After this, -2 (offline, never synced) is gone while 40 (synced) and 41 (retrieved)
            // stay; 43 was never stored, so it reads as null.
            model.ClearLocal();
            Assert.Null(model.GetGeoJson(-2));
            Assert.NotNull(model.GetGeoJson(40));
            Assert.NotNull(model.GetGeoJson(41));
            Assert.Null(model.GetGeoJson(43));
            // The connection is closed before the finally block deletes the folder holding its
            // file.
            db.Dispose();
        }
        finally
        {
            folder.Delete(true);
        }
    }

    private static FeatureCollection Drawing(double longitude, double latitude)
    {
        // Position takes latitude first, so Drawing(30.5, 50.4) stores longitude 30.5 and latitude
        // 50.4.
        var collection = new FeatureCollection([new Feature(new Point(new Position(latitude, longitude)))]);
        collection.Properties["type"] = "drawing";
        return collection;
    }

    /// <summary>
    /// Exactly one collection with exactly one feature is required, and the cast fails if its
    /// geometry is not a Point.
    /// </summary>
    private static double PointLongitude(IList<FeatureCollection> collections) =>
        ((Point)Assert.Single(Assert.Single(collections).Features).Geometry).Coordinates.Longitude;
}
