// The phone that runs the app, without a screen: on the main thread it builds the app through the
// app's own start (MauiProgram.CreateMauiApp), creates its window as the platform does
// (IApplication.CreateWindow with the app's MauiContext, then Created and Activated), and from then
// on does what the platform does for what is shown: makes the shell's current content, gives each
// page shown a handler, answers the alerts, action sheets and prompts the app asks for, and draws
// the app's toasts and popups. The screen is read as text (ScreenReader) and touched by text: tap,
// type, draw (a finger's stroke on a drawing surface), back; a web page on it can be made to
// navigate, as its script would.
// The device services (DeviceServices.Install) must be in place first.
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Streamline.Presentation.Services;

namespace Streamline.Device;

public sealed class DeviceHost : IDisposable
{
    /// <summary>
    /// The screen's size in device-independent units, as a common Android phone's.
    /// </summary>
    private static readonly Size ScreenSize = new(411, 891);

    /// <summary>
    /// How long a touch or a look at the screen waits for the main thread, which is busy only
    /// while the app works on it.
    /// </summary>
    private static readonly TimeSpan MainThreadPatience = TimeSpan.FromSeconds(30);

    private readonly MainThreadStandIn _mainThread = DeviceServices.MainThread;
    private readonly List<Dialog> _dialogs = [];
    private readonly ShareStandIn _share = DeviceServices.Share;
    private readonly WebAuthenticatorStandIn _browser = DeviceServices.WebAuthenticator;

    /// <summary>
    /// The toasts and the files shared since the last touch, as the screen shows them.
    /// </summary>
    private readonly List<string> _toasts = [];
    private IMauiContext _context;
    private Window _window;
    private ScreenReader _screen;

    private DeviceHost()
    {
    }

    /// <summary>
    /// Starts the app that createApp builds (the app's MauiProgram.CreateMauiApp) and opens its
    /// window.
    /// </summary>
    public static DeviceHost Start(Func<MauiApp> createApp)
    {
        var host = new DeviceHost();
        host.OnMainThread(() => host.Open(createApp));
        return host;
    }

    /// <summary>
    /// The screen as text, with the dialog on top of it and the toasts shown since the last touch.
    /// </summary>
    public string Screen() => OnMainThread(() => Read().Text);

    /// <summary>
    /// The names of the fields on the screen that can be typed into.
    /// </summary>
    public IReadOnlyList<string> Fields() => OnMainThread(() => Read().Fields.SelectMany(field => field.Names).ToList());

    /// <summary>
    /// Touches the text on the screen: the exact text first, then one that starts with it or, last,
    /// one that holds it (case ignored). Throws when nothing on the screen by that text can be
    /// touched.
    /// </summary>
    public void Tap(string text) => OnMainThread(() =>
    {
        var touch = Find(Read().Touches, touch => touch.Text, text)
                    ?? throw new InvalidOperationException($"Nothing to tap named '{text}' on the screen:{Environment.NewLine}{_screen.Text}");
        ClearToasts();
        touch.Act();
    });

    /// <summary>
    /// Types the text into the field that goes by the name (its placeholder, the label before it
    /// or its accessible name), replacing what it held; a line break at the end of the text
    /// presses the keyboard's return key.
    /// </summary>
    public void Type(string field, string text) => OnMainThread(() =>
    {
        var fields = Read().Fields;
        var target = fields.FirstOrDefault(f => f.Names.Any(name => string.Equals(name, field, StringComparison.OrdinalIgnoreCase)))
                     ?? fields.FirstOrDefault(f => f.Names.Any(name => name.Contains(field, StringComparison.OrdinalIgnoreCase)))
                     ?? throw new InvalidOperationException($"No field named '{field}' on the screen:{Environment.NewLine}{_screen.Text}");
        ClearToasts();
        target.Type(text);
    });

    /// <summary>
    /// Draws one stroke with a finger through the points (in the surface's units) on the drawing
    /// surface that goes by the name.
    /// </summary>
    public void Draw(string surface, params Point[] points) => OnMainThread(() =>
    {
        var target = Read().Surfaces.FirstOrDefault(s => s.Name.Contains(surface, StringComparison.OrdinalIgnoreCase))
                     ?? throw new InvalidOperationException($"No drawing surface named '{surface}' on the screen:{Environment.NewLine}{_screen.Text}");
        ClearToasts();
        IGraphicsView view = target.View;
        var touches = points.Select(point => new PointF((float)point.X, (float)point.Y)).ToList();
        view.StartInteraction([touches[0]]);
        foreach (var touch in touches.Skip(1))
            view.DragInteraction([touch]);
        view.EndInteraction([touches[^1]], true);
    });

    /// <summary>
    /// The web page on the screen goes to the URL, as its script does to hand the app a message
    /// (the map's events: streamline-map://&lt;JSON&gt;); the platform tells the app, which may cancel it.
    /// </summary>
    public void Navigate(string url) => OnMainThread(() =>
    {
        IWebView page = Read().WebPages.FirstOrDefault()
                        ?? throw new InvalidOperationException($"No web page on the screen:{Environment.NewLine}{_screen.Text}");
        ClearToasts();
        page.Navigating(WebNavigationEvent.NewPage, url);
    });

    /// <summary>
    /// The phone's back button: closes the open dialog as cancelled, else the browser's sheet, else
    /// goes to the popup on top (which closes where it may be dismissed), else to the app's window
    /// (the top modal page or the page, which may handle it); a modal page that does not is
    /// closed.
    /// </summary>
    public void Back() => OnMainThread(() =>
    {
        ClearToasts();
        Dialog dialog;
        lock (_dialogs)
            dialog = _dialogs.FirstOrDefault();
        if (dialog != null)
        {
            dialog.Cancel();
            return;
        }

        if (_browser.IsOpen)
        {
            _browser.Cancel();
            return;
        }

        // The popup on top takes the back button; it closes where the user may dismiss it.
        if (Popups().LastOrDefault() is { } popup)
        {
            if (popup.CanBeDismissedByTappingOutsideOfPopup)
                popup.Close();
            return;
        }

        if (!((IWindow)_window).BackButtonClicked() && _window.Navigation.ModalStack.Count > 0)
            _ = _window.Navigation.PopModalAsync();
    });

    /// <summary>
    /// Waits until the screen holds the text; false when it does not within the timeout.
    /// </summary>
    public bool WaitFor(string text, TimeSpan timeout) => WaitUntil(screen => screen.Contains(text, StringComparison.Ordinal), timeout);

    /// <summary>
    /// Waits until the screen's text satisfies the condition; false when it does not within the
    /// timeout. The screen is read again after each change the main thread has worked off.
    /// </summary>
    public bool WaitUntil(Func<string, bool> condition, TimeSpan timeout)
    {
        using var cancel = new CancellationTokenSource(timeout);
        while (true)
        {
            if (condition(Screen()))
                return true;
            if (cancel.IsCancellationRequested)
                return false;
            cancel.Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(50));
        }
    }

    public void Dispose()
    {
        ToastService.Shown -= OnToastShown;
        _share.Shared -= OnShared;
        if (_window != null)
            OnMainThread(() => ((IWindow)_window).Destroying());
    }

    internal Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        var lines = new[] { "!! " + alert.Title, alert.Message };
        var buttons = new List<(string, Action)>();
        if (alert.Accept != null)
            buttons.Add((alert.Accept, () => alert.SetResult(true)));
        buttons.Add((alert.Cancel, () => alert.SetResult(false)));
        Show(new Dialog(lines, buttons, () => alert.SetResult(false)));
        return alert.Result.Task;
    }

    internal Task<string> ShowActionSheet(Page page, ActionSheetArguments sheet)
    {
        var buttons = sheet.Buttons.Where(button => button != null).Select(button => (button, (Action)(() => sheet.SetResult(button)))).ToList();
        if (sheet.Destruction != null)
            buttons.Add((sheet.Destruction, () => sheet.SetResult(sheet.Destruction)));
        if (sheet.Cancel != null)
            buttons.Add((sheet.Cancel, () => sheet.SetResult(sheet.Cancel)));
        Show(new Dialog(["!! " + sheet.Title], buttons, () => sheet.SetResult(sheet.Cancel)));
        return sheet.Result.Task;
    }

    internal Task<string> ShowPrompt(Page page, PromptArguments prompt)
    {
        var dialog = new Dialog(["!! " + prompt.Title, prompt.Message], [], () => prompt.SetResult(null))
        {
            Value = prompt.InitialValue ?? string.Empty,
            FieldName = !string.IsNullOrEmpty(prompt.Placeholder) ? prompt.Placeholder : prompt.Title ?? "text",
        };
        dialog.Buttons.Add((prompt.Accept, () => prompt.SetResult(dialog.Value)));
        dialog.Buttons.Add((prompt.Cancel, () => prompt.SetResult(null)));
        Show(dialog);
        return prompt.Result.Task;
    }

    private void Open(Func<MauiApp> createApp)
    {
        var mauiApp = createApp();
        _context = new MauiContext(new WindowServices(mauiApp.Services, this));
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        ((Element)app).Handler = new ScreenlessHandler(_context);
        _window = (Window)app.CreateWindow(new ActivationState(_context));
        _window.Handler = new ScreenlessHandler(_context);
        _window.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName == nameof(Window.Page))
                Present();
        };
        _window.ModalPushed += (_, _) => Present();
        ToastService.Shown += OnToastShown;
        _share.Shared += OnShared;
        ((IWindow)_window).Created();
        ((IWindow)_window).Activated();
        Present();
    }

    /// <summary>
    /// What the platform does for the pages on show: gives the window's page, the shell's shown
    /// page and the modal pages a handler and lays them out on the screen, and makes the shell's
    /// current content, which a shell makes only when the platform asks for it.
    /// </summary>
    private void Present()
    {
        var page = _window.Page;
        Attach(page);
        if (page is Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
            Attach(shell.CurrentPage);
        }

        foreach (var modal in _window.Navigation.ModalStack)
            Attach(modal);
    }

    private void Attach(Page page)
    {
        if (page == null)
            return;
        if (page.Handler == null)
        {
            page.Handler = new ScreenlessHandler(_context);
            if (page is Shell shell)
                shell.Navigated += (_, _) => Present();
        }
        if (page.Width != ScreenSize.Width || page.Height != ScreenSize.Height)
        {
            ((IView)page).Measure(ScreenSize.Width, ScreenSize.Height);
            ((IView)page).Arrange(new Rect(Point.Zero, ScreenSize));
        }
    }

    private ScreenReader Read()
    {
        Present();
        var page = _window.Navigation.ModalStack.LastOrDefault() ?? _window.Page;
        var screen = new ScreenReader();
        if (page != null)
            screen.Page(page);

        foreach (var popup in Popups())
        {
            // A popup covers the page: only the popup on top can be touched.
            screen.Cover();
            screen.Popup(popup);
        }

        if (_browser.IsOpen)
        {
            // The browser's sheet covers the page: only the sheet can be touched.
            screen.Cover();
            _browser.Read(screen);
        }

        lock (_dialogs)
        {
            if (_dialogs.FirstOrDefault() is { } dialog)
            {
                // A dialog covers the page: only the dialog can be touched.
                screen.Touches.Clear();
                screen.Fields.Clear();
                dialog.Read(screen);
            }
        }

        lock (_toasts)
            foreach (var toast in _toasts)
                screen.Line(toast);
        return _screen = screen;
    }

    /// <summary>
    /// The popups shown over the window (CommunityToolkit.Maui), the last one on top.
    /// </summary>
    private List<Popup> Popups() => ((IElementController)_window).LogicalChildren.OfType<Popup>().ToList();

    private void Show(Dialog dialog)
    {
        dialog.Closed = () =>
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
        };
        lock (_dialogs)
            _dialogs.Add(dialog);
    }

    private void OnToastShown(object sender, ToastEventArgs toast)
    {
        lock (_toasts)
            _toasts.Add($"toast: {toast.MessageType}: {toast.Message}");
    }

    private void OnShared(object sender, (string Title, string File) shared)
    {
        lock (_toasts)
            _toasts.Add($"shared: {shared.Title}: {Path.GetFileName(shared.File)}");
    }

    private void ClearToasts()
    {
        lock (_toasts)
            _toasts.Clear();
    }

    private static T Find<T>(IEnumerable<T> items, Func<T, string> text, string wanted) where T : class
    {
        var list = items.ToList();
        return list.FirstOrDefault(item => text(item) == wanted)
               ?? list.FirstOrDefault(item => string.Equals(text(item), wanted, StringComparison.OrdinalIgnoreCase))
               ?? list.FirstOrDefault(item => text(item).StartsWith(wanted, StringComparison.OrdinalIgnoreCase))
               ?? list.FirstOrDefault(item => text(item).Contains(wanted, StringComparison.OrdinalIgnoreCase));
    }

    private void OnMainThread(Action action) => OnMainThread(() =>
    {
        action();
        return true;
    });

    private T OnMainThread<T>(Func<T> func)
    {
        if (_mainThread.IsCurrent)
            return func();

        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _mainThread.Post(() =>
        {
            try
            {
                result.SetResult(func());
            }
            catch (Exception ex)
            {
                result.SetException(ex);
            }
        });
        return result.Task.WaitAsync(MainThreadPatience).GetAwaiter().GetResult();
    }

    /// <summary>
    /// A dialog the app asked for: its lines, its buttons and, for a prompt, the text typed into
    /// it. Choosing a button or going back closes it.
    /// </summary>
    private sealed class Dialog(IEnumerable<string> lines, List<(string Text, Action Choose)> buttons, Action cancel)
    {
        public List<(string Text, Action Choose)> Buttons { get; } = buttons;

        public string FieldName { get; init; }

        public string Value { get; set; }

        public Action Closed { get; set; }

        public void Cancel()
        {
            Closed();
            cancel();
        }

        public void Read(ScreenReader screen)
        {
            foreach (var line in lines.Where(line => !string.IsNullOrEmpty(line)))
                screen.Line(line);
            if (FieldName != null)
            {
                screen.Line($"[{FieldName}: {Value}]");
                screen.Fields.Add(new Field([FieldName], value => Value = value));
            }

            screen.Line(string.Join(" ", Buttons.Where(button => button.Text != null).Select(button => $"({button.Text})")));
            foreach (var (text, choose) in Buttons.Where(button => button.Text != null))
            {
                screen.Touches.Add(new Touch(text, () =>
                {
                    Closed();
                    choose();
                }));
            }
        }
    }
}
