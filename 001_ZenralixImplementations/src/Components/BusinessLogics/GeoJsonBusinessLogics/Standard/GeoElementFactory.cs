/*
 * Turns a GeoJSON Feature into one of four geo elements: a free or associated point or line,
 * chosen by the geometry type and by whether the feature is associated or linked. Create saves its
 * arguments in instance fields that the private builders then read, so the builders only work
 * after Create has filled them. Each call overwrites those fields. For associated lines, the
 * factory also searches the supplied feature collections to find child point features that sit on
 * the line's endpoints.
 */
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard
{
    public class GeoElementFactory : IGeoElementFactory
    {
        /// <summary>
        /// These hold the arguments of the latest Create call, so the parameterless builder methods
        /// can read them.
        /// </summary>
        private int _geoJsonId;
        private int _fieldId;

        private Feature _feature;
        private IList<FeatureCollection> _featureCollections;

        public IGeoElement Create(int geoJsonId,
            int fieldId,
            Feature feature,
            IList<FeatureCollection> featureCollections)
        {
            _geoJsonId = geoJsonId;
            _fieldId = fieldId;

            _feature = feature;
            _featureCollections = featureCollections;

            // Either helper check is enough to pick the associated builders; it has no other
            // effect on the output.
            var associated = FeatureHelper.IsAssociated(feature) || FeatureHelper.IsLinked(feature);

            // Only Point and LineString geometries are handled; any other type, such as Polygon,
            // throws ArgumentException.
            switch (feature.Geometry.Type)
            {
                case GeoJSONObjectType.Point:
                    return associated ? CreateAssociatedPoint() : CreateFreePoint();
                case GeoJSONObjectType.LineString:
                    return associated ? CreateAssociatedLine() : CreateFreeLine();
                default:
                    throw new ArgumentException($"Not supported Feature.Geometry.Type {feature.Geometry.Type}");
            }
        }

        private IGeoElement CreateFreePoint()
        {
            // The helper's success flag is not checked, so the builder uses whatever the helper
            // left in the out value.
            FeatureHelper.TryGetPointCoordinates(_feature, out var coordinates);
            return new FreePoint
            {
                Coordinates = new Coordinates(coordinates.Latitude, coordinates.Longitude),
                GeoJsonId = _geoJsonId,
                FieldId = _fieldId,
            };
        }

        private IGeoElement CreateFreeLine()
        {
            IList<IPosition> points;

            FeatureHelper.TryGetLineCoordinates(_feature, out points);
            // Positions are converted in their original order, so the first and last Points match
            // the line's start and end.
            var coordinates = points
                .Select(x => new Coordinates(x.Latitude, x.Longitude))
                .ToList();

            return new FreeLine
            {
                Points = coordinates,
                GeoJsonId = _geoJsonId,
                FieldId = _fieldId
            };
        }

        private IGeoElement CreateAssociatedPoint()
        {
            FeatureHelper.TryGetPointCoordinates(_feature, out var coordinates);

            // Parent ids come from the feature only when its geometry is a Point and the helper
            // returns a non-empty array. Otherwise the list falls back to the element's own
            // GeoJsonId. For example, parents {5, 7} give [5, 7], while none give [geoJsonId].
            var parentsDataId = (_feature.Geometry is Point) &&
                                (FeatureHelper.GetParentsDataId(_feature).Length > 0)
                ? FeatureHelper.GetParentsDataId(_feature).ToList()
                : new List<int> { _geoJsonId };

            FeatureHelper.TryGetCurrentDataId(_feature, out var currentDataId);
            FeatureHelper.TryGetParentCoAlias(_feature, out var parentCoAlias);
            FeatureHelper.TryGetParentCiId(_feature, out var parentCiId);

            return new AssociatedPoint
            {
                Coordinates = new Coordinates(coordinates.Latitude, coordinates.Longitude),
                GeoJsonId = _geoJsonId,
                FieldId = _fieldId,

                ParentsDataId = parentsDataId,
                CurrentDataId = currentDataId,
                ParentCoAlias = parentCoAlias,
                ParentCiId = parentCiId
            };
        }

        private IGeoElement CreateAssociatedLine()
        {
            IList<IPosition> geoElementCoordinates;
            FeatureHelper.TryGetLineCoordinates(_feature, out geoElementCoordinates);
            var coordinates = geoElementCoordinates
                .Select(x => new Coordinates(x.Latitude, x.Longitude))
                .ToList();

            // A line with no stored parent id uses its own GeoJsonId as the parent, which matches
            // the point fallback.
            if (!FeatureHelper.TryGetParentDataId(_feature, out var parentDataId))
            {
                parentDataId = _geoJsonId;
            }

            FeatureHelper.TryGetCurrentDataId(_feature, out var currentDataId);
            FeatureHelper.TryGetParentCoAlias(_feature, out var parentCoAlias);
            FeatureHelper.TryGetParentCiId(_feature, out var parentCiId);
            FeatureHelper.TryGetCurrentType(_feature, out var type);

            var childrenIds = FeatureHelper.GetDataChildren(_feature);
            int? pointADataId = null;
            int? pointBDataId = null;

            // Each child id is resolved against the feature collections, and only Point children
            // are compared. A child whose coordinates equal the line's first position becomes
            // point A, and one that equals the last position becomes point B. A later match
            // overwrites an earlier one. On a closed line, where the first and last positions are
            // equal, one child can fill both. With no match, the id stays null.
            foreach (var childrenId in childrenIds)
            {
                var childrenFeature = FeatureCollectionsHelper.FindElementFeature(_featureCollections, childrenId);

                if (childrenFeature.Geometry is Point)
                {
                    if (FeatureHelper.IsPointsEquals(
                        geoElementCoordinates.FirstOrDefault(),
                        (childrenFeature.Geometry as Point).Coordinates))
                    {
                        pointADataId = childrenId;
                    }

                    if (FeatureHelper.IsPointsEquals(
                       geoElementCoordinates.LastOrDefault(),
                       (childrenFeature.Geometry as Point).Coordinates))
                    {
                        pointBDataId = childrenId;
                    }
                }
            }

            // ChildrenIds is the same collection object that GetDataChildren returned, not a copy.
            return new AssociatedLine
            {
                Points = coordinates,
                GeoJsonId = _geoJsonId,
                FieldId = _fieldId,

                ParentDataId = parentDataId,
                CurrentDataId = currentDataId,
                ParentCoAlias = parentCoAlias,
                ParentCiId = parentCiId,
                Type = type,
                ChildrenIds = childrenIds,
                PointADataId = pointADataId,
                PointBDataId = pointBDataId
            };
        }
    }
}
