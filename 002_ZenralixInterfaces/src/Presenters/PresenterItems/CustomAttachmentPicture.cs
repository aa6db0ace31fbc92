/*
 * Holds one attachment picture's id, its server-relative thumbnail and full paths, its local
 * absolute path and its host name.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class CustomAttachmentPicture
    {
        public virtual int Id { get; set; }

        public virtual string ThumbServerRelativePath { get; set; }

        public virtual string ServerRelativePath { get; set; }

        public virtual string LocalAbsolutePath { get; set; }

        public virtual string HostName { get; set; }
    }
}
