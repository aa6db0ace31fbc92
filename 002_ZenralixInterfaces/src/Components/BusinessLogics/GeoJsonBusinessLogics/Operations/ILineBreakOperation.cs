/*
 * Breaks a line feature at the given coordinates. Results arrive as OnError, as OnSuccess with the
 * updated collections, or as OnNeedAssociation carrying the break coordinates.
 */
using Zenralix.Interfaces.Components.Globals;
using GeoJson.Net.Feature;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations
{
    public interface ILineBreakOperation
    {
        event EventHandler<string> OnError;

        event EventHandler<IList<FeatureCollection>> OnSuccess;

        event EventHandler<Coordinates> OnNeedAssociation;

        void Break(int geoJsonId, IList<FeatureCollection> featureCollections, Feature feature, Coordinates breakCoordinates);
    }
}
