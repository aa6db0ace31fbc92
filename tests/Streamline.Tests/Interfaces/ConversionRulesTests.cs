using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Streamline.Tests.Interfaces;

/// <summary>
/// The conversions of the interfaces layer that DAOs, filters and parsers read stored and server
/// values through.
/// </summary>
public class ConversionRulesTests
{
    [Fact]
    public void TextToNumbers()
    {
        // Text is trimmed and the fraction dropped, not rounded: "12.7" gives 12. Unparsable text
        // gives the default passed in.
        Assert.Equal(42, " 42 ".ToNumeric());
        Assert.Equal(12, "12.7".ToNumeric());
        Assert.Equal(-1, "abc".ToNumeric(-1));
        // A comma is taken as the decimal separator. On failure the value is 0 and the error is
        // set.
        Assert.Equal(1.5, "1,5".ToDouble());
        Assert.Equal(0, "x1".ToDouble(out var error));
        Assert.NotNull(error);
        // Quoted numbers are accepted. String items are trimmed, and a plain comma list drops
        // blank items: "a, ,b" gives a and b.
        Assert.Equal(new[] { 1, 2, 3 }, "[1, \"2\", 3]".ToNumericArray());
        Assert.Equal(new[] { "a", "b c" }, "[\"a\", \" b c \"]".ToStringArray());
        Assert.Equal(new[] { "a", "b" }, "a, ,b".ToStringArray());
    }

    [Fact]
    public void SqliteLiteralDoublesQuotes()
    {
        Assert.Equal("O''Neil", "O'Neil".SqliteQuotes());
    }

    [Fact]
    public void EnumDescriptionRoundTrip()
    {
        var description = CustomFieldType.ReferenceToList.GetDescription();
        Assert.Equal("ReferenceToList", description);
        Assert.Equal(CustomFieldType.ReferenceToList, description.GetValueFromDescription<CustomFieldType>());
        Assert.Equal(CustomFieldType.GeoJson, EnumExtension.GetValueFromDescription<CustomFieldType>("GeoJson"));
        // Any exception type passes; only that an unknown description fails is checked.
        Assert.ThrowsAny<Exception>(() => "NoSuchType".GetValueFromDescription<CustomFieldType>());
    }

    [Fact]
    public void DatesRoundTripThroughTheStoredFormat()
    {
        // The value has whole seconds, so the round trip can be exact.
        var time = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.FromHours(2)).LocalDateTime;
        Assert.Equal(time, time.ToZenralixFormatString().ToDateTime());
        // A "+0000" offset is read as that UTC instant.
        Assert.Equal(new DateTime(2026, 12, 13, 15, 47, 31, DateTimeKind.Utc),
            "2026-12-13 15:47:31 +0000".ToDateTime().ToUniversalTime());
        Assert.False("13.13.2026".IsDateTime());
    }

    [Fact]
    public void FeatureCollectionKeepsGeometriesAndPropertiesThroughJson()
    {
        var line = new LineString(new IPosition[] { new Position(50, 30), new Position(51, 31) });
        var collection = new FeatureCollection(new List<Feature>
        {
            new(new Point(new Position(50.5, 30.25)), new Dictionary<string, object> { ["name"] = "well" }, "p1"),
            new(line, null, "l1"),
            new(new Polygon(new[] { new LineString(new IPosition[]
                { new Position(1, 2), new Position(1, 3), new Position(2, 3), new Position(1, 2) }) }), null, "g1")
        })
        {
            Groups = new List<IDictionary<string, object>> { new Dictionary<string, object> { ["id"] = "grp" } }
        };
        collection.Properties["draw"] = true;

        var json = JsonConvert.SerializeObject(collection);
        // GeoJSON writes a position as [longitude, latitude]: Position(50.5, 30.25) is written as
        // [30.25, 50.5].
        Assert.Equal(new JArray(30.25, 50.5), JObject.Parse(json)["features"]![0]!["geometry"]!["coordinates"]);

        var back = JsonConvert.DeserializeObject<FeatureCollection>(json)!;
        var point = Assert.IsType<Point>(back.Features[0].Geometry);
        Assert.Equal((50.5, 30.25), (point.Coordinates.Latitude, point.Coordinates.Longitude));
        Assert.Equal("well", back.Features[0].Properties["name"]);
        Assert.Equal("l1", back.Features[1].Id);
        Assert.Equal(31, Assert.IsType<LineString>(back.Features[1].Geometry).Coordinates[1].Longitude);
        // The ring is closed, so its 4 positions include the first one repeated.
        Assert.Equal(4, Assert.IsType<Polygon>(back.Features[2].Geometry).Coordinates[0].Coordinates.Count);
        Assert.Equal(true, back.Properties["draw"]);
        Assert.Equal("grp", back.Groups![0]["id"]);
        Assert.Null(back.Sections);
    }
}
