/*
 * Writable field model: it sets the field list for a coId, on top of the read-only lookups.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models;

public interface ICustomFieldModel: ICustomFieldModelReadOnly
{
   void SetCustomFields(int coId,IList<ICustomField> fields);
}
