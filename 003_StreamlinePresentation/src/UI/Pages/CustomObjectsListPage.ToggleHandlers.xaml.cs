/*
 * Switches the page between list and tile layouts, and flips an item's favorite flag locally
 * before passing the toggle to the presenter.
 */
using Streamline.Presentation.ViewModels.Shared;
using Zenralix.Interfaces.Models;
using Microsoft.Maui.Controls;
using Zenralix.Interfaces.Presenters.CustomObjectsList;
using System.Collections.Generic;

namespace Streamline.Presentation.UI.Pages
{
    public partial class CustomObjectsListPage : ContentPage
    {
        private void OnToggleModeClicked()
        {
            CurrentViewMode = IsListMode ? CoListViewMode.Tiles : CoListViewMode.List;
        }
        private void OnFavoritePressed(ObjectMenuItem item)
        {
            // Without a presenter, the item is left unchanged.
            if (_presenter == null) return;
            _lastToggledId = item.Id;
            item.IsFavorite = !item.IsFavorite;
            // The filter is reapplied before the presenter call, so the shown list reflects the
            // new flag first.
            ApplyFilter();
            _presenter.ToggleFavorite(item.Id);
        }
    }
}
