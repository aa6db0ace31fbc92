/*
 * Represents a grid group over a list of space infos, whose Name, CountText and Count depend on
 * whether SpaceId equals the Id of _selectedList at construction. Tapping a matching group shows a
 * notification with its items, and tapping any other group fetches that space's info into
 * _selectedList. Enumeration returns the stored items when selected, otherwise the sub-items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Zenralix.Implementations.Services;
using Zenralix.Interfaces.Services;
using Streamline.Presentation.UI.Utilities;

namespace Streamline.Presentation.UI.ViewModels.Beans;

public partial class GridGroupModel : IEnumerable
{
    public Guid SpaceId { get; set; }
    public string Name { get; set; }
    public string CountText { get; set; }
    public ICommand TapCommand { get; set; }
    public int Count { get; set; }
    private readonly List<BasicSpaceInfo>? _items;
    private List<BasicSpaceInfo>? _subItems;

    public GridGroupModel(List<BasicSpaceInfo>? list, Guid spaceId)
    {
        SpaceId = spaceId;
        Name = spaceId == _selectedList?.Id ? "..." : "Global";
        CountText = spaceId == _selectedList?.Id ? $"{list?.Count}" : "Suche starten";
        // list is dereferenced only when the ids match, so callers must pass a non-null list for
        // the selected space.
        Count = spaceId == _selectedList?.Id ? list!.Count : 0;
        this._items = list;
            
        this.TapCommand = new AsyncTapCommand(async () =>
        {
            if(SpaceId == _selectedList?.Id)
                Utils.DisplayNotification(this.Name?.Replace("Liste Klientengespräche", "Klientengespräche"), _items);
            else
            {
                _selectedList = await ListReaderService.Instance.GetSpaceInfo(SpaceId);
            }
                
        });
    }

    /// <summary>
    /// Nur für interne Zwecke, für die Anzeige werden im XAML-Backend immer die Items der aktuellen Liste aufgerufen
    /// </summary>
    /// <returns></returns>
    public IEnumerator GetEnumerator()
    {
        return _selectedList?.Id == SpaceId ? _items!.GetEnumerator() : _subItems!.GetEnumerator();
    }
}
