using Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard;
using Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard;
using Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.MapViewCaches.Standard;
using Zenralix.Implementations.Components.JsEnvironments.Standard;
using Zenralix.Implementations.Components.Services.CustomInstanceMapViewSynchronisation.Standard;
using Zenralix.Implementations.Presenters.CoReportPresenter.Standard;
using Zenralix.Implementations.Presenters.GeoJsonPresenters.Standard;
using Zenralix.Implementations.Presenters.JsBgActions.Standard;
using Zenralix.Implementations.Presenters.JsUiActions.Standard;
using Zenralix.Implementations.Presenters.MapCo2Presenters.Optimized;
using Zenralix.Implementations.Presenters.MapCo2Presenters.Standard;
using Zenralix.Implementations.Presenters.MapPresenters.Standard;
using Zenralix.Implementations.Presenters.Settings.Standard;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.CoReports.Controllers;
using Zenralix.Interfaces.Components.Custom.CoReports.Models;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;
using Zenralix.Interfaces.Components.Custom.MapViewCaches;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Services.CustomInstanceMapViewSynchronisation;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.CoReportPresenter;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using Zenralix.Interfaces.Presenters.MapPresenters;
using Zenralix.Interfaces.Presenters.Settings;

namespace Streamline.Tests.Support;

internal sealed partial class AppHost
{
    /// <summary>
    /// The map, geo and report parts of StreamlineBuilder.Build, in its order: the map settings,
    /// the map view sync service, the settings, JS action and map presenters, the map view and
    /// report stacks, the map view cache, the geo business logic with its operations and the
    /// action execution factory. Bound after the records part, whose record controller the map
    /// view cache and the geo logic take.
    /// </summary>
    private static void BindMaps(IDependencyInjection instance, ISettings settings)
    {
        instance.AddBinding(typeof(IPhotosCompressionSettings), settings);
        instance.AddBinding(typeof(IMapViewSettings), settings);
        instance.AddBinding(typeof(ISearchBehaviourSettings), settings);
        instance.AddBinding(typeof(INotificationsSettings), settings);
        instance.AddBinding(typeof(ISsoSettings), settings);
        instance.AddBinding(typeof(ICustomInstanceMapViewSynchronisationService), typeof(CustomInstanceMapViewSynchronisationServiceStandard));
        instance.AddBinding(typeof(ISettingsPresenter), typeof(SettingsPresenterStandard));
        instance.AddBinding(typeof(IJsUiActionsPresenter), typeof(JsUiActionsPresenterStandard));
        instance.AddBinding(typeof(IJsBgActionsPresenter), typeof(JsBgActionsPresenterStandard));
        instance.AddBinding(typeof(IGeoJsonCreator), typeof(GeoJsonCreator));
        instance.AddBinding(typeof(IMapPresenter), typeof(MapPresenterStandard));
        instance.AddBinding(typeof(IMapCo2Presenter), typeof(MapCo2PresenterStandard));
        instance.AddBinding(typeof(IMapCo2PresenterOptimized), typeof(MapCo2PresenterOptimizedStandard));
        instance.AddBinding(typeof(IGeoJsonPresenter), typeof(GeoJsonPresenterStandard));
        instance.AddBinding(typeof(ICoReportPresenter), typeof(CoReportPresenter));
        instance.AddBinding(typeof(ICustomInstanceMapViewDao), typeof(CustomInstanceMapViewDaoSqLiteNet));
        instance.AddBinding(typeof(ICustomInstanceMapViewModel), typeof(CustomInstanceMapViewModelStandard));
        instance.AddBinding(typeof(ICustomInstanceMapViewController), typeof(CustomInstanceMapViewControllerStandard));
        instance.AddBinding(typeof(ICoReportDao), typeof(CoReportDaoStandard));
        instance.AddBinding(typeof(ICoReportModel), typeof(CoReportModelStandard));
        instance.AddBinding(typeof(ICoReportController), typeof(CoReportControllerStandard));
        instance.AddBinding(typeof(IMapViewCacheController), typeof(MapViewCacheControllerStandard));
        instance.AddBinding(typeof(IGeoJsonBusinessLogic), typeof(GeoJsonBusinessLogicStandard));
        instance.AddBinding(typeof(IGeoElementFactory), typeof(GeoElementFactory));
        instance.AddBinding(typeof(IAssociateOperation), typeof(AssociateOperationStandard));
        instance.AddBinding(typeof(IRemoveAssociationOperation), typeof(RemoveAssociationOperationStandard));
        instance.AddBinding(typeof(IRemoveFromMapOperation), typeof(RemoveFromMapOperationStandard));
        instance.AddBinding(typeof(IMoveOperation), typeof(MoveOperationStandard));
        instance.AddBinding(typeof(ILineBreakOperation), typeof(LineBreakOperationStandard));
        instance.AddBinding(typeof(IMergeOperation), typeof(MergeOperationStandard));
        instance.AddBinding(typeof(IActionExecutionLogicFactory), typeof(ActionExecutionLogicFactoryStandard));
    }
}
