/*
 * Reads and writes the custom properties of GeoJSON.Net map features: the linked object id
 * (data_id), the parent ids (data_parent, data_parents, id), the alias, co_id, field_id, the type
 * and the endpoint flag, plus point and line geometry. Getters that index Properties directly
 * throw on a missing key or a null feature. Each Try wrapper around them catches any exception and
 * returns false with -1, an empty string or null. The other Try methods use TryGetValue, so only a
 * failed conversion can throw there. CreateFeature and RemoveLineSubPoint build new features
 * without changing their inputs' geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;


/// <summary>
/// Объекты обратной связи - фигуры, на карте, представленные точками или линиями.
/// Свойства объекта:
///     data_id -> Идентификатор связанного объекта
///     id -> Идентификатор крепящего объекта
///     data_children -> для крепящего объекта: Все идентификаторы связанных с ним объектов обратной связи
///     co_alias -> Алиас атрибута карточки крепящего объекта
/// </summary>
public static class FeatureHelper
{
    private const string DataIdKey = "data_id";
    private const string ParentDataIdKey = "data_parent"; // Идентификатор крепящего объекта
    private const string ParentsDataIdKey = "data_parents"; // У линии бывает несколько завязок
    private const string CoAliasKey = "co_alias";
    private const string CoIdKey = "co_id";
    private const string FieldIdKey = "field_id";
    private const string CiIdKey = "id";
    private const string DataChildrenKey = "data_children";
    private const string TypeKey = "type";
    private const string LinkTypeKey = "link";
    private const string EndPointKey = "is_endpoint";

    /// <summary>
    /// Returned through out parameters whenever an id is missing or unreadable.
    /// </summary>
    private const int DefaultId = -1;

    /// <summary>
    /// True when the feature has an "id" property that converts to int.
    /// </summary>
    public static bool IsAssociated(Feature feature)
    {
        return TryGetParentCiId(feature, out _);
    }

    public static bool TryGetCurrentDataId(Feature? feature, out int dataId)
    {
        try
        {
            // A missing key, a null feature or an unconvertible value throws inside
            // GetCurrentDataId and lands in the catch.
            dataId = GetCurrentDataId(feature);

            return true;
        }
        catch (Exception)
        {
            dataId = DefaultId;

            return false;
        }
    }

    public static int GetCurrentDataId(Feature? feature)
    {
        // Convert.ToInt32 parses a string such as "42" to 42 and turns a null property value into
        // 0. A data_id that is present but null therefore counts as 0, not as missing.
        return Convert.ToInt32(feature.Properties[DataIdKey]);
    }

    public static bool TryGetParentDataId(Feature feature, out int dataId)
    {
        try
        {
            dataId = GetParentDataId(feature);

            return true;
        }
        catch (Exception)
        {
            dataId = DefaultId;

            return false;
        }
    }

    public static bool TryGetParentCoAlias(Feature feature, out string coAlias)
    {
        try
        {
            coAlias = GetParentCoAlias(feature);

            return true;
        }
        catch (Exception)
        {
            coAlias = string.Empty;

            return false;
        }
    }

    public static bool TryGetParentCiId(Feature feature, out int ciId)
    {
        try
        {
            ciId = GetParentCiId(feature);

            return true;
        }
        catch (Exception)
        {
            ciId = DefaultId;

            return false;
        }
    }

    public static bool TryGetPointCoordinates(Feature? feature, out IPosition? coordinates)
    {
        try
        {
            coordinates = GetPointCoordinates(feature);

            return true;
        }
        catch (Exception)
        {
            coordinates = null;

            return false;
        }
    }

    public static IPosition? GetPointCoordinates(Feature? feature)
    {
        // Only Point geometry passes; lines and every other geometry throw ArgumentException
        // naming the actual type.
        if (feature.Geometry is Point point)
        {
            return point.Coordinates;
        }

        throw new ArgumentException($"Feature.Geometry.Type = {feature.Geometry?.Type} must be Point");
    }

    public static bool TryGetLineCoordinates(Feature? feature, out IList<IPosition>? coordinates)
    {
        try
        {
            coordinates = GetLineCoordinates(feature);

            return true;
        }
        catch (Exception)
        {
            coordinates = null;

            return false;
        }
    }

    public static IList<IPosition>? GetLineCoordinates(Feature? feature)
    {
        // Only LineString geometry passes; every other geometry throws ArgumentException.
        if (feature.Geometry is LineString lineString)
        {
            return lineString.Coordinates;
        }

        throw new ArgumentException($"Feature.Geometry.Type = {feature?.Geometry?.Type} must be LineString");
    }

    /// <summary>
    /// Returns a new feature with the first vertex exactly equal to the point removed, keeping the
    /// parent's properties and id. Both arguments must have the expected geometry types, otherwise
    /// ArgumentException is thrown.
    /// </summary>
    public static Feature? RemoveLineSubPoint(Feature parentFeature, Feature? feature)
    {
        if (parentFeature?.Geometry is not LineString lineString || feature?.Geometry is not Point point)
        {
            throw new ArgumentException($"Feature.Geometry.Type = {parentFeature?.Geometry?.Type} must be LineString");
        }

        // Copying the coordinates keeps the parent's LineString unchanged.
        List<IPosition> coordinates = new(lineString.Coordinates);
        int index = -1;

        for (int i = 0; i < coordinates.Count; i++)
        {
            if (IsPointsEquals(coordinates[i], point.Coordinates))
            {
                index = i;

                break;
            }
        }

        // With no match, no vertex is removed and the result has the same line as the parent.
        if (index >= 0)
        {
            coordinates.RemoveAt(index);
        }

        return new Feature(new LineString(coordinates), parentFeature.Properties, parentFeature.Id);
    }

    /// <summary>
    /// data_children stored as an int sequence, such as int[], is taken directly. Any other value
    /// is turned to text and handed to ToNumericArray. When the property is absent the result is an
    /// empty array.
    /// </summary>
    public static int[] GetDataChildren(Feature? feature)
    {
        object dataChildren = string.Empty;
        bool successfully = feature?.Properties?.TryGetValue(DataChildrenKey, out dataChildren) ?? false;

        if (!successfully)
        {
            return Array.Empty<int>();
        }

        return dataChildren is IEnumerable<int> enumerable
            ? enumerable.ToArray()
            : dataChildren.ToString().ToNumericArray();
    }

    /// <summary>
    /// Reads data_parents, which CreateFeature writes as an int[] for points and as a single int
    /// for lines. The single int goes through the text path.
    /// </summary>
    public static int[] GetParentsDataId(Feature? feature)
    {
        object parentsDataId = string.Empty;
        bool successfully = feature?.Properties?.TryGetValue(ParentsDataIdKey, out parentsDataId) ?? false;

        if (!successfully)
        {
            return Array.Empty<int>();
        }

        return parentsDataId is IEnumerable<int> enumerable
            ? enumerable.ToArray()
            : parentsDataId.ToString().ToNumericArray();
    }

    /// <summary>
    /// Builds a new feature for a shape. Its geometry comes from the element, and when the parent
    /// has a readable data_id that id is stored under data_parents. A null or unsupported element
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static Feature? CreateFeature(GeoJsonElement? geoJsonElement, Feature parentFeature)
    {
        bool parentResult = TryGetCurrentDataId(parentFeature, out int parentDataId);
        Dictionary<string, object> featureProperties = new();
        IGeometryObject? featureGeometry;

        switch (geoJsonElement)
        {
            case GeoJsonPoint point:
                // Position takes latitude first, then longitude.
                featureGeometry = new Point(new Position(point.Coordinates.Latitude, point.Coordinates.Longitude));

                if (parentResult)
                {
                    featureProperties.Add(ParentsDataIdKey, new[] { parentDataId });
                }

                return new Feature(featureGeometry, featureProperties);
            case GeoJsonPolyline polyline:
                // Positions are given here as [longitude, latitude] arrays, GeoJSON's axis order,
                // so points and lines end up with the same orientation.
                featureGeometry = new LineString(
                    polyline.Points.Select(x => new double[] { x.Longitude, x.Latitude })
                );

                if (parentResult)
                {
                    // A polyline gets the bare id while a point gets an array; GetParentsDataId
                    // accepts both.
                    featureProperties.Add(ParentsDataIdKey, parentDataId);
                }

                return new Feature(featureGeometry, featureProperties);
        }

        throw new ArgumentOutOfRangeException(nameof(geoJsonElement));
    }

    public static bool TryGetCurrentCoId(Feature? feature, out int coId)
    {
        object value = DefaultId;
        // If the property is present but Convert.ToInt32 cannot convert it, this throws instead of
        // returning false.
        bool successfully = feature?.Properties?.TryGetValue(CoIdKey, out value) ?? false;

        if (successfully)
        {
            coId = Convert.ToInt32(value);
            return true;
        }

        coId = DefaultId;
        return false;
    }

    public static bool TryGetCurrentFieldId(Feature? feature, out int fieldId)
    {
        object value = DefaultId;
        bool successfully = feature?.Properties?.TryGetValue(FieldIdKey, out value) ?? false;

        if (successfully)
        {
            fieldId = Convert.ToInt32(value);
            return true;
        }

        fieldId = DefaultId;
        return false;
    }

    public static bool TryGetCurrentId(Feature? feature, out int ciId)
    {
        object value = DefaultId;
        bool successfully = feature?.Properties?.TryGetValue(CiIdKey, out value) ?? false;

        if (successfully)
        {
            ciId = Convert.ToInt32(value);
            return true;
        }

        ciId = DefaultId;
        return false;
    }

    public static bool IsPointsEquals(IPosition pointA, IPosition pointB)
    {
        return IsCoordinateEquals(pointA.Latitude, pointB.Latitude) &&
               IsCoordinateEquals(pointA.Longitude, pointB.Longitude);
    }

    public static bool IsPointsEquals(IPosition featurePosition, Coordinates freePointCoordinates)
    {
        return IsCoordinateEquals(featurePosition.Latitude, freePointCoordinates.Latitude) &&
               IsCoordinateEquals(featurePosition.Longitude, freePointCoordinates.Longitude);
    }

    public static bool IsLinked(Feature? feature)
    {
        // Свойство data_* отвечает связанный объект обратной связи (на карте)
        return TryGetCurrentDataId(feature, out _);
    }

    public static bool TryGetCurrentType(Feature? feature, out string type)
    {
        object value = string.Empty;
        bool successfully = feature?.Properties?.TryGetValue(TypeKey, out value) ?? false;

        if (successfully)
        {
            // Convert.ToString gives an empty string for a null value, and the result is still
            // true.
            type = Convert.ToString(value);
            return true;
        }

        type = string.Empty;
        return false;
    }

    public static bool IsLink(Feature? feature)
    {
        // Case-sensitive match of the type property against "link".
        return TryGetCurrentType(feature, out string type) && Equals(type, LinkTypeKey);
    }

    public static bool IsEndPoint(Feature? feature)
    {
        // Свойство is_endpoint указывает на то, что объект является концом линии (может быть как начало, так и противоположный конец).
        object value = string.Empty;
        bool successfully = feature?.Properties?.TryGetValue(EndPointKey, out value) ?? false;

        // A bool true prints as "True" and is lowered, so both true and "TRUE" match. A null value
        // converts to an empty string and gives false.
        return successfully && Convert.ToString(value).ToLower().Equals("true");
    }

    #region private

    private static int GetParentDataId(Feature feature)
    {
        // Reads the single data_parent key, not the data_parents key that CreateFeature writes.
        return Convert.ToInt32(feature.Properties[ParentDataIdKey]);
    }

    private static int GetParentCiId(Feature feature)
    {
        // Reads the same "id" key as TryGetCurrentId, but through the indexer, so a missing key
        // throws.
        return Convert.ToInt32(feature.Properties[CiIdKey]);
    }

    private static string GetParentCoAlias(Feature feature)
    {
        // The cast throws for any non-string value, which TryGetParentCoAlias turns into false.
        return (string)feature.Properties[CoAliasKey];
    }

    private static bool IsCoordinateEquals(double x1, double x2)
    {
        // double.Epsilon is the smallest positive double, so only a zero difference passes and
        // equality is exact. For example, 10.0 and 10.0000000001 count as different.
        return Math.Abs(x1 - x2) < double.Epsilon;
    }

    #endregion
}
