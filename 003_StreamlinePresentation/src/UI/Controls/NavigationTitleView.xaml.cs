/*
 * Builds a navigation-bar title view with a tappable title, an optional subtitle row, a sync icon
 * and a row of action items. Its bindable properties drive the refreshes: Subtitle toggles the
 * subtitle row, NeedsUpdate recolors the sync icon, and Actions or MaxVisibleActions rebuild the
 * action row. Tapping the subtitle or the sync icon raises SyncRequested, but only while
 * ShowSyncIcon is true. Actions raise ActionInvoked with their Id, whether they are tapped
 * directly or picked from the overflow action sheet. Title taps run TitleTapCommand.
 */
using System.ComponentModel;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Streamline.Presentation.UI.Controls;

public partial class NavigationTitleView : ContentView
{
    /// <summary>
    /// Text-only action buttons show at most this many characters, so a title of "Settings" becomes
    /// "Setti".
    /// </summary>
    private const int TitleAbbreviationLength = 5;

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationTitleView), string.Empty);

    public static readonly BindableProperty TitleFontSizeProperty =
        BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(NavigationTitleView), 14d);

    public static readonly BindableProperty TitleFontAttributesProperty =
        BindableProperty.Create(nameof(TitleFontAttributes), typeof(FontAttributes), typeof(NavigationTitleView), FontAttributes.None);

    public static readonly BindableProperty SubtitleProperty =
        BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(NavigationTitleView), string.Empty,
            propertyChanged: (bindable, _, _) => ((NavigationTitleView)bindable).UpdateSubtitleVisibility());

    public static readonly BindableProperty NeedsUpdateProperty =
        BindableProperty.Create(nameof(NeedsUpdate), typeof(bool), typeof(NavigationTitleView), false,
            propertyChanged: (bindable, _, _) => ((NavigationTitleView)bindable).UpdateSyncIconTint());

    public static readonly BindableProperty ShowSyncIconProperty =
        BindableProperty.Create(nameof(ShowSyncIcon), typeof(bool), typeof(NavigationTitleView), false);

    public static readonly BindableProperty ActionsProperty =
        BindableProperty.Create(nameof(Actions), typeof(IReadOnlyList<NavigationActionItem>), typeof(NavigationTitleView), Array.Empty<NavigationActionItem>(),
            propertyChanged: (bindable, _, _) => ((NavigationTitleView)bindable).RebuildActions());

    /// <summary>
    /// With the default int.MaxValue, every action is shown and no overflow icon appears.
    /// </summary>
    public static readonly BindableProperty MaxVisibleActionsProperty =
        BindableProperty.Create(nameof(MaxVisibleActions), typeof(int), typeof(NavigationTitleView), int.MaxValue,
            propertyChanged: (bindable, _, _) => ((NavigationTitleView)bindable).RebuildActions());

    public static readonly BindableProperty TitleTapCommandProperty =
        BindableProperty.Create(nameof(TitleTapCommand), typeof(System.Windows.Input.ICommand), typeof(NavigationTitleView));

    /// <summary>
    /// One tint behavior is kept for the sync icon so UpdateSyncIconTint can change its color later
    /// without adding another behavior.
    /// </summary>
    private readonly IconTintColorBehavior _syncIconTintBehavior;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    [TypeConverter(typeof(FontSizeConverter))]
    public double TitleFontSize
    {
        get => (double)GetValue(TitleFontSizeProperty);
        set => SetValue(TitleFontSizeProperty, value);
    }

    public FontAttributes TitleFontAttributes
    {
        get => (FontAttributes)GetValue(TitleFontAttributesProperty);
        set => SetValue(TitleFontAttributesProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public bool NeedsUpdate
    {
        get => (bool)GetValue(NeedsUpdateProperty);
        set => SetValue(NeedsUpdateProperty, value);
    }

    public bool ShowSyncIcon
    {
        get => (bool)GetValue(ShowSyncIconProperty);
        set => SetValue(ShowSyncIconProperty, value);
    }

    public IReadOnlyList<NavigationActionItem> Actions
    {
        get => (IReadOnlyList<NavigationActionItem>)GetValue(ActionsProperty);
        set => SetValue(ActionsProperty, value);
    }

    public int MaxVisibleActions
    {
        get => (int)GetValue(MaxVisibleActionsProperty);
        set => SetValue(MaxVisibleActionsProperty, value);
    }

    public System.Windows.Input.ICommand? TitleTapCommand
    {
        get => (System.Windows.Input.ICommand?)GetValue(TitleTapCommandProperty);
        set => SetValue(TitleTapCommandProperty, value);
    }

    public event EventHandler? SyncRequested;
    /// <summary>
    /// The int argument is the Id of the chosen action.
    /// </summary>
    public event EventHandler<int>? ActionInvoked;

    public NavigationTitleView()
    {
        // This must run first because it creates the named elements (SyncIcon, TitleLabel,
        // SubtitleLabel, ActionsHost, SubtitleRow) that the following lines use.
        InitializeComponent();
        _syncIconTintBehavior = new IconTintColorBehavior();
        SyncIcon.Behaviors.Add(_syncIconTintBehavior);

        var titleTap = new TapGestureRecognizer();
        titleTap.Tapped += OnTitleTapped;
        TitleLabel.GestureRecognizers.Add(titleTap);

        var subtitleTap = new TapGestureRecognizer();
        // A subtitle tap is handled exactly like a sync icon tap.
        subtitleTap.Tapped += (_, _) => OnSyncTapRequested();
        SubtitleLabel.GestureRecognizers.Add(subtitleTap);

        var syncTap = new TapGestureRecognizer();
        syncTap.Tapped += (_, _) => OnSyncTapRequested();
        SyncIcon.GestureRecognizers.Add(syncTap);

        // Property-changed callbacks fire only when a value changes, so the defaults would never
        // apply unless these three updates run once here.
        UpdateSubtitleVisibility();
        UpdateSyncIconTint();
        RebuildActions();
    }

    private void UpdateSubtitleVisibility()
    {
        SubtitleRow.IsVisible = !string.IsNullOrWhiteSpace(Subtitle);
    }

    private void RebuildActions()
    {
        ActionsHost.Children.Clear();
        var all = Actions ?? Array.Empty<NavigationActionItem>();
        // A negative limit is treated as zero.
        var maxVisible = Math.Max(0, MaxVisibleActions);
        // If the items fit in one slot more than the limit, all of them are shown, because a menu
        // icon would take that same slot. For example, with 4 actions and a limit of 3, all 4
        // appear; with 5 actions, 3 appear and 2 move behind the menu icon. With a limit of 0, a
        // single action is still shown, but two or more all go to the overflow.
        if (all.Count <= maxVisible + 1)
        {
            maxVisible = all.Count;
        }

        var visible = all.Take(maxVisible);
        // The overflow items are copied into an array because both handlers below capture it and
        // must see the list as it was at this rebuild.
        var overflowItems = all.Skip(maxVisible).ToArray();

        foreach (var action in visible)
        {
            ActionsHost.Children.Add(BuildTopBarActionView(action));
        }

        if (overflowItems.Length > 0)
        {
            var moreIcon = new Image
            {
                Source = "ic_menu_filled.png",
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            var moreTint = new IconTintColorBehavior { TintColor = Colors.White };
            moreIcon.Behaviors.Add(moreTint);

            var moreTouch = new TouchBehavior { PressedOpacity = 0.6, PressedScale = 0.95 };
            // A long press and a tap both open the same overflow sheet.
            moreTouch.LongPressCompleted += async (_, _) => await ShowOverflowAsync(overflowItems);
            moreIcon.Behaviors.Add(moreTouch);

            var moreTap = new TapGestureRecognizer();
            moreTap.Tapped += async (_, _) => await ShowOverflowAsync(overflowItems);
            moreIcon.GestureRecognizers.Add(moreTap);

            ActionsHost.Children.Add(moreIcon);
        }

        ApplyWhiteTintForIos();
    }

    /// <summary>
    /// An action with a non-blank Icon becomes a tinted image, and any other action becomes a text
    /// button. Both kinds take IsEnabled from the action and raise ActionInvoked with its Id.
    /// </summary>
    private View BuildTopBarActionView(NavigationActionItem action)
    {
        if (!string.IsNullOrWhiteSpace(action.Icon))
        {
            var icon = new Image
            {
                Source = action.Icon,
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsEnabled = action.IsEnabled
            };
            // The icon is announced by the action's title.
            SemanticProperties.SetDescription(icon, action.Title);
            var iconTint = new IconTintColorBehavior { TintColor = Colors.White };
            icon.Behaviors.Add(iconTint);

            var iconTouch = new TouchBehavior { PressedOpacity = 0.6, PressedScale = 0.95 };
            iconTouch.LongPressCompleted += (_, _) => ActionInvoked?.Invoke(this, action.Id);
            icon.Behaviors.Add(iconTouch);

            var iconTap = new TapGestureRecognizer();
            iconTap.Tapped += (_, _) => ActionInvoked?.Invoke(this, action.Id);
            icon.GestureRecognizers.Add(iconTap);
            return icon;
        }

        // The label falls back from the abbreviated title to the abbreviated Id text, so Id 123456
        // with a blank title shows "12345". If both are blank, the label is empty.
        var topBarText = Abbreviate(action.Title) ?? Abbreviate($"{action.Id}") ?? string.Empty;
        var textButton = new Button
        {
            Text = topBarText,
            Style = (Style)Resources["ActionTextButtonStyle"],
            IsEnabled = action.IsEnabled
        };

        textButton.Clicked += (_, _) => ActionInvoked?.Invoke(this, action.Id);
        return textButton;
    }

    private async Task ShowOverflowAsync(IReadOnlyList<NavigationActionItem> overflowItems)
    {
        // Each label is the title, or the Id text when the title is blank. The lookup below uses
        // the same rule to map the chosen label back to its item.
        var options = overflowItems.Select(a => string.IsNullOrWhiteSpace(a.Title) ? $"{a.Id}" : a.Title).ToArray();
        var page = FindParentPage();
        // When the view isn't inside a page tree, the app's main page is used instead, unwrapping
        // a NavigationPage to its current page. Without any page, nothing is shown.
        if (page is null)
        {
            page = Application.Current?.MainPage;
            if (page is NavigationPage navigationPage)
            {
                page = navigationPage.CurrentPage;
            }
        }
        if (page is null)
        {
            return;
        }

        var selected = await page.DisplayActionSheet(null, "Cancel", null, options);
        // A blank result or the "Cancel" button text ends the method without raising an event.
        if (string.IsNullOrWhiteSpace(selected) || selected == "Cancel")
        {
            return;
        }

        // FirstOrDefault with an ordinal match means that when two items share a label, the
        // earlier one is chosen.
        var action = overflowItems.FirstOrDefault(a => string.Equals(
            string.IsNullOrWhiteSpace(a.Title) ? $"{a.Id}" : a.Title,
            selected,
            StringComparison.Ordinal));
        if (action is null)
        {
            return;
        }

        ActionInvoked?.Invoke(this, action.Id);
    }

    /// <summary>
    /// Walks up the Parent chain, starting with this view itself, and returns the first Page it
    /// finds, or null when no ancestor is a Page.
    /// </summary>
    private Page? FindParentPage()
    {
        Element? parent = this;
        while (parent is not null)
        {
            if (parent is Page page)
            {
                return page;
            }

            parent = parent.Parent;
        }

        return null;
    }

    /// <summary>
    /// Returns null for null or blank input so the caller's ?? chain moves on to its next fallback.
    /// Otherwise it returns at most the first TitleAbbreviationLength characters.
    /// </summary>
    private static string? Abbreviate(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return value.Length <= TitleAbbreviationLength
            ? value
            : value[..TitleAbbreviationLength];
    }

    private void OnTitleTapped(object? sender, EventArgs e)
    {
        // The command runs only when it is set and CanExecute(null) returns true, and it is always
        // passed null.
        if (TitleTapCommand?.CanExecute(null) == true)
        {
            TitleTapCommand.Execute(null);
        }
    }

    private void OnSyncTapRequested()
    {
        // When the sync icon is hidden, taps on both the subtitle and the icon are ignored.
        if (!ShowSyncIcon)
        {
            return;
        }

        SyncRequested?.Invoke(this, EventArgs.Empty);
    }

    private void UpdateSyncIconTint()
    {
        // A pending update tints the icon with the warning color, and otherwise with the default
        // subtitle color. Both colors come from the application's resources.
        _syncIconTintBehavior.TintColor = NeedsUpdate
            ? GetColorResource("ToastWarningBackground")
            : GetColorResource("NavigationSubtitleDefault");
    }

    private static Color GetColorResource(string key)
    {
        // A missing key, or a resource that isn't a Color, yields Transparent instead of an
        // exception.
        if (Application.Current?.Resources.TryGetValue(key, out var resource) == true &&
            resource is Color color)
        {
            return color;
        }

        return Colors.Transparent;
    }

    private void ApplyWhiteTintForIos()
    {
    }
}
