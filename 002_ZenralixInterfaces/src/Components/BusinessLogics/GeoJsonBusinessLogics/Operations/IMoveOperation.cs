/*
 * Moves the given GeoJSON elements within the feature collections of one GeoJSON id. It reports
 * only through OnError, or through OnSuccess with the updated collections.
 */
using GeoJson.Net.Feature;
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations
{
    public interface IMoveOperation
    {
        event EventHandler<string> OnError;

        event EventHandler<IList<FeatureCollection>> OnSuccess;

        void Move(int geoJsonId, IList<FeatureCollection> featureCollections, IList<GeoJsonElement> geoJsonElement);
    }
}
