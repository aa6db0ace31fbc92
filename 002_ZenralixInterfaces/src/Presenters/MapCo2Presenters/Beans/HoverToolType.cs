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
        ShowContextMenu,

        // Older spellings used by the map presenters.
        AddPoint = DrawPoint,
        AddLine = DrawLine,
        Snapping = ToggleSnapping,
        /// <summary>
        /// Deletes the selected feature and runs the map draw action.
        /// </summary>
        Remove = RemoveSelected,
        Action = RemoveSelected,
        /// <summary>
        /// Opens the popup with the selected feature's long-press actions.
        /// </summary>
        SelectedFeatureActions = ShowContextMenu,
        MapAction = ShowContextMenu
    }
}
