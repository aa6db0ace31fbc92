/*
 * Models grouped list data for a page: each ObjectGroup is a list of menu items with a header text
 * and a flag for whether to show it, and GroupCollection replaces all of its groups in one step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : ContentPage
{
}

public class ObjectGroup : List<ObjectMenuItem>
{
    public ObjectGroup(string header, bool hasHeader, IEnumerable<ObjectMenuItem> items) : base(items)
    {
        Header = header;
        HasHeader = hasHeader;
    }

    public string Header { get; }
    public bool HasHeader { get; }
}

public class GroupCollection : ObservableCollection<ObjectGroup>
{
    public void Reset(IEnumerable<ObjectGroup> newItems)
    {
        // Changing the protected Items directly raises no per-item events, so bound views get a
        // single Reset notification instead of one event per group.
        Items.Clear();
        foreach (var ungroupedItem in newItems)
            Items.Add(ungroupedItem);

        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
