using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Services.FilterCalculation;

namespace Streamline.Tests.Scripts;

/// <summary>
/// The error paths the JS environment checks, in an environment built by the container's builder
/// for a work order of the sample data: a script that throws or cancels, and a field that is not
/// there. Scripts are not bounded in time (the engine is built without a timeout or statement
/// limit), so there is no timeout path to test.
/// </summary>
[Collection(DeviceCollection.Name)]
public class ScriptRulesTests : IDisposable
{
    private const int WorkOrders = 102;
    private readonly AppHost _app = new();
    private readonly List<(string Message, AlertType Type)> _alerts = [];

    public ScriptRulesTests()
    {
        _app.LoginAndSyncMetadata();
        _app.Get<ICustomInstanceController>().SyncInstancesForSync([2001], WorkOrders);
    }

    public void Dispose() => _app.Dispose();

    [Fact]
    public void ScriptThatThrowsGivesTheDefaultResultAndShowsItsError()
    {
        using var js = WorkOrder();

        Assert.False(js.CalculateFunction("noSuchFunction()"));
        Assert.True(js.CalculateFunction("throw new Error('boom')", true));
        Assert.Contains(_alerts, a => a.Type == AlertType.Warning && a.Message.Contains("boom"));

        js.Execute("throw new Error('bad condition')", out var error);
        Assert.Contains("bad condition", error);
    }

    [Fact]
    public void CancelledScriptStopsWithItsMessageAndFalse()
    {
        using var js = WorkOrder();

        Assert.False(js.CalculateFunction("ctx.cancelAction('Not now'); true"));
        Assert.Contains(("Not now", AlertType.Error), _alerts);
    }

    [Fact]
    public void FailingScriptLeavesNoValueOfAnEarlierOne()
    {
        using var js = WorkOrder();

        js.Execute("2 * 2");
        js.Execute("noSuchFunction()");
        Assert.Null(js.GetCompletionValue());

        var filters = _app.Get<IFilterCalculationService>();
        Assert.True(filters.IsSuit("hours>=js:2*2", WorkOrders, 2001));
        Assert.False(filters.IsSuit("hours>=js:2*2^^hours<=js:noSuchFunction()", WorkOrders, 2001));
    }

    [Fact]
    public void MissingFieldReadsAsNothingAndIsNotWritten()
    {
        using var js = WorkOrder();

        Assert.True(js.CalculateFunction("ctx.instance.getValueByField('nope') === null"));
        Assert.True(js.CalculateFunction("form.getFieldByAlias('nope') === null"));
        Assert.True(js.CalculateFunction("field.getValue() === null && !field.isVisible()"));
        js.Execute("ctx.instance.setValueToField('nope', 1)");
        Assert.True(js.CalculateFunction("ctx.instance.getValueByField('hours') == 4"));
        Assert.DoesNotContain(_alerts, a => a.Type == AlertType.Warning);
    }

    [Fact]
    public void EnumValueGivenAsBracketedTextIsStored()
    {
        using var js = WorkOrder();

        js.Execute("form.getFieldByAlias('status').setValue('[closed]')");

        Assert.True(js.CalculateFunction("form.getFieldByAlias('status').getValue() == 'closed'"));
    }

    /// <summary>
    /// Work order 2001 in an environment as PrepareJsHelper builds it for a form, with the
    /// alerts of its scripts collected.
    /// </summary>
    private IJsEnvironment WorkOrder()
    {
        var builder = _app.Get<IJsEnvironmentBuilder>();
        var record = _app.Get<ICustomInstanceController>().GetInstanceBy(WorkOrders, 2001);
        var fields = _app.Get<ICustomFieldController>().GetCustomFields(WorkOrders);
        var data = _app.Get<IPrepareJsHelper>().CalculateJsData(record, fields).ToArray();
        var js = builder.Build(builder.GetEmptyConfiguration().SetCustomObjectId(WorkOrders)
            .SetAlert((message, type) => _alerts.Add((message, type))));
        js.SetInstance(WorkOrders, 2001, 0, 0, data);
        return js;
    }
}
