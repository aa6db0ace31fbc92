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
    }
}
