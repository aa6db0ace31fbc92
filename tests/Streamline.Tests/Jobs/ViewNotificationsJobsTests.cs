using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Streamline.Device;
using Streamline.Presentation.UI.Pages;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;

namespace Streamline.Tests.Jobs;

/// <summary>
/// Notifications that point at a view, as the app shows them on the device host against
/// stubs/Server and its sample: "Plan the week" at the work orders' calendar view 1202 "Due dates",
/// "Sites report" at the sites' report view 1104 (report sites_by_category).
/// </summary>
[Collection(DeviceCollection.Name)]
public class ViewNotificationsJobsTests : IDisposable
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();
    private DeviceHost _device;

    public void Dispose()
    {
        _device?.Dispose();
        _app.Dispose();
    }

    [Fact]
    public void TheCalendarPageShowsTheWeeksItemsAndOpensOnesForm()
    {
        OpenNotification("Plan the week");
        Ready("(Select Date)");
        Assert.Contains("Due dates", _device.Screen());
        Show("Select Date", "> [date: ");
        _device.Type("date", "2025-03-17");
        Show("OK", "## MON 17");
        Show("Day", "(Week)");
        _device.Tap("Week");

        Ready("## SUN 23");
        var week = _device.Screen();
        Assert.Contains(Lines("## TUE 18", "- 00:00-01:00 Fix loading dock door"), week);
        Assert.Contains(Lines("## THU 20", "- 00:00-01:00 Replace air filters"), week);
        Assert.DoesNotContain("Paint shop front", week);

        // In the week a tap on the item shows its day; in the day it opens the item's form.
        _device.Tap("Fix loading dock door");
        Assert.True(_device.WaitUntil(s => s.Contains("## TUE 18") && !s.Contains("## WED 19") && !s.Contains("(busy)"), Patience), _device.Screen());
        Show("Fix loading dock door", "(Update)");
        Assert.Contains(Lines("- - Title *", "    Fix loading dock door"), _device.Screen());
    }

    [Fact]
    public void ReportNotificationShowsTheReportWithItsData()
    {
        OpenNotification("Sites report");

        Assert.True(_device.WaitFor("(web page)", Patience), _device.Screen());
        var report = OnMain(() => Assert.IsType<CoReportPage>(Shell.Current.CurrentPage).GetVisualTreeDescendants().OfType<WebView>().Single().Source);
        Assert.Contains("Head office", Assert.IsType<HtmlWebViewSource>(report).Html);
    }

    private void OpenNotification(string title)
    {
        _device = _app.StartLoggedIn();
        Assert.True(_device.WaitFor("tabs:", Patience), _device.Screen());
        _device.Tap("Notifications");
        Assert.True(_device.WaitFor(title, Patience), _device.Screen());
        _device.Tap(title);
    }

    /// <summary>
    /// Taps a text and waits until the screen shows what the tap opens.
    /// </summary>
    private void Show(string tap, string shown)
    {
        _device.Tap(tap);
        Ready(shown);
    }

    /// <summary>
    /// Waits until the screen shows the text with no spinner over it.
    /// </summary>
    private void Ready(string shown) =>
        Assert.True(_device.WaitUntil(s => s.Contains(shown) && !s.Contains("(busy)"), Patience), _device.Screen());

    private static string Lines(params string[] lines) => string.Join(Environment.NewLine, lines);

    private static T OnMain<T>(Func<T> read) => MainThread.InvokeOnMainThreadAsync(read).GetAwaiter().GetResult();
}
