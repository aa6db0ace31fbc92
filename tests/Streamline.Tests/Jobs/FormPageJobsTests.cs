using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Messages;
using Streamline.Presentation.UI.Pages;
using Streamline.Presentation.UI.ViewModels.COForm;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Presenters.CustomObjectForm;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The record form page (COFormPage) as the app opens it on the device host, against stubs/Server
/// and its sample data. The work order form gets more fields on the server's copy for the kinds
/// the sample lacks, on two more tabs: Details (cost, urgent, visited sites, notes, icon, visit)
/// and Sign-off (signature, wiring); its title is read-only once the order is closed. The
/// site form gets a tab Board whose section shows the CO2 map view 1103.
/// </summary>
[Collection(DeviceCollection.Name)]
public class FormPageJobsTests : IDisposable
{
    private const int Sites = 101;
    private const int WorkOrders = 102;
    private const int AllSites = 1101;
    private const int OpenOrders = 1201;
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();
    private DeviceHost _device;

    public FormPageJobsTests()
    {
        // The server files are edited before login and the metadata sync, so the synced forms
        // carry the added fields and tabs.
        AddWorkOrderFields();
        AddSiteBoard();
        _app.LoginAndSyncMetadata();
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([301, 302, 303], Sites);
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([2001, 2002, 2003, 2004], WorkOrders);
    }

    public void Dispose()
    {
        // _device is set only by tests that start the app.
        _device?.Dispose();
        _app.Dispose();
    }

    [Fact]
    public void FormOpenedFromAViewShowsTheRecordAndItsActions()
    {
        var screen = Open(WorkOrders, 2001);

        Assert.Contains("Work order", screen);
        Assert.Contains("Replace air filters", screen);
        Assert.Contains("Head office", screen);
        Assert.Contains("(Update)", screen);
        // Tabs show with a "- " prefix; the whole screen is the failure message.
        Assert.True(screen.Contains("- Order") && screen.Contains("- Details") && screen.Contains("- Sign-off"), screen);
    }

    [Fact]
    public void TabsSwitchTheFieldsShown()
    {
        Open(WorkOrders, 2001);

        _device.Tap("Details");

        Assert.True(_device.WaitFor("Visited sites", Patience), _device.Screen());
        // The Order tab's fields are gone once Details shows.
        Assert.DoesNotContain("Replace air filters", _device.Screen());
    }

    [Fact]
    public void TextNumberOptionsAndBooleanFieldsAreEditedAndSent()
    {
        Open(WorkOrders, 2002);

        // Title is edited before Closed, because the read-only rule on the first field applies
        // once the status is closed.
        Prompt("Title", "Fix the gate hinge");
        Prompt("Hours", "7");
        _device.Tap("Closed");
        // A closed order hides its due date.
        Assert.True(_device.WaitUntil(s => !s.Contains("Due date"), Patience), _device.Screen());
        _device.Tap("Details");
        Prompt("Cost", "120.5");
        Choose("Urgent", "Yes");
        Send();

        var record = _app.ServerRecord(WorkOrders, 2002);
        Assert.Equal("Fix the gate hinge", Value(record, "title"));
        Assert.Equal("7", Value(record, "hours"));
        Assert.Equal("closed", Value(record, "status"));
        Assert.Equal("120.5", Value(record, "cost"));
        // Lowercased so either casing of the boolean passes.
        Assert.Equal("true", Value(record, "urgent").ToLowerInvariant());
    }

    [Fact]
    public void DateReferenceListIconAndJournalFieldsAreEditedAndSent()
    {
        Open(WorkOrders, 2002);

        // City shop is record 303, stored as "303".
        Choose("Site", "City shop");
        _device.Tap("Details");
        // The list marks each site with [ ] or [x]; Done closes it.
        Show("Visited sites", "[ ] North warehouse");
        _device.Tap("[ ] North warehouse");
        Assert.True(_device.WaitFor("[x] North warehouse", Patience), _device.Screen());
        _device.Tap("Done");
        Assert.True(_device.WaitFor("North warehouse", Patience), _device.Screen());
        Prompt("Icon", "wrench");
        Prompt("Notes", "Parts arrived");
        // The date picker and then the time picker are both accepted as offered, so the value is
        // today.
        Show("Visit", "[date: ");
        _device.Tap("OK");
        Assert.True(_device.WaitFor("[time: ", Patience), _device.Screen());
        _device.Tap("OK");
        Assert.True(_device.WaitUntil(s => s.Contains(DateTime.Now.ToString("yyyy-MM-dd")), Patience), _device.Screen());
        Send();

        var record = _app.ServerRecord(WorkOrders, 2002);
        Assert.Equal("303", Value(record, "site"));
        // Stored as a JSON array; Formatting.None leaves out whitespace, so the text is exactly
        // [302].
        Assert.Equal("[302]", record["dynamic"].First(d => d.Value<string>("alias") == "visited_sites")["value"].ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal("wrench", Value(record, "icon"));
        Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), Value(record, "visit"));
        // Journal entries are kept under the field id, 1055 for Notes.
        Assert.Contains(record["journal"]["1055"], entry => entry.Value<string>("text") == "Parts arrived");
    }

    [Fact]
    public void SignatureConnectorGraphAndGeoFieldsAreEditedAndSent()
    {
        // The graph is set on the server and synced before the form opens: ends Out 1 (L1) and In
        // 1 (R1), with no links yet.
        SetServerValue(WorkOrders, 2002, 1057, "wiring", Wiring);
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([2002], WorkOrders);
        Open(WorkOrders, 2002);
        _device.Tap("Sign-off");

        Show("Signature", "[Signature: drawing]");
        // One stroke through three points.
        _device.Draw("Signature", new(10, 10), new(60, 40), new(120, 20));
        _device.Tap("Save");
        Assert.True(_device.WaitFor("Signed", Patience), _device.Screen());
        Show("Wiring", "(Out 1)");
        _device.Tap("Out 1");
        // ● marks the selected end; tapping the other end then links them.
        Assert.True(_device.WaitFor("● Out 1", Patience), _device.Screen());
        _device.Tap("In 1");
        Assert.True(_device.WaitFor("Out 1 → In 1", Patience), _device.Screen());
        _device.Tap("Save");
        _device.Tap("Order");
        Show("Route", "(Close)");
        _device.Tap("Close");
        Send();

        var record = _app.ServerRecord(WorkOrders, 2002);
        Assert.StartsWith("data:image/png;base64,", Value(record, "signature"));
        var wiring = JObject.Parse(Value(record, "wiring"));
        Assert.Contains(wiring["links"], link => link.Value<string>("from") == "L1" && link.Value<string>("to") == "R1");
        // int.Parse throws if route is not an integer; the value is the failure message.
        Assert.True(int.Parse(Value(record, "route")) > 6001, Value(record, "route"));
    }

    [Fact]
    public void SavedFormKeepsItsDraftOffTheServer()
    {
        Open(WorkOrders, 2001);
        Prompt("Title", "Replace all filters");

        // Save keeps the change in the app only: the presenter still reports it as changed and the
        // server keeps the old title.
        Toolbar("Save");

        Assert.True(_device.WaitFor("Saved", Patience), _device.Screen());
        Assert.True(_app.Get<ICustomObjectFormPresenter>().IsInstanceChanged());
        Assert.Equal("Replace air filters", Value(_app.ServerRecord(WorkOrders, 2001), "title"));
    }

    [Fact]
    public void DeletedRecordLeavesTheServerAndTheFormCloses()
    {
        // The fourth permission rule is set to always true before the metadata sync, so the synced
        // rules carry it.
        EditServerFile("metadata/102/permissions.json", permissions => permissions[3]["rule"] = "true");
        _app.LoginAndSyncMetadata();
        Open(WorkOrders, 2004);

        Toolbar("Delete");
        Assert.True(_device.WaitFor("(Yes)", Patience), _device.Screen());
        _device.Tap("Yes");

        Assert.True(_device.WaitFor("The record was successfully deleted", Patience), _device.Screen());
        Assert.Null(_app.ServerRecord(WorkOrders, 2004));
        // The form closes, and its record's title leaves the screen.
        Assert.True(_device.WaitUntil(s => !s.Contains("Paint shop front"), Patience), _device.Screen());
    }

    [Fact]
    public void CommentAndAttachmentReachTheServerAndAnAttachmentOpens()
    {
        Open(WorkOrders, 2001);

        // This glyph opens the field's menu with the comment and attachment actions.
        Show("\uF142", "(Add comment)");
        _device.Tap("Add comment");
        Assert.True(_device.WaitFor("!! Comment", Patience), _device.Screen());
        _device.Type("Comment", "Hinge ordered");
        _device.Tap("OK");
        Assert.True(_device.WaitFor("Comment added", Patience), _device.Screen());
        // A unique name keeps runs apart; the file is deleted at the end.
        var photo = Path.Combine(Path.GetTempPath(), $"gate-{Guid.NewGuid():N}.txt");
        File.WriteAllText(photo, "gate photo");
        // The file picker stub hands back this file when the form asks for one.
        DeviceServices.FilePicker.Choose(photo);
        Show("\uF142", "(Add attachment)");
        _device.Tap("Add attachment");
        // Two attachments: the sample's checklist.txt and the new one. Record gives null while the
        // server writes, so the wait retries.
        Assert.True(SpinWait.SpinUntil(() => Record(WorkOrders, 2001)?["attachments"].Count() == 2, Patience), _device.Screen());
        Toolbar("Attachments");
        Assert.True(_device.WaitFor("(checklist.txt)", Patience), _device.Screen());
        _device.Tap("checklist.txt");

        var record = _app.ServerRecord(WorkOrders, 2001);
        // 1021 is the Title field, which the comment and attachment are attached to.
        Assert.Contains(record["comments"], c => c.Value<string>("text") == "Hinge ordered" && c.Value<int>("field_id") == 1021);
        Assert.Contains(record["attachments"], a => a.Value<int>("field_id") == 1021);
        Assert.True(SpinWait.SpinUntil(() => DeviceServices.Launcher.Opened.Count > 0, Patience), _device.Screen());
        // [^1] is the file opened last.
        Assert.Equal("checklist.txt", Path.GetFileName(DeviceServices.Launcher.Opened[^1]));
        File.Delete(photo);
    }

    [Fact]
    public void FormActionRunsOnTheServer()
    {
        // Starts from the app's start page and goes through the grid, not through Open.
        _device = _app.StartLoggedIn();
        Loaded("Head office");
        _device.Tap("Work orders");
        Loaded("Replace air filters");
        Show("Replace air filters", "(Close order)");
        Prompt("Title", "Replace all filters");
        Prompt("Hours", "6");
        Send();
        Loaded("Replace all filters");
        Show("Replace all filters", "(Close order)");

        Toolbar("Close order");

        // The form marks the chosen status with a dot.
        Assert.True(_device.WaitUntil(s => Regex.IsMatch(s, "\uF192\\s+Closed") && !s.Contains("(Close order)"), Patience), _device.Screen());
        _device.Back();
        // Back in the grid, the row shows the new status.
        Assert.True(_device.WaitUntil(s => Regex.IsMatch(s, "Replace all filters\\s+Status: Closed"), Patience), _device.Screen());
        Assert.Equal("closed", Value(_app.ServerRecord(WorkOrders, 2001), "status"));
    }

    [Fact]
    public void RelatedListOpensFromTheFormWithTheRecordsRelatedToItsRecordOnly()
    {
        Open(Sites, 301, AllSites);
        // Site 301 shows one related work order.
        Assert.True(_device.WaitFor("1 records", Patience), _device.Screen());

        _device.Tap("Work orders");

        // The related list is a grid on work orders, 102.
        Assert.True(SpinWait.SpinUntil(() => CurrentPage() is GridViewPage { CoId: 102 }, Patience), _device.Screen());
        Assert.True(_device.WaitFor("- Replace air filters", Patience), _device.Screen());
        // Only 2001, the order at Head office, is listed.
        Assert.DoesNotContain("Paint shop front", _device.Screen());
        Assert.DoesNotContain("Fix loading dock door", _device.Screen());
        Assert.DoesNotContain("(Open work orders)", _device.Screen());
    }

    [Fact]
    public void BoardTabOpensTheSitesMapOfTheRecord()
    {
        Open(Sites, 301, AllSites);
        var map = new TaskCompletionSource<(int, int, int, int, int)>();
        ((COFormViewModel)CurrentPage().BindingContext).OpenMapCo2Requested += (coId, viewId, embeddedCoId, recordId, formId) =>
            map.TrySetResult((coId, viewId, embeddedCoId, recordId, formId));

        Show("Board", "Sites board");
        _device.Tap("Sites board");

        Assert.True(map.Task.Wait(Patience), _device.Screen());
        // These match the Board tab's embedded view: model 101, view 1103, record 301.
        Assert.Equal((Sites, 1103, Sites, 301, 1101), map.Task.Result);
    }

    // ---- branches

    [Fact]
    public void RequiredFieldLeftEmptyStopsTheSend()
    {
        Open(WorkOrders, 2001);
        Prompt("Title", string.Empty);

        Toolbar("Update");

        Assert.True(_device.WaitFor("Not all mandatory fields are filled", Patience), _device.Screen());
        Assert.Equal("Replace air filters", Value(_app.ServerRecord(WorkOrders, 2001), "title"));
    }

    [Fact]
    public void UpdateRefusedForAnUnknownSessionGoesWithTheNextRecordSync()
    {
        Open(WorkOrders, 2001);
        Prompt("Title", "Replace all filters");
        // A restarted server knows no session, so the update is refused.
        _app.RestartServer();

        Toolbar("Update");
        Assert.True(_device.WaitFor("Your session has expired", Patience), _device.Screen());
        // The next record sync sends the pending change.
        _app.SyncRecords();

        Assert.Equal("Replace all filters", Value(_app.ServerRecord(WorkOrders, 2001), "title"));
    }

    [Fact]
    public void ReadOnlyFieldIsShownButNotEdited()
    {
        Open(WorkOrders, 2003);

        _device.Tap("Title");

        Assert.True(_device.WaitFor("!! Title", Patience), _device.Screen());
        Assert.Contains("Check fire alarms", _device.Screen());
        // No input field opens for a read-only field.
        Assert.Empty(_device.Fields());
    }

    [Fact]
    public void SyncShowsTheRecordAsChangedOnTheServerMeanwhile()
    {
        Open(WorkOrders, 2001);
        // Changed after the form opened, so only Sync can bring the new value.
        SetServerValue(WorkOrders, 2001, 1021, "title", "Replace filters and belts");

        Toolbar("Sync");

        Assert.True(_device.WaitFor("Replace filters and belts", Patience), _device.Screen());
    }

    // ---- helpers

    private const string Wiring = """
        {"graph":[{"id":"L","name":"Panel","positionType":"left","type":"root"},
                  {"id":"L1","name":"Out 1","type":"end","parent":"L"},
                  {"id":"R","name":"Pump","positionType":"right","type":"root"},
                  {"id":"R1","name":"In 1","type":"end","parent":"R"}],
         "links":[]}
        """;

    /// <summary>
    /// Starts the app on the device and opens the record's form as a view does (OpenFormMessage);
    /// gives the screen once the form shows its record.
    /// </summary>
    private string Open(int coId, int ciId, int viewId = OpenOrders)
    {
        _device = _app.StartLoggedIn();
        Assert.True(_device.WaitFor("tabs:", Patience), _device.Screen());
        WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, viewId, null));
        Assert.True(_device.WaitUntil(s => s.Contains("Last sync") && s.Contains("- - "), Patience), _device.Screen());
        return _device.Screen();
    }

    private static Page CurrentPage() => Shell.Current?.CurrentPage;

    /// <summary>
    /// Waits until the grid shown has loaded its rows, the row among them.
    /// </summary>
    private void Loaded(string row) =>
        Assert.True(_device.WaitUntil(s => s.Contains($"- {row}") && !s.Contains("(busy)"), Patience), _device.Screen());

    /// <summary>
    /// Taps a text and waits until the screen shows what the tap opens.
    /// </summary>
    private void Show(string tap, string shown)
    {
        _device.Tap(tap);
        Assert.True(_device.WaitFor(shown, Patience), _device.Screen());
    }

    /// <summary>
    /// Taps a field and answers its prompt with the text.
    /// </summary>
    private void Prompt(string field, string text)
    {
        // "!! " marks an open prompt.
        Show(field, $"!! {field}");
        _device.Type(field, text);
        _device.Tap("OK");
        // An empty text would match any screen, so its wait is skipped.
        if (!string.IsNullOrEmpty(text))
            Assert.True(_device.WaitFor(text, Patience), _device.Screen());
    }

    /// <summary>
    /// Taps a field and chooses from its list.
    /// </summary>
    private void Choose(string field, string choice)
    {
        Show(field, $"({choice})");
        _device.Tap(choice);
        // The list is closed once no prompt marker is left.
        Assert.True(_device.WaitUntil(s => !s.Contains("!! "), Patience), _device.Screen());
    }

    /// <summary>
    /// A title bar action, from the bar or its overflow menu, once no spinner covers the page.
    /// </summary>
    private void Toolbar(string action)
    {
        Assert.True(_device.WaitUntil(s => (s.Contains("(ic_menu_filled)") || s.Contains($"({action})")) && !s.Contains("(busy)"), Patience), _device.Screen());
        // Not on the bar, so the overflow menu is opened first.
        if (!_device.Screen().Contains($"({action})"))
            Show("ic_menu_filled", $"({action})");
        _device.Tap(action);
    }

    private void Send()
    {
        Toolbar("Update");
        Assert.True(_device.WaitFor("The record was successfully updated", Patience), _device.Screen());
    }

    /// <summary>
    /// The record as the server stores it, or null while the server is writing it.
    /// </summary>
    private JObject Record(int coId, int id)
    {
        // A read during the server's write can hit a partial or locked file; null lets the
        // caller's SpinUntil retry.
        try
        {
            return _app.ServerRecord(coId, id);
        }
        catch (Exception e) when (e is Newtonsoft.Json.JsonReaderException or IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Null for a null record or a missing alias.
    /// </summary>
    private static string Value(JObject record, string alias) =>
        record?["dynamic"].FirstOrDefault(d => d.Value<string>("alias") == alias)?.Value<string>("value");

    private void AddWorkOrderFields()
    {
        EditServerFile("metadata/102/fields.json", fields =>
        {
            // An expression on the record: the first field becomes read-only once the status is
            // closed.
            fields[0]["read_only"] = "ctx.instance.getValueByField('status') == 'closed'";
            // Min 0 and max 5000; the 120.5 the tests send lies inside this range.
            fields.Add(JObject.Parse("""{ "id": 1051, "alias": "cost", "name": "Cost", "type": "float", "min": 0, "max": 5000 }"""));
            fields.Add(JObject.Parse("""{ "id": 1052, "alias": "urgent", "name": "Urgent", "type": "boolean" }"""));
            fields.Add(JObject.Parse("""
                { "id": 1053, "alias": "visited_sites", "name": "Visited sites", "type": "reference_to_list",
                  "co_id": 101, "view_id": 1101, "display_format": "{name}" }
                """));
            fields.Add(JObject.Parse("""{ "id": 1055, "alias": "notes", "name": "Notes", "type": "journal" }"""));
            fields.Add(JObject.Parse("""{ "id": 1057, "alias": "wiring", "name": "Wiring", "type": "connector_graph" }"""));
            fields.Add(JObject.Parse("""{ "id": 1058, "alias": "icon", "name": "Icon", "type": "fa_icon" }"""));
            fields.Add(JObject.Parse("""{ "id": 1059, "alias": "visit", "name": "Visit", "type": "datetime" }"""));
        });
        EditServerFile("metadata/102/forms.json", forms =>
        {
            var form = (JObject)forms[0];
            foreach (var id in new[] { 1051, 1052, 1053, 1055, 1057, 1058, 1059 })
                ((JArray)form["fields"]).Add(new JObject { ["id"] = id });
            var tabs = (JArray)form["visualization"];
            tabs.Add(Tab("Details", "details", "cost", "urgent", "visited_sites", "notes", "icon", "visit"));
            // Single throws unless the sample form has exactly one sign_off tab; wiring goes into
            // its first column.
            var signOff = (JArray)tabs.Single(tab => tab.Value<string>("alias") == "sign_off")["columns"][0]["fields"];
            signOff.Add("wiring");
        });
    }

    private void AddSiteBoard()
    {
        EditServerFile("metadata/101/forms.json", forms =>
        {
            var board = Tab("Board", "board");
            board["columns"][0]["title"] = "Sites board";
            // Model 101 and view 1103, the map the Board test expects.
            board["columns"][0]["embedded_view"] = new JObject { ["type"] = "current_model", ["model"] = Sites, ["view"] = 1103 };
            ((JArray)forms[0]["visualization"]).Add(board);
        });
    }

    /// <summary>
    /// One column per tab, with an empty title and the alias "&lt;alias&gt;_column", e.g.
    /// "details_column".
    /// </summary>
    private static JObject Tab(string title, string alias, params string[] fields) => new()
    {
        ["title"] = title,
        ["alias"] = alias,
        ["columns"] = new JArray { new JObject { ["title"] = "", ["alias"] = $"{alias}_column", ["fields"] = new JArray(fields) } }
    };

    private void EditServerFile(string file, Action<JArray> edit)
    {
        var path = Path.Combine(_app.ServerData, file);
        // These files hold a JSON array at the top level; JArray.Parse throws on anything else.
        var json = JArray.Parse(File.ReadAllText(path));
        edit(json);
        File.WriteAllText(path, json.ToString());
    }

    /// <summary>
    /// Changes a value of a record on the server, as another user would.
    /// </summary>
    private void SetServerValue(int coId, int id, int fieldId, string alias, string value)
    {
        var path = Path.Combine(_app.ServerData, "records", $"{coId}.json");
        var data = JObject.Parse(File.ReadAllText(path));
        var record = data["records"].First(r => r.Value<int>("id") == id);
        var dynamic = (JArray)record["dynamic"];
        var entry = dynamic.FirstOrDefault(d => d.Value<string>("alias") == alias);
        // Fields the sample lacks, such as wiring, get a new entry.
        if (entry == null)
            dynamic.Add(new JObject { ["id"] = fieldId, ["alias"] = alias, ["value"] = value });
        else
            entry["value"] = value;
        // The record's time moves to now, so its server copy is newer than the app's.
        record["time"] = DateTime.UtcNow.Ticks;
        File.WriteAllText(path, data.ToString());
    }
}
