namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans
{
    /// <summary>
    /// WereChanges marks presaved data that differs from what was saved.
    /// </summary>
    public enum PresaveStatuses : byte
    {
        Default = 0x00,
        WereChanges = 0x01
    }
}
