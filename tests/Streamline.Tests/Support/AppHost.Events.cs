using Zenralix.Implementations.Components.ActivityEvents.Standard.Controllers;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Dao;
using Zenralix.Implementations.Components.Compilations.Standard.Controllers;
using Zenralix.Implementations.Components.Compilations.Standard.Models;
using Zenralix.Implementations.Components.Compilations.Standard.Models.Dto;
using Zenralix.Implementations.Components.Custom.USchedulers.Standard.Controllers;
using Zenralix.Implementations.Components.Events.Standard.Controllers;
using Zenralix.Implementations.Components.Events.Standard.Models;
using Zenralix.Implementations.Components.Events.Standard.Models.Dao;
using Zenralix.Implementations.Components.SlSites.Standard.Controllers;
using Zenralix.Implementations.Components.SlSites.Standard.Models;
using Zenralix.Implementations.Components.SlSites.Standard.Models.Dao;
using Zenralix.Implementations.Components.Templates.Standard.Controllers;
using Zenralix.Implementations.Components.Templates.Standard.Models;
using Zenralix.Implementations.Components.Templates.Standard.Models.Dao;
using Zenralix.Implementations.Presenters.Bucket.Standard;
using Zenralix.Implementations.Presenters.CreateNewEvent.Standard;
using Zenralix.Implementations.Presenters.EventSchedulerFE.Standard;
using Zenralix.Implementations.Presenters.SchedulerFe.Standard;
using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.ActivityEvents.Models.Dao;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Compilations.Controllers;
using Zenralix.Interfaces.Components.Compilations.Models;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;
using Zenralix.Interfaces.Components.Custom.USchedulers.Controllers;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.Models.Dao;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.SlSites.Models.Dao;
using Zenralix.Interfaces.Components.Templates.Controllers;
using Zenralix.Interfaces.Components.Templates.Models;
using Zenralix.Interfaces.Components.Templates.Models.Dao;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.Bucket;
using Zenralix.Interfaces.Presenters.CreateNewEvent;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using Zenralix.Interfaces.Presenters.SchedulerFe;

namespace Streamline.Tests.Support;

internal sealed partial class AppHost
{
    /// <summary>
    /// The field-event part of StreamlineBuilder.Build: activities, compilations, templates,
    /// events and sites, then the scheduler, bucket, new-event and event-form presenters, in its
    /// order.
    /// </summary>
    private static void BindEvents(IDependencyInjection instance, ISettings settings)
    {
        instance.AddBinding(typeof(IActivityEventController), typeof(ActivityEventControllerStandard));
        instance.AddBinding(typeof(IActivityEventDao), typeof(ActivityEventDaoSqLiteNet));
        instance.AddBinding(typeof(IActivityEventConfig), settings);
        instance.AddBinding(typeof(IActivityEventModel), typeof(ActivityEventModelStandard));
        instance.AddBinding(typeof(ICompilationDao), typeof(CompilationDaoSqLiteNet));
        instance.AddBinding(typeof(ICompilationController), typeof(CompilationControllerStandard));
        instance.AddBinding(typeof(ICompilationModel), typeof(CompilationModelStandard));
        instance.AddBinding(typeof(ITemplateModel), typeof(TemplateModelStandard));
        instance.AddBinding(typeof(ITemplateDao), typeof(TemplateDaoSqLiteNet));
        instance.AddBinding(typeof(ITemplateController), typeof(TemplateControllerStandard));
        instance.AddBinding(typeof(IEventModel), typeof(EventModelStandard));
        instance.AddBinding(typeof(IEventDao), typeof(EventDaoSqLiteNet));
        instance.AddBinding(typeof(IEventController), typeof(EventControllerStandard));
        instance.AddBinding(typeof(ISlSiteModel), typeof(SlSiteModelStandard));
        instance.AddBinding(typeof(ISlSiteDao), typeof(SlSiteDaoSqLiteNet));
        instance.AddBinding(typeof(ISlSiteConfig), settings);
        instance.AddBinding(typeof(ISlSiteController), typeof(SlSiteControllerStandard));
        instance.AddBinding(typeof(ISchedulerFeService), typeof(SchedulerFEService));
        instance.AddBinding(typeof(ISchedulerFePresenter), typeof(SchedulerFePresenter));
        instance.AddBinding(typeof(IBucketService), typeof(BucketService));
        instance.AddBinding(typeof(IBucketPresenter), typeof(BucketPresenter));
        instance.AddBinding(typeof(ICreateNewEventPresenter), typeof(CreateNewEventPresenter), false);
        instance.AddBinding(typeof(ICreateNewEventOperation), typeof(CreateNewEventOperation), false);
        instance.AddBinding(typeof(IEventSchedulerFEPresenterData), typeof(EventSchedulerFEPresenterData));
        instance.AddBinding(typeof(IEventSchedulerFEPresenter), typeof(EventSchedulerFEPresenter));
        instance.AddBinding(typeof(IEventSchedulerFESendReportOperation), typeof(EventSchedulerFESendReportOperation));
        instance.AddBinding(typeof(IEventSchedulerFEEnterValueOperation), typeof(EventSchedulerFEEnterValueOperation));
    }

    /// <summary>
    /// The calendar's scheduler items, bound after the global scripts as in StreamlineBuilder.
    /// </summary>
    private static void BindUSchedulers(IDependencyInjection instance)
    {
        instance.AddBinding(typeof(ICustomUSchedulerController), typeof(CustomUSchedulerControllerStandard));
    }
}
