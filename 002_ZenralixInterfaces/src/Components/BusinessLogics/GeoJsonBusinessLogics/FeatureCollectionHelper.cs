/*
 * Reads and writes metadata stored in a GeoJSON FeatureCollection's Properties dictionary (data
 * id, collection id, type) and searches, indexes and edits the features of a single collection.
 * The collection id and type getters fall back to -1 and an empty string when the collection, its
 * Properties or the key is missing. GetDataId throws in that case, and TryGetDataId turns the
 * throw into false. Lookups by data id read each feature's id through FeatureHelper. A
 * case-insensitive "drawing" type marks the drawing collection that FeatureCollectionsHelper picks
 * out of a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Globals;
using FeatureCollection = GeoJson.Net.Feature.FeatureCollection;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;

/// <summary>
/// GeoJSON коллекции данных на графическом слое.
/// </summary>
public static class FeatureCollectionHelper
{
  private const string DataIdKey = "data_id";
  private const string CollectionIdKey = "fc_id";
  private const string TypeKey = "type";
  private const string FeatureCollectionDrawingType = "drawing";
  /// <summary>
  /// Collection id reported when the collection has no "fc_id" entry.
  /// </summary>
  private const int DefaultId = -1;

  public static bool TryGetDataId(FeatureCollection collection, out int? dataId)
  {
    // Any failure from GetDataId makes this return false with a null dataId: a missing key, a null
    // collection or a value that cannot convert.
    try
    {
      dataId = GetDataId(collection);
      return true;
    }
    catch (Exception)
    {
      dataId = default;
      return false;
    }
  }

  public static int GetDataId(FeatureCollection collection)
  {
    // Convert.ToInt32 accepts the long, double or numeric string a deserializer may have stored,
    // e.g. 12L gives 12, and a stored null gives 0.
    return Convert.ToInt32(collection.Properties[DataIdKey]);
  }

  public static void SetDataId(FeatureCollection collection, int dataId)
  {
    collection.Properties[DataIdKey] = dataId;
  }

  public static int GetCollectionId(FeatureCollection collection)
  {
    object id = DefaultId;
    // TryGetValue overwrites id even when the key is absent, so the DefaultId initializer alone
    // does not guarantee -1; the ternary below does.
    bool flag = collection?.Properties?.TryGetValue(CollectionIdKey, out id) ?? false;

    // A key that is present with a null value yields 0, not -1.
    return !flag ? DefaultId : Convert.ToInt32(id);
  }

  public static string GetCollectionType(FeatureCollection collection)
  {
    object type = string.Empty;
    bool flag = collection?.Properties?.TryGetValue(TypeKey, out type) ?? false;

    return !flag ? string.Empty : Convert.ToString(type);
  }

  public static bool IsDrawingType(FeatureCollection featureCollection)
  {
    // Matching ignores case, so "Drawing" and "DRAWING" both count; an untyped collection gives ""
    // and never matches.
    return FeatureCollectionDrawingType.Equals(
      GetCollectionType(featureCollection),
      StringComparison.InvariantCultureIgnoreCase
    );
  }

  /// <summary>
  /// Returns every feature whose data id is in dataIds, in collection order; features without a
  /// readable data id are skipped, and no match gives an empty list.
  /// </summary>
  public static IList<Feature> FindFeaturesBy(FeatureCollection collection, int[] dataIds)
  {
    IList<Feature> features = new List<Feature>();

    foreach (Feature feature in collection.Features)
    {
      if (FeatureHelper.TryGetCurrentDataId(feature, out int dataId))
      {
        if (dataIds.Contains(dataId))
        {
          features.Add(feature);
        }
      }
    }

    return features;
  }

  /// <summary>
  /// Находим точку или линию в коллекции объектов по его data_id.
  /// </summary>
  /// <remarks>Если фигура не найдена возвращаем null.</remarks>
  /// <param name="collection">Коллекция объектов из которой требуется получить объект.</param>
  /// <param name="dataId">Идентификатор объекта на графическом слое.</param>
  /// <returns>Геометрический объект на графическом слое.</returns>
  public static Feature FindFeatureBy(FeatureCollection collection, int dataId)
  {
    // Returns only the first feature with the given data id, even if later features share it.
    foreach (var feature in collection.Features)
    {
      if (FeatureHelper.TryGetCurrentDataId(feature, out int contDataId))
      {
        if (contDataId == dataId)
        {
          return feature;
        }
      }
    }

    return null;
  }

  public static bool TryGetIndex(FeatureCollection collection, Feature feature, out int index)
  {
    // On failure index ends equal to Features.Count, not -1.
    index = 0;

    while (index < collection.Features.Count)
    {
      var collectionFeature = collection.Features.ElementAt(index);
      // A match also needs the Properties to pass object.Equals, so an equal geometry with a
      // different property dictionary is not accepted.
      if (collectionFeature.Equals(feature) && Equals(collectionFeature.Properties, feature.Properties))
      {
        return true;
      }

      index++;
    }

    return false;
  }

  public static bool RemoveLineSubPoint(FeatureCollection collection, Feature curvePoint)
  {
    // Only a Point can be taken out of a line; any other geometry returns false at once.
    if (curvePoint.Geometry is not Point point)
    {
      return false;
    }

    for (int i = 0; i < collection.Features.Count; i++)
    {
      Feature feature = collection.Features[i];
      if (feature.Geometry is LineString line)
      {
        // The coordinates are copied into a mutable list so that one vertex can be removed before
        // a new LineString is built.
        List<IPosition> coordinates = new List<IPosition>(line.Coordinates);

        int removePointIndex = -1;
        for (int j = 0; j < coordinates.Count; j++)
        {
          // Only the first vertex equal to the point is removed; repeated vertices stay.
          if (FeatureHelper.IsPointsEquals(coordinates[j], point.Coordinates))
          {
            removePointIndex = j;
            break;
          }
        }

        if (removePointIndex >= 0)
        {
          coordinates.RemoveAt(removePointIndex);
          // The feature is rebuilt around the new geometry, keeping its Properties and Id, and
          // then replaces the old one in place.
          var changedFeature = new Feature(new LineString(coordinates), feature.Properties, feature.Id);
          collection.Features[i] = changedFeature;
          // Stops after the first line containing the point; other lines sharing that vertex are
          // left unchanged.
          return true;
        }
      }
    }

    return false;
  }
}
