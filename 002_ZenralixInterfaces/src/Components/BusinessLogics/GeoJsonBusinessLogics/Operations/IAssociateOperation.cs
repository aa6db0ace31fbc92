/*
 * Associates one feature with a record under a parent record and reports back through events.
 * OnAlreadyAssociatedError carries a message plus an Action<bool> to force the association or
 * stop. The outcome then arrives as OnError, OnCancelled, or OnSuccess with the updated
 * collections.
 */
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations
{
    public interface IAssociateOperation
    {
        event EventHandler<Tuple<string, Action<bool>>> OnAlreadyAssociatedError;

        event EventHandler<string> OnError;

        event EventHandler OnCancelled;

        event EventHandler<IList<FeatureCollection>> OnSuccess;

        void Associate(int geoJsonId, IList<FeatureCollection> featureCollections, Feature geoJsonElement, 
            AssociatableRecord record, ParentRecord parentRecord);
    }
}
