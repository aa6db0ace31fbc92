/*
 * Wraps a comment for the presenter. It copies the comment's fields into virtual settable
 * properties and keeps the sync status private, exposing it only through IsError and IsSynced.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomCommentItem
    {
        private CustomCommentStatuses _status;

        public CustomCommentItem()
        {
            // A comment built by hand starts as NotSynced, so IsError and IsSynced are both false
            // until it is rebuilt from a stored comment.
            _status = CustomCommentStatuses.NotSynced;
        }

        /// <summary>
        /// The comment must not be null. Its status is fixed at construction and nothing shown
        /// changes it later.
        /// </summary>
        public CustomCommentItem(CustomComment comment)
        {
            Id = comment.Id;
            _status = comment.Status;
            CreatedAt = comment.CreatedAt;
            CreatedBy = comment.CreatedBy;
            ParentId = comment.ParentId;
            FieldId = comment.FieldId;
            Comment = comment.Comment;
        }

        public virtual int Id { get; set; }

        public virtual string Comment { get; set; }

        public virtual int ParentId { get; set; }

        public virtual int FieldId { get; set; }

        public virtual string CreatedAt { get; set; }

        public virtual string CreatedBy { get; set; }

        public virtual bool IsCurrentUser { get; set; }

        public bool IsError => _status == CustomCommentStatuses.Error;

        public bool IsSynced => _status == CustomCommentStatuses.Synced;
    }
}
