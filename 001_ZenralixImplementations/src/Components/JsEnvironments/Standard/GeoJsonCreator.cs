/*
 * Builds a GeoJson wrapper for a raw GeoJSON string by collecting the context it needs from
 * several controllers. Create reads appearance options for the view's appearance under coId. It
 * reads the instance by embeddedCoId and recordId, and the parent form entry by embeddedCoId and
 * parentFormId. It then hands these, the three callbacks and the object controller to a new
 * GeoJson. The appearance lookup may trigger one sync of the appearance controller for coId before
 * giving up.
 */
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using System;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard;

public class GeoJsonCreator(
    ICustomObjectController objectController,
    ICustomInstanceController instanceController,
    ICustomFormController formController,
    ICustomAppearanceController appearanceController)
    : IGeoJsonCreator
{
    private readonly ICustomObjectController _objectController = objectController;

    private readonly ICustomInstanceController _instanceController = instanceController;

    private readonly ICustomFormController _formController = formController;

    private readonly ICustomAppearanceController _appearanceController = appearanceController;

    public IGeoJson Create(string geoJson, int coId, CustomView customView, int embeddedCoId, int recordId,
        int parentFormId, Func<IGeoJsonObjReadOnly, bool> updateCache, Func<IGeoJsonObjReadOnly, bool> rebuildCache,
        Action<string, bool> highlightFeature)
    {
        // Appearance is looked up under coId, while the instance and parent form below are looked
        // up under embeddedCoId.
        var appearanceData = GetAppearanceOptions(coId, customView.Appearance);
        var instance = _instanceController.GetInstanceBy(embeddedCoId, recordId);
        var parentForm = _formController.GetEntryBy(embeddedCoId, parentFormId);

        return new GeoJson(geoJson, customView, appearanceData, updateCache, rebuildCache,
            highlightFeature, _objectController, parentForm, instance);
    }

    private string GetAppearanceOptions(int coId, int appearanceId)
    {
        // An appearance id of zero or below skips the lookup, so GeoJson receives null options.
        var appearance = appearanceId > 0 ? GetAppearance(coId, appearanceId) : null;
        if (appearance == null)
        {
            return null;
        }

        return appearance.Options;
    }
    
    private CustomAppearance GetAppearance(int coId, int resourceId)
    {
        var appearance = _appearanceController.GetEntryBy(coId, resourceId);
        if (appearance != null)
        {
            return appearance;
        }

        // On a miss the appearances for coId are synced once and read again; if the entry is still
        // absent, null is returned and the options stay null.
        _appearanceController.SyncForCoBySync(coId, 0);
        return _appearanceController.GetEntryBy(coId, resourceId);
    }
}
