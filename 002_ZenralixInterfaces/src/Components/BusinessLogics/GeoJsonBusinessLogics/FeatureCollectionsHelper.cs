/*
 * Works across all the feature collections of a layer. The first collection typed "drawing"
 * receives new free elements, loses removed ones and carries the layer's data id. Features can be
 * located by collection id plus index, by data id, through a line's linked child points, or by
 * coordinates. Work inside one collection goes to FeatureCollectionHelper, and reading geometry
 * and ids from a feature goes to FeatureHelper. Find matches the "fc_id" property, while
 * FindGeoJsonElement and TryGetDrawingCollectionId report a collection's position in the list.
 * Free points and lines are matched to features by geometry type and by an exact, ordered
 * coordinate comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Globals;
using FeatureCollection = GeoJson.Net.Feature.FeatureCollection;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;

/// <summary>
/// Helper класс для работы со следующими элементами:
///<see cref="GeoJsonPoint"/>
///<see cref="GeoJsonPolyline"/>
/// </summary>
public static class FeatureCollectionsHelper
{
  /// <summary>
  /// Добавить объект в подходящую по типу коллекцию
  /// </summary>
  /// <param name="featureCollections">Коллекции</param>
  /// <param name="associatedElement">Объект</param>
  public static void AddFreeElementFeature(
    IList<FeatureCollection> featureCollections,
    IAssociatedElement associatedElement
  )
  {
    // First throws InvalidOperationException when no drawing collection exists; the added feature
    // has geometry only, with no properties or id.
    FeatureCollection collection = featureCollections.First(FeatureCollectionHelper.IsDrawingType);
    IGeometryObject geometry = GeoElementHelper.CreateFeatureGeometry(associatedElement);

    collection.Features.Add(new Feature(geometry));
  }

  /// <summary>
  /// Удалить свободный объект
  /// </summary>
  /// <param name="featureCollections">Коллекции с объектами</param>
  /// <param name="geoElement">Объект который требуется удалить</param>
  /// <returns>Статус операции</returns>
  public static bool TryRemoveFreeElementFeature(
    IList<FeatureCollection> featureCollections,
    IGeoElement geoElement
  )
  {
    // Unlike AddFreeElementFeature, a missing drawing collection yields false instead of an
    // exception.
    var drawingCollection = featureCollections.FirstOrDefault(FeatureCollectionHelper.IsDrawingType);
    if (drawingCollection == null || drawingCollection.Features == null)
    {
      return false;
    }

    // Takes the first feature of matching geometry type and identical coordinates; FindIndex gives
    // -1 when none matches, and the range check rejects that.
    var featureIndex = drawingCollection.Features.FindIndex(x => IsElementFeature(x, geoElement));
    if (featureIndex < 0 || featureIndex >= drawingCollection.Features.Count)
    {
      return false;
    }

    drawingCollection.Features.RemoveAt(featureIndex);
    return true;
  }

  /// <summary>
  /// Редактировать объект
  /// </summary>
  /// <param name="featureCollections">Коллекции с объектами</param>
  /// <param name="geoJsonElement">GEO объект который требуется отредактировать</param>
  public static void EditGeoElementFeature(
    IList<FeatureCollection> featureCollections,
    GeoJsonElement geoJsonElement
  )
  {
    // The caller must pass an existing fc_id and an in-range Index; otherwise the null collection
    // or the list indexer throws.
    var collection = Find(featureCollections, geoJsonElement.CollectionId);

    Feature feature = collection.Features[geoJsonElement.Index];
    IGeometryObject geometry = GeoJsonElementHelper.CreateFeatureGeometry(geoJsonElement);
    // Only the geometry is replaced; the old feature's Properties and Id carry over to the new
    // Feature in the same slot.
    collection.Features[geoJsonElement.Index] = new Feature(geometry, feature.Properties, feature.Id);
  }

  /// <summary>
  /// Установить идентификатор геоданного
  /// </summary>
  /// <param name="featureCollections">Список коллекций объектов</param>
  /// <param name="geoJsonId">Идентификатор GEO данного</param>
  public static void SetGeoJsonId(IList<FeatureCollection> featureCollections, int geoJsonId)
  {
    // Does nothing when there is no drawing collection; the id is stored on the collection itself,
    // not on its features.
    var collection = GetDrawingCollection(featureCollections);
    if (collection != null)
    {
      FeatureCollectionHelper.SetDataId(collection, geoJsonId);
    }
  }

  /// <summary>
  /// Найти объект по по переданной модели в GEO JSON данных
  /// </summary>
  /// <param name="featureCollections">Данные с объектами</param>
  /// <param name="geoJsonElement">Модель с описанием объекта</param>
  /// <returns>GEO JSON объект</returns>
  public static Feature FindElementFeature(
    IList<FeatureCollection> featureCollections,
    GeoJsonElement geoJsonElement
  )
  {
    var collection = Find(featureCollections, geoJsonElement.CollectionId);

    // An unknown collection id or an out-of-range index gives null here, where
    // EditGeoElementFeature would throw.
    if (collection == null || geoJsonElement.Index < 0 || collection.Features.Count <= geoJsonElement.Index)
    {
      return null;
    }

    return collection.Features[geoJsonElement.Index];
  }

  /// <summary>
  /// Найти коллекцию по переданному идентификатору
  /// </summary>
  /// <param name="featureCollections">Данные с объектами</param>
  /// <param name="collectionId">Идентификатор коллекции</param>
  /// <returns>Коллекция объектов</returns>
  public static FeatureCollection Find(IList<FeatureCollection> featureCollections, int collectionId)
  {
    // Collections without "fc_id" report -1, so asking for -1 returns the first such collection.
    return featureCollections.FirstOrDefault(x => FeatureCollectionHelper.GetCollectionId(x) == collectionId);
  }

  /// <summary>
  /// Проверить наличие коллекци объектов с типом - <see cref="FeatureCollectionHelper.IsDrawingType"/>
  /// </summary>
  /// <param name="featureCollections">Данные с объектами</param>
  /// <returns>Статус проверки</returns>
  public static bool HasDrawingCollection(IList<FeatureCollection> featureCollections)
  {
    return featureCollections.FirstOrDefault(FeatureCollectionHelper.IsDrawingType) != null;
  }

  /// <summary>
  /// Получить коллекцию объектов с типом - <see cref="FeatureCollectionHelper.IsDrawingType"/>
  /// </summary>
  /// <param name="featureCollections">Данные с объектами</param>
  /// <returns>Коллекция объектов</returns>
  public static FeatureCollection GetDrawingCollection(IList<FeatureCollection> featureCollections)
  {
    return featureCollections.FirstOrDefault(FeatureCollectionHelper.IsDrawingType);
  }

  /// <summary>
  /// The id returned is the list position, not "fc_id"; on failure it stays -1.
  /// </summary>
  public static bool TryGetDrawingCollectionId(IList<FeatureCollection> featureCollections, out int id)
  {
    id = -1;
    for (int i = 0; i < featureCollections.Count; i++)
    {
      var collection = featureCollections[i];
      if (FeatureCollectionHelper.IsDrawingType(collection))
      {
        // A drawing collection qualifies only if it is empty or its first feature is not linked.
        // For example, with [layer, drawing whose first feature is linked, empty drawing], id
        // becomes 2.
        if (collection.Features.Count <= 0 ||
            !FeatureHelper.IsLinked(collection.Features.FirstOrDefault()))
        {
          id = i;
          return true;
        }
      }
    }

    return false;
  }

  public static Feature FindElementFeatureChild(
    IList<FeatureCollection> featureCollections,
    Feature feature,
    int index
  )
  {
    // Получаем идентификаторы прилинкованных данных
    var dataChildren = FeatureHelper.GetDataChildren(feature);
    // A feature with no linked data ids cannot have child points, so the search stops.
    if (dataChildren.Length == 0)
    {
      return null;
    }

    // Получаем координаты точек объекта
    if (!FeatureHelper.TryGetLineCoordinates(feature, out IList<IPosition> featureCoordinates) ||
        featureCoordinates.Count <= index)
    {
      return null;
    }

    foreach (var collection in featureCollections)
    {
      // Получаем список родительских объектов с указанными идентификаторами
      var children = FeatureCollectionHelper.FindFeaturesBy(collection, dataChildren);
      if (children.Count == 0)
      {
        continue;
      }

      foreach (var child in children)
      {
        // Only point children count; the first one, in collection order, that sits on vertex index
        // is returned. For example, with children [7, 9], index 1, and child 9 lying on vertex 1,
        // the feature of child 9 is returned.
        if (FeatureHelper.TryGetPointCoordinates(child, out IPosition childCoordinates) &&
            FeatureHelper.IsPointsEquals(featureCoordinates.ElementAt(index), childCoordinates))
        {
          return child;
        }
      }
    }

    return null;
  }

  public static Feature FindElementFeatureChild(
      IList<FeatureCollection> featureCollections,
      Feature feature,
      Coordinates coordinates)
  {
    // Получаем идентификаторы прилинкованных данных
    var dataChildren = FeatureHelper.GetDataChildren(feature);
    if (dataChildren.Length == 0)
    {
      return null;
    }

    // Получаем координаты точек объекта
    if (!FeatureHelper.TryGetLineCoordinates(feature, out IList<IPosition> featureCoordinates) ||
        !featureCoordinates.Any(x => FeatureHelper.IsPointsEquals(x, coordinates)))
    {
      return null;
    }

    foreach (var collection in featureCollections)
    {
      // Получаем список родительских объектов с указанными идентификаторами
      var children = FeatureCollectionHelper.FindFeaturesBy(collection, dataChildren);
      if (children.Count == 0)
      {
        continue;
      }

      // Returns the first linked child point lying exactly at the given coordinates, checking
      // collections in list order.
      var child = children.FirstOrDefault(
        x => FeatureHelper.TryGetPointCoordinates(x, out IPosition childCoordinates) &&
             FeatureHelper.IsPointsEquals(childCoordinates, coordinates)
      );
      if (child != null)
      {
        return child;
      }
    }

    return null;
  }

  public static GeoJsonElement FindGeoJsonElement(IList<FeatureCollection> featureCollections, Feature feature)
  {
    for (int i = 0; i < featureCollections.Count; i++)
    {
      // The search stops at the first collection that contains the feature; CollectionId is set to
      // that collection's list position i.
      if (FeatureCollectionHelper.TryGetIndex(featureCollections.ElementAt(i), feature, out int index))
      {
        if (FeatureHelper.TryGetLineCoordinates(feature, out IList<IPosition> coordinates))
        {
          // A LineString takes priority, and its vertices are converted to Coordinates in
          // latitude, longitude order.
          return new GeoJsonPolyline
          {
            CollectionId = i,
            Index = index,
            Points = coordinates
              .Select(x => new Coordinates(x.Latitude, x.Longitude))
              .ToList()
          };
        }

        if (FeatureHelper.TryGetPointCoordinates(feature, out IPosition coordinate))
        {
          return new GeoJsonPoint
          {
            CollectionId = i,
            Index = index,
            Coordinates = new Coordinates(coordinate.Latitude, coordinate.Longitude)
          };
        }

        // A feature that is neither a line nor a point returns null even though it was found, and
        // later collections are not searched.
        return null;
      }
    }

    return null;
  }

  /// <summary>
  /// Найти объект по его идентификатору
  /// </summary>
  /// <param name="featureCollections">Данные с объектами</param>
  /// <param name="dataId">Идентификатор объекта</param>
  /// <returns>GEO объект</returns>
  public static Feature FindElementFeature(
    IList<FeatureCollection> featureCollections,
    int dataId
  )
  {
    // Collections are searched in list order, and the first feature with the data id wins.
    for (int i = 0; i < featureCollections.Count; i++)
    {
      Feature feature = FeatureCollectionHelper.FindFeatureBy(featureCollections.ElementAt(i), dataId);
      if (feature != null)
      {
        return feature;
      }
    }

    return null;
  }

  /// <summary>
  /// Найти объекты по по переданным идентификаторам
  /// </summary>
  /// <param name="featureCollections">Данные с объектами</param>
  /// <param name="dataIds">Идентификаторы объектов</param>
  /// <returns>Коллекция с объектами</returns>
  public static IList<Feature> FindElementFeatures(
    IList<FeatureCollection> featureCollections,
    IList<int> dataIds
  )
  {
    var features = new List<Feature>();
    foreach (var featureCollection in featureCollections)
    {
      // Results are concatenated in collection order, so an id present in several collections
      // contributes one feature per collection.
      features.AddRange(FeatureCollectionHelper.FindFeaturesBy(featureCollection, dataIds.ToArray()));
    }

    return features;
  }

  public static Feature FindCurvePointFreeParent(
    IList<FeatureCollection> featureCollections,
    FreePoint geoPoint
  )
  {
    // Only the drawing collection is searched; the result is the first LineString that has the
    // point's coordinates as one of its vertices.
    var collection = featureCollections.FirstOrDefault(FeatureCollectionHelper.IsDrawingType);
    if (collection == null || collection.Features == null)
    {
      return null;
    }

    foreach (var feature in collection.Features)
    {
      if (feature.Geometry is LineString lineString)
      {
        if (lineString
              .Coordinates
              .Any(x => FeatureHelper.IsPointsEquals(x, geoPoint.Coordinates))
        )
        {
          return feature;
        }
      }
    }

    return null;
  }

  private static bool IsElementFeature(Feature feature, IGeoElement freeElement)
  {
    // A type mismatch stops the check before the coordinates are compared, so a FreePoint is never
    // compared against a line.
    return feature.Geometry.Type == GetFeatureGeometryType(freeElement) &&
           IsCoordinatesEquals(feature.Geometry, freeElement);
  }

  /// <summary>
  /// Maps a free element to the GeoJSON geometry type it must match; any IGeoElement other than
  /// FreePoint or FreeLine throws ArgumentException.
  /// </summary>
  private static GeoJSONObjectType GetFeatureGeometryType(IGeoElement freeElement)
  {
    switch (freeElement)
    {
      case FreePoint _:
        return GeoJSONObjectType.Point;
      case FreeLine _:
        return GeoJSONObjectType.LineString;
      default:
        throw new ArgumentException($"Unknown IFreeElement type {freeElement.GetType()}");
    }
  }

  private static bool IsCoordinatesEquals(IGeometryObject geometry, IGeoElement freeElement)
  {
    if (geometry is Point point && freeElement is FreePoint freePoint)
    {
      return FeatureHelper.IsPointsEquals(point.Coordinates, freePoint.Coordinates);
    }

    if (geometry is LineString line && freeElement is FreeLine freeLine)
    {
      return IsLinesEquals(line.Coordinates, freeLine.Points);
    }

    throw new ArgumentException($"Unknown IFreeElement type {freeElement.GetType()}");
  }

  private static bool IsLinesEquals(
    IList<IPosition> featurePoints,
    IList<Coordinates> freeLinePoints
  )
  {
    // Lines must have the same vertex count and equal vertices in the same order, so [a, b] and
    // [b, a] differ. Two empty lines are equal.
    if (featurePoints.Count != freeLinePoints.Count)
    {
      return false;
    }

    int i = 0;
    for (; i < featurePoints.Count; i++)
    {
      if (!FeatureHelper.IsPointsEquals(featurePoints[i], freeLinePoints[i]))
      {
        break;
      }
    }

    // i reaches Count only if the loop never broke, meaning every vertex pair matched.
    return i == featurePoints.Count;
  }
}
