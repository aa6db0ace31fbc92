/*
 * Runs the sample metadata's scripts through the JS environment and the services the container
 * provides: calculated fields, field state scripts, default values, UI rules, actions,
 * permissions, filters, global scripts and sync task conditions. Form builds a record's
 * environment as the form does and returns the field data list, whose isRequired, isVisible,
 * isEnabled and value members the scripts change. RunUiRules then runs the rules of one event
 * against that environment. Environment builds a bare environment for an object with no record.
 * Some tests edit the stub server's metadata or record files and then sync again, so the app picks
 * up the new definitions.
 */
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Globals.Exceptions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.Workers.CustomSyncTasks;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The scripts of the sample metadata (stubs/Server/data/metadata) run by the JS environment as the
/// container builds it. The form and view presenters are out of the build, so the form jobs go
/// through what CustomObjectFormPresenter calls: PrepareJsHelper for the record's environment and
/// field states, and the environment itself for the UI rules (its ExecuteScript runs each rule of
/// an event with Execute).
/// </summary>
[Collection(DeviceCollection.Name)]
public class ScriptJobsTests : IDisposable
{
    private const int Sites = 101;
    private const int WorkOrders = 102;
    private const int SyncTasks = 104;
    private readonly AppHost _app = new();

    public ScriptJobsTests()
    {
        _app.LoginAndSyncMetadata();
    }

    private ICustomInstanceController Records => _app.Get<ICustomInstanceController>();

    public void Dispose()
    {
        // Connectivity is a static shared by the collection's tests. It is set back to Internet in
        // case a test switched it off and failed before restoring it.
        DeviceServices.Connectivity.Set(NetworkAccess.Internet);
        _app.Dispose();
    }

    [Fact]
    public void FormScriptFillsACalculatedFieldOnLoad()
    {
        var site = NewRecord(Sites, Text(1011, "name", "Depot"));
        // Form returns an environment the test must dispose. The using block ends it before the
        // field data is read.
        var (js, data) = Form(site);

        using (js)
        {
            RunUiRules(js, Sites, "on_load");
        }

        // The value is interpolated into a string so the check holds whatever type the script
        // stored.
        Assert.Equal("5", $"{Field(data, "code").value}");
    }

    [Fact]
    public void FieldScriptsDecideRequiredHiddenAndReadOnly()
    {
        Records.SyncInstancesForSync([2001, 2003], WorkOrders);

        var open = States(2001);
        var closed = States(2003);

        // The open record 2001 gives hours not required, due date visible and site enabled. The
        // closed record 2003 gives the opposite for each.
        Assert.Equal((false, true, true), open);
        Assert.Equal((true, false, false), closed);
    }

    [Fact]
    public void DefaultValueComesFromTheFieldScript()
    {
        var fields = Path.Combine(_app.ServerData, "metadata", $"{WorkOrders}", "fields.json");
        var list = JArray.Parse(File.ReadAllText(fields));
        // A new text field whose default value script refers to an undefined name, to see what a
        // failing script yields.
        list.Add(new JObject { ["id"] = 1028, ["alias"] = "note", ["name"] = "Note", ["type"] = "text", ["default_value_script"] = "missing.note" });
        File.WriteAllText(fields, list.ToString());
        // The edited metadata is only used after this resync. It must succeed before the record is
        // created.
        Assert.True(_app.SyncMetadata());

        var record = Records.CreateLocalInstance(WorkOrders);

        // The hours field's own script supplies 8 for a new work order.
        Assert.Equal("8", Value(Records.GetInstanceBy(WorkOrders, record.CiId), "hours"));
        // The failing script leaves an empty string rather than stopping the record's creation.
        Assert.Equal("", Value(Records.GetInstanceBy(WorkOrders, record.CiId), "note"));
    }

    [Fact]
    public void UiRulesRunOnChangeAndOnSubmit()
    {
        Records.SyncInstancesForSync([2001], WorkOrders);
        var (js, data) = Form(Records.GetInstanceBy(WorkOrders, 2001));
        using (js)
        {
            // The rules change the field data list in place, so the same entry is read before and
            // after.
            Assert.False(Field(data, "due_date").isRequired);
            RunUiRules(js, WorkOrders, "on_change");
            Assert.True(Field(data, "due_date").isRequired);
        }

        var (siteJs, _) = Form(NewRecord(Sites));
        using (siteJs)
        {
            // The submit check fails while the new site has no name. Setting the name through the
            // form API makes it pass.
            Assert.False(siteJs.CalculateFunction("ctx.instance.submit()"));
            siteJs.Execute("form.getFieldByAlias('name').setValue('Depot')");
            Assert.True(siteJs.CalculateFunction("ctx.instance.submit()"));
        }
    }

    [Fact]
    public void CustomActionRunsItsScriptOnlineAndOffline()
    {
        Records.SyncInstancesForSync([2001, 2002], WorkOrders);
        var action = _app.Get<ICustomActionController>().GetEntryBy(WorkOrders, 1201);
        var logic = _app.Get<IActionExecutionLogicFactory>().Create();

        // Only the environment is kept. The field data is not needed to run an action.
        using (var js = Form(Records.GetInstanceBy(WorkOrders, 2001)).Js)
        {
            // The action's condition holds for the open record and no longer holds once the action
            // has closed it.
            Assert.True(js.CalculateFunction(action.Condition));
            logic.Execute(js, action, Request(2001));
            Assert.False(js.CalculateFunction(action.Condition));
        }
        // Online, the action's change reaches the server straight away.
        Assert.Equal("closed", ServerValue(2001, "status"));

        DeviceServices.Connectivity.Set(NetworkAccess.None);
        using (var js = Form(Records.GetInstanceBy(WorkOrders, 2002)).Js)
        {
            // Offline, Execute throws ResourceOperationResultException, yet the local record is
            // already closed while the server still has in_progress.
            Assert.Throws<ResourceOperationResultException>(() => logic.Execute(js, action, Request(2002)));
        }
        Assert.Equal("closed", Value(Records.GetInstanceBy(WorkOrders, 2002), "status"));
        Assert.Equal("in_progress", ServerValue(2002, "status"));

        DeviceServices.Connectivity.Set(NetworkAccess.Internet);
        // Back online, the record sync uploads the pending change.
        _app.SyncRecords();
        Assert.Equal("closed", ServerValue(2002, "status"));
    }

    [Fact]
    public void PermissionScriptsDecideWhatTheUserMayOpenAndDo()
    {
        // The error is passed as the assert message, so a failure shows the script's reason.
        Assert.True(_app.Get<IAccessScriptChecker>().CanOpenView(WorkOrders, 1201, out var error), error);

        using var js = Environment(WorkOrders);
        Assert.True(js.CalculateFunction("p.currentUser.canUpdate()"));
        Assert.False(js.CalculateFunction("p.currentUser.canDelete()"));

        // check_permission names the checks that run; one set to false is skipped.
        js.Execute("p.currentUser.setOptions(102, {check_permission:{delete:true}})");
        Assert.False(js.CalculateFunction("p.currentUser.canDelete()"));
        js.Execute("p.currentUser.setOptions(102, {check_permission:{delete:false}})");
        Assert.True(js.CalculateFunction("p.currentUser.canDelete()"));
    }

    /// <summary>
    /// IsSuit with a filter's condition is what UpdateInstanceViewsBy asks for each client view.
    /// </summary>
    [Fact]
    public void ViewFilterWithAJsTokenIsComputed()
    {
        Records.SyncInstancesForSync([2001, 2003], WorkOrders);
        // The condition of filter 1202 as stored with the metadata, checked against two synced
        // records.
        var filter = _app.Get<ICustomFilterController>().GetEntryBy(WorkOrders, 1202).Condition;
        var filters = _app.Get<IFilterCalculationService>();

        // Record 2001 passes the filter and 2003 does not.
        Assert.True(filters.IsSuit(filter, WorkOrders, 2001));
        Assert.False(filters.IsSuit(filter, WorkOrders, 2003));

        // Single-day ON and NOTON are each other's negation, whatever the time of day.
        Assert.True(filters.IsSuit("due_date ON 2025-03-20 15:00", WorkOrders, 2001));
        Assert.False(filters.IsSuit("due_date NOTON 2025-03-20 15:00", WorkOrders, 2001));
    }

    [Fact]
    public void FilterValueHoldingTheLettersOfAnOperatorIsComparedWhole()
    {
        Records.SyncInstancesForSync([2001, 2002], WorkOrders);
        var filters = _app.Get<IFilterCalculationService>();

        // "LOADING" holds the letters IN, an operator of the filter syntax, so the condition must
        // still read as one LIKE with the whole value. Record 2002's title matches it and 2001's
        // does not.
        Assert.True(filters.IsSuit("title LIKE %LOADING%", WorkOrders, 2002));
        Assert.False(filters.IsSuit("title LIKE %LOADING%", WorkOrders, 2001));
    }

    [Fact]
    public void ResultValuesOfASingleRecordAreReturned()
    {
        Records.SyncInstancesForSync([2001], WorkOrders);
        using var js = Form(Records.GetInstanceBy(WorkOrders, 2001)).Js;

        js.Execute("utils.getResultValues([ctx.instance], 'status')");

        // getResultValues gives one value per record, here the single record's status, returned as
        // an object array.
        Assert.Equal(new object[] { "open" }, (object[])js.GetCompletionValue());
    }

    [Fact]
    public void GlobalScriptsAreLoadedAndCallable()
    {
        using var js = Environment(WorkOrders);

        // Global scripts such as formatHours are loaded when the environment is built.
        js.Execute("formatHours(4)");
        Assert.Equal("4 h", js.GetCompletionValue());
        // isPast is undefined until its script is required, so not every global script is loaded
        // up front.
        js.Execute("typeof isPast");
        Assert.Equal("undefined", js.GetCompletionValue());
        js.Execute("utils.require_script('date_utils'); isPast('2000-01-01')");
        Assert.Equal(true, js.GetCompletionValue());
    }

    [Fact]
    public void SyncTaskConditionDecidesWhatSyncs()
    {
        // Two tasks with opposite workgroup conditions, each scoped to one work order. Only the
        // first condition holds for the signed-in user.
        AddSyncTasks(
            (3001, "ctx.currentUser.isBelongsToWorkgroupByAlias('north')", 2001),
            (3002, "ctx.currentUser.isBelongsToWorkgroupByAlias('south')", 2002));
        // Logging in and syncing again loads the new sync task object and its records.
        _app.LoginAndSyncMetadata();

        // A single call is expected to handle both tasks.
        _app.Get<ICustomSyncTasksWorker>().StartNextTask();

        Assert.NotNull(Records.GetModel().GetLocalInstanceBy(WorkOrders, 2001));
        // The task whose condition failed leaves its work order unsynced. The server task records
        // its error.
        Assert.Null(Records.GetModel().GetLocalInstanceBy(WorkOrders, 2002));
        Assert.Equal("completed", TaskValue(3001, "status"));
        Assert.Equal(("error", "Sync canceled by Condition"), (TaskValue(3002, "status"), TaskValue(3002, "error")));
    }

    private IJsEnvironment Environment(int coId)
    {
        var builder = _app.Get<IJsEnvironmentBuilder>();
        // An empty configuration set only to the object id, with no record attached.
        return builder.Build(builder.GetEmptyConfiguration().SetCustomObjectId(coId));
    }

    /// <summary>
    /// The record's environment and field data as the form gets them from PrepareJsHelper.
    /// </summary>
    private (IJsEnvironment Js, IList<IJsFieldData> Data) Form(CustomInstance record)
    {
        var fields = _app.Get<ICustomFieldController>().GetCustomFields(record.CoId);
        var helper = _app.Get<IPrepareJsHelper>();
        // CalculateJsData builds the field data, and PrepareJsEnvironment takes it by ref, so the
        // returned tuple holds the list as it stands after that call.
        var data = helper.CalculateJsData(record, fields);
        var js = helper.PrepareJsEnvironment(record, fields, ref data);
        return (js, data);
    }

    /// <summary>
    /// CustomObjectFormPresenter.ExecuteScript: each UI rule of the event, in order.
    /// </summary>
    private void RunUiRules(IJsEnvironment js, int coId, string uiEvent)
    {
        // Rules of other events are skipped. The order is the one the rule controller returns.
        foreach (var rule in _app.Get<ICustomUiRuleController>().GetEntriesBy(coId).Where(r => r.Event == uiEvent))
        {
            js.Execute(rule.Script);
        }
    }

    private (bool Required, bool Visible, bool Enabled) States(int id)
    {
        var (js, data) = Form(Records.GetInstanceBy(WorkOrders, id));
        // Only the field states computed while the environment was prepared are read, so the
        // environment is disposed at once.
        js.Dispose();
        // Returns whether hours is required, whether due_date is visible and whether site is
        // enabled, each read from a different field.
        return (Field(data, "hours").isRequired, Field(data, "due_date").isVisible, Field(data, "site").isEnabled);
    }

    private CustomInstance NewRecord(int coId, params CustomFieldValueHolder[] values)
    {
        var record = Records.CreateLocalInstance(coId);
        // Values are set after creation, and the instance is read back so the returned copy
        // includes them.
        Records.SetCustomFieldsValues(coId, record.CiId, values);
        return Records.GetInstanceBy(coId, record.CiId);
    }

    /// <summary>
    /// The server's sync tasks object (mc_custom_sync, the fields CustomSyncTasksWorkerStandard
    /// checks) with one new task of the demo user per condition, each syncing one work order.
    /// </summary>
    private void AddSyncTasks(params (int Id, string Condition, int WorkOrder)[] tasks)
    {
        // Writes straight into the stub server's data files: the object list, a fields file for
        // object 104 and its records file.
        var metadata = Path.Combine(_app.ServerData, "metadata");
        var objects = JArray.Parse(File.ReadAllText(Path.Combine(metadata, "objects.json")));
        objects.Add(JObject.FromObject(new
        {
            id = SyncTasks, alias = "mc_custom_sync", name = "Sync task", singular = "Sync task", plural = "Sync tasks",
            image = "", visibility_rule = "true", access_script = "true", order = 3, system = true
        }));
        File.WriteAllText(Path.Combine(metadata, "objects.json"), objects.ToString());
        Directory.CreateDirectory(Path.Combine(metadata, $"{SyncTasks}"));
        File.WriteAllText(Path.Combine(metadata, $"{SyncTasks}", "fields.json"), new JArray(
            new JObject
            {
                ["id"] = 1041, ["alias"] = "status", ["name"] = "Status", ["type"] = "enum", ["sub_type"] = "string",
                ["options"] = new JArray(new[] { "New", "Error", "Completed" }.Select(o => new JObject { ["name"] = o, ["value"] = o.ToLowerInvariant() }))
            },
            new JObject { ["id"] = 1042, ["alias"] = "user", ["name"] = "User", ["type"] = "reference" },
            new JObject { ["id"] = 1043, ["alias"] = "obsolescence_time", ["name"] = "Obsolete at", ["type"] = "datetime" },
            new JObject { ["id"] = 1044, ["alias"] = "sync_started_at", ["name"] = "Started at", ["type"] = "datetime" },
            new JObject { ["id"] = 1045, ["alias"] = "condition", ["name"] = "Condition", ["type"] = "text" },
            new JObject { ["id"] = 1046, ["alias"] = "error", ["name"] = "Error", ["type"] = "text" },
            new JObject { ["id"] = 1047, ["alias"] = "scope", ["name"] = "Scope", ["type"] = "text" },
            new JObject { ["id"] = 1048, ["alias"] = "duration", ["name"] = "Duration", ["type"] = "float" }).ToString());
        // Each task is new, owned by user 1, obsolete only in 2099, and scoped by a JSON string to
        // one work order of object 102.
        var records = new JArray(tasks.Select(t => new JObject
        {
            ["id"] = t.Id, ["co_id"] = SyncTasks, ["time"] = DateTime.UtcNow.Ticks, ["inserted"] = true,
            ["dynamic"] = new JArray(
                new JObject { ["id"] = 1041, ["alias"] = "status", ["value"] = "new" },
                new JObject { ["id"] = 1042, ["alias"] = "user", ["value"] = "1", ["default_value"] = new JObject { ["id"] = 1, ["name"] = "Dana Demo" } },
                new JObject { ["id"] = 1043, ["alias"] = "obsolescence_time", ["value"] = "2099-01-01 00:00:00 +00:00" },
                new JObject { ["id"] = 1045, ["alias"] = "condition", ["value"] = t.Condition },
                new JObject { ["id"] = 1047, ["alias"] = "scope", ["value"] = $"[{{\"co_id\": {WorkOrders}, \"ids\": [{t.WorkOrder}]}}]" })
        }));
        // Replaces any records file for object 104 with these tasks and an empty deleted list.
        File.WriteAllText(Path.Combine(_app.ServerData, "records", $"{SyncTasks}.json"),
            new JObject { ["records"] = records, ["deleted"] = new JArray() }.ToString());
    }

    private string TaskValue(int id, string alias) =>
        _app.ServerRecord(SyncTasks, id)["dynamic"].FirstOrDefault(d => d.Value<string>("alias") == alias)?.Value<string>("value");

    /// <summary>
    /// Runs action 1201 of work order records, flagged as an online execution.
    /// </summary>
    private static InstanceActionExecution Request(int id) => new()
    {
        CoId = WorkOrders,
        CiId = id,
        ActionId = 1201,
        Inserted = true,
        ExecBy = new ExecBy { Type = "online" }
    };

    private string ServerValue(int id, string alias) =>
        _app.ServerRecord(WorkOrders, id)["dynamic"].First(d => d.Value<string>("alias") == alias).Value<string>("value");

    /// <summary>
    /// Single throws if the alias is missing or appears more than once.
    /// </summary>
    private static IJsFieldData Field(IEnumerable<IJsFieldData> data, string alias) => data.Single(d => d.alias == alias);

    private static string Value(CustomInstance record, string alias) =>
        record.DynamicParams.SingleOrDefault(p => p.Alias == alias)?.Value;

    private static CustomFieldValueHolder Text(int id, string alias, string value) =>
        new() { DynParamId = id, FieldAlias = alias, FieldType = CustomFieldType.Text, FieldValue = value };
}
