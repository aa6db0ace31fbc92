/*
 * Wraps one reference-to-list presenter item for display: the id and label are fixed at
 * construction, while the record-count text can be refreshed through UpdateFrom and raises change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Streamline.Presentation.UI.ViewModels.Beans;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Streamline.Presentation.UI.ViewModels.COForm;

public partial class COFormRTLItemViewModel : ObservableObject, IRelatedItemViewModel
{
    private readonly long _id;
    public long Id => _id;

    public string Label { get; }
    public bool IsLast { get; set; }

    public COFormRTLItemViewModel(ReferenceToListPresenterItem rtlItem)
    {
        _id = rtlItem.Id;
        Label = rtlItem.ViewName;
        // Sets the backing field directly, so no change notification fires during construction; a
        // count of 5 gives "5 records".
        _count = $"{rtlItem.Count} records";
    }

    public void UpdateFrom(ReferenceToListPresenterItem item)
    {
        Count = $"{item.Count} records";
    }

    [ObservableProperty]
    [NotNull]
    private string? _count;

    public string GroupId { get; set; }
    public ICommand? ItemTapCommand { get; set; }
}
