using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenralix.Implementations.Services;
using Zenralix.Interfaces.Services;
using Streamline.Presentation.UI.Pages;
using Streamline.Presentation.UI.Utilities;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.ViewModels.Beans;

public partial class GridCellModel(BasicSpaceInfo? parent, bool isInvitation = false)
{
    public string Name { get; set; } = parent?.Name;
    /// <summary>
    /// A path "a/b" is shown as "(a/b)"; a null path shows an empty string.
    /// </summary>
    public string Path { get; set; } = parent?.Path is null ? "" : $"({parent.Path})";
    /// <summary>
    /// The command captures the constructor arguments, so each cell navigates for its own parent.
    /// </summary>
    public ICommand MoreClicked { get; set; } =
        new AsyncTapCommand<object>(_ => HandleMoreClickedAsync(parent, isInvitation));

    /// <summary>
    /// Handle more icon click in grid cell
    /// </summary>
    /// <param name="parent">The parent space info</param>
    /// <param name="isInvitation">Whether this is an invitation or regular list</param>
    private static async Task HandleMoreClickedAsync(BasicSpaceInfo? parent, bool isInvitation)
    {
        // Invitations ignore parent and use the main page's current list name.
        if (isInvitation)
        {
            await Shell.Current.GoToAsync(
                $"{nameof(InvitationsPage)}?from={MainPage.Instance.GetViewModel().CurrentListName}",
                GetPageArgs(MainPage.Instance.GetViewModel().CurrentListName));
        }
        else
        {
            // Navigate to unified grid view page with the list name
            await Shell.Current.GoToAsync(
                $"{nameof(GridViewPage)}?coId={parent!.Id}",
                GetPageArgs(parent.Name));
        }
    }
}
