using System;
using System.Collections.Generic;
using Zenralix.Implementations.Components.Templates.Standard.Models;
using Zenralix.Implementations.Components.Templates.Standard.ParametersForNetRequests;
using Zenralix.Implementations.Components.Templates.Standard.Parsers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Templates.Controllers;
using Zenralix.Interfaces.Components.Templates.Models;

namespace Zenralix.Implementations.Components.Templates.Standard.Controllers
{
    /// <summary>
    /// Fetches a template (the form of an event's report) from the server (templates) and stores
    /// it. The request is made and waited for on the caller's thread; ResourceItemAccessStatusChangeEvent
    /// tells its outcome.
    /// </summary>
    public class TemplateControllerStandard : ITemplateController
    {
        private const string HttpParams = "params";
        private const string HttpCommandTemplates = "templates";

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<TemplateControllerStandard>();

        private readonly ITemplateModel _model;
        private readonly INetManager _netManager;
        private readonly IRequestParamsData _requestParamsData;

        public TemplateControllerStandard(ITemplateModel model, INetManager netManager, IRequestParamsData requestParamsData)
        {
            _model = model;
            _netManager = netManager;
            _requestParamsData = requestParamsData;
        }

        public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
        public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

        /// <summary>
        /// A stored template is kept when it has the given hash, or when no hash is given.
        /// </summary>
        public void SyncTemplate(int templateId, string templateHash = "", ResourcePriority priority = ResourcePriority.BackGround)
        {
            var stored = GetStoredTemplate(templateId);
            // With stored hash "a": "" keeps it, "a" keeps it, and "b" fetches again. With nothing
            // stored, it always fetches.
            if (stored != null && (string.IsNullOrEmpty(templateHash) || stored.Hash == templateHash))
            {
                // Returns without raising ResourceItemAccessStatusChangeEvent, so a listener gets
                // no event when the stored template is kept.
                return;
            }

            var requestData = _requestParamsData.Create();
            requestData.HttpCommand = HttpCommandTemplates;
            requestData.Parser = new ParserTemplate();
            // Only Hight maps to High. Every other priority goes as Background.
            requestData.Priority = priority == ResourcePriority.Hight ? RequestPriority.High : RequestPriority.Background;
            requestData.AddHttpParams(HttpParams, new SyncTemplateStandard { Id = templateId });

            var task = _netManager.PerformRequestAsync(requestData);
            // Blocks the calling thread until the reply comes.
            task.Wait();
            var reply = task.Result;

            // Stays Error when the reply is Ok but holds no readable template.
            var status = ResourceAccess.Error;
            if (reply.Status == NetOperation.Ok && reply.GetParsData<TemplateStandard>() is { } template)
            {
                _model.SetTemplate(template);
                status = ResourceAccess.Success;
            }
            else
            {
                Logger.Debug($"SyncTemplate {templateId}: {reply.Status} {reply.ErrorMessage}");
            }

            ResourceItemAccessStatusChangeEvent?.Invoke(this,
                new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(templateId, status, reply.ErrorMessage ?? string.Empty)));
        }

        /// <summary>
        /// The model throws KeyNotFoundException for an unknown id. Here it means nothing is
        /// stored. Other exceptions pass through.
        /// </summary>
        private Template GetStoredTemplate(int templateId)
        {
            try
            {
                return _model.GetTemplateBy(templateId);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }
    }
}
