/*
 * Keeps an attachment's state for the presenter. The constructor that takes a CustomAttachment
 * copies its id, creation data and status and makes the item visible. That copied status is held
 * privately and is seen only through IsError and IsSynced, while the settable Status separately
 * tracks which server action is still pending. FileState tracks the local file and starts as
 * Absent.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomAttachmentItem
    {
        private readonly CustomAttachmentStatuses _status;

        public enum AttachmentItemStatus
        {
            /// <summary>
            /// The first member, so a new item that never sets Status reports NoActions.
            /// </summary>
            NoActions,  // No server action with the attachment
            NeedCreate, // A new one need to be sent for the server
            NeedUpdate, // Need to reupload another one file for the server
            NeedDelete  // The file need to be deleted
        }

        public enum FileStates
        {
            Downloading,

            Saved,

            Absent,

            /// <summary>
            /// Shares its value with Saved, so a FileState set to Saved also equals Viewed.
            /// Enum.ToString may return either name.
            /// </summary>
            Viewed = Saved,

            /// <summary>
            /// Shares its value with Absent, so the default FileState also equals NotViewed.
            /// </summary>
            NotViewed = Absent
        }

        /// <summary>
        /// Leaves the private status at its enum default and IsVisible false.
        /// </summary>
        public CustomAttachmentItem()
        {

        }

        /// <summary>
        /// The attachment must not be null, because its members are read without a check. This is
        /// the only place where IsVisible becomes true.
        /// </summary>
        public CustomAttachmentItem(CustomAttachment attachment)
        {
            Id = attachment.Id;
            _status = attachment.Status;
            CreatedAt = attachment.CreatedAt;
            CreatedBy = attachment.CreatedBy;
            IsVisible = true;
        }

        public int Id { get; set; }

        public string Url { get; set; }

        public string LocalAbsolutePath { get; set; }

        public FileStates FileState { get; set; } = FileStates.Absent;

        public System.DateTime CreatedAt { get; set; }

        public string CreatedBy { get; set; }

        public bool IsUploaded { get; set; }

        public string FileSize { get; set; }

        public bool IsError => _status == CustomAttachmentStatuses.Error;

        public bool IsSynced => _status == CustomAttachmentStatuses.Synced;

        public AttachmentItemStatus Status { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so reading Length before a file is loaded
        /// gives 0.
        /// </summary>
        public byte[] FileBuffer { get; set; } = new byte[0];

        public string TempUrl { get; set; }

        public bool IsVisible { get; set; }
    }
}
