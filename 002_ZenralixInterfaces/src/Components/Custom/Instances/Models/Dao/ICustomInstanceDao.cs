/*
 * Storage contract for CustomInstance records, addressed by coId and ciId, and for their
 * attachments, comments, named flags and journal entries. Record status writes take
 * CustomInstanceStatuses, comment reads filter by CustomCommentStatuses, and attachment reads
 * filter by CustomAttachmentStatuses.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Dao
{
    public interface ICustomInstanceDao
    {
        void ClearTables();
        
        /// <summary>
        /// timeOfLastSync is stored as a long alongside the record.
        /// </summary>
        void Insert(int coId, CustomInstance instance, long timeOfLastSync);
        CustomInstance Get(int coId, int ciId);
        int GetMinCiId(int coId);
        void DeleteInstance(int coId, int ciId);
        /// <summary>
        /// Aliases in CustomInstanceStatuses share numbers, so passing New, Inserted or
        /// CREATED_LOCALLY hands over the same byte 5 as Creating; the method cannot tell them
        /// apart.
        /// </summary>
        void UpdateStatus(int coId, int ciId, CustomInstanceStatuses status);
        void UpdateLastModificationTime(int coId, int ciId, long time);
        
        // значения полей запросов
        void UpdateMessage(int coId, int ciId, string message);
        
        System.Collections.Generic.IList<CustomInstance> GetList(int coId);
        /// <summary>
        /// Two GetSpecifiedList overloads: this one selects by an explicit list of ids, the next
        /// one by createdViewId.
        /// </summary>
        System.Collections.Generic.IList<CustomInstance> GetSpecifiedList(System.Collections.Generic.IList<int> ids, int coId);
        System.Collections.Generic.IList<CustomInstance> GetSpecifiedList(int coId, int createdViewId);
        System.Collections.Generic.IList<CustomInstance> GetNotSyncList(int coId);
        
        int GetInstancesCount();
        /// <summary>
        /// Returns one record rather than a list.
        /// </summary>
        CustomInstance GetLastSubmitted(int coId);
        
        bool CanSaveRecordsFor(int coId);
        
        // места (для карты)
        System.Collections.Generic.IList<int> GetList(int coId, System.Collections.Generic.IList<ICondition> conditions);
        
        // вложения
        System.Collections.Generic.IList<CustomAttachment> GetAttachments(int coId);
        /// <summary>
        /// Narrower attachment reads: by coId and status here, and by coId, ciId and status on the
        /// next line.
        /// </summary>
        System.Collections.Generic.IList<CustomAttachment> GetAttachments(int coId, CustomAttachmentStatuses status);
        System.Collections.Generic.IList<CustomAttachment> GetAttachments(int coId, int ciId, CustomAttachmentStatuses status);
        /// <summary>
        /// Looks an attachment up by file name alone, without a coId or ciId.
        /// </summary>
        CustomAttachment GetAttachmentBy(string fileName);
        void DeleteAttachmentsBy(int coId, int ciId, CustomAttachmentStatuses status);
        
        /**
         * Метод для совсем уж быстрого удаления файла с его удалением из БД
         * */
        void DeleteAttachment(CustomAttachment attachment);
        
        /// <summary>
        /// Метод для получения среднего количества записей для каждого отдельного appId в таблице IG_CUSTOM_ATTACHMENTS 
        /// </summary>
        int GetAverageCountAttachments();
        
        // комментариии
        System.Collections.Generic.IList<CustomComment> GetComments(int coId, int ciId, CustomCommentStatuses status);
        /// <summary>
        /// Submitted, New, Added and WAITING_FOR_CREATION all equal NeedSync (1) in
        /// CustomCommentStatuses, so each passes the same status value.
        /// </summary>
        System.Collections.Generic.IList<CustomComment> GetComments(int coId, CustomCommentStatuses status);
        /// <summary>
        /// id here is the comment's own id within the record identified by coId and ciId.
        /// </summary>
        void DeleteComment(int coId, int ciId, int id);
        
        /// <summary>
        /// Flags are plain string pairs: SaveFlag stores flagValue under flagName and GetFlag
        /// returns it as a string.
        /// </summary>
        string GetFlag(string flagName);
        void SaveFlag(string flagName, string flagValue);
        
        /* Журналы наставничества */
        System.Collections.Generic.IList<Beans.IJournalDynamicParam> GetJournals(int coId, int ciId, int fieldId);
        /// <summary>
        /// Takes the whole list of journal entries for one field of one record.
        /// </summary>
        void InsertJournals(int coId, int ciId, int fieldId, System.Collections.Generic.IList<Beans.IJournalDynamicParam> records);
    }
}
