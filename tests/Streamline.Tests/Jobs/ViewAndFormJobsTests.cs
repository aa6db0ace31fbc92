/*
 * Exercises the record-form and view-list presenters taken straight from the app's container, with
 * no device screen, against the stub server's sample data. The constructor first edits the
 * server's work-order metadata files, then logs in, syncs metadata and pulls the sample records
 * into the local store, so every test starts with both objects stored. Presenters report through
 * events and settable callbacks. The helpers OpenForm, Enter, Send and BuildView attach to these
 * before starting an operation, then block on a TaskCompletionSource or ManualResetEventSlim for
 * up to a minute. Tests that change the server's behaviour rewrite JSON files under ServerData and
 * then sync again.
 */
using System.Globalization;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.CustomObjectForm.EventsArgs;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Streamline.Tests.Jobs;

/// <summary>
/// View-list and record-form jobs through their presenters as the container joins them, against
/// stubs/Server and its sample data (sites 301-303 of object 101, work orders 2001-2004 of 102).
/// The work order gets four more fields on the server's copy for the kinds the sample lacks:
/// cost (float 0..5000), urgent (boolean), visited_sites (reference to a list of sites) and
/// subject (a global reference to a site or a work order).
/// </summary>
[Collection(DeviceCollection.Name)]
public class ViewAndFormJobsTests : IDisposable
{
    /// <summary>
    /// Object ids of the sample sites and work orders.
    /// </summary>
    private const int Sites = 101;
    private const int WorkOrders = 102;
    /// <summary>
    /// View ids; AddWorkOrderFields points the new reference fields at these views, 1101 for sites
    /// and 1201 for work orders.
    /// </summary>
    private const int AllSites = 1101;
    private const int OpenOrders = 1201;
    /// <summary>
    /// Upper bound for every wait on a presenter's callback or event.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
    private readonly AppHost _app = new();

    public ViewAndFormJobsTests()
    {
        // The fields must be in the server's files before the metadata sync that follows, or the
        // synced form would lack them.
        AddWorkOrderFields();
        _app.LoginAndSyncMetadata();
        // The three sites and four work orders are fetched into the local store, which the forms
        // and the offline pickers read.
        Records.SyncInstancesForSync([301, 302, 303], Sites);
        Records.SyncInstancesForSync([2001, 2002, 2003, 2004], WorkOrders);
    }

    /// <summary>
    /// Resolved from the container on each access instead of being kept in a field.
    /// </summary>
    private ICustomInstanceController Records => _app.Get<ICustomInstanceController>();

    public void Dispose()
    {
        // Connectivity is set through the static DeviceServices rather than the AppHost, so
        // without this reset a test that went offline would leave the next test offline.
        DeviceServices.Connectivity.Set(NetworkAccess.Internet, ConnectionProfile.WiFi);
        _app.Dispose();
    }

    [Fact]
    public void RecordFormOpensWithItsTabsAndValues()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();

        // OpenForm returns once the presenter raises its tab-titles event; tab 0 is Order, whose
        // items include the title and site fields.
        var tabs = OpenForm(form, WorkOrders, 2001);

        Assert.Equal(["Order", "Sign-off"], tabs.Value);
        var items = form.RequestCustomObjectFormItems(0);
        Assert.Equal("Replace air filters", Item(items, "title").FieldValue);
        // A reference field holds the referenced record's id as text, here site 301.
        Assert.Equal("301", Item(items, "site").FieldValue);
        Assert.True(Item(items, "title").IsEnabled);
    }

    [Fact]
    public void ValuesEnteredInEachKindOfFieldAreSentToTheServer()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        OpenForm(form, WorkOrders, 2002);
        var enter = form.CoFormEnterValueOperation;
        // Each dialog callback is replaced by one that answers at once through the ok delegate it
        // receives. Text dialogs answer with _text as set by Enter, the boolean dialog with true,
        // the options dialog with "open", the date picker with a fixed value and the reference
        // dialog with site 303.
        enter.ShowEditTextDialog = (ok, _, _, _, _, _) => ok(_text);
        enter.ShowOptionsDialogBoolean = (ok, _, _) => ok(true);
        enter.ShowOptionsDialog = (ok, _, options, _) => ok(options.Single(o => o.Value == "open"));
        enter.ShowDateTimePickerDialog = (ok, _, _, _) => ok("2025-04-01 00:00:00");
        enter.ShowReferenceGridViewDialog = (ok, _, _) => ok(303);

        // Enter waits for each field's change event before returning, so the fields are set one
        // after another before Send.
        Enter(form, "title", "Fix the gate hinge");
        Enter(form, "hours", "7");
        Enter(form, "cost", "120.5");
        Enter(form, "urgent");
        Enter(form, "status");
        Enter(form, "due_date");
        Enter(form, "site");
        var sent = Send(form);

        Assert.Equal(SendOperationStatus.Success, sent);
        // ServerRecord reads the record as the stub server stores it; the values in its dynamic
        // list are read as strings, so numbers are compared as text.
        var record = _app.ServerRecord(WorkOrders, 2002);
        Assert.Equal("Fix the gate hinge", Value(record, "title"));
        Assert.Equal("7", Value(record, "hours"));
        Assert.Equal("120.5", Value(record, "cost"));
        // The boolean's text is lowercased first, so the check holds for both True and true.
        Assert.Equal("true", Value(record, "urgent").ToLowerInvariant());
        Assert.Equal("open", Value(record, "status"));
        Assert.StartsWith("2025-04-01", Value(record, "due_date"));
        Assert.Equal("303", Value(record, "site"));
    }

    [Fact]
    public void SavedFormKeepsItsDraftUntilLeftWithoutSaving()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        OpenForm(form, WorkOrders, 2001);
        form.CoFormEnterValueOperation.ShowEditTextDialog = (ok, _, _, _, _, _) => ok(_text);
        Enter(form, "title", "Replace all filters");

        // Saving keeps the edit on the device only: the form still counts as changed, and the
        // server still has the old title.
        form.CoFormSaveOperation.SaveFormSync();

        Assert.True(form.IsInstanceChanged());
        Assert.Equal("Replace air filters", Value(_app.ServerRecord(WorkOrders, 2001), "title"));
        // Leaving without saving drops the draft, after which the form no longer reports a change.
        form.OnExitFormWithoutSaving();
        Assert.False(form.IsInstanceChanged());
    }

    [Fact]
    public void DeletedRecordLeavesTheServer()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        OpenForm(form, WorkOrders, 2004);
        var result = new TaskCompletionSource<DeleteOperationStatus>();
        // The delete outcome arrives through this callback; TrySetResult keeps the first status if
        // the callback runs more than once.
        form.CoFormDeleteOperation.ShowDeleteOperationResult = (status, _) => result.TrySetResult(status);

        form.CoFormDeleteOperation.DeleteForm(WorkOrders, 2004);

        Assert.True(result.Task.Wait(Wait), "no delete result");
        Assert.Equal(DeleteOperationStatus.Success, result.Task.Result);
        Assert.Null(_app.ServerRecord(WorkOrders, 2004));
    }

    [Fact]
    public void AttachmentAndCommentAddedOnTheFormReachTheServer()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        OpenForm(form, WorkOrders, 2002);

        var attached = new ManualResetEventSlim();
        form.CoCreateAttachmentOperation.CreateAttachmentEvent += (_, _) => attached.Set();
        // The attachment is built from in-memory bytes with a negative temporary id; the event
        // only says the attachment was added, so the server's record is checked for it.
        form.CoCreateAttachmentOperation.CreateAttachments([new() { TempId = -7, Name = "gate.txt", FileBytes = "gate photo"u8.ToArray() }]);
        Assert.True(attached.Wait(Wait), "the attachment was not added");
        var attachment = Assert.Single(_app.ServerRecord(WorkOrders, 2002)["attachments"]);
        var uploaded = Path.Combine(_app.ServerData, "files", "co_attachment", attachment.Value<string>("id"), "gate.txt");
        Assert.True(SpinWait.SpinUntil(() => File.Exists(uploaded), Wait), "the file did not arrive");

        var commented = new ManualResetEventSlim();
        // Completion of the comment is reported through this callback.
        form.CoCreateCommentOperation.CustomCommentAttached = commented.Set;
        form.CoCreateCommentOperation.CreateComment("Hinge ordered", 1021);
        Assert.True(commented.Wait(Wait), "the comment was not added");
        Assert.Contains(_app.ServerRecord(WorkOrders, 2002)["comments"], c => c.Value<string>("text") == "Hinge ordered");
    }

    [Fact]
    public void SitesFormListsItsRelatedWorkOrders()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        var related = new TaskCompletionSource<CustomObjectRelatedItemsArgs>();
        // The handler is attached before the form opens, because the related lists are reported
        // while it opens.
        form.CompletedCustomObjectRelatedItemsEvent += (_, args) => related.TrySetResult(args);
        OpenForm(form, Sites, 301, AllSites);
        Assert.True(related.Task.Wait(Wait), "no related lists");
        // The site has exactly one related list, which must be of work orders; its ids are passed
        // on to build that list.
        var entry = related.Task.Result.Value.Single();
        Assert.Equal(WorkOrders, entry.CoId);

        var list = _app.Get<ICustomRelatedViewPresenter>();
        var rows = BuildView(list, () => list.RequestToBuildRelatedViewData(entry.CoId, entry.ViewId, 301, entry.Id, Sites, entry.FieldId));

        // The expected ids come from the server's records file: every work order whose site is
        // 301. Both sides are sorted, so list order does not matter.
        Assert.Equal(Ids(WorkOrders, "site", "301"), rows.Order());
    }

    [Fact]
    public void ViewListsItsRecordsPageByPageSearchesAndOffersItsActions()
    {
        // With at most two records per packet, the first build of the open-orders view holds two
        // rows, and LoadNextViewInstances fetches the rest.
        SetRemoteSetting("co_limit_records_for_single_packet", 2);
        var view = _app.Get<ICustomViewPresenter>();
        var actions = new TaskCompletionSource<IList<CustomActionPresenterItem>>();
        // Actions come from a separate presenter, so its handler is attached before the view
        // builds.
        _app.Get<ICustomViewActionsPresenter>().CompleteCustomViewActionsDataEvent += (_, args) => actions.TrySetResult(args.Value);

        var first = BuildView(view, () => view.RequestToBuildViewData(WorkOrders, OpenOrders));
        Assert.Equal(2, first.Count);
        // Each BuildView call returns the whole list as it stands, so after the next page it holds
        // all three open orders.
        var all = BuildView(view, () => Assert.True(view.LoadNextViewInstances()));
        Assert.Equal([2001, 2002, 2004], all.Order());

        // Typing a search term rebuilds the view with only the records that match.
        var found = BuildView(view, () => view.OnSymbolTyped("dock"));
        Assert.Equal([2002], found);

        Assert.True(actions.Task.Wait(Wait), "no view actions");
        Assert.Contains(actions.Task.Result, a => a.Alias == "sysdef_new");
    }

    [Fact]
    public void ReferencePickerListsTheSitesOfTheReferencesView()
    {
        var picker = _app.Get<ICustomReferenceViewPresenter>();

        // The picker's rows are the site records of the view the reference field points at.
        var rows = BuildView(picker, () => picker.RequestReferenceItems(WorkOrders, 2001, 1022, 0, 0));

        Assert.Equal([301, 302, 303], rows.Order());
    }

    [Fact]
    public void GlobalReferencePickerOffersItsModelsAndThenTheirRecords()
    {
        var picker = _app.Get<ICustomGlobalReferenceViewPresenter>();
        var models = new List<ShortModelInfo>();
        // Each model the picker offers is added to models. The subject field 1054 references two
        // models, sites and work orders, so the wait ends at two.
        picker.AddGlobalReferenceModelItem = models.Add;

        picker.RequestModelsList(WorkOrders, 1054);
        Assert.True(SpinWait.SpinUntil(() => models.Count == 2, Wait), "the models were not offered");
        // Records are then requested for the sites model through the sites view.
        var rows = BuildView(picker, () => picker.RequestGlobalReferenceItems(FormOf(WorkOrders, 2001),
            new RelatedItemParams { CoId = Sites, ViewId = AllSites, FieldId = 1054 }, string.Empty));

        Assert.Equal([Sites, WorkOrders], models.Select(m => m.CoId).Order());
        Assert.Equal([301, 302, 303], rows.Order());
    }

    [Fact]
    public void ScriptGlobalReferencePickerListsTheRecordsOfTheChosenModel()
    {
        var picker = _app.Get<ICustomJsGlobalReferenceViewPresenter>();

        // With empty strings for the last two arguments, the rows are all three sites.
        var rows = BuildView(picker, () => picker.RequestGlobalReferenceItems(Sites, AllSites, string.Empty, string.Empty));

        Assert.Equal([301, 302, 303], rows.Order());
    }

    [Fact]
    public void ReferenceToListPickerListsTheSites()
    {
        var picker = _app.Get<ICustomRtlViewPresenter>();

        // This picker returns its items directly instead of through a view build; 1053 is the
        // visited_sites field added in AddWorkOrderFields.
        var items = picker.RequestRtlInstances(WorkOrders, 2001, 0, 0, 1053, 1201, true, string.Empty, 0, []);

        Assert.Equal([301, 302, 303], items.Select(i => i.Id).Order());
    }

    [Fact]
    public void FormActionRunsItsScriptOnTheRecord()
    {
        // The first action in the work order's actions.json is rewritten to run, on the device
        // only, a script that sets status to closed, and its hash is changed.
        EditServerActions(actions =>
        {
            actions[0]["script"] = "ctx.instance.getFieldByAlias('status').setValue('closed'); return true;";
            actions[0]["client_only"] = true;
            actions[0]["hash"] = 2;
        });
        // The constructor already synced the old actions, so logging in and syncing metadata again
        // is what brings the edited script into the app.
        _app.LoginAndSyncMetadata();
        var form = _app.Get<ICustomObjectFormPresenter>();
        var actions = _app.Get<ICustomObjectFormActionsPresenterExtended>();
        var offered = new TaskCompletionSource<IList<CustomActionPresenterItem>>();
        actions.CompleteCustomObjectFormActionsDataEvent += (_, args) => offered.TrySetResult(args.Value);
        OpenForm(form, WorkOrders, 2001);
        Assert.True(offered.Task.Wait(Wait), "no form actions");
        // The offered actions must include close_order, which is the one clicked below.
        var close = offered.Task.Result.Single(a => a.Alias == "close_order");

        var closed = new ManualResetEventSlim();
        // The form-closing callback is used as the sign that the client-only action has finished.
        actions.CloseForm = closed.Set;
        close.CustomActionClick(new CustomActionPresenterItemParams { ActionId = close.Id, CoId = WorkOrders, CiId = 2001, ViewId = OpenOrders });

        Assert.True(closed.Wait(Wait), "the client-only action did not close the form");
        // The script's change is read on the form's first tab, not from the server.
        Assert.Equal("closed", Item(form.RequestCustomObjectFormItems(0), "status").FieldValue);
    }

    // ---- branches

    [Fact]
    public void FormOfAnObjectWithoutUpdatePermissionOffersNoSave()
    {
        var offered = new TaskCompletionSource<IList<CustomActionPresenterItem>>();
        _app.Get<ICustomObjectFormActionsPresenterExtended>().CompleteCustomObjectFormActionsDataEvent +=
            (_, args) => offered.TrySetResult(args.Value);

        // Sites are opened through the all-sites view; without update permission, the only action
        // offered is attachments.
        OpenForm(_app.Get<ICustomObjectFormPresenter>(), Sites, 301, AllSites);

        Assert.True(offered.Task.Wait(Wait), "no form actions");
        Assert.Equal(["sysdef_attachments"], offered.Task.Result.Select(a => a.Alias));
    }

    [Fact]
    public void FormSentOfflineIsKeptAndSentLater()
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        OpenForm(form, WorkOrders, 2001);
        form.CoFormEnterValueOperation.ShowEditTextDialog = (ok, _, _, _, _, _) => ok(_text);
        Enter(form, "title", "Replace filters tomorrow");
        // Connectivity is cut after the edit, so only the send happens offline.
        DeviceServices.Connectivity.Set(NetworkAccess.None);

        var sent = Send(form);

        // Sending offline still reports success: the change is kept locally and the record is
        // listed as not synced, while the server keeps the old title.
        Assert.Equal(SendOperationStatus.Success, sent);
        Assert.Equal("Replace air filters", Value(_app.ServerRecord(WorkOrders, 2001), "title"));
        Assert.Contains(Records.GetNotSyncInstances(WorkOrders), r => r.Id == 2001);
        DeviceServices.Connectivity.Set(NetworkAccess.Internet, ConnectionProfile.WiFi);
        // Once the app is back online, syncing records sends the stored change.
        _app.SyncRecords();
        Assert.Equal("Replace filters tomorrow", Value(_app.ServerRecord(WorkOrders, 2001), "title"));
    }

    [Theory]
    [InlineData("hours", "-1", false)]
    [InlineData("hours", "0", true)]
    [InlineData("hours", "4.5", false)]
    [InlineData("cost", "5000", true)]
    [InlineData("cost", "5000.01", false)]
    [InlineData("cost", "-0.5", false)]
    public void NumberFieldsAcceptOnlyValuesWithinTheirBounds(string alias, string text, bool accepted)
    {
        var form = _app.Get<ICustomObjectFormPresenter>();
        OpenForm(form, WorkOrders, 2001);
        // answer captures what the ok delegate returns, and its Item1 says whether the text was
        // accepted.
        Tuple<bool, string> answer = null;
        form.CoFormEnterValueOperation.ShowEditTextDialog = (ok, _, _, _, _, _) => answer = ok(text);

        // Touching the field opens the text dialog, which answers at once with the case's text; no
        // change event is awaited, since a refused value changes nothing.
        form.CoFormEnterValueOperation.OnTouchedFormField(alias, FormSections.Body);

        Assert.NotNull(answer);
        // cost is bounded to 0..5000 by the field added in AddWorkOrderFields, so 5000 passes
        // while 5000.01 and -0.5 fail; hours accepts 0 but refuses -1 and 4.5.
        Assert.Equal(accepted, answer.Item1);
    }

    [Fact]
    public void OfflinePickersListTheStoredSitesInTheLayoutsSortOrder()
    {
        // Offline, both pickers list sites from the local store and must still apply the layout's
        // sort.
        DeviceServices.Connectivity.Set(NetworkAccess.None);
        var reference = _app.Get<ICustomReferenceViewPresenter>();

        var rows = BuildView(reference, () => reference.RequestReferenceItems(WorkOrders, 2001, 1022, 0, 0));
        // The RTL picker returns its items directly and is checked against the same order.
        var rtl = _app.Get<ICustomRtlViewPresenter>().RequestRtlInstances(WorkOrders, 2001, 0, 0, 1053, 1201, true, string.Empty, 0, []);

        // The site layout sorts by name ascending: City shop, Head office, North warehouse.
        Assert.Equal([303, 301, 302], rows);
        Assert.Equal([303, 301, 302], rtl.Select(i => i.Id));
    }

    [Fact]
    public void SitesSortedByLatitudeAreInOrderWhereTheDecimalSeparatorIsAComma()
    {
        // A text replace moves the sites layout's sort from field 1011 to 1015, and metadata is
        // synced again so the app stores the new layout. Replace does nothing when the text is
        // absent, so the JSON must contain that exact spacing.
        var layouts = Path.Combine(_app.ServerData, "metadata", Sites.ToString(), "layouts.json");
        File.WriteAllText(layouts, File.ReadAllText(layouts).Replace("\"sort\": { \"field\": { \"id\": 1011 }", "\"sort\": { \"field\": { \"id\": 1015 }"));
        Assert.True(_app.SyncMetadata());
        // Going offline makes the picker sort the stored records on the device.
        DeviceServices.Connectivity.Set(NetworkAccess.None);
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        // The default culture for the process's threads becomes German, whose decimal separator is
        // a comma; because the setting is process-wide, finally restores it for the tests that
        // follow.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            var reference = _app.Get<ICustomReferenceViewPresenter>();
            var rows = BuildView(reference, () => reference.RequestReferenceItems(WorkOrders, 2001, 1022, 0, 0));

            // 52.36, 52.3702, 52.39
            Assert.Equal([303, 301, 302], rows);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("""{"popup": "preview"}""", true)]
    public void ActionWhoseResultTargetsAFormOpensIt(string options, bool asPopup)
    {
        // With null options the result opens work order 2003 as a normal form; with the popup
        // option it opens it as a popup.
        var result = new JObject { ["target"] = "form", ["ci_id"] = 2003, ["options"] = options };
        // A second view-button action, id 1202, carrying this result is appended; the app sees it
        // only after the login and sync that follow.
        EditServerActions(actions => actions.Add(new JObject
        {
            ["id"] = 1202, ["hash"] = 1, ["name"] = "Follow up", ["alias"] = "follow_up", ["type"] = "view_button",
            ["order"] = 2, ["icon"] = "next", ["script"] = "", ["condition"] = "true", ["client_only"] = false,
            ["view_mode"] = new JObject { ["main_view"] = true }, ["view_type"] = new JObject { ["grid"] = true },
            ["result"] = result
        }));
        _app.LoginAndSyncMetadata();
        var presenter = _app.Get<ICustomViewActionsPresenter>();
        var opened = new TaskCompletionSource<(int CoId, int CiId, bool Popup)>();
        // Both open callbacks feed one completion source, which records which of them ran.
        presenter.OpenForm = (coId, ciId, _, _) => opened.TrySetResult((coId, ciId, false));
        presenter.OpenFormPopup = (coId, ciId, _, _, _) => opened.TrySetResult((coId, ciId, true));

        // Actions are prepared synchronously for the open-orders main view; clicking follow_up on
        // order 2001 must open the order named in the result.
        var items = presenter.PrepareCustomViewActionsDataSync(WorkOrders, OpenOrders, new CustomActionViewMode { MainView = true }, CustomActionType.ViewButton);
        var followUp = items.Single(a => a.Alias == "follow_up");
        followUp.CustomActionClick(new CustomActionPresenterItemParams { ActionId = followUp.Id, CoId = WorkOrders, CiId = 2001, ViewId = OpenOrders });

        Assert.True(opened.Task.Wait(Wait), "no form was opened");
        Assert.Equal((WorkOrders, 2003, asPopup), opened.Task.Result);
    }

    // ---- helpers

    private string _text;

    /// <summary>
    /// Touches a field of the form, lets the dialog the test set up answer (with text for the
    /// text dialogs), and waits until the form holds the new value.
    /// </summary>
    private void Enter(ICustomObjectFormPresenter form, string alias, string text = null)
    {
        // The text-dialog callbacks read _text when the field is touched, so it must be set before
        // OnTouchedFormField.
        _text = text;
        // The field id is looked up by alias on tab 0, so only fields on the first tab can be
        // entered this way.
        var id = form.RequestCustomObjectFormItems(0).Single(i => i.FieldAlias == alias).FieldId;
        var changed = new ManualResetEventSlim();
        void OnChange(object sender, IntEventArgs args)
        {
            // Change events for other fields are ignored.
            if (args.Value == id) changed.Set();
        }
        form.CoFormEnterValueOperation.FieldValueChangeEvent += OnChange;
        form.CoFormEnterValueOperation.OnTouchedFormField(alias, FormSections.Body);
        Assert.True(changed.Wait(Wait), $"{alias} did not change");
        // The handler is removed, so later Enter calls on the same presenter no longer reach this
        // event.
        form.CoFormEnterValueOperation.FieldValueChangeEvent -= OnChange;
    }

    private static SendOperationStatus Send(ICustomObjectFormPresenter form)
    {
        var result = new TaskCompletionSource<SendOperationStatus>();
        // Each call replaces the presenter's result callback, and the first status reported is
        // returned.
        form.CoFormSendOperation.ShowSendOperationResult = (status, _) => result.TrySetResult(status);
        form.CoFormSendOperation.SendUpdateForm();
        Assert.True(result.Task.Wait(Wait), "no send result");
        return result.Task.Result;
    }

    private static CustomObjectFormTabsArgs OpenForm(ICustomObjectFormPresenter form, int coId, int ciId, int viewId = OpenOrders)
    {
        var tabs = new TaskCompletionSource<CustomObjectFormTabsArgs>();
        // The handler is attached before SetUpPresenter so that an early completion cannot be
        // missed. Handlers from earlier calls stay attached, but they only call TrySetResult on a
        // finished source, which does nothing.
        form.CompletedCustomObjectFormTabsEvent += (_, args) => tabs.TrySetResult(args);
        // viewId defaults to the open-orders view; sites are opened with AllSites.
        form.SetUpPresenter(coId, ciId, viewId);
        form.RequestTabTitles();
        Assert.True(tabs.Task.Wait(Wait), "the form did not complete");
        return tabs.Task.Result;
    }

    /// <summary>
    /// Starts a build of a view presenter and waits for its data set; gives the rows' record ids.
    /// </summary>
    private static List<int> BuildView(ICustomViewPresenter view, Action start)
    {
        // A build ends when the spinner is hidden after the data set changed.
        var changed = false;
        var built = new ManualResetEventSlim();
        void OnChanged(object sender, int args) => changed = true;
        view.DataSetChangedEvent += OnChanged;
        // UpdateTitle gets a no-op only when it is unset, so the build always has a title callback
        // to call.
        view.UpdateTitle ??= (_, _, _) => { };
        // Replaces any earlier HideSpinner callback. It ends the wait only after the data set has
        // changed, so a spinner hidden before new data arrives does not count.
        view.HideSpinner = () =>
        {
            if (changed) built.Set();
        };
        start();
        Assert.True(built.Wait(Wait), "the view was not built");
        view.DataSetChangedEvent -= OnChanged;
        // Ids are read from all of the presenter's sections in display order.
        return view.ViewSections.SelectMany(s => s.Items).Select(r => r.InstanceId).ToList();
    }

    /// <summary>
    /// A form context with no items, which the global reference picker receives.
    /// </summary>
    private FormParams FormOf(int coId, int ciId) => new() { CoId = coId, CiId = ciId, FormItems = [] };

    private static CustomObjectFormItem Item(IList<CustomObjectFormItem> items, string alias) =>
        items.Single(i => i.FieldAlias == alias);

    /// <summary>
    /// Takes the value of the first dynamic entry with the alias; First throws if the record lacks
    /// that field.
    /// </summary>
    private static string Value(JObject record, string alias) =>
        record["dynamic"].First(d => d.Value<string>("alias") == alias).Value<string>("value");

    /// <summary>
    /// Reads the stub server's records file for the object directly. Returns, sorted, the ids of
    /// records whose field with the alias holds the value as text.
    /// </summary>
    private int[] Ids(int coId, string alias, string value) =>
        JObject.Parse(File.ReadAllText(Path.Combine(_app.ServerData, "records", $"{coId}.json")))["records"]
            .Where(r => r["dynamic"].Any(d => d.Value<string>("alias") == alias && d.Value<string>("value") == value))
            .Select(r => r.Value<int>("id")).Order().ToArray();

    /// <summary>
    /// Appends the four field definitions to fields.json, then adds their ids to the first form's
    /// field list and their aliases to the first column of its first visualization, so the form
    /// shows them.
    /// </summary>
    private void AddWorkOrderFields()
    {
        var folder = Path.Combine(_app.ServerData, "metadata", WorkOrders.ToString());
        var fields = JArray.Parse(File.ReadAllText(Path.Combine(folder, "fields.json")));
        fields.Add(JObject.Parse("""{ "id": 1051, "alias": "cost", "name": "Cost", "type": "float", "min": 0, "max": 5000 }"""));
        fields.Add(JObject.Parse("""{ "id": 1052, "alias": "urgent", "name": "Urgent", "type": "boolean" }"""));
        fields.Add(JObject.Parse("""
            { "id": 1053, "alias": "visited_sites", "name": "Visited sites", "type": "reference_to_list",
              "co_id": 101, "view_id": 1101, "display_format": "{name}" }
            """));
        fields.Add(JObject.Parse("""
            { "id": 1054, "alias": "subject", "name": "Subject", "type": "global_reference",
              "references": [ { "co_id": 101, "view_id": 1101, "display_format": "{name}" },
                              { "co_id": 102, "view_id": 1201, "display_format": "{title}" } ] }
            """));
        File.WriteAllText(Path.Combine(folder, "fields.json"), fields.ToString());

        var forms = JArray.Parse(File.ReadAllText(Path.Combine(folder, "forms.json")));
        var form = (JObject)forms[0];
        foreach (var id in new[] { 1051, 1052, 1053, 1054 })
        {
            ((JArray)form["fields"]).Add(new JObject { ["id"] = id });
        }
        var column = (JArray)form["visualization"][0]["columns"][0]["fields"];
        foreach (var alias in new[] { "cost", "urgent", "visited_sites", "subject" })
        {
            column.Add(alias);
        }
        File.WriteAllText(Path.Combine(folder, "forms.json"), forms.ToString());
    }

    /// <summary>
    /// Reads actions.json, lets the caller edit the array in place and writes it back; the app sees
    /// the change only after a metadata sync.
    /// </summary>
    private void EditServerActions(Action<JArray> edit)
    {
        var file = Path.Combine(_app.ServerData, "metadata", WorkOrders.ToString(), "actions.json");
        var actions = JArray.Parse(File.ReadAllText(file));
        edit(actions);
        File.WriteAllText(file, actions.ToString());
    }

    private void SetRemoteSetting(string key, JToken value)
    {
        var file = Path.Combine(_app.ServerData, "remote_settings.json");
        var settings = JObject.Parse(File.ReadAllText(file));
        settings[key] = value;
        File.WriteAllText(file, settings.ToString());
        // The remote settings are synced at once, so the app uses the new value before the test
        // goes on.
        _app.Get<Zenralix.Interfaces.Components.ApplicationSettings.Controllers.IRemoteSettingsController>().SyncRemoteSettingsSync();
    }
}
