/*
 * Removes a feature from the map. It may request confirmation with a question and an Action<bool>,
 * and outcomes arrive as OnError, OnCancelled or OnSuccess.
 */
using GeoJson.Net.Feature;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations
{
    public interface IRemoveFromMapOperation
    {
        event EventHandler<Tuple<string, Action<bool>>> OnRequestConfirmation;

        event EventHandler<string> OnError;

        event EventHandler OnCancelled;

        event EventHandler<IList<FeatureCollection>> OnSuccess;

        void Remove(int geoJsonId, IList<FeatureCollection> featureCollections, Feature feature);
    }
}
