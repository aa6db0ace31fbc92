/*
 * Controller for per-object field translations. It looks up text by coId, field name and language,
 * syncs one coId (with a ResourceOperationResult twin), exposes the read-only model and an archive
 * link, and reports which models' translations changed.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Translations.Models;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenralix.Interfaces.Components.Custom.Translations.Controllers
{
    public interface ICustomTranslationController : IControllerEventHandler
    {
        string GetFieldTranslationBy(int coId, string name, string language);

        /// <summary>
        /// Синхронизация переводов для указанного объекта
        /// </summary>
        void SyncCustomTranslations(int coId);
        ResourceOperationResult SyncCustomTranslationsSync(int coId);
        
        ICustomTranslationModelReadOnly GetModel();
        
        Task<string> GetArchiveLink();

        IList<int> GetModelsWithChangedTranslations();

        /// <summary>
        /// Takes an integer model id; Consts.MajorModelAlias names the related alias.
        /// </summary>
        void SetMajorModel(int majorModelId);
    }
}
