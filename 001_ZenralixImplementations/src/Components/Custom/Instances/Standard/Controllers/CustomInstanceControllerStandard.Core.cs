using System.Collections.Concurrent;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;

/// <summary>
/// The core part of the record controller: its dependencies, server commands and events. The
/// other parts hold the record operations.
/// </summary>
public partial class CustomInstanceControllerStandard
{
    private const string HttpParams = "params";
    private const string HttpCommandInstancesUpdates = "custom_instances/updates";
    private const string HttpCommandGetUpdateInstances = "custom_instances/by_date";
    private const string HttpCommandGetDeletedInstances = "custom_instances/check_deleted";
    private const string HttpCommandGetDeletedInstancesV2 = "custom_instances/deleted";
    private const string HttpCommandSyncInstances = "custom_instances/show";
    private const string HttpCommandInstancesHashes = "custom_instances/hashes";
    private const string HttpCommandInstancesArchives = "custom_instances/archives";
    private const string HttpCommandInstanceCreate = "custom_instances/create";
    private const string HttpCommandInstanceUpdate = "custom_instances/update";
    private const string HttpCommandInstanceDelete = "custom_instances/delete";
    private const string HttpCommandInstanceAction = "custom_instances/action";
    private const string HttpCommandGlobalInstanceAction = "custom_instances/global_action";
    private const string HttpCommandInstanceFieldsAutocomplete = "custom_instances/fields/autocomplete";
    private const string HttpCommandInstanceFieldsGetRtl = "custom_instances/fields/rtl";
    private const string HttpCommandInstanceFieldsReference = "custom_instances/fields/reference";
    private const string HttpCommandInstanceFieldsJournal = "custom_instances/fields/journal";
    private const string HttpCommandFind = "custom_instances/find";
    private const string HttpCommandInstanceCreateAttachments = "custom_instances/attachments/create";
    private const string HttpCommandInstanceDuplicateAttachments = "custom_instances/attachments/duplicate";
    private const string HttpCommandInstanceLinkAttachments = "custom_instances/attachments/link";
    private const string HttpCommandInstanceDeleteAttachments = "custom_instances/attachments/delete";
    private const string HttpCommandInstanceCreateComments = "custom_instances/comments/create";

    private const int SyncInstancesLimit = 100;
    private const int RequestDeletedInstancesLimit = 500;
    private const string DefaultErrorMessage = "The server could not complete the operation";
    private const string DefaultOfflineErrorMessage = "No connection to the server";

    private readonly ICustomInstanceModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly ICustomFieldController _customFieldController;
    private readonly ICustomFieldAuditController _customFieldAuditController;
    private readonly ICustomInstanceViewController _customInstanceViewController;
    private readonly ICustomObjectController _customObjectController;
    private readonly IFileTransmissionManager _fileTransmissionManager;
    private readonly ILocationProvider _locationProvider;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly IStorageManager _storageManager;
    private readonly IUserProfileController _userProfileController;

    // Request parameters kept under the reply id until the reply is handled.
    private readonly ConcurrentDictionary<int, object> _replyParams = new();
    private NetOperation _statusesNetOperation;

    public CustomInstanceControllerStandard(ICustomInstanceModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder,
        ICustomFieldController customFieldController, ICustomFieldAuditController customFieldAuditController,
        ICustomInstanceViewController customInstanceViewController, ICustomObjectController customObjectController,
        IFileTransmissionManager fileTransmissionManager, ILocationProvider locationProvider,
        IRemoteSettingsController remoteSettingsController, IServerTimeProviderReadOnly serverTimeProvider,
        IStorageManager storageManager, IUserProfileController userProfileController)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _customFieldController = customFieldController;
        _customFieldAuditController = customFieldAuditController;
        _customInstanceViewController = customInstanceViewController;
        _customObjectController = customObjectController;
        _fileTransmissionManager = fileTransmissionManager;
        _locationProvider = locationProvider;
        _remoteSettingsController = remoteSettingsController;
        _serverTimeProvider = serverTimeProvider;
        _storageManager = storageManager;
        _userProfileController = userProfileController;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public ICustomInstanceModelReadOnly GetModel() => _model;
}
