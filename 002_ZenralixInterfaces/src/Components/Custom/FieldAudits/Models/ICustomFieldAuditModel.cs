/*
 * Model over field audits: it stores one, lists them per record or per field, moves audits of one
 * type from one status to another, rekeys them to a new ciId and lists a coId's unsynced ones.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Models;

public interface ICustomFieldAuditModel
{
   void SetAudit(CustomFieldAudit audit);

   IList<CustomFieldAudit> GetAudits(int coId,int ciId);

   IList<CustomFieldAudit> GetAudits(int coId,int ciId,int fieldId);

   void UpdateStatuses(int coId,int ciId,
      AuditTypes               type,AuditStatuses oldStatus,
      AuditStatuses            newStatus);

   void UpdateCiId(int coId,int oldCiId,int newCiId);
   IList<CustomFieldAudit> GetNotSyncAudits(int coId);
}
