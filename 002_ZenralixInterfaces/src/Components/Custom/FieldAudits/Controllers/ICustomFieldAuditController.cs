/*
 * Controller for field audits keyed by coId and ciId. It creates, updates and deletes audit
 * records, each returning a ResourceOperationResult, and reads unsynced audits or the audits of
 * one field.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;

public interface
   ICustomFieldAuditController: IControllerEventHandler
{
   ResourceOperationResult CreateAuditRecords(int coId,int ciId);

   ResourceOperationResult UpdateAuditRecords(int coId,int ciId);

   ResourceOperationResult DeleteAuditRecords(int coId,int ciId);

   /// <summary>
   /// Records one field change with its date, its old and new values as text, and its AuditTypes
   /// kind.
   /// </summary>
   void AddLocalAudit(int coId,int ciId,int fieldId,DateTime date,
      string oldValue,string newValue,
      AuditTypes                            type);

   void UpdateCiId(int coId,int oldCiId,int newCiId);
   IList<CustomFieldAudit> GetNotSyncAudits(int coId);
   IList<CustomFieldAudit> GetAudits(int coId,int ciId,int fieldId);
}
