using Newtonsoft.Json;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.CustomObjectsList;
using Zenralix.Interfaces.Presenters.CustomObjectsList.Beans;

namespace Zenralix.Implementations.Presenters.CustomObjectsList.Standard;

/// <summary>
/// The list of custom objects the user may open, in the order the tab bar uses, with the user's
/// favourites. An object is listed when it is not a system object, its visibility rule, access
/// script and access permission pass, and one of its list, page or HTML views passes its scripts.
/// The list is built again whenever the objects or their permissions change.
/// </summary>
public class CustomObjectsListPresenter : ICustomObjectsListPresenter
{
    private const string KeyFavorites = "FavoriteCustomObjects";
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectsListPresenter>();

    private readonly ICustomObjectController _customObjectController;
    private readonly ICustomViewController _customViewController;
    private readonly ICustomPermissionController _customPermissionController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IUserProfileController _userProfileController;
    private readonly IL10NProvider _l10NProvider;
    private readonly ISettings _settings;
    private readonly object _locker = new();
    private readonly object _loadLocker = new();
    private IReadOnlyList<CustomObjectItem> _items = [];

    public CustomObjectsListPresenter(ICustomObjectController customObjectController,
        ICustomViewController customViewController,
        ICustomPermissionController customPermissionController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IRemoteSettingsController remoteSettingsController,
        IUserProfileController userProfileController,
        IL10NProvider l10NProvider,
        ISettings settings)
    {
        _customObjectController = customObjectController;
        _customViewController = customViewController;
        _customPermissionController = customPermissionController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _remoteSettingsController = remoteSettingsController;
        _userProfileController = userProfileController;
        _l10NProvider = l10NProvider;
        _settings = settings;

        _customObjectController.ResourceAccessStatusChangeEvent += OnResourceAccessStatusChangeEvent;
        _customPermissionController.ResourceAccessStatusChangeEvent += OnResourceAccessStatusChangeEvent;
        _userProfileController.LoginStateChangeEvent += (_, _) => IsLoaded = false;
    }

    public event EventHandler SourceUpdatedEvent;

    public bool IsLoaded { get; private set; }

    public IReadOnlyList<CustomObjectItem> GetVisibleObjects()
    {
        lock (_locker)
        {
            return _items;
        }
    }

    /// <summary>
    /// Builds the list on a background task and raises SourceUpdatedEvent when it is done.
    /// </summary>
    public void RequestLoad()
    {
        Task.Factory.StartNew(Load);
    }

    /// <summary>
    /// Adds the object to the user's favourites or takes it out; they are kept in the settings per
    /// user and server.
    /// </summary>
    public void ToggleFavorite(int id)
    {
        lock (_locker)
        {
            var favorites = GetFavorites();
            if (!favorites.Remove(id))
            {
                favorites.Add(id);
            }

            _settings.PutSettings(FavoritesKey, JsonConvert.SerializeObject(favorites));
            _items = _items.Select(x => new CustomObjectItem(x.Id, x.Name, favorites.Contains(x.Id))).ToList();
        }

        SourceUpdatedEvent?.Invoke(this, EventArgs.Empty);
    }

    private string FavoritesKey => $"{KeyFavorites}_{_settings.Host}_{_userProfileController.UserProfile?.Id}";

    private HashSet<int> GetFavorites()
    {
        var json = _settings.GetSettings(FavoritesKey, string.Empty) as string;
        return string.IsNullOrEmpty(json) ? [] : JsonConvert.DeserializeObject<HashSet<int>>(json) ?? [];
    }

    /// <summary>
    /// Builds run one at a time, so the last one started after a change has the last word.
    /// </summary>
    private void Load()
    {
        lock (_loadLocker)
        {
            LoadUnsafe();
        }
    }

    private void LoadUnsafe()
    {
        try
        {
            var customObjects = _customObjectController.GetCustomObjects();
            var sorted = GetCoEngine() >= 2f
                ? customObjects.OrderByDescending(o => o.Order)
                : customObjects.OrderBy(o => o.Order);
            var visible = sorted.Where(IsVisible).ToList();
            lock (_locker)
            {
                var favorites = GetFavorites();
                _items = visible.Select(co => new CustomObjectItem(co.Id,
                    _l10NProvider.GetStringFor(co.Id, "object.plural", co.Plural ?? co.Singular ?? co.Name),
                    favorites.Contains(co.Id))).ToList();
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Building the objects list failed: {e.Message}", e);
        }

        IsLoaded = true;
        SourceUpdatedEvent?.Invoke(this, EventArgs.Empty);
    }

    private bool IsVisible(CustomObject co)
    {
        if (co == null || co.System)
        {
            return false;
        }

        using var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(co.Id));
        if (!js.CalculateFunction(co.JsVisibilityRule ?? "true") || !js.CalculateFunction(co.AccessScript ?? "true"))
        {
            return false;
        }

        // No access permission entry means access is granted.
        var access = _customPermissionController.GetEntriesBy(co.Id)
            .FirstOrDefault(x => x.Action == PermissionNames.access.GetDescription());
        if (access != null && !js.CalculateFunction(access.Rule))
        {
            return false;
        }

        return _customViewController.GetEntriesBy(co.Id)
            .Where(v => v.ViewType is CustomViewType.Client or CustomViewType.Custom or CustomViewType.HTML)
            .Any(v => js.CalculateFunction(v.ConditionScript) && js.CalculateFunction(v.ScriptVisibilityRule));
    }

    /// <summary>
    /// Any failure reading remote settings is treated as engine 1.0.
    /// </summary>
    private float GetCoEngine()
    {
        try
        {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch (Exception)
        {
            return 1.0f;
        }
    }

    /// <summary>
    /// A finished sync of the objects or their permissions rebuilds a list that was loaded.
    /// </summary>
    private void OnResourceAccessStatusChangeEvent(object sender, StatusesResourceAccessEventArgs args)
    {
        if (IsLoaded && args.Value.IsOk())
        {
            RequestLoad();
        }
    }
}
