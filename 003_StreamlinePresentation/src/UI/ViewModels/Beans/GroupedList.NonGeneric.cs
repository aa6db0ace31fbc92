/*
 * Keeps an observable list of groups for a MAUI view and wires tap commands into the groups and
 * items it builds. SetGroups replaces every group, while UpdateGroups matches old and new groups
 * by id and position. Both run inside BatchUpdate, which silences change events during the edits
 * and then raises at most one Reset.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace Streamline.Presentation.UI.ViewModels.Beans;

public class GroupedList : ObservableCollection<Group>
{
    /// <summary>
    /// Shared by every item built through CreateGroup; its parameter is cast to IGroupItem before
    /// OnItemTap runs.
    /// </summary>
    private readonly ICommand _itemTapCommand;
    /// <summary>
    /// False only while BatchUpdate runs its edits, so events raised then are dropped.
    /// </summary>
    private bool _allowChangeNotifications = true;

    public GroupedList()
    {
        _itemTapCommand = new Command(groupItem => { OnItemTap?.Invoke((IGroupItem) groupItem); });
    }

    public Action<Group>? OnHeaderTap { get; set; }
    public Action<IGroupItem>? OnItemTap { get; set; }

    public Group CreateGroup(string id, string? header, bool isExpanded, params IGroupItem[] items)
    {
        var group = new Group(id, header, isExpanded, items);

        //expand command
        group.HeaderTapCommand = new RelayCommand(() =>
        {
            // The handler runs before the toggle, so it sees the expansion state from before the
            // tap.
            OnHeaderTap?.Invoke(group);
            group.IsExpanded = !group.IsExpanded;
        });

        //set group id and item tap command for items
        foreach (var item in items)
        {
            item.GroupId = group.Id;
            item.ItemTapCommand = _itemTapCommand;
        }

        return group;
    }

    public void SetGroups(IEnumerable<Group> newGroups)
    {
        BatchUpdate(() =>
        {
            Clear();
            foreach (var newGroup in newGroups)
            {
                Add(newGroup);
            }

            // Always reports a change, so even an empty replacement raises a Reset.
            return true;
        });
    }

    // Compare the new groups with the old ones and apply changes - add/remove/move
    public void UpdateGroups(IEnumerable<Group> newGroups)
    {
        BatchUpdate(() =>
        {
            var newGroupsCopied = newGroups.ToList();

            var updated = false;

            //remove old groups
            for (var index = Count - 1; index >= 0; index--)
            {
                // Walks backwards so RemoveAt never shifts indexes still to be checked. Example:
                // old [A,B,C], new [A,C]: C goes because index 2 is past the new count, and B goes
                // because it differs from C, leaving [A].
                if (index >= newGroupsCopied.Count || this[index].Id != newGroupsCopied[index].Id)
                {
                    RemoveAt(index);
                    updated = true;
                }
            }

            //add and update items
            for (var index = 0; index < newGroupsCopied.Count; index++)
            {
                // Continuing the example, A matches and is updated in place, then the new C is
                // appended, giving [A,C].
                if (index >= Count)
                {
                    Add(newGroupsCopied[index]);
                    updated = true;
                }
                else
                {
                    if (this[index].Id != newGroupsCopied[index].Id)
                    {
                        Insert(index, newGroupsCopied[index]);
                        updated = true;
                    }
                    else
                    {
                        var oldGroup = this[index];
                        var newGroup = newGroupsCopied[index];

                        // A collapsed group shows no rows, so expand it briefly to read all of its items.
                        var newIsExpanded = newGroup.IsExpanded;
                        newGroup.IsExpanded = true;
                        var newItems = newGroup.ToList();
                        newGroup.IsExpanded = newIsExpanded;

                        //update
                        oldGroup.IsExpanded = newIsExpanded;
                        // Matched groups keep their old instance and leave updated false, so a
                        // pass that only refreshes them raises no Reset.
                        oldGroup.UpdateItems(newItems);
                    }
                }
            }

            return updated;
        });
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        //when collection fully restructured - apply changes
        if (_allowChangeNotifications)
        {
            base.OnCollectionChanged(e);
        }
    }

    private void BatchUpdate(Func<bool> update)
    {
        //no changes notifications (for proper update ui)
        _allowChangeNotifications = false;

        //make changes in collection
        var updated = update();

        //resume changes notifications
        _allowChangeNotifications = true;

        //refresh ui
        if (updated)
        {
            // One Reset stands in for all the suppressed events, so views rebuild from the final
            // state.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
