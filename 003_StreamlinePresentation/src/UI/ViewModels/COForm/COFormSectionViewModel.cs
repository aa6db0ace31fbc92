/*
 * Builds one form section as a group of item view models, either from a form section's visible
 * items or from combined reference-to-list and related-view items. A form section can hold back
 * the items past an initial count in a queue, which AppendNextChunk releases in batches. The
 * related-data section refreshes its existing items in place by id through UpdateRelatedItems.
 */
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.ViewModels.COForm;

public class COFormSectionViewModel : Group
{
    public CustomObjectFormEmbeddedView? EmbeddedView { get; private set; }
    public bool HasEmbeddedView { get; private set; }

    /// <summary>
    /// True when some items were held back during incremental load.
    /// The UI layer should call AppendNextChunk to load more items.
    /// </summary>
    public bool HasDeferredItems => _deferredItems?.Count > 0;

    /// <summary>
    /// Holds the items beyond initialCount in their original order. It stays null when the section
    /// fits within initialCount, which HasDeferredItems reads as having no deferred items.
    /// </summary>
    private Queue<IGroupItem>? _deferredItems;

    public COFormSectionViewModel(CustomObjectFormSection formSection, int initialCount)
        : base(
            formSection.Alias,
            formSection.Title,
            true,
            CreateItems(formSection))
    {
        EmbeddedView = formSection.EmbeddedView;
        HasEmbeddedView = formSection.HasEmbeddedView();

        // If the section has more items than the initial count, queue the remainder
        if (initialCount < Count)
        {
            // GetRange copies the tail before RemoveRange drops it, so this order matters. For
            // example, 10 visible items with initialCount 4 queue items 4 to 9 (six items) and
            // leave four shown.
            var deferred = GetRange(initialCount, Count - initialCount);
            _deferredItems = new Queue<IGroupItem>(deferred);
            RemoveRange(initialCount, Count - initialCount);
        }
    }

    public COFormSectionViewModel(
        IList<ReferenceToListPresenterItem> rtlItems,
        IList<RelatedViewPresenterItem> relatedItems)
        : base("related_section", "Related Data", true, CreateRelatedItems(rtlItems, relatedItems))
    {
        EmbeddedView = null;
        HasEmbeddedView = false;
    }

    public void UpdateRelatedItems(
        IList<ReferenceToListPresenterItem> rtlItems,
        IList<RelatedViewPresenterItem> relatedItems)
    {
        // Items are matched by Id with a linear search. Items with no match keep their old values,
        // and presenter items not already in the group are not added here.
        foreach (var item in this)
        {
            if (item is COFormRelatedItemViewModel relatedVm)
            {
                var match = relatedItems.FirstOrDefault(r => r.Id == relatedVm.Id);
                if (match != null)
                    relatedVm.UpdateFrom(match);
            }
            else if (item is COFormRTLItemViewModel rtlVm)
            {
                var match = rtlItems.FirstOrDefault(r => r.Id == rtlVm.Id);
                if (match != null)
                    rtlVm.UpdateFrom(match);
            }
        }
    }

    public void AppendNextChunk(int count)
    {
        if (_deferredItems == null || _deferredItems.Count == 0)
            return;

        // Stops after count items or when the queue empties, so a zero or negative count appends
        // nothing. IsLast flags were set over the full visible list, so the true last item keeps
        // its flag while it waits in the queue.
        for (int i = 0; i < count && _deferredItems.Count > 0; i++)
        {
            Insert(this.Count, _deferredItems.Dequeue());
        }
    }

    private static IGroupItem[] CreateItems(CustomObjectFormSection formSection)
    {
        // Hidden items are filtered out first, so IsLast marks the last visible item.
        var visibleItems = formSection.FormItems
            .Where(x => x.IsVisible)
            .ToList();

        return visibleItems
            .Select((x, index) => new COFormItemViewModel(x)
            {
                IsLast = index == visibleItems.Count - 1
            })
            .Cast<IGroupItem>()
            .ToArray();
    }

    private static IGroupItem[] CreateRelatedItems(
        IList<ReferenceToListPresenterItem> rtlItems,
        IList<RelatedViewPresenterItem> relatedItems)
    {
        // Uses the total of both lists, so only the final item after concatenation gets IsLast.
        // For example, 2 reference-to-list items plus 3 related items mark index 4.
        int itemCount = rtlItems.Count + relatedItems.Count;

        var rtlVms = rtlItems
            .Select(x => new COFormRTLItemViewModel(x))
            .Cast<IRelatedItemViewModel>();

        var relatedVms = relatedItems
            .Select(x => new COFormRelatedItemViewModel(x))
            .Cast<IRelatedItemViewModel>();

        return rtlVms.Concat(relatedVms)
            .Select((x, index) =>
            {
                x.IsLast = index == itemCount - 1;
                return x;
            })
            .Cast<IGroupItem>()
            .ToArray();
    }
}
