using System;
using System.Collections.Generic;
using Zenralix.Implementations.Components.Compilations.Standard.Models;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Compilations.Controllers;
using Zenralix.Interfaces.Components.Compilations.Models;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;
using Zenralix.Interfaces.Components.Compilations.ParametrsForNetRequests;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Templates.Controllers;
using static Zenralix.Interfaces.Components.ActivityEvents.Models.ActivityEvent;

namespace Zenralix.Implementations.Components.Compilations.Standard.Controllers;

/// <summary>
/// Keeps the compilations events name current: a compilation is fetched (compilations) when it
/// is not stored or its hash changed, then its parent and action templates. Requests are made and
/// waited for on the caller's thread; ResourceItemAccessStatusChangeEvent tells each outcome.
/// </summary>
public class CompilationControllerStandard : ICompilationController
{
    private const string HttpParams = "params";
    private const string HttpCommandCompilations = "compilations";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CompilationControllerStandard>();

    private readonly ICompilationModel _model;
    private readonly ITemplateController _templateController;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;

    public CompilationControllerStandard(
        ICompilationModel model,
        ITemplateController templateController,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory parserFactory)
    {
        _model = model;
        _templateController = templateController;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public ICompilationModelReadOnly CompilationModel => _model;

    /// <summary>
    /// A stored compilation with the head's hash only has its templates checked.
    /// </summary>
    public void CheckForUpdate(ICompilationHead compilationHead, ResourcePriority priority = ResourcePriority.BackGround)
    {
        var stored = _model.GetCompilationBy(compilationHead.Id);
        // A missing compilation or a changed hash is fetched again. SyncCompilation then checks
        // its templates, so the return keeps them from being checked twice.
        if (stored == null || stored.Hash != compilationHead.Hash)
        {
            SyncCompilation(compilationHead, priority);
            return;
        }

        SyncTemplates(stored, priority);
    }

    public void SyncCompilation(ICompilationHead compilationHead, ResourcePriority priority = ResourcePriority.BackGround)
    {
        SyncCompilation(compilationHead.Id, priority);
    }

    public void SyncCompilation(int compilationId, ResourcePriority priority = ResourcePriority.BackGround)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = HttpCommandCompilations;
        requestData.Parser = _parserFactory.Build();
        // Only Hight becomes a high request priority; every other value is sent as background.
        requestData.Priority = priority == ResourcePriority.Hight ? RequestPriority.High : RequestPriority.Background;
        requestData.AddHttpParams(HttpParams, new SyncCompilation { Id = compilationId });

        var task = _netManager.PerformRequestAsync(requestData);
        // Waits on the caller's thread, so a caller with many heads syncs them one after another.
        task.Wait();
        var reply = task.Result;

        // Stays Error when the reply is not OK or holds no compilation.
        var status = ResourceAccess.Error;
        if (reply.Status == NetOperation.Ok && reply.GetParsData<CompilationOrderStandard>() is { } compilation)
        {
            // Stored before its templates are synced. The event for this compilation is raised
            // only after every template sync has returned.
            _model.AddCompilation(compilation);
            SyncTemplates(compilation, priority);
            status = ResourceAccess.Success;
        }
        else
        {
            Logger.Debug($"SyncCompilation {compilationId}: {reply.Status} {reply.ErrorMessage}");
        }

        // Raised once per request, whether it succeeded or not, with the compilation id as the
        // item id.
        ResourceItemAccessStatusChangeEvent?.Invoke(this,
            new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(compilationId, status, reply.ErrorMessage ?? string.Empty)));
    }

    public List<FlexBase> Build(ICompilationHead compilationHead)
    {
        return _model.Build(compilationHead);
    }

    private void SyncTemplates(ICompilationOrder compilation, ResourcePriority priority)
    {
        // The parent is synced first, then the actions in list order.
        if (compilation.Parent != null)
        {
            // A null template hash is passed as an empty string.
            _templateController.SyncTemplate(compilation.Parent.Id, compilation.Parent.Hash ?? string.Empty, priority);
        }

        foreach (var action in compilation.CompilationActions)
        {
            _templateController.SyncTemplate(action.Id, action.Hash ?? string.Empty, priority);
        }
    }
}
