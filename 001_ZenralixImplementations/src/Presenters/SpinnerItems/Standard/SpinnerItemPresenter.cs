/*
 * Builds and maintains the list of selectable view entries (spinner items) for one custom object.
 * PrepareSpinnerViewData records the object id, subscribes to view access-status changes and runs
 * a locked build. The build fetches the object's views, orders them by the remote engine setting
 * and filters them with scripts run in a JS environment created for that build, then raises
 * CompleteSpinnerViewDataEvent. When no views exist yet, it shows a loading item and starts a
 * background sync; a second empty build for the same object shows a "no available views" item
 * instead. UpdateSpinnerViewData relabels one item, may store it as the last active view, and
 * raises UpdateSpinnerViewDataEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationStateResources;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.SpinnerItems;
using Zenralix.Interfaces.Presenters.SpinnerItems.Beans;
using Zenralix.Interfaces.Presenters.SpinnerItems.EventsArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

namespace Zenralix.Implementations.Presenters.SpinnerItems.Standard;

public class SpinnerItemPresenter : ISpinnerItemPresenter
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SpinnerItemPresenter>();
    private readonly ICustomViewController _customViewController;
    private readonly ICustomObjectController _customObjectController;
    private readonly ICustomPermissionController _customPermissionController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IJsUiActionsPresenter _jsUiActionsPresenter;
    private readonly ICustomInstanceNotificationController _notificationController;
    private readonly IL10NProvider _l10NProvider;
    private readonly IApplicationStateResource _applicationStateResource;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly IRemoteSettingsController _remoteSettingsController;

    /// <summary>
    /// Object id from the last PrepareSpinnerViewData call, used for localization keys and for
    /// rebuilds; it keeps the raw value even when the build falls back to another object id.
    /// </summary>
    private int _coId;
    /// <summary>
    /// One list instance is cleared and refilled by every build, so callers holding the returned
    /// reference or event arguments see later rebuilds.
    /// </summary>
    private readonly IList<SpinnerItem> _spinnerItems;
    /// <summary>
    /// Object id for which a background sync was started after an empty view list; reset to 0 once
    /// the following build for that id is also empty.
    /// </summary>
    private int _lastSyncCoId;

    private bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.NoInternet;
    /// <summary>
    /// Serializes builds started by PrepareSpinnerViewData and by the access-status event handler,
    /// since both clear and refill the shared list.
    /// </summary>
    private readonly object _buildGate = new object();

    public SpinnerItemPresenter(
        ICustomObjectController customObjectController,
        ICustomPermissionController customPermissionController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        ICustomViewController customViewController,
        IJsUiActionsPresenter jsUiActionsPresenter,
        ICustomInstanceNotificationController notificationController,
        IL10NProvider l10NProvider,
        IApplicationStateResource applicationStateResource,
        IInternetConnectionChecker internetConnectionChecker,
        IRemoteSettingsController remoteSettingsController
    )
    {
        _customViewController = customViewController;
        _customObjectController = customObjectController;
        _customPermissionController = customPermissionController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _jsUiActionsPresenter = jsUiActionsPresenter;
        _notificationController = notificationController;
        _l10NProvider = l10NProvider;
        _applicationStateResource = applicationStateResource;
        _internetConnectionChecker = internetConnectionChecker;
        _remoteSettingsController = remoteSettingsController;
        _spinnerItems = new List<SpinnerItem>();
    }

    public event EventHandler<SpinnerViewItemsArgs> CompleteSpinnerViewDataEvent;
    public event EventHandler<SpinnerViewItemsArgs> UpdateSpinnerViewDataEvent;

    /// <summary>
    /// A positive stored value wins; otherwise the first item's id is used, so a list holding only
    /// a placeholder item yields -1, as does an empty list.
    /// </summary>
    public int LastActiveView => _applicationStateResource.GetLastActiveView(_coId) > 0
        ? _applicationStateResource.GetLastActiveView(_coId)
        : _spinnerItems.FirstOrDefault()?.Id ?? -1;

    public IList<SpinnerItem> PrepareSpinnerViewData(int coId)
    {
        _coId = coId;

        // Removing before adding keeps exactly one subscription when this method is called
        // repeatedly.
        _customViewController.ResourceItemAccessStatusChangeEvent -= OnItemAccessStatusChange;
        _customViewController.ResourceItemAccessStatusChangeEvent += OnItemAccessStatusChange;

        BuildSpinnerItems(coId);

        return _spinnerItems;
    }

    public void UpdateSpinnerViewData(int coId, int viewId)
    {
        try
        {
            // An empty list means no build has run yet, so there is nothing to relabel.
            if (_spinnerItems.Count == 0)
            {
                return;
            }

            var views = _customViewController.GetEntriesBy(coId);

            CustomView viewForUpdate = null;
            // ForEach assigns on every match, so the last view with this id is the one used.
            views.ToList().ForEach(item =>
            {
                if (item.Id == viewId)
                {
                    viewForUpdate = item;
                }
            });

            if (viewForUpdate != null)
            {
                _spinnerItems.ToList().ForEach(item =>
                {
                    if (item.Id == viewId)
                    {
                        var itemName = _l10NProvider.GetStringFor(_coId, $"views.{viewId}.name", viewForUpdate.Name);
                        item.SetName(itemName);
                    }
                });
            }

            var view = views.FirstOrDefault(item => item.Id == viewId);
            // Only list and form views are stored as the last active view; map and HTML views are
            // shown but never recorded here.
            if (view != null && (view.ViewType == CustomViewType.List || view.ViewType == CustomViewType.Form))
            {
                _applicationStateResource.UpdateLastActiveView(_coId, viewId);
            }

            // Raised even when no view matched the id, so listeners get the unchanged list.
            RaiseUpdateSpinnerViewDataEvent(_spinnerItems);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
    }

    private void AddLoadingSpinnerItem()
    {
        // Placeholder with id -1 and all flags false, the same shape as the "no available views"
        // item.
        _spinnerItems.Add(new SpinnerItem(_l10NProvider.GetStringFor("loading", "Loading..."), -1, false, false, false));
    }

    private void BuildSpinnerItems(int coId)
    {
        lock (_buildGate)
        {
            BuildSpinnerItemsUnsafe(coId);
        }
    }

    private void BuildSpinnerItemsUnsafe(int coId)
    {
        IJsEnvironment js = null;
        try
        {
            // A missing id falls back to the first visible non-system object, or -1 when there is
            // none.
            if (coId <= 0)
            {
                coId = GetFirstOrDefaultCoId();
            }

            var views = GetViewsFor(coId);

            // Cleared before the empty check so stale items from another object never remain.
            _spinnerItems.Clear();
            if (views == null || views.Count == 0)
            {
                // A second empty result for the object that was just synced ends the wait: the
                // placeholder switches to "no available views" and the handler is detached.
                if (_lastSyncCoId == coId)
                {
                    _lastSyncCoId = 0;
                    AddNoAvailableViewsItem();
                    _customViewController.ResourceItemAccessStatusChangeEvent -= OnItemAccessStatusChange;
                    RaiseCompleteSpinnerViewDataEvent(_spinnerItems);
                }
                else
                {
                    // First empty result: remember the id and sync in the background without
                    // awaiting. The handler stays attached, so a later access-status change
                    // rebuilds using the stored object id.
                    _lastSyncCoId = coId;
                    AddLoadingSpinnerItem();
                    _ = Task.Factory.StartNew(() => _customViewController.SyncForCoBySync(coId));
                }
                return;
            }
            js = ConfigJsEnvironment(coId);

            _customPermissionController.GetEntriesBy(coId);

            foreach (var view in views)
            {
                // A failing script or lookup is logged and skips only this view, not the whole
                // build.
                try
                {
                    if (IsSupportedType(view) && IsVisible(view, js) && IsHasAccessByCondition(view, js))
                    {
                        _spinnerItems.Add(new SpinnerItem(GetDisplayName(coId, view), view.Id, IsEditable(js, view), view.CanOpenForm,
                            view.DisplayEditIcon));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                }
            }

            if (_spinnerItems.Count == 0)
            {
                AddNoAvailableViewsItem();
            }
            else
            {
                // Seeds the last active view only when real items were added.
                DefaultUpdateLastActiveView(coId, views);
            }

            // Detached after a finished build, so access-status changes trigger rebuilds only
            // while a sync is pending or after a failed build.
            _customViewController.ResourceItemAccessStatusChangeEvent -= OnItemAccessStatusChange;
            RaiseCompleteSpinnerViewDataEvent(_spinnerItems);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
        finally
        {
            // Runs on every path; js is still null when the method returned before the environment
            // was built.
            js?.Dispose();
        }
    }

    private void DefaultUpdateLastActiveView(int coId, IList<CustomView> views)
    {
        // Seeds only when the stored value is negative, so an existing choice or a stored 0 is
        // kept.
        if (_applicationStateResource.GetLastActiveView(coId) >= 0 || _spinnerItems == null || views == null)
        {
            return;
        }

        // Takes the first item whose view is not a map view. If none qualifies, FirstOrDefault
        // returns 0 and nothing is stored; for example, items [Map 5, List 7] give 7.
        var viewId = _spinnerItems
            .Select(x => x.Id)
            .FirstOrDefault(id => views.Any(v => v.Id == id && !IsMapView(v)));

        if (viewId > 0)
        {
            _applicationStateResource.UpdateLastActiveView(coId, viewId);
        }
    }

    private IList<CustomView> GetViewsFor(int coId)
    {
        // Engine values below 2 sort by ascending Order and higher values by descending Order,
        // with name as the tie-break; a null result from the controller stays null.
        var orderedList = GetCoEngine() < 2
            ? _customViewController.GetEntriesBy(coId)?
                .OrderBy(v => v.Order).ThenBy(v => v.Name)
            : _customViewController.GetEntriesBy(coId)?
                .OrderByDescending(v => v.Order).ThenBy(v => v.Name);

        return orderedList?.ToList();
    }

    private static bool IsMapView(CustomView view) => view.ViewType == CustomViewType.Map || view.ViewType == CustomViewType.InfoMap;

    private IJsEnvironment ConfigJsEnvironment(int coId)
    {
        return _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration()
            .SetAlert(_jsUiActionsPresenter.AlertAction)
            .SetConfirm(_jsUiActionsPresenter.ConfirmFunc)
            .SetPrompt(_jsUiActionsPresenter.PromptFunc)
            .SetGetAccurateCoordinates(_jsUiActionsPresenter.GetAccurateCoordinatesFunc)
            .SetAskActualCoordinates(_jsUiActionsPresenter.AskActualCoordinatesFunc)
            .SetQrBarcodeScannerFunc(_jsUiActionsPresenter.QrBarcodeScannerFunc)
            .SetSignatureFunc(_jsUiActionsPresenter.SignatureFunc)
            .SetOpenListDialogFunc(_jsUiActionsPresenter.OpenListDialogFunc)
            .SetOpenPickRecordDialogFunc(_jsUiActionsPresenter.OpenPickRecordDialogFunc)
            .SetOpenFormAndWaitResultFunc(_jsUiActionsPresenter.OpenFormAndWaitResultFunc)
            .SetCustomObjectId(coId)
        );
    }

    private static bool IsSupportedType(CustomView view)
    {
        return view.ViewType == CustomViewType.List
               || view.ViewType == CustomViewType.Form
               || view.ViewType == CustomViewType.HTML
               || IsMapView(view);
    }

    private static bool IsVisible(CustomView view, IJsEnvironment js)
    {
        // An empty visibility rule means visible; otherwise the script decides.
        return string.IsNullOrEmpty(view.ScriptVisibilityRule) ||
               js.CalculateFunction(view.ScriptVisibilityRule);
    }

    private static bool IsHasAccessByCondition(CustomView view, IJsEnvironment js)
    {
        // Unlike visibility, an empty condition script denies access, so views without one are
        // never listed.
        return !string.IsNullOrEmpty(view.ConditionScript) &&
               js.CalculateFunction(view.ConditionScript);
    }

    private bool IsEditable(IJsEnvironment js, CustomView view)
    {
        // Newer engines (above 1) evaluate the cell edit script; older ones use the view's stored
        // flag.
        return GetCoEngine() > 1
            ? js.CalculateFunction(view.CellEditCondition)
            : view.IsEditable;
    }

    private string GetDisplayName(int coId, CustomView view)
    {
        // Badges appear only on list views under engines below 2; for example, a "Tasks" view with
        // 3 notifications is shown as "Tasks (3)".
        var badgeCount = view.ViewType == CustomViewType.List && GetCoEngine() < 2
            ? _notificationController.GetInstanceNotificationsCountBy(coId, view.Id)
            : 0;

        // The localization key uses the stored object id, while the badge count uses the id passed
        // in, which differ when the build fell back to another object.
        string displayName = _l10NProvider.GetStringFor(_coId, $"views.{view.Id}.name", view.Name);
        return badgeCount > 0
            ? $"{displayName} ({badgeCount})"
            : displayName;
    }

    private float GetCoEngine()
    {
        try
        {
            // Any failure while reading the settings is treated as engine 1, the ascending-order,
            // badge-enabled path.
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch (Exception)
        {
            return 1;
        }
    }

    private int GetFirstOrDefaultCoId()
    {
        var customObjects = _customObjectController.GetCustomObjects();
        if (customObjects != null && customObjects.Count > 0)
        {
            // Matches only objects whose visibility rule is exactly the string "true" and that are
            // not system objects.
            var coItem = customObjects.FirstOrDefault(co => co.JsVisibilityRule == "true" && !co.System);
            if (coItem != null)
            {
                return coItem.Id;
            }
        }

        return -1;
    }

    private void AddNoAvailableViewsItem()
    {
        _spinnerItems.Add(new SpinnerItem(_l10NProvider.GetStringFor("no_available_views", "No available views"), -1, false, false, false));
    }

    private bool HasPermissionForUpdate(IJsEnvironment js, IList<CustomPermission> permissions)
    {
        // Chooses the offline or online edit-navigation permission name from the current
        // connection status.
        return HasPermissionByName(js, permissions, IsOffline
            ? PermissionNames.OfflineEditNavigation.GetDescription()
            : PermissionNames.EditNavigation.GetDescription());
    }

    private static bool HasPermissionByName(IJsEnvironment js, IList<CustomPermission> permissions, string name)
    {
        var permission = permissions.FirstOrDefault(x => x.Action == name);
        // A missing permission counts as granted; a present one is decided by its rule script.
        return permission == null || js.CalculateFunction(permission.Rule);
    }

    private void OnItemAccessStatusChange(object sender, StatusesResourceItemAccessEventArgs arg)
    {
        // Rebuilds for the stored object id, not the id the build may have fallen back to.
        BuildSpinnerItems(_coId);
    }

    private void RaiseCompleteSpinnerViewDataEvent(IList<SpinnerItem> spinnerItems)
    {
        // The arguments wrap the shared list instance itself, so listeners see later rebuilds
        // through it.
        CompleteSpinnerViewDataEvent?.Invoke(this, new SpinnerViewItemsArgs(spinnerItems));
    }

    private void RaiseUpdateSpinnerViewDataEvent(IList<SpinnerItem> spinnerItems)
    {
        UpdateSpinnerViewDataEvent?.Invoke(this, new SpinnerViewItemsArgs(spinnerItems));
    }
}
