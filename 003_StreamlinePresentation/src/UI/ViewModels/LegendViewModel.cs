/*
 * Keeps a map legend of sections, groups and items in step with two sets of feature ids, one
 * visible and one hidden, and publishes both full sets through VisibilityChanged. LoadLegend fills
 * the sets from the selection flags of the leaf beans and wraps the sections for binding. After
 * that, each toggle handler pushes the new selection into the beans, moves the affected leaf ids
 * between the sets, recomputes parent checkbox states where needed and raises the event. A shared
 * flag makes the toggle handlers return at once while the view model itself is changing
 * selections.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;
using Streamline.Presentation.UI.ViewModels.Beans;

namespace Streamline.Presentation.UI.ViewModels;

public partial class LegendViewModel : ObservableObject {
    // #############################################################
    // ## Fields | Properties
    // #############################################################

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<LegendViewModel>();

    /// <summary>
    /// The CommunityToolkit source generator turns these fields into Sections, IsVisible and
    /// HasLegend properties that raise change notifications.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<ObservableGeoLegendSection> _sections = [];

    [ObservableProperty]
    private bool _isVisible;

    [ObservableProperty]
    private bool _hasLegend;

    // Bool para evitar recursividad al actualizar hijos o padres
    private bool _isUpdatingProgrammatically;

    // Caches para reconstruir el estado completo
    private readonly HashSet<string> _visibleFeatureIds = new();
    /// <summary>
    /// UpdateVisibilitySets keeps a toggled id in only one of the two sets by removing it from the
    /// other set before adding it.
    /// </summary>
    private readonly HashSet<string> _hiddenFeatureIds = new();

    // #############################################################
    // ## Events
    // #############################################################

    public event EventHandler<VisibilityChangedEventArgs>? VisibilityChanged;

    // #############################################################
    // ## Constructores | Instanciación
    // #############################################################

    public LegendViewModel() {
    }

    // #############################################################
    // ## Métodos Públicos
    // #############################################################

    public void LoadLegend(IList<GeoLegendSection> sections) {
        // Clearing first means a reload replaces the previous legend and its id sets instead of
        // merging with them.
        Sections.Clear();
        _visibleFeatureIds.Clear();
        _hiddenFeatureIds.Clear();

        // Pre-construir el mapa de IDs
        foreach (var section in sections) {
            // Only leaves are recorded: direct items of a section, items one level inside its
            // groups, and groups without items (their features carry the group's id).
            BuildItemsMap(section);
        }

        // Crear los viewmodels wrapper
        foreach (var section in sections) {
            Sections.Add(new ObservableGeoLegendSection(section));
        }

        // True only when some section has at least one group, so a legend made only of empty
        // sections counts as no legend.
        HasLegend = Sections.Count > 0 && Sections.Any(s => s.Groups.Count > 0);

        // The event is raised even for an empty legend, in which case listeners get two empty
        // lists.
        RaiseVisibilityChanged(_visibleFeatureIds, _hiddenFeatureIds);
    }

    public void OnSectionToggled(ObservableGeoLegendSection section) {
        // Sections pass updateParents false because nothing sits above them to recompute.
        if (section == null || _isUpdatingProgrammatically) { return; }
        OnHierarchyToggled(section, section.Groups, updateParents: false);
    }

    public void OnItemToggled(ObservableGeoLegendItem item) {
        if (item == null || _isUpdatingProgrammatically) { return; }

        // Si es un grupo con hijos, delegamos; a group without items switches its own id
        if (item is ObservableGeoLegendGroup { Items.Count: > 0 } group) {
            OnGroupToggled(group);
            return;
        }

        // A leaf without an id is ignored here: its bean is not synced and no event is raised.
        if (string.IsNullOrEmpty(item.Id)) { return; }

        item.SyncToBean();
        UpdateVisibilitySets([item.Id], item.IsSelected);
        // Parents are recomputed after the sets change. For example, unchecking the last checked
        // item of a group unchecks the group.
        UpdateParentStates();
        RaiseVisibilityChanged(_visibleFeatureIds, _hiddenFeatureIds);
    }

    public void OnGroupToggled(ObservableGeoLegendGroup group) {
        if (group == null || _isUpdatingProgrammatically) { return; }
        OnHierarchyToggled(group, group.Items, updateParents: true);
    }

    private void OnHierarchyToggled(ObservableGeoLegendItem hierarchyItem, IEnumerable<ObservableGeoLegendItem> children, bool updateParents) {
        // The flag stays set for the whole cascade, so any call into the toggle handlers while
        // children change returns at once.
        _isUpdatingProgrammatically = true;
        try {
            hierarchyItem.SyncToBean();

            // Only leaf ids are collected. Groups with items are recursed into and add their
            // leaves' ids instead of their own.
            List<string> changedIds = [];
            foreach (var child in children) {
                UpdateItemRecursively(child, hierarchyItem.IsSelected, changedIds);
            }

            // For example, unchecking a group with leaves a and b moves both ids from the visible
            // set to the hidden set in one pass.
            UpdateVisibilitySets(changedIds, hierarchyItem.IsSelected);

            if (updateParents) {
                UpdateParentStates();
            }

            RaiseVisibilityChanged(_visibleFeatureIds, _hiddenFeatureIds);
        }
        finally {
            _isUpdatingProgrammatically = false;
        }
    }

    [RelayCommand]
    private void ToggleLegendVisibility() {
        // The [RelayCommand] attribute exposes this as ToggleLegendVisibilityCommand. It only
        // flips the panel flag and never touches the id sets.
        IsVisible = !IsVisible;
    }

    // #############################################################
    // ## Lógica Privada
    // #############################################################

    private void BuildItemsMap(GeoLegendSection section) {
        foreach (var child in section.Groups) {
            if (child is GeoLegendGroup { Items.Count: > 0 } childGroup) {
                foreach (var item in childGroup.Items) {
                    AddItemToMap(item);
                }
            }
            else {
                AddItemToMap(child);
            }
        }
    }

    private void AddItemToMap(GeoLegendItem item) {
        // Items without an id are left out of both sets.
        if (string.IsNullOrEmpty(item.Id)) { return; }

        if (item.Selected) {
            _visibleFeatureIds.Add(item.Id);
        }
        else {
            _hiddenFeatureIds.Add(item.Id);
        }
    }

    private void UpdateItemRecursively(ObservableGeoLegendItem item, bool selected, List<string> changedIds) {
        // Children take the parent's state outright, replacing any mix of states they had before.
        item.IsSelected = selected;
        item.SyncToBean();

        if (item is ObservableGeoLegendGroup { Items.Count: > 0 } group) {
            foreach (var child in group.Items) {
                UpdateItemRecursively(child, selected, changedIds);
            }
        }
        else {
            if (!string.IsNullOrEmpty(item.Id)) {
                changedIds.Add(item.Id);
            }
        }
    }

    private void UpdateVisibilitySets(IEnumerable<string> itemIds, bool selected) {
        foreach (var id in itemIds) {
            if (string.IsNullOrEmpty(id)) { continue; }

            // An id that was not recorded at load is simply added to the target set.
            if (selected) {
                _hiddenFeatureIds.Remove(id);
                _visibleFeatureIds.Add(id);
            }
            else {
                _visibleFeatureIds.Remove(id);
                _hiddenFeatureIds.Add(id);
            }
        }
    }

    private void UpdateParentStates() {
        _isUpdatingProgrammatically = true;
        try {
            foreach (var section in Sections) {
                UpdateSectionTriState(section);
            }
        }
        finally {
            _isUpdatingProgrammatically = false;
        }
    }

    /// <summary>
    /// Groups are settled first because the section's state is read from the states of its groups.
    /// </summary>
    private void UpdateSectionTriState(ObservableGeoLegendSection section) {
        // Primero actualizamos los subgrupos
        foreach (var item in section.Groups) {
            if (item is ObservableGeoLegendGroup group) {
                UpdateGroupTriState(group);
            }
        }

        bool allSelected = true;
        bool allDeselected = true;

        foreach (var item in section.Groups) {
            if (item.IsSelected) allDeselected = false;
            else allSelected = false;
        }

        // Mixed children count as selected. For groups [checked, unchecked], neither flag holds,
        // so the result is true. A section with no groups also ends up true, because both flags
        // stay true.
        bool newState = allSelected ? true : allDeselected ? false : true;
        // Only a changed state is written and synced to the bean.
        if (section.IsSelected != newState) {
            section.IsSelected = newState;
            section.SyncToBean();
        }
    }

    private void UpdateGroupTriState(ObservableGeoLegendGroup group) {
        // A group with no items acts as a leaf with its own id, so its state is left as the user
        // set it.
        if (group.Items.Count == 0) { return; }

        bool allSelected = group.Items.All(i => i.IsSelected);
        bool allDeselected = group.Items.All(i => !i.IsSelected);

        // This uses the same rule as sections: a group whose items are partly checked stays
        // checked.
        bool newState = allSelected ? true : allDeselected ? false : true;
        if (group.IsSelected != newState) {
            group.IsSelected = newState;
            group.SyncToBean();
        }
    }

    private void RaiseVisibilityChanged(IEnumerable<string> visibleIds, IEnumerable<string> hiddenIds) {
        // ToList copies the sets, so handlers get a snapshot of the full state, not a delta, and
        // later toggles don't alter it.
        VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs {
            VisibleIds = visibleIds.ToList(),
            HiddenIds = hiddenIds.ToList()
        });
    }
}

public class VisibilityChangedEventArgs : EventArgs {
    /// <summary>
    /// Both lists default to empty, so an instance created without setting them holds no ids rather
    /// than null.
    /// </summary>
    public IEnumerable<string> VisibleIds { get; set; } = new List<string>();

    public IEnumerable<string> HiddenIds { get; set; } = new List<string>();
}
