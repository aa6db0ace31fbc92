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
        Unknown = 14
    }
}
