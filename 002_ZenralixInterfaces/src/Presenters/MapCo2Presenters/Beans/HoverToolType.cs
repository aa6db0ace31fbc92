namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans
{
    /// <summary>
    /// Stored as byte; appending values keeps the existing numbers stable.
    /// </summary>
    public enum HoverToolType : byte
    {
        DrawPoint,
        DrawLine,
        ToggleSnapping,
        RemoveSelected,
        ShowContextMenu
    }
}
