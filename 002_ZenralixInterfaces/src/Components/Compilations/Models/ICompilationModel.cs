/*
 * Writable side of the compilation model: it adds orders, finds one by id and builds FlexBase
 * lists from an id or a head. Read access comes from ICompilationModelReadOnly.
 */
using System.Collections.Generic;
using static Zenralix.Interfaces.Components.ActivityEvents.Models.ActivityEvent;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;

namespace Zenralix.Interfaces.Components.Compilations.Models;

public interface ICompilationModel: ICompilationModelReadOnly
{
   void AddCompilation(ICompilationOrder compilation);

   ICompilationOrder GetCompilationBy(int id);

   List<FlexBase> Build(int compilationId);

   List<FlexBase> Build(ICompilationHead compilation);
}
