// What the phone's screen shows, as text: the page's title (or its title view) and toolbar items,
// its labels (*marked* where a part has a background of its own), entries, buttons, switches, date
// and time pickers, drawing surfaces and images in order, the items of its lists as their
// templates draw them, the days of a week view with their items, the shell's tabs and flyout
// items, and the popups over it. Each text that can be touched is noted with what a touch on it
// does, as the platform would do it: a button is clicked, the nearest tap gesture fires, a list
// item is selected, a tab or flyout item is chosen, a week view's item or free hour is tapped.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Streamline.Presentation.Helpers;
using Streamline.Presentation.UI.Controls.WeekView;
using Streamline.Presentation.UI.Controls.WeekView.Core.Models;
using Streamline.Presentation.UI.Controls.WeekView.Core.ViewModels;

namespace Streamline.Device;

/// <summary>
/// A text on the screen that a touch reaches, and what the touch does.
/// </summary>
internal sealed record Touch(string Text, Action Act);

/// <summary>
/// An entry, date or time picker on the screen: the names it goes by (placeholder or "date" and
/// "time", the label before it, its accessible name) and how typing into it sets its value.
/// </summary>
internal sealed record Field(IReadOnlyList<string> Names, Action<string> Type);

/// <summary>
/// A surface on the screen that a finger draws on (a graphics view), by its accessible name.
/// </summary>
internal sealed record Surface(string Name, GraphicsView View);

internal sealed class ScreenReader
{
    private static readonly MethodInfo SendTapped =
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// The views a list has drawn for its items, kept as the platform keeps realised rows, so what
    /// is typed into a row stays while the item is there. Items are told apart by reference: an
    /// item that compares by its values may change them while it is shown.
    /// </summary>
    private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new();

    /// <summary>
    /// The days and laid-out items of each week view, kept as its platform handler keeps them.
    /// </summary>
    private static readonly ConditionalWeakTable<WeekView, WeekViewController> Weeks = new();

    private readonly List<string> _lines = [];
    private string _lastLabel;

    public List<Touch> Touches { get; } = [];

    public List<Field> Fields { get; } = [];

    public List<Surface> Surfaces { get; } = [];

    public List<WebView> WebPages { get; } = [];

    public string Text => string.Join(Environment.NewLine, _lines);

    public void Line(string line) => _lines.Add(line);

    public void Page(Page page)
    {
        switch (page)
        {
            case Shell shell:
                ReadShell(shell);
                break;
            case NavigationPage navigation:
                Page(navigation.CurrentPage);
                break;
            case FlyoutPage flyout:
                Page(flyout.Detail);
                break;
            case TabbedPage tabbed:
                Page(tabbed.CurrentPage);
                Tabs("tabs", tabbed.Children.Select(child => ((Element)child, child.Title)).ToList(), tabbed.CurrentPage,
                    child => tabbed.CurrentPage = (Page)child);
                break;
            default:
                ReadContentPage(page);
                break;
        }
    }

    /// <summary>
    /// Something drawn over what has been read so far covers it: only what is read after it can be
    /// touched.
    /// </summary>
    public void Cover()
    {
        Touches.Clear();
        Fields.Clear();
        Surfaces.Clear();
        WebPages.Clear();
    }

    /// <summary>
    /// Reads a popup drawn over the page; its lines are marked "> ".
    /// </summary>
    public void Popup(View popup)
    {
        var start = _lines.Count;
        Walk(popup, null, false);
        for (var i = start; i < _lines.Count; i++)
            _lines[i] = "> " + _lines[i];
    }

    private void ReadShell(Shell shell)
    {
        var section = shell.CurrentItem?.CurrentItem;
        if (section != null && section.Items.Count > 1)
        {
            Tabs("top tabs", section.Items.Select(content => ((Element)content, content.Title)).ToList(), section.CurrentItem,
                content => section.CurrentItem = (ShellContent)content);
        }

        if (shell.CurrentPage is { } page)
            ReadContentPage(page);

        var item = shell.CurrentItem;
        if (item != null)
        {
            var sections = ((IShellItemController)item).GetItems();
            if (sections.Count > 1)
            {
                Tabs("tabs", sections.Select(s => ((Element)s, s.Title)).ToList(), section, s =>
                {
                    if (((IShellItemController)item).ProposeSection((ShellSection)s))
                        item.CurrentItem = (ShellSection)s;
                });
            }
        }

        if (shell.FlyoutBehavior != FlyoutBehavior.Disabled)
        {
            var controller = (IShellController)shell;
            var entries = controller.GenerateFlyoutGrouping().SelectMany(group => group)
                .Select(element => (element, element is BaseShellItem shellItem ? shellItem.Title : (element as MenuItem)?.Text))
                .Where(entry => !string.IsNullOrEmpty(entry.Item2))
                .ToList();
            if (entries.Count > 0)
                Tabs("menu", entries, shell.CurrentItem, element => controller.OnFlyoutItemSelected(element));
        }
    }

    private void Tabs(string heading, IList<(Element Element, string Title)> tabs, Element current, Action<Element> choose)
    {
        _lines.Add(heading + ": " + string.Join(" | ", tabs.Select(tab => tab.Element == current ? $"[{tab.Title}]" : tab.Title)));
        foreach (var (element, title) in tabs)
            Touches.Add(new Touch(title, () => choose(element)));
    }

    private void ReadContentPage(Page page)
    {
        if ((Shell.GetTitleView(page) ?? NavigationPage.GetTitleView(page)) is { } titleView)
            Walk(titleView, null, false);
        else if (!string.IsNullOrEmpty(page.Title))
            _lines.Add("# " + page.Title);

        foreach (var toolbarItem in page.ToolbarItems.Where(toolbarItem => toolbarItem.IsEnabled))
        {
            // An item without a text shows its icon.
            var name = string.IsNullOrEmpty(toolbarItem.Text) && toolbarItem.IconImageSource != null
                ? SourceName(toolbarItem.IconImageSource)
                : toolbarItem.Text;
            Control($"({name})", name, () => ((IMenuItemController)toolbarItem).Activate());
        }

        if (page is ContentPage { Content: { } content })
            Walk(content, null, false);
    }

    /// <summary>
    /// Reads an element and what it holds. A touch on a text goes to the element itself when it
    /// takes touches, else to the nearest one around it that does (tap); an input-transparent
    /// element and, by default, what a transparent layout holds let touches through to it.
    /// </summary>
    private void Walk(Element element, Action tap, bool transparent)
    {
        if (element is VisualElement visual)
        {
            if (!visual.IsVisible)
                return;
            transparent |= visual.InputTransparent;
            if (!visual.IsEnabled)
                tap = null;
        }

        var view = element as View;
        if (view != null && !transparent && view.IsEnabled &&
            view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } gesture)
        {
            tap = () => SendTapped.Invoke(gesture, [view, null]);
        }

        switch (element)
        {
            case Label label:
                AddText(LabelText(label), tap);
                return;
            case Button button:
                Control($"({button.Text})", button.Text, Enabled(button, transparent, () => ((IButtonController)button).SendClicked()) ?? tap);
                return;
            case ImageButton imageButton:
                var name = NameOf(imageButton) ?? SourceName(imageButton.Source);
                Control($"({name})", name, Enabled(imageButton, transparent, () => ((IButtonController)imageButton).SendClicked()) ?? tap);
                return;
            case InputView input:
                ReadField(input, transparent);
                return;
            case Switch toggle:
                Control($"[{(toggle.IsToggled ? "on" : "off")}] {NameOf(toggle)}".TrimEnd(), NameOf(toggle),
                    Enabled(toggle, transparent, () => toggle.IsToggled = !toggle.IsToggled) ?? tap);
                return;
            case CheckBox check:
                Control($"[{(check.IsChecked ? "x" : " ")}] {NameOf(check)}".TrimEnd(), NameOf(check),
                    Enabled(check, transparent, () => check.IsChecked = !check.IsChecked) ?? tap);
                return;
            case ActivityIndicator indicator:
                if (indicator.IsRunning)
                    _lines.Add("(busy)");
                return;
            case Image image:
                // An image is touched only where it is a button of its own (an icon with a tap);
                // other images are read as <name>.
                var icon = NameOf(image) ?? SourceName(image.Source);
                if (tap != null && image.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    Control($"({icon})", icon, tap);
                else if (image.Source != null)
                    _lines.Add($"<{icon}>");

                return;
            case WebView web:
                _lines.Add("(web page)");
                if (!transparent)
                    WebPages.Add(web);
                return;
            case DatePicker datePicker:
                ReadPicker(datePicker, "date", $"{datePicker.Date:yyyy-MM-dd}", transparent, value =>
                    datePicker.Date = DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                        ? date
                        : throw new ArgumentException($"A date is typed as yyyy-MM-dd, not '{value}'."));
                return;
            case TimePicker timePicker:
                ReadPicker(timePicker, "time", $"{timePicker.Time:hh\\:mm}", transparent, value =>
                    timePicker.Time = TimeSpan.TryParseExact(value, "hh\\:mm", CultureInfo.InvariantCulture, out var time)
                        ? time
                        : throw new ArgumentException($"A time is typed as HH:mm, not '{value}'."));
                return;
            case WeekView week:
                ReadWeek(week, transparent);
                return;
            case GraphicsView graphics:
                var surface = NameOf(graphics) ?? "drawing";
                _lines.Add($"[{surface}: drawing]");
                if (!transparent && graphics.IsEnabled)
                    Surfaces.Add(new Surface(surface, graphics));
                return;
            case ItemsView items:
                ReadItems(items, tap, transparent);
                return;
        }

        var cascade = element is not Layout layout || layout.CascadeInputTransparent;
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Walk(child, tap, transparent && cascade);
    }

    private void ReadField(InputView input, bool transparent)
    {
        var names = Names(input.Placeholder, input);
        var text = input.Text ?? string.Empty;
        var shown = input is Entry { IsPassword: true } ? new string('•', text.Length) : text;
        _lines.Add($"[{names.FirstOrDefault()}: {shown}]");
        if (!transparent && input.IsEnabled && !input.IsReadOnly)
            Fields.Add(new Field(names, value => Type(input, value)));
    }

    /// <summary>
    /// A date or time picker is typed into as an entry: the value is read as the line shows it.
    /// </summary>
    private void ReadPicker(View picker, string kind, string value, bool transparent, Action<string> type)
    {
        _lines.Add($"[{kind}: {value}]");
        if (!transparent && picker.IsEnabled)
            Fields.Add(new Field(Names(kind, picker), text => type(text.TrimEnd('\n'))));
    }

    private List<string> Names(string first, VisualElement element) =>
        new[] { first, NameOf(element), _lastLabel }.Where(name => !string.IsNullOrEmpty(name)).Distinct().ToList();

    /// <summary>
    /// Reads the days a week view shows (NumOfDays from InitDate) as its Android handler, which
    /// needs the Android workload, lays them out: each day under its date header ("TUE 18"), its
    /// items with their hours. A touch on an item's title selects it (EventSelected); one on
    /// "TUE 18 10:00" taps that hour of the day where no item covers it (TapFreeSpace). The month
    /// the days mostly fall in is reported as the handler's scrolling does (VisibleMonthChanged).
    /// </summary>
    private void ReadWeek(WeekView week, bool transparent)
    {
        var controller = Weeks.GetValue(week, _ =>
        {
            var model = new WeekViewModel(new WeekViewConfiguration { Culture = AppCultureProvider.Current });
            model.VisibleMonthChanged += week.RaiseVisibleMonthChanged;
            return new WeekViewController(week, model);
        });
        controller.UpdateDaysWindow();

        // The days' window holds two pages before the one shown.
        var first = 2 * week.NumOfDays;
        var days = controller.ViewModel.Days.Skip(first).Take(week.NumOfDays).ToList();
        controller.ViewModel.UpdateVisibleMonth(first, first + days.Count - 1);
        var touchable = !transparent && week.IsEnabled;
        foreach (var day in days)
        {
            var header = $"{day.Date.ToString("ddd", controller.ViewModel.Configuration.Culture).ToUpper()} {day.Date.Day}";
            _lines.Add("## " + header);
            foreach (var item in day.LayoutedEvents.Select(layout => layout.Event))
            {
                _lines.Add($"- {Hour(item.IntraStartDate, day.Date)}-{Hour(item.IntraEndDate, day.Date)} {item.Title}".TrimEnd());
                if (touchable && !string.IsNullOrEmpty(item.Title))
                    Touches.Add(new Touch(item.Title, () => week.RaiseEventSelected(item)));
            }

            for (var hour = 0; hour < 24 && touchable; hour++)
            {
                var time = day.Date.Date.AddHours(hour);
                if (!day.Events.Any(item => item.IntraStartDate <= time && time < item.IntraEndDate))
                    Touches.Add(new Touch($"{header} {hour:D2}:00", () => week.RaiseTapFreeSpace(time)));
            }
        }
    }

    private static string Hour(DateTime time, DateTime day) => time.Date > day.Date ? "24:00" : time.ToString("HH:mm");

    /// <summary>
    /// Typing replaces the text; a line break at its end presses the keyboard's return key, which
    /// completes an entry.
    /// </summary>
    private static void Type(InputView input, string value)
    {
        var enter = value.EndsWith('\n');
        input.Text = enter ? value[..^1] : value;
        if (enter && input is Entry entry)
            entry.SendCompleted();
    }

    private void ReadItems(ItemsView items, Action tap, bool transparent)
    {
        if (items is StructuredItemsView structured)
            ReadDecoration(structured.Header, items, tap, transparent);

        var views = ItemViews.GetValue(items, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
        var shown = new HashSet<object>(ReferenceEqualityComparer.Instance);
        List<object> source = items is CarouselView carousel
            ? carousel.CurrentItem == null ? [] : [carousel.CurrentItem]
            : items.ItemsSource?.Cast<object>().ToList() ?? [];

        if (source.Count == 0)
            ReadDecoration(items.EmptyView, items, tap, transparent);
        else if (items is GroupableItemsView { IsGrouped: true } grouped)
        {
            foreach (var group in source)
            {
                ReadItem(items, group, grouped.GroupHeaderTemplate, views, shown, "## ", tap, transparent);
                foreach (var item in group as IEnumerable ?? Array.Empty<object>())
                    ReadItem(items, item, items.ItemTemplate, views, shown, "- ", tap, transparent);
            }
        }
        else
        {
            foreach (var item in source)
                ReadItem(items, item, items.ItemTemplate, views, shown, "- ", tap, transparent);
        }

        if (items is StructuredItemsView withFooter)
            ReadDecoration(withFooter.Footer, items, tap, transparent);

        foreach (var gone in views.Keys.Where(item => !shown.Contains(item)).ToList())
        {
            items.RemoveLogicalChild(views[gone]);
            views.Remove(gone);
        }
    }

    private void ReadDecoration(object decoration, ItemsView items, Action tap, bool transparent)
    {
        switch (decoration)
        {
            case string text:
                AddText(text, tap);
                break;
            case View view:
                if (view.Parent == null)
                    items.AddLogicalChild(view);
                Walk(view, tap, transparent);
                break;
        }
    }

    /// <summary>
    /// Reads one item (or group header) through its template, drawn once and kept; its lines are
    /// marked with the prefix ("* " for a selected item). A touch on an item that has no tap of its own selects it where the
    /// list lets items be selected.
    /// </summary>
    private void ReadItem(ItemsView items, object item, DataTemplate template, Dictionary<object, View> views,
        HashSet<object> shown, string prefix, Action tap, bool transparent)
    {
        if (item == null || !shown.Add(item))
            return;

        if (items is SelectableItemsView { SelectionMode: not SelectionMode.None } selectable && !transparent)
        {
            tap = () => Select(selectable, item);
            if (prefix == "- " && (selectable.SelectedItem == item || selectable.SelectedItems.Contains(item)))
                prefix = "* ";
        }

        var start = _lines.Count;
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, items);
        if (template == null)
            AddText(item.ToString(), tap);
        else
        {
            if (!views.TryGetValue(item, out var view))
            {
                var content = template.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    return;
                view.BindingContext = item;
                items.AddLogicalChild(view);
                views[item] = view;
            }

            Walk(view, tap, transparent);
        }

        for (var i = start; i < _lines.Count; i++)
            _lines[i] = (i == start ? prefix : new string(' ', prefix.Length)) + _lines[i];
    }

    private static void Select(SelectableItemsView items, object item)
    {
        if (items.SelectionMode == SelectionMode.Single)
        {
            items.SelectedItem = item;
            return;
        }

        var selected = items.SelectedItems.ToList();
        if (!selected.Remove(item))
            selected.Add(item);
        items.SelectedItems = selected;
    }

    private void AddText(string text, Action tap)
    {
        if (string.IsNullOrEmpty(text))
            return;
        _lines.Add(text);
        _lastLabel = text;
        if (tap != null)
            Touches.Add(new Touch(text, tap));
    }

    private void Control(string line, string name, Action act)
    {
        _lines.Add(line);
        if (act != null && !string.IsNullOrEmpty(name))
            Touches.Add(new Touch(name, act));
    }

    private static Action Enabled(VisualElement control, bool transparent, Action act) =>
        !transparent && control.IsEnabled ? act : null;

    private static string LabelText(Label label)
    {
        var text = label.FormattedText is { } formatted
            ? string.Concat(formatted.Spans.Select(span => span.BackgroundColor is { Alpha: > 0 } ? $"*{span.Text}*" : span.Text))
            : label.Text;
        return label.TextTransform switch
        {
            TextTransform.Uppercase => text?.ToUpperInvariant(),
            TextTransform.Lowercase => text?.ToLowerInvariant(),
            _ => text,
        };
    }

    private static string NameOf(VisualElement element)
    {
        var name = AutomationProperties.GetName(element);
        if (string.IsNullOrEmpty(name))
            name = SemanticProperties.GetDescription(element);
        return string.IsNullOrEmpty(name) ? null : name;
    }

    private static string SourceName(ImageSource source) => source switch
    {
        FileImageSource file => Path.GetFileNameWithoutExtension(file.File),
        FontImageSource font => font.Glyph,
        _ => "image",
    };
}
