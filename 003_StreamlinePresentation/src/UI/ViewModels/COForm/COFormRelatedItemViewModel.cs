using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;

namespace Streamline.Presentation.UI.ViewModels.COForm;

/// <summary>
/// A related records list of the form (records of another object that refer to this one): the
/// list's name and how many records it holds. A tap opens the list.
/// </summary>
public partial class COFormRelatedItemViewModel : ObservableObject, IRelatedItemViewModel
{
    public COFormRelatedItemViewModel(RelatedViewPresenterItem relatedItem)
    {
        Item = relatedItem;
        Label = string.IsNullOrEmpty(relatedItem.ViewName) ? relatedItem.CoAlias : relatedItem.ViewName;
        _count = $"{relatedItem.Count} records";
    }

    /// <summary>
    /// Matched by UpdateRelatedItems to find this item's fresh data.
    /// </summary>
    public long Id => Item.Id;

    /// <summary>
    /// The list as the presenter last gave it.
    /// </summary>
    public RelatedViewPresenterItem Item { get; private set; }

    public string Label { get; }

    public bool IsLast { get; set; }

    [ObservableProperty]
    [NotNull]
    private string? _count;

    public void UpdateFrom(RelatedViewPresenterItem item)
    {
        Item = item;
        Count = $"{item.Count} records";
    }

    public string GroupId { get; set; }

    public ICommand? ItemTapCommand { get; set; }
}
