using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Messages;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The objects tab and the records grid as the app shows them on the device host, against
/// stubs/Server and its sample (sites 301-303 of object 101 in view 1101, also on map view 1102
/// and board view 1103, work orders 2001-2004 of object 102 in view 1201). The server's copy gives
/// the work orders a second view that lets them be edited on the grid (1204, all orders), an Hours
/// cell on their card and a "Start work" hot button for open orders.
/// </summary>
[Collection(DeviceCollection.Name)]
public class ObjectsAndGridPagesJobsTests : IDisposable
{
    private const int Sites = 101;
    private const int WorkOrders = 102;
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();
    /// <summary>
    /// Messages may arrive from another thread. TryTake with a timeout waits for the first opened
    /// form.
    /// </summary>
    private readonly BlockingCollection<OpenFormMessage> _openedForms = new();
    private DeviceHost _device;

    public ObjectsAndGridPagesJobsTests()
    {
        // The server's files are edited before the app starts, so the first sync picks up the
        // view, cell and hot button.
        EditServerFile($"metadata/{WorkOrders}/fields.json", fields => fields[4]["cell_edit"] = "true");
        EditServerFile($"metadata/{WorkOrders}/views.json", views => views.Add(JObject.Parse("""
            { "id": 1204, "hash": 1, "name": "All work orders", "alias": "all_orders", "type": "client",
              "visible": true, "visibility_rule": "true", "condition_script": "true", "order": 2,
              "layout": { "id": 1201 }, "appearance": 0, "editable": true, "show_actions_on_grid": true }
            """)));
        // This adds an Hours cell on row 2 of the first layout's grid.
        EditServerFile($"metadata/{WorkOrders}/layouts.json", layouts => ((JArray)layouts[0]["grid"]).Add(JObject.Parse("""
            { "field": { "id": 1025 }, "type": 0, "display_name": "Hours", "show_name": true,
              "style": { "font_size": 2, "align": 1, "bold": false, "italic": false, "color": "#555555", "wrap": false },
              "position": { "row": 2, "col": 0, "width": 1, "colspan": 1 } }
            """)));
        // The condition shows this hot button only while the status is Open.
        EditServerFile($"metadata/{WorkOrders}/actions.json", actions => actions.Add(JObject.Parse("""
            { "id": 1202, "hash": 1, "name": "Start work", "alias": "start_work", "type": "view_context_menu",
              "client_hot_button": true, "order": 2, "drawable_id": 0, "icon": "",
              "script": "ctx.instance.getFieldByAlias('status').setValue('in_progress')",
              "condition": "ctx.instance.getVisibleValueByField('status') == 'Open'",
              "client_only": false, "field_ids": [ 1023 ],
              "view_mode": { "main_view": true, "rtl": false, "related_view": false, "embedded_view": false,
                             "attachment_view": false, "reference_view": false, "global_reference_view": false },
              "view_type": { "grid": true, "map": false, "card": true, "calendar": false, "chart": false } }
            """)));
        // The default messenger is static. Dispose unregisters this instance so later tests do not
        // add to this collection.
        WeakReferenceMessenger.Default.Register<OpenFormMessage>(this, (_, message) => _openedForms.Add(message));
    }

    public void Dispose()
    {
        _device?.Dispose();
        WeakReferenceMessenger.Default.UnregisterAll(this);
        // Device services are shared by the collection. A test left offline would break the ones
        // after it.
        DeviceServices.Connectivity.Set(NetworkAccess.Internet, ConnectionProfile.WiFi);
        _app.Dispose();
    }

    [Fact]
    public void ObjectsTabListsSearchesKeepsFavouritesFirstSwitchesToTilesAndOpensAGrid()
    {
        var device = Start();
        TapOnceShown("Objects");
        See("- Sites", "- Work orders");

        device.Type("Search objects", "ork");
        See("- W*ork* orders");
        Assert.DoesNotContain("- Sites", device.Screen());
        device.Tap("\uF005");
        // Clearing the search shows every object again, with the favourite in its own section
        // first.
        device.Type("Search objects", "");
        See("## Favorites", "- Work orders", "## All", "- Sites");

        device.Tap("⊞");
        See("(☰)", "- Work orders", "- Sites");
        Assert.DoesNotContain(nameof(Streamline.Presentation.UI.Pages.ObjectMenuItem), device.Screen());

        TapOnceShown("Sites");
        See("Sites", "Head office");
    }

    [Fact]
    public void TabsGridKeepsItsRowsAfterAGridPushedOnAnotherTabWasLeftByATabSwitch()
    {
        var device = Start();
        TapOnceShown("Objects");
        See("- Sites", "- Work orders");
        device.Tap("Work orders");
        See("(Open work orders", "Fix loading dock door");

        device.Tap("Sites");
        // The test also waits for the busy marker to go, so the tab switch happens only after the
        // grid has loaded.
        Assert.True(device.WaitUntil(screen => InOrder(screen, ["Sites", "(All sites)", "Head office"]) && !screen.Contains("(busy)"), Patience), device.Screen());
        device.Tap("Objects");
        See("(Open work orders", "Fix loading dock door");
        device.Tap("Sites");
        See("(All sites)", "Head office");
    }

    [Fact]
    public void GridShowsTheRecordsInSectionsWithTheirFieldsRunsAHotButtonAndOpensAForm()
    {
        var device = Start();
        TapOnceShown("Work orders");
        See("Work orders", "(Create)", "(Open work orders", "## Synchronized with server",
            "Fix loading dock door", "Status: In progress", "Hours: 6",
            "Replace air filters", "Status: Open", "(Start work)",
            "Paint shop front");
        // This record is not in the open-orders view; only view 1204 lists it.
        Assert.DoesNotContain("Check fire alarms", device.Screen());

        device.Tap("Start work");
        // The server writes its file asynchronously, so the value is polled until it changes.
        WaitUntil(() => ServerValue(2001, "status") == "in_progress");

        device.Tap("Fix loading dock door");
        Assert.True(_openedForms.TryTake(out var opened, Patience), "no form was opened");
        Assert.Equal((WorkOrders, 2002, 1201), (opened.CoId, opened.CiId, opened.ViewId));
    }

    [Fact]
    public void ViewSwitcherShowsTheRecordsOfTheChosenView()
    {
        var device = Start();
        TapOnceShown("Work orders");
        See("Replace air filters");

        TapOnceShown("Open work orders");
        TapOnceShown("All work orders");

        See("(All work orders)", "Check fire alarms", "Replace air filters");
    }

    [Fact]
    public void FieldEditedOnItsCardIsMarkedUnsentUntilSyncSendsIt()
    {
        var device = OpenAllWorkOrders();
        // While offline, the edit stays on the device until a sync with the connection restored.
        DeviceServices.Connectivity.Set(NetworkAccess.None);

        device.Tap("Hours: 4");
        // The trailing newline commits the edit.
        device.Type(CardFields().Single(), "5\n");
        See("Hours: 5");
        device.Tap("Sync");
        See("## Not yet synchronized with server", "<ic_no_sync>");
        // The server still holds the old value of 4.
        Assert.Equal("4", ServerValue(2001, "hours"));

        DeviceServices.Connectivity.Set(NetworkAccess.Internet, ConnectionProfile.WiFi);
        device.Tap("Sync");
        WaitUntil(() => ServerValue(2001, "hours") == "5");
        Assert.True(device.WaitUntil(screen => !screen.Contains("<ic_no_sync>"), Patience), device.Screen());
    }

    [Fact]
    public void BoardAndMapOpenOverTheSitesGridAndBackShowsTheGridAgain()
    {
        var device = Start();
        TapOnceShown("Sites");
        See("(All sites)", "Head office");

        TapOnceShown("All sites");
        TapOnceShown("Sites board");
        See("(web page)");
        device.Back();
        See("(All sites)", "Head office");

        TapOnceShown("All sites");
        TapOnceShown("Sites map");
        See("(web page)");
        device.Back();
        See("(All sites)", "Head office");
    }

    [Fact]
    public void WorkOrderCreatedFromTheGridIsOnTheServerOnceSent()
    {
        var device = Start();
        TapOnceShown("Work orders");
        See("Replace air filters");

        TapOnceShown("Create");
        TapOnceShown("Title");
        See("!! Title");
        device.Type("Title", "Check roof drains");
        device.Tap("OK");
        See("Check roof drains");
        device.Tap("Create");

        WaitUntil(() => ServerRecords(WorkOrders).Contains("Check roof drains"));
    }

    [Fact]
    public void GridSearchNarrowsTheRows()
    {
        var device = Start();
        TapOnceShown("Work orders");
        See("Fix loading dock door", "Replace air filters", "Paint shop front");

        // The hint asks for at least 3 characters; "door" has 4.
        device.Type("Enter at least 3 characters", "door");

        Assert.True(device.WaitUntil(screen => !screen.Contains("Replace air filters"), Patience), device.Screen());
        See("Fix loading dock door");
        Assert.DoesNotContain("Paint shop front", device.Screen());
    }

    // ---- branches

    [Fact]
    public void SearchThatMatchesNothingSaysSo()
    {
        var device = Start();
        TapOnceShown("Objects");
        See("- Sites");

        device.Type("Search objects", "zzz");

        See("No search results");
        Assert.DoesNotContain("- Sites", device.Screen());
    }

    [Fact]
    public void GridSearchThatMatchesNothingSaysSo()
    {
        var device = Start();
        TapOnceShown("Work orders");
        See("Replace air filters");

        device.Type("Enter at least 3 characters", "zzz");

        See("No search results");
        Assert.DoesNotContain("Replace air filters", device.Screen());
    }

    [Fact]
    public void FieldOfARecordTheUserMayNotEditIsNotEdited()
    {
        // The sites view lets records be edited on the grid; the user has no update permission.
        EditServerFile($"metadata/{Sites}/views.json", views => views[0]["editable"] = true);
        var device = Start();
        TapOnceShown("Sites");
        See("Head office");

        device.Tap("Category: Office");

        See("toast: Warning: You can’t update this field");
        // The refused edit opens no field on the card.
        Assert.Empty(CardFields());
    }

    [Fact]
    public void CellEditThatFailsValidationIsNotApplied()
    {
        var device = OpenAllWorkOrders();

        device.Tap("Hours: 4");
        // Minus one is below the field's minimum, so the edit is refused and 4 stays.
        device.Type(CardFields().Single(), "-1\n");

        See("Hours: 4", "toast: Warning: The value is less than");
        device.Tap("Sync");
        See("Hours: 4");
        Assert.DoesNotContain("Not yet synchronized", device.Screen());
        Assert.Equal("4", ServerValue(2001, "hours"));
    }

    private DeviceHost Start() => _device = _app.StartLoggedIn();

    private DeviceHost OpenAllWorkOrders()
    {
        var device = Start();
        TapOnceShown("Work orders");
        See("Replace air filters");
        TapOnceShown("Open work orders");
        TapOnceShown("All work orders");
        See("Check fire alarms", "Hours: 4");
        return device;
    }

    private void TapOnceShown(string text)
    {
        See(text);
        _device.Tap(text);
    }

    /// <summary>
    /// Waits until the screen holds the texts, in this order.
    /// </summary>
    private void See(params string[] texts) =>
        Assert.True(_device.WaitUntil(screen => InOrder(screen, texts), Patience), _device.Screen());

    /// <summary>
    /// Each text is searched from the end of the previous match. For example, ["ab", "c"] is found
    /// in "abc" but not in "cab". An empty list always passes.
    /// </summary>
    private static bool InOrder(string screen, string[] texts)
    {
        var at = 0;
        foreach (var text in texts)
        {
            at = screen.IndexOf(text, at, StringComparison.Ordinal);
            if (at < 0)
                return false;
            at += text.Length;
        }

        return true;
    }

    /// <summary>
    /// This polls every 50 ms and fails once 60 seconds have passed without the condition holding.
    /// </summary>
    private static void WaitUntil(Func<bool> condition)
    {
        using var timeout = new CancellationTokenSource(Patience);
        while (!condition())
        {
            Assert.False(timeout.IsCancellationRequested, "the condition was not met in time");
            timeout.Token.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(50));
        }
    }

    /// <summary>
    /// The names of the fields on the cards: the screen's fields after the grid's search, which goes
    /// by its hint and by the line above it.
    /// </summary>
    private List<string> CardFields() => _device.Fields().Skip(2).ToList();

    /// <summary>
    /// The records of an object as the server stores them; empty while the server writes its file.
    /// </summary>
    private string ServerRecords(int coId)
    {
        try
        {
            return File.ReadAllText(Path.Combine(_app.ServerData, "records", $"{coId}.json"));
        }
        catch (IOException)
        {
            // The file is open while the server writes it. Returning empty keeps WaitUntil polling
            // instead of failing.
            return string.Empty;
        }
    }

    /// <summary>
    /// A field of a work order as the server stores it; null while the server writes its file.
    /// </summary>
    private string ServerValue(int id, string alias)
    {
        try
        {
            return _app.ServerRecord(WorkOrders, id)["dynamic"].First(d => d.Value<string>("alias") == alias).Value<string>("value");
        }
        catch (Exception ex) when (ex is JsonReaderException or IOException)
        {
            // A half-written file fails to parse or to open. Returning null keeps the caller
            // polling.
            return null;
        }
    }

    private void EditServerFile(string path, Action<JArray> edit)
    {
        // The path is relative to the server's data folder.
        var file = Path.Combine(_app.ServerData, path);
        var json = JArray.Parse(File.ReadAllText(file));
        edit(json);
        File.WriteAllText(file, json.ToString());
    }
}
