/*
 * Builds the calendar screen for a model (coId) and one of its views, along with that view's child
 * views, and handles the user tapping an empty slot to create a record. RequestToBuildViewData
 * stores the ids and starts a worker task. The task gathers action groups, legend groups and
 * calendar events for the main view and then for each child. It copies the child ids and action
 * groups into shared lists under a lock, then raises the three events. When online, events come
 * from the scheduler controller; when offline, or when the scheduler result is not Enabled, they
 * come from local instances. The CoEngine remote setting picks one of two styles: above 1 ("Co2")
 * uses appearance data tiles with JS rules, otherwise background colour rules. A tap checks create
 * permissions, asks the UI for a model and then a date, creates a local instance with the start
 * field set, and hands off to the view actions presenter's HotButtonClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Extensions;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.USchedulers.Controllers;
using Zenralix.Interfaces.Components.Custom.USchedulers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Presenters.CalendarPresenters;
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans;
using Zenralix.Interfaces.Presenters.CalendarPresenters.Beans.EventsArgs;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.ApplicationStateResources;

namespace Zenralix.Implementations.Presenters.CalendarPresenters.Standard
{
	public class CalendarPresenter : ICalendarPresenter
	{
		private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CalendarPresenter>();

		private readonly ICustomObjectController _objectController;
		private readonly ICustomInstanceController _instanceController;
		private readonly ICustomViewController _viewController;
		private readonly ICustomFilterController _filterController;
		private readonly ICustomUSchedulerController _schedulerController;
		private readonly ICustomAppearanceController _appearanceController;
		private readonly ICustomPermissionController _permissionController;
		private readonly IL10NProvider _l10NProvider;
		private readonly IServerTimeProviderReadOnly _serverTimeProvider;
		private readonly IRemoteSettingsController _remoteSettingsController;
		private readonly ICustomViewActionsPresenter _viewActionsPresenter;
		private readonly IFilterCalculationService _filterCalculationService;
		private readonly IInternetConnectionChecker _internetConnectionChecker;
		private readonly IApplicationStateResource _applicationStateResource;
		private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
		/// <summary>
		/// Shared JS environment that HasPermissionByName evaluates rules in.
		/// HasPermissionForCreate replaces it on every call and OnDateSelected replaces it again,
		/// so it only holds the environment of the most recent check.
		/// </summary>
		private IJsEnvironment _js;
		private readonly IPrepareJsHelper _prepareJsHelper;
		private readonly ICacheLogic _fieldsCache;
		private readonly IUserProfileController _userProfileController;
		private readonly ICustomInstanceConditionFactory _instanceConditionFactory;

		/// <summary>
		/// Batch size passed when syncing scheduler records. It falls back to 15 when the settings
		/// controller or its settings are missing.
		/// </summary>
		private int RecordsLimit => _remoteSettingsController?.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

		private readonly ResourceOperationResult<IList<USchedulerItem>> OfflineOperationResult = new ResourceOperationResult<IList<USchedulerItem>>(-1L, ResourceAccess.Disabled, "", null);

		/// <summary>
		/// Both ids stay at -1 until the first RequestToBuildViewData call, so NumOfDays and a tap
		/// before that call use (-1, -1).
		/// </summary>
		private int _coId, _viewId;
		/// <summary>
		/// In Co1 mode, only the action with this alias is used to create a record from a tap; in
		/// Co2 mode the alias is ignored.
		/// </summary>
		private const string AliasForCreateAction = "sysdef_new";
		/// <summary>
		/// Minutes added to a Co2 tile start when the record has no end value and the appearance
		/// data's Duration is zero or negative; GetDuration picks 60 or 120 by engine.
		/// </summary>
		private const int DefaultDurationMinutesCo1 = 60;
		private const int DefaultDurationMinutesCo2 = 120;
		/// <summary>
		/// Child (coId, viewId) pairs of the last built view, in child Order. OnTapFreeSpace reads
		/// them to list the creatable models, and OnDateSelected reads them to resolve a child's
		/// view id.
		/// </summary>
		private readonly IList<ChildIds> _childIds;

		/// <summary>
		/// Action groups of the last build: the main model first, then each child in Order. Groups
		/// with no items are kept here even though they are not raised.
		/// </summary>
		private readonly IList<CustomActionPresenterItemsGroup> _actions;

		/// <summary>
		/// Guards _childIds and _actions, which are written on a worker task and read on tap.
		/// </summary>
		private readonly object _listsLock = new object();

		public CalendarPresenter(
			ICustomObjectController objectController,
			ICustomInstanceController instanceController,
			ICustomViewController viewController,
			ICustomFilterController filterController,
			ICustomAppearanceController appearanceController,
			ICustomUSchedulerController schedulerController,
			ICustomPermissionController permissionController,
			IL10NProvider l10NProvider,
			IServerTimeProviderReadOnly serverTimeProvider,
			ICustomViewActionsPresenter viewActionsPresenter,
			IRemoteSettingsController remoteSettingsController,
			IFilterCalculationService filterCalculationService,
			IInternetConnectionChecker internetConnectionChecker,
			IJsEnvironmentBuilder jsEnvironmentBuilder,
			IApplicationStateResource applicationStateResource,
			IPrepareJsHelper prepareJsHelper,
			ICacheLogic fieldsCache,
			IUserProfileController userProfileController,
			ICustomInstanceConditionFactory instanceConditionFactory
		)
		{
			_objectController = objectController;
			_instanceController = instanceController;
			_viewController = viewController;
			_filterController = filterController;
			_appearanceController = appearanceController;
			_schedulerController = schedulerController;
			_permissionController = permissionController;
			_l10NProvider = l10NProvider;
			_serverTimeProvider = serverTimeProvider;
			_viewActionsPresenter = viewActionsPresenter;
			_remoteSettingsController = remoteSettingsController;
			_filterCalculationService = filterCalculationService;
			_internetConnectionChecker = internetConnectionChecker;
			_jsEnvironmentBuilder = jsEnvironmentBuilder;
			_applicationStateResource = applicationStateResource;
			_prepareJsHelper = prepareJsHelper;
			_fieldsCache = fieldsCache;
			_userProfileController = userProfileController;
			_instanceConditionFactory = instanceConditionFactory;
			
			_coId = -1;
			_viewId = -1;

			_childIds = new List<ChildIds>();
			_actions = new List<CustomActionPresenterItemsGroup>();
		}

		public event EventHandler<CalendarEventArgs> NewDataEvent;
		public event EventHandler<LegendGroupsEventArgs> LegendItemsEvent;
		public event EventHandler<ActionPresenterItemsGroupsEventArgs> ActionItemsGroupsEvent;

		/// <summary>
		/// Persisted per (coId, viewId) pair in application state, so each view keeps its own day
		/// count.
		/// </summary>
		public int NumOfDays
		{
			get => _applicationStateResource.GetLastCalendarViewDays(_coId, _viewId);
			set => _applicationStateResource.UpdateLastCalendarViewDays(_coId, _viewId, value);
		}
		
		public Action ShowSpinner { get; set; } = ActionStub.NullAction;
		public Action HideSpinner { get; set; } = ActionStub.NullAction;
		public Action<string> ShowErrorMessage { get; set; } = ActionStub.NullAction;
		/// <summary>
		/// Has no default stub and is called directly by BuildAndUpdateTitle, so it must be
		/// assigned before RequestToBuildViewData.
		/// </summary>
		public Action<string, string> UpdateTitle { get; set; }
		/// <summary>
		/// Defaults to the logging NullAction overload below, which has the same four-argument
		/// signature.
		/// </summary>
		public Action<int, int, int, CustomInstance> OpenForm { get; set; } = NullAction;
		public Action<int, int, string> OpenView { get; set; } = ActionStub.NullAction;
		public Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; } = NullAction;
		/// <summary>
		/// The UI shows the prompt and the models, then calls the supplied callback with the chosen
		/// coId and date. If it is left null, a tap with several creatable models does nothing.
		/// </summary>
		public Action<string, IList<ShortModelInfo>, DateTime, Action<int, DateTime>> ConfirmModel { get; set; }
		public Action<string, int, DateTime, Action<int, DateTime>> ConfirmDate { get; set; }

		/// <summary>
		/// Sets the ids and clears the child ids at once, so a tap during loading treats the view
		/// as having only its main model. The title is built on the calling thread while the worker
		/// task is still running.
		/// </summary>
		public void RequestToBuildViewData(int coId, int viewId, DateTime date)
		{
			_coId = coId;
			_viewId = viewId;
			
			lock (_listsLock)
				_childIds.Clear();

			Task.Factory.StartNew(() =>
			{
				ShowSpinner();

				// Built in local lists and copied into the shared lists under the lock, so a
				// second request cannot interleave entries with the first.
				var actions = new List<CustomActionPresenterItemsGroup>();
				var childIds = new List<ChildIds>();
				var legendGroup = new List<LegendGroup>();
				var events = new List<CalendarEvent>();

				// The main view is built before its children, so its legend groups and events come
				// first in the lists.
				BuildViewDataFor(_coId, _viewId, date, ref legendGroup, ref events);

				// The main model always gets a group, even with no items; empty groups are only
				// filtered out when the event is raised.
				actions.Add(new CustomActionPresenterItemsGroup(
					GetModelName(_coId),
					_coId,
					_viewId,
					PrepareCustomViewActionsItems(_coId, _viewId).ToList()));

				var view = GetView(_coId, _viewId);
				if (view != null)
				{
					// A null ChildViews is treated as having no children; children are visited in
					// ascending Order.
					foreach (var child in (view.ChildViews ?? new List<CustomChildView>()).OrderBy(x => x.Order))
					{
						childIds.Add(new ChildIds(child.CoId, child.ViewId));

						actions.Add(new CustomActionPresenterItemsGroup(
							GetModelName(child.CoId),
							child.CoId,
							child.ViewId,
							PrepareCustomViewActionsItems(child.CoId, child.ViewId)));

						BuildViewDataFor(child.CoId, child.ViewId, date, ref legendGroup, ref events);
					}
				}

				// Replaces both shared lists together, so a tap reading under the same lock sees
				// either the old build or the new one, never a mix.
				lock (_listsLock)
				{
					_actions.Clear();
					foreach (var item in actions)
						_actions.Add(item);
					_childIds.Clear();
					foreach (var item in childIds)
						_childIds.Add(item);
				}

				// Only groups with at least one item reach subscribers. The legend is raised even
				// when empty, but RaiseNewDataEvent skips the event when there are no calendar
				// events.
				RaiseViewActionsGroups(
					actions
						.Where(x => x.Items.Count > 0)
						.ToList());
				RaiseLegendItems(legendGroup);
				RaiseNewDataEvent(events);

				HideSpinner();
			});

			BuildAndUpdateTitle();
		}

		/// <summary>
		/// Works out which models the user may create a record for at the tapped time. With no
		/// children, only the main model is considered. Otherwise the creatable models are
		/// collected: zero logs and stops, one goes straight to date confirmation, and two or more
		/// go to ConfirmModel. For example, if the main model is allowed and one of two children is
		/// allowed, ConfirmModel gets two entries.
		/// </summary>
		public void OnTapFreeSpace(DateTime date)
		{
			// Each call also rebuilds _js for the main model and view.
			var hasPermForCreateMainModel = HasPermissionForCreate(_coId, _viewId);

			List<ChildIds> childIds;
			lock (_listsLock)
				childIds = _childIds.ToList();

			if (childIds.Count == 0)
			{
				if (hasPermForCreateMainModel)
				{
					Logger.Debug($"Model '{_coId}' has permission on create");
					OnModelSelected(_coId, date);
				}
				else
					Logger.Debug("No permission on create for main model");
				return;
			}

			var models = new List<ShortModelInfo>();
			if (hasPermForCreateMainModel)
				models.Add(new ShortModelInfo(GetModelName(_coId), _coId));

			// Child permissions are evaluated in child Order, and each HasPermissionForCreate call
			// rebuilds _js for that child.
			models.AddRange(childIds
				.Where(x => HasPermissionForCreate(x.CoId, x.ViewId))
				.Select(child => new ShortModelInfo(GetModelName(child.CoId), child.CoId)));

			switch (models.Count)
			{
				case 0:
					Logger.Debug("No permissions on create");
					break;
				case 1:
					Logger.Debug($"Model '{models.FirstOrDefault()?.CoId ?? _coId}' has permission on create");
					OnModelSelected(models.FirstOrDefault()?.CoId ?? _coId, date);
					break;
				default:
					ConfirmModel?.Invoke(
						_l10NProvider.GetStringFor("select_job_to_create", "Select Job to Create"),
						models,
						date,
						OnModelSelected);
					break;
			}
		}

		/// <summary>
		/// Asks synchronously for the Common actions of the view as shown in main-view mode.
		/// </summary>
		private IList<CustomActionPresenterItem> PrepareCustomViewActionsItems(int coId, int viewId)
		{
			return _viewActionsPresenter.PrepareCustomViewActionsDataSync(
				coId,
				viewId,
				new CustomActionViewMode
				{
					MainView = true
				},
				CustomActionType.Common);
		}

		/// <summary>
		/// Appends one view's legend groups and events to the caller's lists. It returns without
		/// adding anything when the view or its appearance cannot be found, even after a sync.
		/// Legends are added before the online check, so they appear even when no events load.
		/// </summary>
		private void BuildViewDataFor(int coId, int viewId, DateTime date, ref List<LegendGroup> groups, ref List<CalendarEvent> events)
		{
			var view = GetView(coId, viewId);
			if (view is null)
				return;

			var appearance = GetAppearance(coId, view.Appearance);
			if (appearance is null)
				return;

			groups.AddRange(BuildLegendGroups(coId, appearance));
			// Requests a two-month window around the date: for 15 March, that is 15 February to 15
			// April.
			var operationResult = IsInternetConnectionAvailable ? _schedulerController.GetUSchedulerItems(coId, viewId, date.AddMonths(-1), date.AddMonths(1)) : OfflineOperationResult;
			if (operationResult.Status != ResourceAccess.Enabled)
			{
				events.AddRange(GetLocalCalendarEvents(coId, view, appearance));
				return;
			}

			var viewFilter = _filterController.GetEntryBy(_coId, view.Filter?.Id ?? -1)?.Condition ?? string.Empty;
			foreach (var schedulerItem in operationResult.Result)
			{
				// Missing or stale records are synced first, so that GetSpecifiedInstances below
				// reads up-to-date local copies.
				SyncSchedulerRecordsIfNeed(schedulerItem);
				var recordIds = schedulerItem.Records.Select(x => x.Id).ToList();

				var instances = _instanceController.GetSpecifiedInstances(recordIds, schedulerItem.CoId);
				if (instances is null)
					continue;

				// The view filter applies only to items of the main model; items whose CoId
				// differs are kept unfiltered.
				var filteredInstances = instances.Where(x => schedulerItem.CoId != _coId || IsSuit(x, viewFilter)).ToList();
				events.AddRange(GetCalendarEventsFromRecords(schedulerItem.CoId, filteredInstances, appearance));
			}
		}

		/// <summary>
		/// Offline fallback. In Co2 mode, each appearance data entry produces its own events using
		/// its own filter, and the view filter is not applied. In Co1 mode, the model's local
		/// instances are filtered by the view filter and converted, and records that cannot form an
		/// event are dropped.
		/// </summary>
		private IList<CalendarEvent> GetLocalCalendarEvents(int coId, CustomView view, CustomAppearance appearance)
		{
			if (IsCo2())
				return appearance.Data.SelectMany(data => GetCalendarEventsFromAppearanceData(coId, data)).ToList();

			var filter = _filterController.GetEntryBy(coId, view.Filter?.Id ?? -1)?.Condition ?? string.Empty;
			return _instanceController.GetModel().GetLocalInstancesBy(coId)
				.Where(instanceFull => IsSuit(instanceFull, filter))
				.Select(instanceFull => TryBuildCalendarEventFromRecord(instanceFull, appearance))
				.Where(@event => @event != null).ToList();
		}

		/// <summary>
		/// Returns true when the resource is null or lists no fields. Otherwise, every listed field
		/// must be present and non-empty on the instance. For example, with FieldIds [5, 7] and
		/// field 7 empty, it returns false and the record is not shown.
		/// </summary>
		private static bool MatchAppearanceResource(CustomInstance instance, AppearanceResource resource)
		{
			if (resource?.FieldIds.Count == 0)
				return true;

			foreach (var fieldId in resource?.FieldIds ?? new List<int>())
			{
				var param = instance.DynamicParams.FirstOrDefault(x => x.Id == fieldId);
				if (param == null || param.IsNullOrEmpty())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Uses only the first text rule's RowText. When there are no rules, or the formatted title
		/// is null, it falls back to "ID: n". Records not yet in Synced status get a localized "not
		/// synchronized" line in front.
		/// </summary>
		private string GetTitle(CustomInstance instance, IList<TextRule> textRules)
		{
			var synchronized = instance.Status != CustomInstanceStatuses.Synced ? $"*{_l10NProvider.GetStringFor("not_synchronized_with_server", "Not yet synchronized with server")}\n" : string.Empty;
			var title = !textRules.Any()
				? $"ID: {instance.Id}"
				: MakeTitle(instance, textRules.FirstOrDefault()?.RowText) ?? $"ID: {instance.Id}";
			return synchronized + title;
		}

		/// <summary>
		/// Same as the overload above, but the format comes straight from a tile's Rows string; an
		/// empty string gives "ID: n".
		/// </summary>
		private string GetTitle(CustomInstance instance, string textRule)
		{
			var synchronized = instance.Status != CustomInstanceStatuses.Synced ? $"*{_l10NProvider.GetStringFor("not_synchronized_with_server", "Not yet synchronized with server")}\n" : string.Empty;
			var title = !string.IsNullOrEmpty(textRule)
				? MakeTitle(instance, textRule) ?? $"ID: {instance.Id}"
				: $"ID: {instance.Id}";
			return synchronized + title;
		}

		/// <summary>
		/// Returns null for an empty format, and returns the format unchanged unless it contains
		/// both "{{" and "}}". For example, "Visit" comes back as-is, while "{{name}}" is filled
		/// from the instance's fields. An empty formatted result is logged and turned into null, so
		/// the caller falls back to the ID.
		/// </summary>
		private string MakeTitle(CustomInstance instance, string format)
		{
			if (string.IsNullOrEmpty(format))
				return null;
			
			if (!format.Contains("{{") || !format.Contains("}}"))
				return format;

			var formattedTitle = CustomFieldsHelper.RefVisualValueInDisplayFormat(
				_fieldsCache.GetFieldsBy(instance.CoId),
				instance,
				format,
				_l10NProvider);

			if (formattedTitle.Length > 0)
				return formattedTitle;
			
			Logger.Error($"Make title returns null. Format is '{format}'. Instance is '{GetDynamicsString(instance)}'");
			return null;
		}

		/// <summary>
		/// Flattens the dynamic params into "[id:alias:value:default]" entries for the error log.
		/// </summary>
		private string GetDynamicsString(CustomInstance instance)
		{
			return instance != null
				? string.Join("; ", (instance.DynamicParams ?? new List<CustomDynamicParam>()).Select(x => $"[{x.Id}:{x.Alias}:{x.Value}:{x.DefaultValue?.Name}]"))
				: "null";
		}

		/// <summary>
		/// The first rule whose filter matches wins, so rule order matters; a rule with an empty
		/// filter matches every record. With no match, the appearance default colour is used.
		/// </summary>
		private string GetColor(CustomInstance instance, CustomAppearance appearance)
		{
			foreach (var rule in appearance.BackgroundColorRules ?? new List<BackgroundColorRule>())
				if (IsSuit(instance, rule.Filter))
					return rule.Color;
			return appearance.DefaultBackgroundColor;
		}

		/// <summary>
		/// Like the border and side helpers below, it takes the first tile option whose rule
		/// evaluates true. Without a match the defaults are white background, width 1, black border
		/// and white side.
		/// </summary>
		private static string GetBackgroundColor(IJsEnvironment js, AppearanceData appearanceData)
		{
			return (appearanceData.Tile?.Props?.Background?.Options?.FirstOrDefault(x => CalculateFunction(js, x.Rule))?.Color) ?? "#FFFFFF";
		}

		private static bool CalculateFunction(IJsEnvironment js, string rule)
		{
			// Common literal rules are answered without running JS: empty, "true" and "return
			// true" (any case) give true; "false" and "return false" give false.
			if (string.IsNullOrEmpty(rule) || rule.ToLower().Equals("true") || rule.ToLower().Equals("return true")) return true;
			if (rule.ToLower().Equals("false") || rule.ToLower().Equals("return false")) return false;

			return js.CalculateFunction(rule.GetShieldScript(true), false);
		}

		private static int GetBorderWidth(IJsEnvironment js, AppearanceData appearanceData)
		{
			return appearanceData.Tile?.Props?.Border?.Options
				?.FirstOrDefault(x => CalculateFunction(js, x.Rule))?.Width ?? 1;
		}

		private static string GetBorderColor(IJsEnvironment js, AppearanceData appearanceData)
		{
			return (appearanceData.Tile?.Props?.Border?.Options?.FirstOrDefault(x => CalculateFunction(js, x.Rule))?.Color) ?? "#000000";
		}

		private static string GetSideColor(IJsEnvironment js, AppearanceData appearanceData)
		{
			return appearanceData.Tile?.Props?.Side?.Options?.FirstOrDefault(x => CalculateFunction(js, x.Rule))?.Color ?? "#FFFFFF";
		}

		/// <summary>
		/// An empty filter matches everything. A filter that throws is logged and counted as no
		/// match, so that record is left out instead of failing the whole build.
		/// </summary>
		private bool IsSuit(CustomInstance instanceFull, string filter)
		{
			try
			{
				return string.IsNullOrEmpty(filter) || _filterCalculationService.IsSuit(
					filter,
					instanceFull,
					_fieldsCache.GetFieldsBy(instanceFull.CoId));
			}
			catch (Exception ex)
			{
				Logger.Error($"IsSuit for '{filter}' throws {ex.Message} {ex.StackTrace}", ex);
				return false;
			}
		}

		private IList<LegendGroup> BuildLegendGroups(int coId, CustomAppearance appearance)
		{
			if (!IsCo2())
				return BuildLegendGroupsCo1(coId, appearance);
			
			return BuildLegendGroupsCo2(appearance);
		}

		/// <summary>
		/// Builds one group named after the model: a "Default" entry for the default colour, then
		/// one entry per rule with a colour. It returns an empty list when there is nothing to
		/// show.
		/// </summary>
		private IList<LegendGroup> BuildLegendGroupsCo1(int coId, CustomAppearance appearance)
		{
			var objectName = GetModelName(coId);
			var items = new List<LegendGroupItem>();
			
			if (!string.IsNullOrEmpty(appearance.DefaultBackgroundColor))
				items.Add(new LegendGroupItem("Default", appearance.DefaultBackgroundColor));

			items.AddRange((appearance.BackgroundColorRules ?? new List<BackgroundColorRule>())
				.Where(rule => !string.IsNullOrEmpty(rule.Color))
				.Select(rule => new LegendGroupItem(rule.NameOnLegend, rule.Color)));

			return items.Count > 0
				? new List<LegendGroup> { new LegendGroup(objectName, items) }
				: new List<LegendGroup>();
		}

		/// <summary>
		/// Builds one group per appearance data entry whose tile background has options, named
		/// after that background, with one item per option.
		/// </summary>
		private IList<LegendGroup> BuildLegendGroupsCo2(CustomAppearance appearance)
		{
			return (appearance.Data ?? new List<AppearanceData>())
				.Select(data => new
				{
					data,
					items = data.Tile?.Props?.Background?.Options
						?.Select(x => new LegendGroupItem(x.Name, x.Color))
						.ToList()
				})
				.Where(a => (a.items?.Count ?? 0) > 0)
				.Select(a => new LegendGroup(a.data.Tile?.Props?.Background?.Name, a.items))
				.ToList();
		}

		/// <summary>
		/// Localized "object.name" for the model, falling back to the object's own name, or to an
		/// empty string if the object is unknown.
		/// </summary>
		private string GetModelName(int coId)
		{
			return _l10NProvider.GetStringFor(
				coId,
				"object.name",
				_objectController.GetCustomObjectBy(coId)?.Name ?? string.Empty);
		}

		private void RaiseNewDataEvent(IList<CalendarEvent> events)
		{
			if (events.Count > 0)
				NewDataEvent?.Invoke(this, new CalendarEventArgs(events));
		}

		private void RaiseLegendItems(IList<LegendGroup> groups)
		{
			LegendItemsEvent?.Invoke(this, new LegendGroupsEventArgs(groups));
		}

		private void RaiseViewActionsGroups(IList<CustomActionPresenterItemsGroup> actions)
		{
			ActionItemsGroupsEvent?.Invoke(this, new ActionPresenterItemsGroupsEventArgs(actions));
		}

		/// <summary>
		/// The UI confirms the time and calls OnDateSelected with the model and date.
		/// </summary>
		private void OnModelSelected(int coId, DateTime date) =>
			ConfirmDate?.Invoke(
				_l10NProvider.GetStringFor("confirm_create_event_for_time", "Do you want to create event for this time?"),
				coId,
				date,
				OnDateSelected);

		/// <summary>
		/// Creates a record for the chosen model at the chosen time. The view id is _viewId for the
		/// main model, the matching child's view id for a child, or 0 if neither matches. It stops
		/// silently when the view, appearance, start field or create action cannot be found. In Co2
		/// mode the first action by Order is used; in Co1 mode it is the first one with the
		/// sysdef_new alias.
		/// </summary>
		private void OnDateSelected(int coId, DateTime date)
		{
			List<ChildIds> childIds;
			List<CustomActionPresenterItemsGroup> actions;
			lock (_listsLock)
			{
				childIds = _childIds.ToList();
				actions = _actions.ToList();
			}

			var viewId = coId == _coId ? _viewId : childIds.FirstOrDefault(x => x.CoId == coId)?.ViewId ?? 0;
			var view = GetView(coId, viewId);
			if (view is null)
				return;

			var appearance = GetAppearance(coId, view.Appearance);
			if (appearance is null)
				return;

			var startDateField = IsCo2() ? GetStartDateFieldForCo2(coId, appearance) : GetStartDateFieldForCo1(coId, appearance);
			if (startDateField is null)
				return;

			var action = actions
				.FirstOrDefault(x => x.CoId == coId)
				?.Items?.OrderBy(x => x.Order)
				.FirstOrDefault(y => IsCo2() || Equals(y.Alias, AliasForCreateAction));
			if (action is null)
				return;
			
			ShowSpinner();

			// The new local instance gets its start field set to the tapped date in Zenralix
			// string form, both as value and as visible value.
			var instance = _instanceController.CreateLocalInstance(coId, viewId, 0, 0, false);
			
			_instanceController.SetCustomFieldsValues(
				coId,
				instance.Id,
				new List<CustomFieldValueHolder>
				{
					new CustomFieldValueHolder
					{
						DynParamId = startDateField.Id,
						FieldAlias = startDateField.Alias,
						FieldType = startDateField.FieldType,
						FieldValue = date.ToZenralixFormatString(),
						FieldVisibleValue = date.ToZenralixFormatString()
					}
				});
			
			_instanceController.SetPredefinedFields(coId, instance.Id);
			// Reloaded after the field writes, so the JS data and HotButtonClick see the start
			// date and the predefined values.
			instance = _instanceController.GetInstanceBy(coId, instance.Id);

			var allFields = _fieldsCache.GetFieldsBy(coId);
			var calculatedFields = _prepareJsHelper.CalculateJsData(instance, allFields);

			// Stored in _js, replacing the environment left there by the last permission check.
			_js = _prepareJsHelper.PrepareJsEnvironment(instance, allFields, ref calculatedFields);

			_viewActionsPresenter.HotButtonClick(
				instance.Id,
				coId,
				action.Id,
				action.ViewId,
				instance.ParentCiId,
				instance.ParentCoId,
				instance.ParentFieldId,
				calculatedFields.ToArray());
		}

		/// <summary>
		/// Uses the appearance's StartAtField id and returns null when the model's fields have no
		/// field with that id.
		/// </summary>
		private ICustomField GetStartDateFieldForCo1(int coId, CustomAppearance appearance)
		{
			var customFields = _fieldsCache.GetFieldsBy(coId);
			var startFieldId = appearance.StartAtField?.Id ?? 0;
			return customFields?.FirstOrDefault(x => x.Id == startFieldId);
		}

		/// <summary>
		/// Picks the first appearance data entry whose Start alias exists among the model's fields,
		/// then returns that field. It returns null when no entry matches.
		/// </summary>
		private ICustomField GetStartDateFieldForCo2(int coId, CustomAppearance appearance)
		{
			var customFields = _fieldsCache.GetFieldsBy(coId);
			var appearanceData = appearance.Data?.FirstOrDefault(x => customFields?.FirstOrDefault(y => y.Alias == x.Start) != null);
			return customFields?.FirstOrDefault(x => x.Alias == appearanceData?.Start);
		}

		/// <summary>
		/// Reads from the cache; on a miss it syncs the model's views synchronously and retries
		/// once, returning null if the view is still missing. GetAppearance and GetPermissionsBy
		/// follow the same pattern.
		/// </summary>
		private CustomView GetView(int coId, int viewId)
		{
			var view = _viewController.GetEntryBy(coId, viewId);
			if (view != null)
				return view;

			_viewController.SyncForCoBySync(coId);
			return _viewController.GetEntryBy(coId, viewId);
		}

		private CustomAppearance GetAppearance(int coId, int resourceId)
		{
			var appearance = _appearanceController.GetEntryBy(coId, resourceId);
			if (appearance != null)
				return appearance;

			_appearanceController.SyncForCoBySync(coId);
			return _appearanceController.GetEntryBy(coId, resourceId);
		}

		private bool IsCo2()
		{
			return GetCoEngine() > 1;
		}

		/// <summary>
		/// Any exception while reading settings, such as a null settings object, counts as engine
		/// 1, which selects Co1 behaviour.
		/// </summary>
		private float GetCoEngine()
		{
			try
			{
				return _remoteSettingsController.GetRemoteSettings().CoEngine;
			}
			catch (Exception)
			{
				return 1f;
			}
		}

		/// <summary>
		/// For example, a duration of 0 gives 120 minutes under engine 2 and 60 under engine 1.
		/// </summary>
		private int GetDuration(int duration)
		{
			if (duration > 0)
				return duration;
			
			return IsCo2() ? DefaultDurationMinutesCo2 : DefaultDurationMinutesCo1;
		}

		/// <summary>
		/// Resolves the target model from the data type and returns nothing when the id is zero or
		/// less. If the model has a field whose alias equals the data's Resource, only local
		/// records where that field equals the current user's profile id are loaded. The data's own
		/// filter is then applied.
		/// </summary>
		private IList<CalendarEvent> GetCalendarEventsFromAppearanceData(int sourceCoId, AppearanceData appearanceData)
		{
			var modelId = GetModelId(appearanceData, sourceCoId);
			if (modelId <= 0)
				return new CalendarEvent[0];
			
			var startAtField = _fieldsCache.GetFieldsBy(modelId)?.FirstOrDefault(x => x.Alias.Equals(appearanceData.Resource));
			var filterConditions = new List<ICondition>();
			if (startAtField != null)
				filterConditions.Add(_instanceConditionFactory.CreateEqualCondition(startAtField.Alias, _userProfileController.UserProfile.Id));

			var recordIds = _instanceController.GetModel().GetLocalInstancesBy(modelId, filterConditions);
			var instances = _instanceController.GetSpecifiedInstances(recordIds, modelId);
			if (instances == null)
				return new CalendarEvent[0];
			
			if (!string.IsNullOrEmpty(appearanceData.Filter))
				instances = instances.Where(x => IsSuit(x, appearanceData.Filter)).ToList();
			
			return BuildCalendarEventsFromRecords(instances, appearanceData);
		}

		/// <summary>
		/// Converts scheduler-supplied instances. Co2 needs matching appearance data and yields
		/// nothing without it, while Co1 builds each event from the appearance itself.
		/// </summary>
		private IList<CalendarEvent> GetCalendarEventsFromRecords(int coId, IList<CustomInstance> instances, CustomAppearance appearance)
		{
			if (IsCo2())
			{
				var appearanceData = GetAppearanceDataBy(coId, appearance);
				return appearanceData != null ? BuildCalendarEventsFromRecords(instances, appearanceData) : new List<CalendarEvent>();
			}

			return instances.Select(instanceFull => TryBuildCalendarEventFromRecord(instanceFull, appearance))
				.Where(@event => @event != null).ToList();
		}

		/// <summary>
		/// For the main model, a "local" data entry is preferred, then a "model" entry naming this
		/// model's alias; any other model only matches a "model" entry.
		/// </summary>
		private AppearanceData GetAppearanceDataBy(int coId, CustomAppearance customAppearance)
		{
			var alias = _objectController.GetCustomObjectBy(coId)?.Alias;
			if (_coId == coId)
				return customAppearance?.Data?.FirstOrDefault(IsLocalType) ??
					   customAppearance?.Data?.FirstOrDefault(data => Equals(data.Type, "model") && Equals(data.Model, alias));
			
			return customAppearance?.Data?.FirstOrDefault(data => Equals(data.Type, "model") && Equals(data.Model, alias));
		}

		private bool IsLocalType(AppearanceData data)
		{
			return Equals(data.Type, "local");
		}

		/// <summary>
		/// Co1 event builder. It returns null when the resource fields are missing, when no start
		/// field is configured, when the start value is empty, or when the event has zero or
		/// negative length. A missing end means one hour: a start at 10:00 ends at 11:00, and a
		/// given end of 09:00 drops the event.
		/// </summary>
		private CalendarEvent TryBuildCalendarEventFromRecord(CustomInstance instance, CustomAppearance appearance)
		{
			if (!MatchAppearanceResource(instance, appearance.Resource))
				return null;

			if (appearance.StartAtField is null)
				return null;

			var startParam = instance.DynamicParams.FirstOrDefault(x => Equals(x.Id, appearance.StartAtField.Id));

			if (startParam is null || string.IsNullOrEmpty(startParam.Value))
				return null;

			var start = startParam.Value.ToDateTime();

			var endParam = instance.DynamicParams.FirstOrDefault(x => Equals(x.Id, appearance.EndAtField?.Id));

			var end = endParam is null || string.IsNullOrEmpty(endParam.Value) ? start.AddHours(1) : endParam.Value.ToDateTime();

			if (DateTime.Compare(start, end) >= 0)
				return null;

			return new CalendarEvent
			{
				Id = instance.Id,
				CoId = instance.CoId,
				Title = GetTitle(instance, appearance.TextRules),
				BgColor = GetColor(instance, appearance),
				BorderWidth = 0,
				BorderColor = string.Empty,
				StartDate = start,
				EndDate = end
			};
		}

		/// <summary>
		/// Co2 event builder, matching start and end by alias instead of field id. For a start at
		/// 10:00 with no end and Duration 0 under engine 2, the event ends at 12:00. Each record
		/// gets its own JS environment, which the tile rules are evaluated in.
		/// </summary>
		private IList<CalendarEvent> BuildCalendarEventsFromRecords(IList<CustomInstance> instances, AppearanceData appearanceData)
		{
			var eventsList = new List<CalendarEvent>();
			foreach (var instanceFull in instances)
			{
				var startParam = instanceFull.DynamicParams.FirstOrDefault(x => Equals(x.Alias, appearanceData.Start));

				if (startParam is null || string.IsNullOrEmpty(startParam.Value))
					continue;

				var start = startParam.Value.ToDateTime();

				var endParam = instanceFull.DynamicParams.FirstOrDefault(x => Equals(x.Alias, appearanceData.End));

				var end = endParam is null || string.IsNullOrEmpty(endParam.Value) ? start.AddMinutes(GetDuration(appearanceData.Duration)) : endParam.Value.ToDateTime();

				if (DateTime.Compare(start, end) >= 0)
					continue;

				var js = PrepareJsEnvironment(instanceFull);
				eventsList.Add(new CalendarEvent
				{
					Id = instanceFull.Id,
					CoId = instanceFull.CoId,
					Title = GetTitle(instanceFull, appearanceData.Tile?.Rows ?? ""),
					BgColor = GetBackgroundColor(js, appearanceData),
					BorderWidth = GetBorderWidth(js, appearanceData),
					BorderColor = GetBorderColor(js, appearanceData),
					SideColor = GetSideColor(js, appearanceData),
					StartDate = start,
					EndDate = end
				});
				// The per-record environment is released once all four tile properties have been
				// computed.
				js.Dispose();
			}

			return eventsList;
		}

		/// <summary>
		/// Builds a fresh environment from the instance's calculated field data; it does not touch
		/// _js.
		/// </summary>
		private IJsEnvironment PrepareJsEnvironment(CustomInstance instance)
		{
			var fields = _fieldsCache.GetFieldsBy(instance.CoId);
			var calculatedFields = _prepareJsHelper.CalculateJsData(instance, fields);
			return _prepareJsHelper.PrepareJsEnvironment(instance, fields, ref calculatedFields);
		}

		/// <summary>
		/// "local" means the source model, and "model" looks up the model by its alias. Anything
		/// else, or an unknown alias, gives -1, which callers treat as no model.
		/// </summary>
		private int GetModelId(AppearanceData appearanceData, int sourceModelId)
		{
			return appearanceData.Type switch
			{
				"local" => sourceModelId,
				"model" when !string.IsNullOrEmpty(appearanceData.Model) => _objectController
					.GetCustomObjectBy(appearanceData.Model)?.Id ?? -1,
				_ => -1
			};
		}
		
		/// <summary>
		/// A record needs syncing when it is missing locally or its local Time is older than the
		/// scheduler's LastUpdateTime. All such records are synced in one call, which is passed
		/// RecordsLimit.
		/// </summary>
		private void SyncSchedulerRecordsIfNeed(USchedulerItem schedulerItem)
		{
			var records = schedulerItem?.Records;
			if (records is null)
				return;

			var idsForSync = records
				.Where(record =>
				{
					var instance = _instanceController.GetInstanceBy(schedulerItem.CoId, record.Id);
					return instance is null || instance.Time < record.LastUpdateTime;
				})
				.Select(x => x.Id)
				.ToList();

			if (idsForSync.Count > 0)
				_instanceController.SyncInstancesForSync(idsForSync, schedulerItem.CoId, RecordsLimit);
		}

		/// <summary>
		/// The title is the localized view name under the key "views.{id}.name", with a subtitle of
		/// "Offline" or the last-sync text. That text is built from the current local time in whole
		/// seconds and the server's current time.
		/// </summary>
		private void BuildAndUpdateTitle()
		{
			Logger.Trace("BuildAndUpdateTitle called");
			var view = GetView(_coId, _viewId);
			var name = _l10NProvider.GetStringFor(_coId, $"views.{view?.Id}.name", view?.Name);
			var lastSync = _l10NProvider.GetStringFor("offline", "Offline");
			if (IsInternetConnectionAvailable)
				lastSync = (DateTime.Now.Ticks / TimeSpan.TicksPerSecond).ToLastSyncDateFormat(_serverTimeProvider.CurrentTime);
			UpdateTitle(name, lastSync);
		}

		/// <summary>
		/// Any status other than NotReachable counts as online.
		/// </summary>
		private bool IsInternetConnectionAvailable => _internetConnectionChecker.RemoteHostStatus() != NetworkConnectionStatuses.NotReachable;

		/// <summary>
		/// Rebuilds _js for the model and view, since the permission rules below are evaluated in
		/// it. Online, the update permission alone is enough; offline, both create and update must
		/// pass.
		/// </summary>
		private bool HasPermissionForCreate(int coId, int viewId)
		{
			_js = BuildJsEnvironment(coId, viewId);

			return IsInternetConnectionAvailable
				? HasPermissionByName(PermissionNames.instance_update.GetDescription(), coId)
				: HasPermissionByName(PermissionNames.instance_create.GetDescription(), coId) &&
				  HasPermissionByName(PermissionNames.instance_update.GetDescription(), coId);
		}

		/// <summary>
		/// A model with no permission entry of that name is allowed. Otherwise the entry's rule
		/// decides, evaluated in _js with false as the second argument.
		/// </summary>
		private bool HasPermissionByName(string name, int coId)
		{
			var permission = GetPermissionsBy(coId)
				.FirstOrDefault(x => x.Action == name);

			return permission is null || _js.CalculateFunction(permission.Rule, false);
		}

		private IList<CustomPermission> GetPermissionsBy(int coId)
		{
			var permissions = _permissionController.GetEntriesBy(coId);
			if (permissions.Count > 0)
				return permissions;
			
			_permissionController.SyncForCoBySync(coId);
			return _permissionController.GetEntriesBy(coId);
		}
		
		/// <summary>
		/// The environment is configured with the model, the view as the creating view, and the
		/// "calendar" UI type.
		/// </summary>
		private IJsEnvironment BuildJsEnvironment(int coId, int viewId)
		{
			var builderConfig = _jsEnvironmentBuilder.GetEmptyConfiguration()
				.SetCustomObjectId(coId)
				.SetCreatedViewId(viewId)
				.SetUiType("calendar");

			return _jsEnvironmentBuilder.Build(builderConfig);
		}

		private static void NullAction(int coId, int ciId, int viewId, CustomInstance instance) =>
			Logger.Debug($"NullAction for coId={coId}, ciId={ciId}, viewId={viewId}");

		private static void NullAction(int arg1, int arg2, string arg3, string arg4, string arg5, int arg6, FormModes arg7) =>
			Logger.Debug("NullAction for OpenMap");
	}
}
