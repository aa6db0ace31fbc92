/*
 * Table access for CustomFieldAudit rows: insert, lists filtered by several mixes of coId, ciId,
 * fieldId, AuditTypes and AuditStatuses, ciId and status updates, and a full clear.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Dao;

public interface ICustomFieldAuditDao
{
   void Insert(CustomFieldAudit data);

   IList<CustomFieldAudit> GetList(int coId,int ciId);

   IList<CustomFieldAudit> GetList(int coId,int ciId,int fieldId);

   IList<CustomFieldAudit> GetList(int coId,int ciId,int fieldId,
      AuditTypes                            type,AuditStatuses status);

   IList<CustomFieldAudit> GetList(AuditTypes type,AuditStatuses status);
   IList<CustomFieldAudit> GetList(int coId,AuditStatuses status);

   /// <summary>
   /// Rewrites the ciId of a coId's audits from oldCiId to newCiId.
   /// </summary>
   void UpdateId(int coId,int oldCiId,int newCiId);

   void UpdateStatus(int id,AuditStatuses status);

   void ClearTable();
}
