/*
 * Syncs one template by id. The hash defaults to an empty string and the priority to BackGround.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;

namespace Zenralix.Interfaces.Components.Templates.Controllers;

public interface ITemplateController : IControllerEventHandler
{
    void SyncTemplate(int templateId, string templateHash = "", ResourcePriority priority = ResourcePriority.BackGround);
}
