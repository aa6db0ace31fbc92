using Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard;
using Zenralix.Implementations.Components.BusinessLogics.Cache.Standard;
using Zenralix.Implementations.Components.BusinessLogics.InstanceViews.Standard;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Dao;
using Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Resources;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Factories;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Presavers.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.Presavers.Standard.Resources;
using Zenralix.Implementations.Components.JsEnvironments.Standard;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Logics;
using Zenralix.Implementations.Components.Services.CustomRecordSynchronisation.Standard;
using Zenralix.Implementations.Components.Services.FilterCalculation.Standard;
using Zenralix.Implementations.Components.Workers.CustomSyncTasks.Standard;
using Zenralix.Implementations.Components.Workers.DataCaching.Quick.Standard;
using Zenralix.Implementations.Components.Workers.PeriodicSync.Standard;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Dao;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Resources;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.Workers.CustomSyncTasks;
using Zenralix.Interfaces.Components.Workers.DataCachingWorkers;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.DependencyInjection;

namespace Streamline.Tests.Support;

internal sealed partial class AppHost
{
    /// <summary>
    /// The records part of StreamlineBuilder.Build: the sync service and its workers, the filter
    /// service, the record, view, notification, draft, quick-cache and audit stacks, geo objects,
    /// the record controller under its two other interfaces, and the JS environment, in its order.
    /// </summary>
    /// <summary>
    /// Logs in as the sample user and runs the metadata sync to its end.
    /// </summary>
    public void LoginAndSyncMetadata()
    {
        Get<Zenralix.Interfaces.Components.Services.Authorization.IAuthorizationService>().Login("demo", "demo123");
        var sync = Get<Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.ICustomObjectSynchronisationServiceExtended>();
        var done = new ManualResetEventSlim();
        void OnStop(object sender, Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs.CustomObjectSynchronisationServiceEventArgs args) => done.Set();
        sync.StopSynchronisationEvent += OnStop;
        sync.SyncCOResources();
        done.Wait(TimeSpan.FromSeconds(30));
        sync.StopSynchronisationEvent -= OnStop;
    }

    /// <summary>
    /// A record as the server stores it, or null.
    /// </summary>
    public Newtonsoft.Json.Linq.JObject ServerRecord(int coId, int id) =>
        (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(ServerData, "records", $"{coId}.json")))
            ["records"].FirstOrDefault(r => r.Value<int>("id") == id);

    private static void BindRecords(IDependencyInjection instance, ISettings settings)
    {
        instance.AddBinding(typeof(ISyncCiSettings), settings);
        instance.AddBinding(typeof(IAccessScriptChecker), typeof(AccessScriptChecker));
        instance.AddBinding(typeof(ICustomRecordSynchronisationService), typeof(CustomRecordSynchronisationServiceStandard));
        instance.AddBinding(typeof(IFilterCalculationService), typeof(FilterCalculationServiceStandard));
        instance.AddBinding(typeof(IDataQuickCachingWorker), typeof(DataQuickCachingWorkerStandard));
        instance.AddBinding(typeof(IFieldsCalculationHelper), typeof(FieldsCalculationHelper));
        instance.AddBinding(typeof(IPeriodicSyncWorker), typeof(PeriodicSyncWorkerStandard));
        instance.AddBinding(typeof(IPeriodicSyncWorkerOld), typeof(PeriodicSyncWorkerOldStandard));
        instance.AddBinding(typeof(ICustomSyncTasksWorker), typeof(CustomSyncTasksWorkerStandard));
        instance.AddBinding(typeof(ICacheLogic), typeof(CacheLogic));
        instance.AddBinding(typeof(ICustomInstancesUpdateDao), typeof(CustomInstancesUpdateDaoSqLiteNet));
        instance.AddBinding(typeof(ICustomInstanceModel), typeof(CustomInstanceModelStandard));
        instance.AddBinding(typeof(ICustomInstanceController), typeof(CustomInstanceControllerStandard));
        instance.AddBinding(typeof(ICustomInstanceConditionFactory), typeof(CustomInstanceConditionFactoryStandard));
        instance.AddBinding(typeof(ICustomInstanceViewDao), typeof(CustomInstanceViewDaoSqLiteNet));
        instance.AddBinding(typeof(ICustomInstanceViewModel), typeof(CustomInstanceViewModelStandard));
        instance.AddBinding(typeof(ICustomInstanceViewController), typeof(CustomInstanceViewControllerStandard));
        instance.AddBinding(typeof(ICustomInstanceNotificationDao), typeof(CustomInstanceNotificationDaoStandard));
        instance.AddBinding(typeof(ICustomInstanceNotificationModel), typeof(CustomInstanceNotificationModelStandard));
        instance.AddBinding(typeof(ICustomInstanceNotificationController), typeof(CustomInstanceNotificationControllerStandard));
        instance.AddBinding(typeof(IPresaveInstanceDao), typeof(PresaveInstanceDaoStandard));
        instance.AddBinding(typeof(IPresaveInstanceResource), typeof(PresaveInstanceResourceStandard));
        instance.AddBinding(typeof(ICustomInstanceQuickCacheDao), typeof(CustomInstanceQuickCacheDaoSqLiteNet));
        instance.AddBinding(typeof(ICustomInstanceQuickCacheResource), typeof(CustomInstanceQuickCacheResourceStandard));
        instance.AddBinding(typeof(ICustomFieldAuditDao), typeof(CustomFieldAuditDaoSqLiteNet));
        instance.AddBinding(typeof(ICustomFieldAuditModel), typeof(CustomFieldAuditModelStandard));
        instance.AddBinding(typeof(ICustomFieldAuditController), typeof(CustomFieldAuditControllerStandard));
        instance.AddBinding(typeof(IGeoObjectsDao), typeof(GeoObjectsDaoSQLiteNet));
        instance.AddBinding(typeof(IGeoJsonsModel), typeof(GeoJsonsModelStandard));
        instance.AddBinding(typeof(IGeoJsonController), typeof(GeoJsonControllerStandard));
        var submittedCustomInstancesController = instance.Get<ICustomInstanceController>();
        instance.AddBinding(typeof(ISubmittedCustomInstancesManager), submittedCustomInstancesController);
        instance.AddBinding(typeof(ICustomInstanceControllerCrUDExt), submittedCustomInstancesController);
        instance.AddBinding(typeof(IJsEnvironmentBuilder), typeof(JsEnvironmentBuilderStandard));
        instance.AddBinding(typeof(IJsConverter), typeof(JsConverterStandard));
        instance.AddBinding(typeof(IPrepareJsHelper), typeof(PrepareJsHelper));
        instance.AddBinding(typeof(IJsPermissionsLogicBuilder), typeof(JsPermissionsLogicBuilderStandard));
        instance.AddBinding(typeof(IInstanceViewsLogic), typeof(InstanceViewsLogicStandard));
        instance.AddBinding(typeof(IActionExecutionLogicFactory), typeof(ActionExecutionLogicFactoryStandard));
    }
}
