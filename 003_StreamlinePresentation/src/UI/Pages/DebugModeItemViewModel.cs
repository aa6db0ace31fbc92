using Zenralix.Interfaces.Presenters.DebugMode.Beans;

namespace Streamline.Presentation.UI.Pages;

/// <summary>
/// One row of the debug mode page: the sync it forces and whether a divider follows it.
/// </summary>
public class DebugModeItemViewModel
{
    public DebugModeItemViewModel(DebugModeItem item, bool hasDivider)
    {
        Header = item.Header;
        SyncAction = item.SyncAction;
        HasDivider = hasDivider;
    }

    public string Header { get; }

    public Action SyncAction { get; }

    public bool HasDivider { get; }
}
