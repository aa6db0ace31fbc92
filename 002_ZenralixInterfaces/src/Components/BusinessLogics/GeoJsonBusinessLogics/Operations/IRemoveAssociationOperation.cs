/*
 * Removes a feature's association. It may ask for confirmation with a question and an
 * Action<bool>, and it reports through OnError, OnCancelled, or OnSuccess with the updated
 * collections.
 */
using GeoJson.Net.Feature;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations
{
    public interface IRemoveAssociationOperation
    {
        event EventHandler<Tuple<string, Action<bool>>> OnRequestConfirmation;

        event EventHandler<string> OnError;

        event EventHandler OnCancelled;

        event EventHandler<IList<FeatureCollection>> OnSuccess;

        void RemoveAssociation(int geoJsonId, IList<FeatureCollection> featureCollections, Feature feature);
    }
}
