using System;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Flags enum: All equals 3, both bits combined; test with HasFlag.
    /// </summary>
    [Flags]
    public enum AttachmentsType
    {
        Image = 1,
        Video = 2,
        All = Image | Video,

        /// <summary>
        /// Another spelling of Image.
        /// </summary>
        Picture = Image
    }
}
