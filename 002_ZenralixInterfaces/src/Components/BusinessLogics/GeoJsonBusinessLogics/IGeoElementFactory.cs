using System.Collections.Generic;
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;

/// <summary>
/// Turns a map feature into a geo element (free or associated point or line); the feature
/// collections are searched for the elements it is linked to.
/// </summary>
public interface IGeoElementFactory
{
	IGeoElement Create(int geoJsonId, int fieldId, Feature feature, IList<FeatureCollection> featureCollections);
}
