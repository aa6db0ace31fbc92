/*
 * Controller for compilations. It exposes a read-only model, checks for updates and syncs a
 * compilation head at a ResourcePriority that defaults to BackGround, and builds a FlexBase list
 * from a head.
 */
using System.Collections.Generic;
using static Zenralix.Interfaces.Components.ActivityEvents.Models.ActivityEvent;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Compilations.Models;

namespace Zenralix.Interfaces.Components.Compilations.Controllers;

public interface ICompilationController: IControllerEventHandler
{
   ICompilationModelReadOnly CompilationModel { get; }

   void CheckForUpdate(ICompilationHead compilationHead,
      ResourcePriority                  priority = ResourcePriority.BackGround);

   void SyncCompilation(ICompilationHead compilationHead,
      ResourcePriority                   priority = ResourcePriority.BackGround);

   /// <summary>
   /// Overload keyed by compilation id alone, for callers that hold no head.
   /// </summary>
   void SyncCompilation(int compilationId,ResourcePriority priority = ResourcePriority.BackGround);

   List<FlexBase> Build(ICompilationHead compilationHead);
}
