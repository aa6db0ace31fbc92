/*
 * Keeps locally stored custom instances, their attachments, comments, journals, update records and
 * string flags by passing calls to an instance DAO and an update DAO. When an instance is saved, a
 * last-sync time is recorded. For Submitted instances it is the server clock in whole seconds;
 * otherwise the instance keeps its own value. AfterSaveInstanceAction runs after each save.
 * AfterDeleteAttachmentAction runs once per attachment dropped by deletes, clears and merges. New
 * local instances get ids that count down from -1. Searches turn parameters into conditions
 * through the condition factory before querying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.Conditions;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models
{
    public class CustomInstanceModelStandard : ICustomInstanceModel, ICustomInstanceModelFlags
    {
        /// <summary>
        /// Used as the first local id when no stored id is zero or below. Also used as the coId
        /// when GetSpecifiedLocalInstances gets an empty list.
        /// </summary>
        private const int DefaultNegativeId = -1;
        private readonly Interfaces.Components.Custom.Instances.Models.Dao.ICustomInstanceDao _dao;
        private readonly Interfaces.Components.Custom.Instances.Models.Dao.ICustomInstancesUpdateDao _updateDao;
        private readonly ICustomInstanceConditionFactory _instanceConditionFactory;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceModelStandard>();

        /// <summary>
        /// Called with the inserted object after each insert in AddLocalInstance and
        /// CreateOrUpdateLocalInstance. It starts as a no-op, so those calls need no null check.
        /// </summary>
        public Action<CustomInstance>? AfterSaveInstanceAction { get; set; } = NullAction;
        /// <summary>
        /// Called once per attachment removed by DeleteNotSyncLocalInstance,
        /// CreateOrUpdateLocalInstance, DeleteAttachmentsBy and ClearInstancesData. Unlink does not
        /// call it.
        /// </summary>
        public Action<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment>? AfterDeleteAttachmentAction { get; set; } = NullAction;

        public CustomInstanceModelStandard(
            IServerTimeProviderReadOnly serverTimeProvider,
            Interfaces.Components.Custom.Instances.Models.Dao.ICustomInstanceDao dao,
            Interfaces.Components.Custom.Instances.Models.Dao.ICustomInstancesUpdateDao updateDao,
            ICustomInstanceConditionFactory instanceConditionFactory)
        {
            _dao = dao;
            _updateDao = updateDao;
            _instanceConditionFactory = instanceConditionFactory;
            _serverTimeProvider = serverTimeProvider;
        }

        /// <summary>
        /// Each instance goes through AddLocalInstance on its own, so each one gets the status,
        /// sync time and callback; an empty list writes nothing.
        /// </summary>
        public void SetLocalInstances(int coId, IList<CustomInstance> instances, CustomInstanceStatuses status)
        {
            foreach (var instance in instances)
            {
                AddLocalInstance(coId, instance, status);
            }
        }

        public void AddLocalInstance(int coId, CustomInstance instance, CustomInstanceStatuses status)
        {
            // The status is set on a new CustomInstanceStandard built from the given instance.
            // That object, not the argument, is inserted and passed to the callback.
            var instanceWithStatus = new CustomInstanceStandard(instance) {Status = status};
            // Ticks become seconds, so 637,000,000,000,000,000 ticks store 63,700,000,000.
            // Statuses other than Submitted keep the instance's own LastSyncTime.
            var lastSync = status == CustomInstanceStatuses.Submitted
                ? ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks)
                : instance.LastSyncTime;
            _dao.Insert(coId, instanceWithStatus, lastSync);
            AfterSaveInstanceAction(instanceWithStatus);
        }

        public void DeleteLocalInstance(int coId, int ciId)
        {
            _dao.DeleteInstance(coId, ciId);
        }

        /// <summary>
        /// Locks on this object, so two calls to this method on the same model cannot interleave
        /// lookup, check and delete; other methods take no lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DeleteNotSyncLocalInstance(int coId, int ciId)
        {
            var instance = GetLocalInstanceBy(coId, ciId);
            if (instance == null)
            {
                throw new InvalidOperationException($"Instance with ciId '{ciId}' and coId '{coId}' not found");
            }
            // Deletion is allowed for SyncError, Draft or Error, or for any status when Inserted
            // is false. For example, Submitted with Inserted true throws, while Submitted with
            // Inserted false is deleted.
            if (instance.Status != CustomInstanceStatuses.SyncError &&
                instance.Status != CustomInstanceStatuses.Draft &&
                instance.Status != CustomInstanceStatuses.Error && 
                instance.Inserted)
            {
                throw new InvalidOperationException(
                    $"Instance with ciId '{ciId}' and coId '{coId}' and " +
                    $"status '{instance.Status.GetDescription()}' can not be removed");
            }

            // The attachments come from the instance read before the delete, so the callbacks
            // still get them after the row is gone.
            DeleteLocalInstance(coId, ciId);
            foreach (var att in instance.Attachments ?? new List<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment>())
            {
                AfterDeleteAttachmentAction(att);
            }
        }

        public void UpdateLastModificationTime(int coId, int ciId, long time)
        {
            _dao.UpdateLastModificationTime(coId, ciId, time);
        }

        public void UpdateMessage(int coId, int ciId, string message)
        {
            _dao.UpdateMessage(coId, ciId, message);
        }

        /// <summary>
        /// A null instance is ignored. Otherwise stored attachments are compared with the new ones,
        /// pending comments are merged in, and the whole instance is written with Insert whether it
        /// existed or not.
        /// </summary>
        public void CreateOrUpdateLocalInstance(CustomInstance instance)
        {
            if (instance == null) return;
            
            // If nothing is stored for this id, there are no old attachments and no callbacks
            // fire.
            var oldAttachments = _dao.Get(instance.CoId, instance.CiId)?.Attachments
                                 ?? new List<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment>();
            // Attachments are matched by FileName only. For example, stored a.jpg and b.jpg
            // against new b.jpg fires the callback for a.jpg alone.
            var newAttachmentsFileNames = (instance.Attachments
                                           ?? new List<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment>())
                .Select(x => x.FileName);
            var removedAttachments = oldAttachments.Where(x => !newAttachmentsFileNames.Contains(x.FileName));
            foreach (var att in removedAttachments)
            {
                AfterDeleteAttachmentAction(att);
            }
            // Stored comments with Submitted status that the incoming instance lacks, matched by
            // Id, are added to instance.Comments. This changes the caller's object and keeps those
            // comments in the rewrite.
            foreach (var comment in _dao.GetComments(instance.CoId, instance.CiId, CustomCommentStatuses.Submitted))
            {
                if (instance.Comments.FirstOrDefault(x => x.Id == comment.Id) == null)
                {
                    instance.Comments.Add(comment);
                }
            }
            var lastTimeSync = instance.Status == CustomInstanceStatuses.Submitted
                ? ConstructTimeOfLastSync(_serverTimeProvider.CurrentTime.Ticks)
                : instance.LastSyncTime;
            _dao.Insert(instance.CoId, instance, lastTimeSync);
            AfterSaveInstanceAction(instance);
        }

        public void UpdateStatus(int coId, int ciId, CustomInstanceStatuses status)
        {
            _dao.UpdateStatus(coId, ciId, status);
        }

        /// <summary>
        /// The id comes from MinFromNegativeId and Time is the server clock in seconds. The
        /// instance is written through CreateOrUpdateLocalInstance whatever saveToDb is; the flag
        /// is only stored in Inserted, which DeleteNotSyncLocalInstance checks.
        /// </summary>
        public CustomInstance CreateLocalInstance(int coId, bool saveToDb)
        {
            var ciId = MinFromNegativeId(coId);
            var instance = new CustomInstanceStandard
            {
                CiId = ciId,
                InitialCiId = ciId,
                CoId = coId,
                Status = CustomInstanceStatuses.Draft,
                Time = _serverTimeProvider.CurrentTime.Ticks / TimeSpan.TicksPerSecond,
                Inserted = saveToDb
            };
            CreateOrUpdateLocalInstance(instance);
            // Re-reads the record, so the caller gets the stored form rather than the object built
            // here.
            return GetLocalInstanceBy(coId, instance.CiId);
        }

        /// <summary>
        /// Does nothing when the instance, or an attachment with the same Id, is not found.
        /// Otherwise the matching entry is replaced by one built from the passed attachment with
        /// the new status, and the whole instance is saved again.
        /// </summary>
        public void SetAttachmentStatus(Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment attachment, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses status)
        {
            var instance = GetLocalInstanceBy(attachment.CoId, attachment.CiId);
            var attach = instance?.Attachments?.FirstOrDefault(x => x.Id == attachment.Id);
            if (attach == null) return;
            // Both null-forgiving operators rely on the early return above: a found attach means
            // the instance and its list exist.
            instance!.Attachments!.Remove(attach);
            var withNewStatus = new CustomAttachmentStandard(attachment) {Status = status};
            instance.Attachments.Add(withNewStatus);
            CreateOrUpdateLocalInstance(instance);
        }

        public void DeleteAttachmentsBy(int coId, int ciId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses status)
        {
            // The list is read before the delete so the callbacks get the attachments that were
            // removed.
            var list = _dao.GetAttachments(coId, ciId, status);
            _dao.DeleteAttachmentsBy(coId, ciId, status);
            list.ToList().ForEach(attachment => AfterDeleteAttachmentAction(attachment));
        }

        /// <summary>
        /// Deletes only the attachment record and fires no AfterDeleteAttachmentAction.
        /// </summary>
        public void Unlink(Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment attachment)
        {
            _dao.DeleteAttachment(attachment);
        }

        /// <summary>
        /// Ids with no stored instance are skipped. Here the callbacks run before the delete, the
        /// reverse of DeleteNotSyncLocalInstance.
        /// </summary>
        public void ClearInstancesData(int coId, IList<int> ciIds)
        {
            foreach (var ciId in ciIds)
            {
                var instance = _dao.Get(coId, ciId);
                if (instance == null) continue;
                foreach (var att in instance.Attachments ?? new List<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment>())
                {
                    AfterDeleteAttachmentAction(att);
                }

                _dao.DeleteInstance(coId, ciId);
            }
        }

        public void InsertJournals(int coId, int ciId, int fieldId, IList<IJournalDynamicParam> records)
        {
            _dao.InsertJournals(coId, ciId, fieldId, records);
        }
        
        public void DeleteComment(int coId, int ciId, int id)
        {
            _dao.DeleteComment(coId, ciId, id);
        }

        public void SetInstancesUpdate(CustomInstancesUpdate update)
        {
            _updateDao.Insert(update);
        }

        public bool CanSaveRecordsFor(int coId)
        {
            return _dao.CanSaveRecordsFor(coId);
        }

        public IList<CustomInstance> GetSpecifiedLocalInstances(IList<int> ids, int coId)
        {
            return _dao.GetSpecifiedList(ids, coId);
        }

        public IList<CustomInstance> GetSpecifiedLocalInstances(IList<CustomInstance> instances)
        {
            var ids = instances.Select(x => x.CiId).ToList();
            // All instances are assumed to share the first one's CoId. An empty list queries coId
            // -1 with no ids.
            var coId = instances.FirstOrDefault()?.CoId ?? DefaultNegativeId;
            return _dao.GetSpecifiedList(ids, coId);
        }

        public IList<CustomInstance> GetSpecifiedLocalInstances(int coId, int createdViewId)
        {
            return _dao.GetSpecifiedList(coId, createdViewId);
        }

        public IList<CustomInstance> GetLocalInstancesBy(int coId)
        {
            return _dao.GetList(coId);
        }

        public IList<CustomInstance> GetNotSyncLocalInstances(int coId)
        {
            return _dao.GetNotSyncList(coId);
        }

        public IList<int> GetLocalInstancesBy(int coId, IList<ICondition> conditions)
        {
            return _dao.GetList(coId, conditions);
        }

        public CustomInstance? GetLocalInstanceBy(int coId, int ciId)
        {
            return _dao.Get(coId, ciId);
        }

        public CustomInstance? GetLastSubmitted(int coId)
        {
            return _dao.GetLastSubmitted(coId);
        }

        public IList<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment> GetAttachmentsBy(int coId)
        {
            return _dao.GetAttachments(coId);
        }

        public Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment? GetAttachmentBy(string fileName)
        {
            return _dao.GetAttachmentBy(fileName);
        }

        /// <summary>
        /// Six per-status queries are joined in a fixed order: AddDownloaded, Added,
        /// DeleteDownloaded, Delete, ErrorDownloading, ErrorUploading. The result is grouped by
        /// status, not sorted as a whole.
        /// </summary>
        public IList<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment> GetNeedSyncAttachments(int coId)
        {
            var attachments = new List<Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment>();
            attachments.AddRange(_dao.GetAttachments(coId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses.AddDownloaded));
            attachments.AddRange(_dao.GetAttachments(coId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses.Added));
            attachments.AddRange(_dao.GetAttachments(coId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses.DeleteDownloaded));
            attachments.AddRange(_dao.GetAttachments(coId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses.Delete));
            attachments.AddRange(_dao.GetAttachments(coId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses.ErrorDownloading));
            attachments.AddRange(_dao.GetAttachments(coId, Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachmentStatuses.ErrorUploading));
            return attachments;
        }

        public IList<IJournalDynamicParam> GetJournals(int coId, int ciId, int fieldId)
        {
            return _dao.GetJournals(coId, ciId, fieldId);
        }

        /// <summary>
        /// Errors come first, then Submitted, then AboutToDelete, each as the DAO returns it.
        /// </summary>
        public IList<CustomComment> GetNotSyncComments(int coId, int ciId)
        {
            var comments = new List<CustomComment>();
            comments.AddRange(_dao.GetComments(coId, ciId, CustomCommentStatuses.Errors));
            comments.AddRange(_dao.GetComments(coId, ciId, CustomCommentStatuses.Submitted));
            comments.AddRange(_dao.GetComments(coId, ciId, CustomCommentStatuses.AboutToDelete));
            return comments;
        }

        public IList<CustomComment> GetNotSyncComments(int coId)
        {
            var comments = new List<CustomComment>();
            comments.AddRange(_dao.GetComments(coId, CustomCommentStatuses.Errors));
            comments.AddRange(_dao.GetComments(coId, CustomCommentStatuses.Submitted));
            comments.AddRange(_dao.GetComments(coId, CustomCommentStatuses.AboutToDelete));
            return comments;
        }

        public CustomInstancesUpdate? GetInstancesUpdate(int coId)
        {
            return _updateDao.Get(coId);
        }

        public IList<CustomInstance> FindLocally(int coId, IDictionary<string, object?> searchParams)
        {
            // No parameters means every instance for coId is returned, with no condition building.
            if (searchParams.Count == 0) return _dao.GetList(coId);

            var conditions = _instanceConditionFactory.BuildConditions(coId, searchParams);
            // A single RangeCondition already holds the ids, so instances are loaded from them
            // directly and the condition query is skipped.
            if (conditions.Count == 1 && conditions.FirstOrDefault() is RangeCondition rangeCondition)
            {
                return _dao.GetSpecifiedList(rangeCondition.Ids, coId);
            }

            // In the general case the conditions give matching ids, and a second query loads those
            // instances.
            var specifiedList = _dao.GetList(coId, conditions);
            var instances = _dao.GetSpecifiedList(specifiedList, coId);
            return instances;
        }

        public void SaveFlag(string flagName, string flagValue)
        {
            _dao.SaveFlag(flagName, flagValue);
        }

        public string? GetFlag(string flagName)
        {
            return _dao.GetFlag(flagName);
        }

        private static void NullAction(CustomInstance ci)
        {
        }

        private static void NullAction(Interfaces.Components.Custom.Instances.Models.Beans.CustomAttachment ca)
        {
        }

        /// <summary>
        /// Returns one below the smallest stored id when that is zero or less, else -1. For
        /// example, a minimum of 5 gives -1, 0 gives -1, and -3 gives -4.
        /// </summary>
        private int MinFromNegativeId(int coId)
        {
            var minCiId = _dao.GetMinCiId(coId);
            return minCiId <= 0 ? minCiId - 1 : DefaultNegativeId;
        }

        /// <summary>
        /// Integer division drops the remainder: 25,000,000 ticks give 2 seconds.
        /// </summary>
        private static long ConstructTimeOfLastSync(long ticks)
        {
            return ticks / TimeSpan.TicksPerSecond;
        }
    }
}
