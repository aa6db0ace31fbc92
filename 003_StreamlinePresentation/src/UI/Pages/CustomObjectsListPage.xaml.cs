/*
 * Shows the objects supplied by a presenter taken from the DI container, split into a favourites
 * group and a group for the rest, with debounced search highlighting, a list/tiles toggle and a
 * pulsing skeleton while loading. OnAppearing fetches the presenter and subscribes to
 * SourceUpdatedEvent, and OnDisappearing unsubscribes. Each update flows OnSourceUpdated →
 * ShowObjects → ApplyFilter: the first throttles and merges events onto the main thread, the
 * second rebuilds _allObjects, and the third filters, groups and resets Objects. Updates that
 * arrive while a grid page is being pushed are held back and replayed once the push ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.CustomObjectsList;
using Streamline.Messages;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.Services;

namespace Streamline.Presentation.UI.Pages;

public partial class CustomObjectsListPage : ContentPage {
	private ICustomObjectsListPresenter? _presenter;

	private bool _isLoading;

	private bool _skeletonRunning;

	/// <summary>
	/// Used as an Interlocked flag: 1 while a ShowObjects call is queued on the main thread, 0
	/// otherwise.
	/// </summary>
	private int _showObjectsPending;

	private bool _navigationInProgress;

	private bool _deferredUpdateWhileNavigating;

	/// <summary>
	/// Starts at -1, which no list count can equal, so the first ShowObjects always rebuilds.
	/// </summary>
	private int _lastVisibleCount = -1;

	private bool _lastPresenterLoadedState;

	/// <summary>
	/// Environment.TickCount64 value of the last rebuild; 0 means none yet, which turns throttling
	/// off.
	/// </summary>
	private long _lastUiRefreshAtMs;

	/// <summary>
	/// Lets ApplyFilter tell when the query has just become empty, so highlights are reset only
	/// then.
	/// </summary>
	private string _lastAppliedQuery = string.Empty;

	/// <summary>
	/// While the presenter is still loading, updates that arrive within this many milliseconds of
	/// the last rebuild are dropped, not queued.
	/// </summary>
	private const int MinUiRefreshIntervalMs = 220;

	private string _searchText = string.Empty;

	private string _noSearchResultsText = "No search results";

	private string _favoritesHeaderText = "Favorites";

	private string _allHeaderText = "All";

	private bool _isEmptySearch;

	private CancellationTokenSource? _searchCts;

	private readonly List<ObjectMenuItem> _allObjects = [];

	private int _minSearchChars = 1;

	private int _searchDelayMs = 300;

	private CoListViewMode _viewMode;

	private int _spanCount = 2;

	/// <summary>
	/// Id whose favourite was just toggled, so the selection caused by the same tap is consumed
	/// instead of opening the grid.
	/// </summary>
	private int _lastToggledId = -1;

	private readonly ToolbarItem _viewToggleItem;

	private static IDependencyInjection? DiContainer => MauiProgram.Container;

	public GroupCollection Objects { get; }

	public bool IsLoading {
		get => _isLoading;
		set {
			if (_isLoading != value) {
				_isLoading = value;
				OnPropertyChanged(nameof(IsLoading));
				OnPropertyChanged(nameof(IsNotLoading));
			}
		}
	}

	public bool IsNotLoading => !IsLoading;

	public bool IsEmptySearch {
		get => _isEmptySearch;
		private set {
			if (_isEmptySearch != value) {
				_isEmptySearch = value;
				OnPropertyChanged(nameof(IsEmptySearch));
			}
		}
	}

	public string NoSearchResultsText => _noSearchResultsText;

	public CoListViewMode CurrentViewMode {
		get => _viewMode;
		set {
			if (_viewMode == value) return;
			_viewMode = value;
			OnPropertyChanged(nameof(CurrentViewMode));
			OnPropertyChanged(nameof(IsListMode));
			OnPropertyChanged(nameof(IsTilesMode));
			UpdateToolbarIcon();
		}
	}

	public bool IsListMode => _viewMode == CoListViewMode.List;
	public bool IsTilesMode => _viewMode == CoListViewMode.Tiles;

	public int SpanCount {
		get => _spanCount;
		set {
			if (_spanCount != value) {
				_spanCount = value;
				OnPropertyChanged(nameof(SpanCount));
			}
		}
	}

	public ICommand ToggleViewModeCommand { get; }
	public ICommand ToggleFavoriteCommand { get; }

	public CustomObjectsListPage() {
		Objects = [];
		InitializeComponent();
		ListCollectionView.GroupHeaderTemplate = new DataTemplate(LoadDataTemplate);
		TilesCollectionView.GroupHeaderTemplate = new DataTemplate(LoadDataTemplate);
		ListCollectionView.ItemTemplate = new DataTemplate(CreateObjectMenuItemView);
		var il10n = DiContainer?.Get<IL10NProvider>();
		Title = il10n?.GetStringFor("custom_objects", "Custom Objects") ?? "Custom Objects";
		SearchEntry.Placeholder = il10n?.GetStringFor("search_objects", "Search objects...") ?? "Search objects...";
		BindingContext = this;

		ToggleViewModeCommand = new Command(() => CurrentViewMode = IsListMode ? CoListViewMode.Tiles : CoListViewMode.List);

		// The item is flipped and regrouped locally first, so it moves between groups at once, and
		// only then is the presenter told.
		ToggleFavoriteCommand = new Command<ObjectMenuItem>(item => {
			if (_presenter == null) return;
			_lastToggledId = item.Id;
			item.IsFavorite = !item.IsFavorite;
			ApplyFilter();
			_presenter.ToggleFavorite(item.Id);
		});

		// UpdateToolbarIcon writes to this item, so the item must exist before that call.
		_viewToggleItem = new ToolbarItem { Command = ToggleViewModeCommand };
		UpdateToolbarIcon();
		ToolbarItems.Add(_viewToggleItem);
	}

	private async void OnObjectSelected(object sender, SelectionChangedEventArgs e) {
		// The navigation flag ignores repeat selections while a grid page is being pushed.
		if (e.CurrentSelection?.FirstOrDefault() is not ObjectMenuItem item) return;
		if (_navigationInProgress) return;
		if (_lastToggledId == item.Id) {
			_lastToggledId = -1;
			((CollectionView)sender).SelectedItem = null;
			return;
		}
		_navigationInProgress = true;
		try {
			WeakReferenceMessenger.Default.Send(new ObjectsTabIconMessage(item.FaIcon));
			await OpenGrid(item.Id);
		}
		finally {
			_navigationInProgress = false;
			// The finally block clears the flag even if the push fails, then replays any update
			// that OnSourceUpdated held back.
			if (_deferredUpdateWhileNavigating) {
				_deferredUpdateWhileNavigating = false;
				ShowObjects();
			}
		}
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args) {
		base.OnNavigatedTo(args);
		// Clearing the selection lets the same item be chosen again after coming back, since an
		// unchanged selection raises no event.
		ListCollectionView.SelectedItem = null;
		TilesCollectionView.SelectedItem = null;
		RebindLists();
	}

	protected override void OnAppearing() {
		base.OnAppearing();
		_navigationInProgress = false;
        _deferredUpdateWhileNavigating = false;
        // A zero timestamp makes sure the first update after appearing is not throttled.
        _lastUiRefreshAtMs = 0;
        WeakReferenceMessenger.Default.Send(new ObjectsTabIconMessage(null));
		_presenter = DiContainer?.Get<ICustomObjectsListPresenter>();
		ReadSearchSettings();
		SubscribeToPresenter();
		if (_presenter == null) return;
		// A presenter that is already loaded is drawn right away; otherwise the skeleton pulses
		// until ShowObjects hides it.
		if (_presenter.IsLoaded) {
			Dispatcher.Dispatch(ShowObjects);
		}
		else {
			IsLoading = true;
			if (!_skeletonRunning) RunSkeletonAnimation();
			_presenter.RequestLoad();
		}
	}

	protected override void OnDisappearing() {
		base.OnDisappearing();
		_navigationInProgress = false;
        _deferredUpdateWhileNavigating = false;
        SearchEntry.Unfocus();
		UnsubscribeFromPresenter();
		// Cancelling the token ends any pending search delay, so no filtering runs after the page
		// is gone.
		_searchCts?.Cancel();
		_searchCts?.Dispose();
		_searchCts = null;
	}

	protected override void OnSizeAllocated(double width, double height) {
		base.OnSizeAllocated(width, height);
		if (width > 0 && height > 0) {
			// Landscape gets three tile columns and portrait two, e.g. 800×400 gives 3.
			SpanCount = width > height ? 3 : 2;
		}
	}

	private void RebindLists() {
		ListCollectionView.ItemsSource = null;
		ListCollectionView.ItemsSource = Objects;
		TilesCollectionView.ItemsSource = null;
		TilesCollectionView.ItemsSource = Objects;
	}

    private void SubscribeToPresenter() {
		if (_presenter != null) _presenter.SourceUpdatedEvent += OnSourceUpdated;
	}

	private void UnsubscribeFromPresenter() {
		if (_presenter != null) _presenter.SourceUpdatedEvent -= OnSourceUpdated;
	}
	
	private void OnSourceUpdated(object? sender, EventArgs e) {
		if (_navigationInProgress) {
			_deferredUpdateWhileNavigating = true;
			return;
		}
		var presenter = _presenter;
		if (presenter is { IsLoaded: false }) {
			var elapsed = Environment.TickCount64 - _lastUiRefreshAtMs;
			if (_lastUiRefreshAtMs > 0 && elapsed < MinUiRefreshIntervalMs) return;
		}
		// Only the caller that changes the flag from 0 to 1 queues a rebuild. The flag is cleared
		// before ShowObjects runs, so an event raised during the rebuild queues a new one.
		if (Interlocked.CompareExchange(ref _showObjectsPending, 1, 0) != 0) return;
		MainThread.BeginInvokeOnMainThread(() => {
			Interlocked.Exchange(ref _showObjectsPending, 0);
			ShowObjects();
		});
	}
	
	private void ShowObjects() {
		if (_presenter == null) return;
		var isPresenterLoaded = _presenter.IsLoaded;
		var visible = _presenter.GetVisibleObjects();
		// Rebuilding is skipped when the loaded state and the visible ids and names are unchanged; a
		// favourite flip is shown by the tap itself.
		if (visible.Count == _lastVisibleCount && isPresenterLoaded == _lastPresenterLoadedState
			&& visible.Select(o => (o.Id, o.Name)).SequenceEqual(_allObjects.Select(o => (o.Id, o.Name)))) return;
		_lastVisibleCount = visible.Count;
		_lastPresenterLoadedState = isPresenterLoaded;
		_allObjects.Clear();
		foreach (var item in visible) {
			// Icon and colour come from the name alone. The colour string is used as hex digits
			// after "#".
			var (icon, color) = CoIconHelper.PickFaIconAndColor(item.Name);
			_allObjects.Add(new ObjectMenuItem {
				Id = item.Id,
				Name = item.Name,
				FaIcon = icon,
				IconColor = Color.FromArgb("#" + color),
				IsFavorite = item.IsFavorite,
				HighlightedName = BuildHighlightedName(item.Name, string.Empty)
			});
		}

		// The skeleton goes away once any object has arrived or the presenter reports loaded, even
		// when it holds no objects.
		var shouldHideSkeleton = IsLoading && (_allObjects.Count > 0 || isPresenterLoaded);
		ApplyFilter();
		_lastUiRefreshAtMs = Environment.TickCount64;
		if (shouldHideSkeleton) {
			_skeletonRunning = false;
			SkeletonView.CancelAnimations();
			IsLoading = false;
		}
	}

	private void ApplyFilter() {
		var query = _searchText.Trim();
		var isQueryNew = !string.Equals(query, _lastAppliedQuery, StringComparison.Ordinal);
		var filtered = (string.IsNullOrEmpty(query)
						   ? // Jeśli nie ma tekstu, bierzemy wszystko
						   _allObjects
						   : // Jeśli jest tekst, stosujemy filtr
						   _allObjects.Where(o => o.Name.Contains(query, StringComparison.OrdinalIgnoreCase)))
					   .ToList();

		// ShowObjects already builds plain names, so with an empty query they are rebuilt only
		// when the previous query was not empty.
		if (string.IsNullOrEmpty(query)) {
			if (isQueryNew) {
				foreach (var o in filtered) o.HighlightedName = BuildHighlightedName(o.Name, string.Empty);
			}
		}
		else {
			// Only matching items are rehighlighted; the others keep stale spans but are hidden.
			foreach (var o in filtered) o.HighlightedName = BuildHighlightedName(o.Name, query);
		}
		_lastAppliedQuery = query;

		// With two favourites and three others, the groups are "Favorites" and "All". With no
		// favourites there is one group with an empty header. With only favourites there is just
		// the favourites group.
		var favorites = filtered.Where(o => o.IsFavorite).ToList();
		var others = filtered.Where(o => !o.IsFavorite).ToList();
		var hasFav = favorites.Count > 0;
		var header = hasFav ? _allHeaderText : string.Empty;
		var expanded = hasFav;
		var newGroups = new List<ObjectGroup>(2);
		if (hasFav) newGroups.Add(new ObjectGroup(_favoritesHeaderText, true, favorites));
		if (others.Count > 0 || !hasFav) newGroups.Add(new ObjectGroup(header, expanded, others));
		Objects.Reset(newGroups);
		// The title set in the constructor is replaced here with a count, e.g. "Objects (5)".
		Title = $"Objects ({filtered.Count})";
		// The untrimmed text is checked, so an input made only of spaces gives an empty query and
		// shows every object.
		IsEmptySearch = !IsLoading && _searchText.Length > 0 && filtered.Count == 0;
	}

	/// <summary>
	/// Splits the name into spans, giving each case-insensitive match a translucent background
	/// while keeping the name's own casing. For "Orders order" and "order": "Order" is highlighted,
	/// " s" becomes "s " plain, then "order" is highlighted and pos reaches 12, which ends the
	/// loop.
	/// </summary>
	private static FormattedString BuildHighlightedName(string name, string query) {
		var fs = new FormattedString();
		if (string.IsNullOrEmpty(query)) {
			fs.Spans.Add(new Span { Text = name });
			return fs;
		}

		var pos = 0;
		while (pos < name.Length) {
			var matchIdx = name.IndexOf(query, pos, StringComparison.OrdinalIgnoreCase);
			if (matchIdx < 0) {
				fs.Spans.Add(new Span { Text = name[pos..] });
				break;
			}

			if (matchIdx > pos) fs.Spans.Add(new Span { Text = name[pos..matchIdx] });
			fs.Spans.Add(new Span {
				Text = name.Substring(matchIdx, query.Length),
				BackgroundColor = Color.FromArgb("#30000000")
			});
			pos = matchIdx + query.Length;
		}

		return fs;
	}

	/// <summary>
	/// Each keystroke cancels the previous delay, so only the last text typed within the delay is
	/// applied.
	/// </summary>
	private async void OnSearchTextChanged(object sender, TextChangedEventArgs e) {
		var newText = e.NewTextValue ?? string.Empty;
		_searchCts?.Cancel();
		_searchCts?.Dispose();
		_searchCts = new CancellationTokenSource();
		var token = _searchCts.Token;
		// Text shorter than the minimum clears the filter at once; with a minimum of 3, "ab" shows
		// every object.
		if (newText.Length > 0 && newText.Length < _minSearchChars) {
			_searchText = string.Empty;
			ApplyFilter();
			return;
		}

		_searchText = newText;
		try {
			await Task.Delay(_searchDelayMs, token);
			ApplyFilter();
		}
		catch (OperationCanceledException) {
			// Ignorujemy, jeśli użytkownik wpisał nową wartość.
		}
	}

	private void OnCollectionScrolled(object sender, ItemsViewScrolledEventArgs e) {
		if (SearchEntry.IsFocused)
			SearchEntry.Unfocus();
	}

	private void ReadSearchSettings() {
		var remote = DiContainer?.Get<IRemoteSettingsController>()?.GetRemoteSettings();
		// The remote value is clamped to at least one character.
		_minSearchChars = Math.Max(1, remote?.NumberCharsPerformSearch ?? 1);
		// Seconds are turned into milliseconds and capped at 800, so the default of 1 gives 800
		// and 0 gives no delay.
		_searchDelayMs = Math.Min((remote?.InputDelayPerformSearch ?? 1) * 1000, 800);
		var il10n = DiContainer?.Get<IL10NProvider>();
		if (il10n != null) {
			_noSearchResultsText = il10n.GetStringFor("no_search_results", "No search results");
			_favoritesHeaderText = il10n.GetStringFor("favorites_section", "Favorites");
			_allHeaderText = il10n.GetStringFor("all_section", "All");
			OnPropertyChanged(nameof(NoSearchResultsText));
		}
	}

	private Task OpenGrid(int coId) {
		return Navigation.PushAsync(new GridViewPage(coId));
	}
	
	/// <summary>
	/// Pulses the opacity between 1 and 0.35 every 700 ms until ShowObjects clears _skeletonRunning
	/// and cancels the animations, then restores full opacity.
	/// </summary>
	private async void RunSkeletonAnimation() {
		_skeletonRunning = true;
		while (_skeletonRunning) {
			await SkeletonView.FadeTo(0.35, 700, Easing.SinInOut);
			if (!_skeletonRunning) break;
			await SkeletonView.FadeTo(1.0, 700, Easing.SinInOut);
		}
		SkeletonView.Opacity = 1;
	}
	
	private void UpdateToolbarIcon() {
		// The icon shows the mode the toggle will switch to, with a text glyph used when the font
		// service returns no glyph.
		var iconName = IsListMode ? "grip" : "list";
		_viewToggleItem.IconImageSource = new FontImageSource {
			Glyph = FontAwesomeService.GetIconUnicode(iconName) ?? (IsListMode ? "⊞" : "☰"),
			FontFamily = "FontAwesomeSolid",
			Color = Colors.White,
			Size = 22
		};
	}
}
