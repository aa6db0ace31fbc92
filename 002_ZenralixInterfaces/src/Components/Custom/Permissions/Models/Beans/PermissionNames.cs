using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans
{
    /// <summary>
    /// The Description strings are the server names of the rights, and lookups go by them.
    /// </summary>
    public enum PermissionNames
    {
        [Description("create")]
        Create = 0,
        
        [Description("create_offline")]
        CreateOffline = 1,
        
        [Description("update")]
        Update = 2,
        
        [Description("update_offline")]
        UpdateOffline = 3,
        
        [Description("delete")]
        Delete = 4,
        
        [Description("delete_offline")]
        DeleteOffline = 5,
        
        [Description("delete_attachment")]
        DeleteAttachment = 6,
        
        /// <summary>
        /// This name says "remove" where its online partner says "delete"; keep it as it is so it
        /// still matches the server name.
        /// </summary>
        [Description("remove_attachment_offline")]
        RemoveAttachmentOffline = 7,
        
        [Description("create_attachment")]
        CreateAttachment = 8,
        
        [Description("create_photo")]
        CreatePhoto = 9,

        [Description("add_attachment_offline")] 
        AddAttachmentOffline = 10,
        
        [Description("update_attachment")] 
        UpdateAttachment = 11,
        
        [Description("view_attachment")] 
        ViewAttachment = 12,
        
        [Description("access")] 
        Access = 13,
        
        /// <summary>
        /// Fallback for server names that none of the members above match.
        /// </summary>
        [Description("unknown")]
        Unknown = 14,

        // Other spellings of the rights above used by callers from other versions of the product.
        // Each alias repeats its target's server name, because GetDescription looks the attribute
        // up by the name that ToString returns, which may be the alias.

        [Description("create")] CREATE = Create,
        [Description("create")] CreateInstance = Create,
        [Description("create")] CREATE_ENTRIES = Create,
        /// <summary>
        /// Calendar: HasPermissionForCreate checks this one offline, together with instance_update.
        /// </summary>
        [Description("create")] instance_create = Create,

        [Description("create_offline")] CREATE_ENTRIES_OFFLINE = CreateOffline,
        /// <summary>
        /// Local create in the record form actions; checked offline together with Create.
        /// </summary>
        [Description("create_offline")] AddLocally = CreateOffline,
        /// <summary>
        /// Reference-list view: the offline partner checked together with CreateInstance.
        /// </summary>
        [Description("create_offline")] DeleteCreateOfflineInstance = CreateOffline,

        [Description("update")] UPDATE = Update,
        [Description("update")] update = Update,
        [Description("update")] UPDATE_ENTRIES = Update,
        [Description("update")] Edit = Update,
        [Description("update")] EditNavigation = Update,
        [Description("update")] instance_update = Update,

        [Description("update_offline")] UPDATE_OFFLINE = UpdateOffline,
        [Description("update_offline")] UPDATE_ENTRIES_OFFLINE = UpdateOffline,
        [Description("update_offline")] OfflineEditNavigation = UpdateOffline,

        [Description("delete")] DELETE = Delete,
        [Description("delete")] DELETE_ENTRIES = Delete,

        [Description("delete_offline")] DELETE_OFFLINE = DeleteOffline,
        [Description("delete_offline")] DELETE_ENTRIES_OFFLINE = DeleteOffline,
        [Description("delete_offline")] DeleteLocally = DeleteOffline,

        [Description("delete_attachment")] DELETE_ATTACHMENT = DeleteAttachment,
        [Description("delete_attachment")] ATTACHMENT_DELETE = DeleteAttachment,
        [Description("delete_attachment")] AfDAttachments = DeleteAttachment,

        [Description("remove_attachment_offline")] ATTACHMENT_DELETE_OFFLINE = RemoveAttachmentOffline,
        [Description("remove_attachment_offline")] AfDAttachmentsOffline = RemoveAttachmentOffline,

        [Description("create_attachment")] CREATE_ATTACHMENT = CreateAttachment,
        [Description("create_attachment")] ATTACHMENT_CREATE = CreateAttachment,
        [Description("create_attachment")] AfCAttachments = CreateAttachment,

        [Description("create_photo")] CREATE_PHOTO = CreatePhoto,
        [Description("create_photo")] AfCPhotos = CreatePhoto,

        [Description("add_attachment_offline")] CREATE_ATTACHMENT_OFFLINE = AddAttachmentOffline,
        [Description("add_attachment_offline")] ATTACHMENT_CREATE_OFFLINE = AddAttachmentOffline,
        [Description("add_attachment_offline")] AfCAttachmentsOffline = AddAttachmentOffline,

        [Description("update_attachment")] ATTACHMENT_UPDATE = UpdateAttachment,
        [Description("update_attachment")] AfUAttachments = UpdateAttachment,

        [Description("view_attachment")] VIEW_ATTACHMENT = ViewAttachment,
        [Description("view_attachment")] VIEW_ATTACHMENTS = ViewAttachment,
        [Description("view_attachment")] ViewAttachments = ViewAttachment,
        [Description("view_attachment")] ATTACHMENT_VIEW = ViewAttachment,
        [Description("view_attachment")] AfVAttachments = ViewAttachment,

        [Description("access")] access = Access,
        [Description("access")] ACCESS = Access,
        /// <summary>
        /// The right to open the object's record list (checked as the access right of a related
        /// view).
        /// </summary>
        [Description("access")] ViewList = Access,
        /// <summary>
        /// The right to see the object; view actions require it offline together with Create.
        /// </summary>
        [Description("access")] View = Access
    }
}
