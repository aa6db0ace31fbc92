using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace Streamline.Presentation.UI.ViewModels.Beans
{
    /// <summary>
    /// A foundational grouping wrapper that makes a list of objects observable and
    /// sendable to a CollectionView. The group is itself a list containing the items.
    /// </summary>
    public class Group : List<IGroupItem>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        public string Id { get; }
        public string Header { get; }
        public bool HasHeader { get; }
        private bool _isExpanded;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Ignored for an empty group and for an unchanged value, so neither an event nor a
                // list change happens then.
                if (IsEmpty || _isExpanded == value) return;
                _isExpanded = value;

                OnPropertyChanged();
                // Collapsing empties the visible list but keeps _items, so expanding inserts them
                // again.
                UpdateItemsVisibility(value);
            }
        }

        public bool IsEmpty => _items?.Count == 0;
        public ICommand? HeaderTapCommand { get; set; }

        private IList<IGroupItem> _items = null!;
        /// <summary>
        /// Starts false, so Insert, RemoveAt and the indexer raise nothing until the first
        /// BatchUpdate has finished.
        /// </summary>
        private bool _allowChangeNotifications;

        /// <summary>
        /// A group with no header (null or empty) has HasHeader false. An expanded group shows its
        /// items at once; a collapsed one keeps them for when it is expanded.
        /// </summary>
        public Group(string id, string? header, bool isExpanded, IList<IGroupItem> items)
        {
            Id = id;
            Header = header;
            HasHeader = !string.IsNullOrEmpty(header);
            _items = items;
            _isExpanded = isExpanded;
            if (isExpanded) AddRange(items);
        }

        /// <summary>
        /// Applies a new backing model and refreshes the items in the group.
        /// </summary>
        /// <param name="newItems">The updated list of elements.</param>
        public void UpdateItems(IList<IGroupItem> newItems)
        {
            // The whole new list becomes the backing list used when the group is expanded again.
            _items = newItems;
            // A collapsed group shows no rows; expanding it inserts the new backing list.
            if (!_isExpanded) return;

            BatchUpdate(() =>
            {
                var modified = false;

                // 1. Remove missing elements from the current list
                for (var i = Count - 1; i >= 0; i--)
                {
                    // Only rows past the new count are removed here. Rows at shared indices are
                    // compared in step 2.
                    if (i >= newItems.Count)
                    {
                        RemoveAt(i);
                        modified = true;
                    }
                }

                // 2. Add new elements or replace outdated ones
                for (var i = 0; i < newItems.Count; i++)
                {
                    if (i >= Count)
                    {
                        Insert(i, newItems[i]);
                        modified = true;
                    }
                    else if (!this[i].Equals(newItems[i]))
                    {
                        // Reached only when Equals fails. SettingsItemModel compares by value, so
                        // an unchanged settings row keeps its instance.
                        this[i] = newItems[i];
                        modified = true;
                    }
                }

                return modified;
            });
        }

        /// <summary>
        /// new hides List&lt;T&gt;.Insert, so only calls on a Group-typed reference raise the
        /// event. Calls through List or IList do not. RemoveAt and the indexer work the same way.
        /// </summary>
        public new void Insert(int index, IGroupItem item)
        {
            base.Insert(index, item);

            if (_allowChangeNotifications)
                // Signals that one item was added (used for standard automatic updates).
                CollectionChanged?.Invoke(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public new void RemoveAt(int index)
        {
            var item = this[index]; // safe to capture item from the base list before removal
            base.RemoveAt(index);

            if (_allowChangeNotifications)
                // Signals that one item was removed (used for standard automatic updates).
                CollectionChanged?.Invoke(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public new IGroupItem this[int index]
        {
            get => base[index];
            set
            {
                var oldItem = base[index];
                base[index] = value;

                if (_allowChangeNotifications)
                    // Signals that one item was updated (used for standard automatic updates).
                    CollectionChanged?.Invoke(this,
                        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem,
                            index));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        /// <summary>
        /// Inserts or removes a group's items from the underlying data if expanded state changes.
        /// </summary>
        private void UpdateItemsVisibility(bool isVisible)
        {
            BatchUpdate(() =>
            {
                var modified = false;

                if (isVisible)
                {
                    for (var i = 0; i < _items.Count; i++)
                    {
                        Insert(i, _items[i]);
                        modified = true;
                    }
                }
                else
                {
                    for (var i = Count - 1; i >= 0; i--)
                    {
                        RemoveAt(i);
                        modified = true;
                    }
                }

                return modified;
            });
        }

        /// <summary>
        /// Per-item events are muted while update runs. One Reset follows only if it reported a
        /// change, so the view rebuilds once instead of once per row.
        /// </summary>
        private void BatchUpdate(Func<bool> update)
        {
            _allowChangeNotifications = false;
            var modified = update();
            _allowChangeNotifications = true;

            if (modified)
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }

    /// <summary>
    /// A special list class that wraps Observables to fully support grouping when used with
    /// CollectionView. The generic parameter type is required to avoid issues with app events
    /// which would otherwise use the generic type.
    /// </summary>
    /// <typeparam name="T">The group type</typeparam>
    public class GroupedList<T> : ObservableCollection<T> where T : Group
    {
        private readonly ICommand _itemTapCommand;
        public Action<T>? OnHeaderTap { get; set; }
        public Action<IGroupItem>? OnItemTap { get; set; }
        /// <summary>
        /// Starts true, unlike Group, so direct edits outside BatchUpdate notify normally.
        /// </summary>
        private bool _allowChangeNotifications = true;

        /// <summary>
        /// Sets default tap handlers for the groups and group items' taps.
        /// </summary>
        public GroupedList()
        {
            // Shared by every item; the command parameter must be the tapped IGroupItem.
            _itemTapCommand = new Command(groupItem => OnItemTap?.Invoke((IGroupItem)groupItem));
        }

        /// <summary>
        /// Attaches the controller (this class) class' handlers to this instance
        /// of the group's header and items' taps.
        /// </summary>
        /// <param name="group">The group instance to evaluate.</param>
        public void AttachHandlers(T group)
        {
            // OnHeaderTap runs before the toggle, so it sees the state from before the tap.
            group.HeaderTapCommand = new RelayCommand(() =>
            {
                OnHeaderTap?.Invoke(group);
                group.IsExpanded = !group.IsExpanded;
            });

            // Only items in the list at this moment get GroupId and the command. Items added later
            // by UpdateItems are not touched here.
            foreach (var item in group)
            {
                item.GroupId = group.Id;
                item.ItemTapCommand = _itemTapCommand;
            }
        }

        /// <summary>
        /// Helper method to replaces the entire list content at once
        /// without using the Clear command and multiple additions.
        /// </summary>
        /// <param name="newGroups">The group data to be inserted.</param>
        public void SetGroups(IEnumerable<T> newGroups)
        {
            BatchUpdate(() =>
            {
                // Clear and the Adds raise nothing while muted, and listeners get one Reset. Even
                // an empty newGroups reports a change.
                Clear();

                foreach (var item in newGroups)
                {
                    Add(item);
                }

                return true;
            });
        }

        /// <summary>
        /// Evaluates the differences between the existing and the new lists and
        /// update only those items that actually changed.
        /// </summary>
        /// <param name="newGroups">The updated group list with new items inside.</param>
        public void UpdateGroups(IEnumerable<T> newGroups)
        {
            BatchUpdate(() =>
            {
                // Built once because it is indexed repeatedly below.
                var newGroupsList = newGroups.ToList();
                var modified = false;

                // 1. Detect and remove eliminated groups from the end
                for (var i = Count - 1; i >= 0; i--)
                {
                    // Walks downwards so removals never shift indices still to be checked.
                    // Example: old A,B,C and new A,C removes C, which is past the count, and B,
                    // whose Id differs, leaving A; step 2 then appends the new C. Old X,B and new
                    // A,B leaves B at index 0, so A is inserted before it.
                    if (i >= newGroupsList.Count || this[i].Id != newGroupsList[i].Id)
                    {
                        RemoveAt(i);
                        modified = true;
                    }
                }

                // 2. Add new groups or replace/update existing ones
                for (var i = 0; i < newGroupsList.Count; i++)
                {
                    if (i >= Count)
                    {
                        // New group appended to the end of the list
                        Add(newGroupsList[i]);
                        modified = true;
                    }
                    else if (this[i].Id != newGroupsList[i].Id)
                    {
                        // New group inserted exactly at this position
                        Insert(i, newGroupsList[i]);
                        modified = true;
                    }
                    else
                    {
                        // Group ID matches. Evaluate updates for header & items via UpdateItems()
                        var oldGroup = this[i];
                        var newGroup = newGroupsList[i];

                        // The existing instance is kept, so handlers from AttachHandlers survive.
                        // Expansion is applied before the items. A collapsed new group is expanded
                        // briefly so newGroup.ToList() copies its whole backing list.
                        oldGroup.IsExpanded = newGroup.IsExpanded;

                        var collapsedNewGroup = !newGroup.IsExpanded && newGroup.Count == 0 && !newGroup.IsEmpty;
                        if (collapsedNewGroup) newGroup.IsExpanded = true;

                        // Group items raise their own change notifications internally
                        // via their custom method UpdateItems(...).
                        oldGroup.UpdateItems(newGroup.ToList());

                        if (collapsedNewGroup) newGroup.IsExpanded = false;
                    }
                }

                // Only group removals and insertions count. In-place item updates signal through
                // each group's own events.
                return modified;
            });
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Gates every ObservableCollection notification, including those from Clear, Add,
            // Insert and RemoveAt inside BatchUpdate.
            if (_allowChangeNotifications)
            {
                base.OnCollectionChanged(e);
            }
        }

        private void BatchUpdate(Func<bool> update)
        {
            _allowChangeNotifications = false;
            var modified = update();
            _allowChangeNotifications = true;

            if (modified)
            {
                OnCollectionChanged(
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
