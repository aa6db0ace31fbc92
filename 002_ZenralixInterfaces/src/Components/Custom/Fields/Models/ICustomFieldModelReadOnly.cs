/*
 * Read-only field lookups per coId: the full list, one field by numeric id or by alias, a field's
 * type by id, and a hash string.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models;

public interface ICustomFieldModelReadOnly
{
   IList<ICustomField> GetCustomFields(int coId);

   ICustomField GetCustomFieldBy(int coId, int id);

   ICustomField GetCustomFieldBy(int coId,string alias);

   CustomFieldType GetCustomFieldType(int coId,int id);

   string GetHash(int coId);
}
