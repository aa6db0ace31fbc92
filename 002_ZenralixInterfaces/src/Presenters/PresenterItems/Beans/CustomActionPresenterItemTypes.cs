namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Action icon kinds, stored as byte, so new icons should be appended at the end.
    /// </summary>
    public enum CustomActionPresenterItemTypes : byte
    {
        Default,
        Pencil,
        Check,
        Close,
        File,
        Filter,
        Link,
        MapPin,
        MapRoute,
        Create,
        Send,
        Timer,
        Repair,
        Sync,
        Next,
        Back,
        User,
        Save,
        Form,
        Alarm,
        Inventory,
        Delete,
        Settings,
        Attachments,
        Tag,

        /// <summary>
        /// Phone icon, the older default for view actions; appended after the icons mirrored from
        /// CustomActionIcon.
        /// </summary>
        Phone = 25,

        // Spellings used by older callers for the same icons.
        Edit = Pencil,
        Other = Default,
        CustomCreate = Create,
        CustomUpdate = Pencil,
        CustomDelete = Delete,
        CustomAttachments = Attachments,
        CustomUnspecified = Default,
        HsIconsNew = Create,
        HsIconsSave = Save,
    }
}
