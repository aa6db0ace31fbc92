/*
 * A compilation head that also carries its parent TemplateData and its list of CompilationAction
 * entries.
 */
using System.Collections.Generic;
using static Zenralix.Interfaces.Components.ActivityEvents.Models.ActivityEvent;

namespace Zenralix.Interfaces.Components.Compilations.Models.Dao;

public interface ICompilationOrder: ICompilationHead
{
   TemplateData Parent { get; }

   List<CompilationAction> CompilationActions { get; }
}
