/*
 * Controller for a coId's custom fields. It starts a sync or runs one that returns a
 * ResourceOperationResult, lists the fields and hands out the read-only model.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.Fields.Controllers;

public interface ICustomFieldController: IControllerEventHandler
{
   void SyncFieldsFor(int coId);

   ResourceOperationResult SyncFieldsForSync(int coId);

   IList<ICustomField> GetCustomFields(int coId);

   ICustomFieldModelReadOnly GetModel();
}
