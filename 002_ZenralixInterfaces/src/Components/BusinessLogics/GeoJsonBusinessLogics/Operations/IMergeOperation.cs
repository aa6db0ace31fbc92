/*
 * Merges a selected feature with a candidate element; the candidate defaults to null and the way
 * to MergeWay.None. OnRequestConfirmation sends a question and an Action<bool> for the answer.
 * OnError, OnCancelled or OnSuccess reports the outcome.
 */
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations
{
    public interface IMergeOperation
    {
        event EventHandler<Tuple<string, Action<bool>>> OnRequestConfirmation;

        event EventHandler<string> OnError;

        event EventHandler OnCancelled;

        event EventHandler<IList<FeatureCollection>> OnSuccess;

        void Merge(int geoJsonId, IList<FeatureCollection> featureCollections, Feature selectedFeature, GeoJsonElement mergeCandidate = null,
            MergeWay mergeWay = MergeWay.None);
    }
}
