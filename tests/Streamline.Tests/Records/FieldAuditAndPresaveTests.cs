using Newtonsoft.Json.Linq;
using Xunit;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Presavers.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.Presavers.Standard.Resources;
using Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;
using Streamline.Tests.Network;
using StubReply = Streamline.StubServer.Reply;

namespace Streamline.Tests.Records;

/// <summary>
/// Local drafts of record forms, and field audits kept locally and sent per record to the stub
/// server (whose audit commands are stood in for here to see what arrives).
/// </summary>
public sealed class FieldAuditAndPresaveTests : IDisposable
{
    private readonly StubServerKit _kit = new StubServerKit();
    private readonly DbManagerSqLiteNetPcl _db;

    public FieldAuditAndPresaveTests()
    {
        // The database lives in the kit's client folder, so the kit's Dispose removes it as well.
        _db = new DbManagerSqLiteNetPcl(_kit.Storage.GetAbsolutePath("test.db3"));
    }

    public void Dispose()
    {
        // The database is closed before the kit deletes the folder that holds its file.
        _db.Dispose();
        _kit.Dispose();
    }

    [Fact]
    public void DraftsAreStoredWithFieldsAndDeletedByParentStatusOrRecord()
    {
        var presaves = new PresaveInstanceResourceStandard(new PresaveInstanceDaoStandard(_db));
        // The two unsaved drafts (negative ci ids, not inserted) come first, so the -2 draft's
        // rows are written before any other draft's.
        presaves.Insert(Draft(-2, inserted: false, PresaveStatuses.WereChanges));
        presaves.Insert(Draft(-1, inserted: false, PresaveStatuses.Default));
        presaves.Insert(Draft(5, inserted: true, PresaveStatuses.Default));

        var stored = Assert.Single(presaves.Get(7, -2));
        Assert.Equal((10, 20, 30, PresaveStatuses.WereChanges), (stored.ParentCoId, stored.ParentCiId, stored.ParentFieldId, stored.Status));
        var field = Assert.Single(stored.Fields);
        Assert.Equal(("v", CustomFieldType.Boolean, CustomFieldBooleanType.Tristate), (field.FieldValue, field.FieldType, (CustomFieldBooleanType)field.FieldSubType));
        Assert.Equal(["a", "b"], field.FieldVisibleValues);
        Assert.Equal("Main", Assert.Single(stored.Tabs).Sections.Single().Title);
        // Only the unsaved drafts under parent 10/20/30 count as new, listed as -2, -1.
        Assert.Equal([-2, -1], presaves.GetNewInstances(7, 10, 20, 30));
        Assert.Single(presaves.Get(PresaveStatuses.Changed));

        // Delete also matches on status. The -1 draft is Default, so deleting with WereChanges
        // leaves it in place.
        presaves.Delete(7, -1, 10, 20, 30, PresaveStatuses.WereChanges);
        Assert.Single(presaves.Get(7, -1));
        presaves.Delete(7, -1, 10, 20, 30, PresaveStatuses.Default);
        Assert.Empty(presaves.Get(7, -1));
        presaves.DeleteAll(7, 5);
        Assert.Empty(presaves.Get(7, 5));
        // The -2 draft still exists with its field. Field rows of the drafts deleted afterwards
        // must be gone, not just their draft rows.
        Assert.Empty(_db.Query<PresaveInstanceFieldDto>("SELECT * FROM PresaveInstanceFieldsTable WHERE PresaveId > ?", 1));
    }

    [Fact]
    public async Task AuditsAreSentPerRecordGroupedByFieldAndFailedOnesStayPending()
    {
        var sent = new List<(string Cmd, JObject Params)>();
        // The local Record function reads status when each call arrives, so changing status later
        // changes what the handlers reply.
        var status = Streamline.StubServer.Status.Ok;
        // These handlers replace the stub server's audit commands, so every request that arrives
        // is recorded in sent.
        _kit.Server.Register("custom_instances/audits", call => Record("custom_instances/audits", call.Params));
        _kit.Server.Register("custom_instances/audits/delete", call => Record("custom_instances/audits/delete", call.Params));
        var net = _kit.CreateNetManager();
        net.Session = await _kit.LoginAsync("demo", "demo123");
        var audits = new CustomFieldAuditControllerStandard(
            new CustomFieldAuditModelStandard(new CustomFieldAuditDaoSqLiteNet(_db)), net,
            new RequestParamsData(), new ParserFactory(), new User(), new FixedTime());
        // The date has Local kind. It is sent as "yyyy-MM-dd HH:mm:ss zzz", which includes the UTC
        // offset.
        var date = new DateTime(2025, 3, 5, 14, 7, 9, DateTimeKind.Local);

        // Record -1 gets two changes to field 100 and one to field 101. Record 5 gets one update,
        // which must not go out with record 4.
        audits.AddLocalAudit(7, -1, 100, date, null, "a", AuditTypes.Add);
        audits.AddLocalAudit(7, -1, 100, date.AddMinutes(1), "a", "b", AuditTypes.Add);
        audits.AddLocalAudit(7, -1, 101, date, "x", "y", AuditTypes.Add);
        audits.AddLocalAudit(7, 5, 100, date, "1", "2", AuditTypes.Update);
        // The audits of unsaved record -1 move to ci 4, so they are sent under 4.
        audits.UpdateCiId(7, -1, 4);

        Assert.Equal(ResourceAccess.Ok, audits.CreateAuditRecords(7, 4).Status);
        // One request per record. Its changes are grouped by field, and each field's records keep
        // the order they were added.
        var (cmd, request) = Assert.Single(sent);
        Assert.Equal("custom_instances/audits", cmd);
        AssertJson(new JObject
        {
            ["co_id"] = 7, ["ci_id"] = 4, ["changes"] = new JArray(
                Change(100, (null, "a", date), ("a", "b", date.AddMinutes(1))), Change(101, ("x", "y", date)))
        }, request);
        // 42 is the stub user's Id. Sent audits take that user and become Synchronized.
        Assert.All(audits.GetAudits(7, 4, 100), x => Assert.Equal((AuditStatuses.Synchronized, 42), (x.Status, x.User.Id)));
        Assert.Equal(date, audits.GetAudits(7, 4, 100)[0].Date);
        // Nothing is pending any more, so a second send reports NotModified.
        Assert.Equal(ResourceAccess.NotModified, audits.CreateAuditRecords(7, 4).Status);

        // A failed send must leave the update pending, to be retried.
        status = Streamline.StubServer.Status.Error;
        Assert.Equal(ResourceAccess.Fail, audits.UpdateAuditRecords(7, 5).Status);
        Assert.Equal(AuditTypes.Update, Assert.Single(audits.GetNotSyncAudits(7)).AuditType);
        status = Streamline.StubServer.Status.Ok;
        Assert.Equal(ResourceAccess.Ok, audits.UpdateAuditRecords(7, 5).Status);
        Assert.Empty(audits.GetNotSyncAudits(7));

        // Set directly, without Announce, so no event is raised. The delete must fail and stay
        // pending as a Deleted audit.
        _kit.Checker.Status = NetworkConnectionStatuses.Offline;
        Assert.NotEqual(ResourceAccess.Ok, audits.DeleteAuditRecords(7, 5).Status);
        Assert.Equal(AuditTypes.Deleted, Assert.Single(audits.GetNotSyncAudits(7)).AuditType);
        _kit.Checker.Status = NetworkConnectionStatuses.Online;
        // Cleared so that only the retried delete's request is checked.
        sent.Clear();
        Assert.Equal(ResourceAccess.Ok, audits.DeleteAuditRecords(7, 5).Status);
        // The delete carries the time from FixedTime, not the time of the audit.
        AssertJson(new JObject { ["co_id"] = 7, ["ci_id"] = 5, ["date"] = FixedTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz") },
            Assert.Single(sent).Params);
        Assert.Empty(audits.GetNotSyncAudits(7));

        StubReply Record(string command, JObject parameters)
        {
            sent.Add((command, parameters));
            return status == Streamline.StubServer.Status.Ok ? StubReply.Ok() : StubReply.Error(status, "refused");
        }
    }

    private static void AssertJson(JObject expected, JObject actual) =>
        Assert.True(JToken.DeepEquals(expected, actual), actual.ToString());

    private static JObject Change(int fieldId, params (string Old, string New, DateTime Date)[] records) => new()
    {
        ["field_id"] = fieldId,
        ["records"] = new JArray(records.Select(r => new JObject
        {
            ["old_value"] = r.Old == null ? JValue.CreateNull() : r.Old, ["new_value"] = r.New, ["date"] = r.Date.ToString("yyyy-MM-dd HH:mm:ss zzz")
        }))
    };

    /// <summary>
    /// Every draft has co 7, view 3, parent 10/20/30, one Boolean Tristate field and one tab. Only
    /// the ci id, Inserted and Status differ.
    /// </summary>
    private static PresaveInstance Draft(int ciId, bool inserted, PresaveStatuses status) => new()
    {
        CoId = 7, CiId = ciId, ViewId = 3, ParentCoId = 10, ParentCiId = 20, ParentFieldId = 30,
        Status = status, Inserted = inserted,
        Fields = [new PresaveInstanceField
        {
            FieldId = 100, FieldValue = "v", FieldVisibleValues = ["a", "b"], FieldType = CustomFieldType.Boolean,
            FieldSubType = CustomFieldBooleanType.Tristate
        }],
        Tabs = [new PresaveFormTab { Title = "Tab", Sections = [new PresaveFormSection { Title = "Main" }] }]
    };

    private sealed class FixedTime : IServerTimeProviderReadOnly
    {
        /// <summary>
        /// Local kind, so the sent date includes this machine's offset.
        /// </summary>
        public static readonly DateTime Now = new(2025, 3, 6, 8, 0, 0, DateTimeKind.Local);
        public DateTime CurrentTime => Now;
    }

    private sealed class User : IUserProfileModelReadOnly
    {
        /// <summary>
        /// Audits record this Id as their user. The other members are left at null or default.
        /// </summary>
        public int Id => 42;
        public string Surname => null;
        public string Email => null;
        public string UserName => null;
        public string Session => null;
        public string Login => null;
        public DateTime ServerTime => default;
        public UserRole UserRole => null;
        public HashSet<WorkGroup> WorkGroup => null;
        public IList<AllowFunction> AllowedFunctions => null;
        public IList<UserRegion> Regions => null;
        public IList<UserZone> Zones => null;
        public string OtpToken => null;
        public bool TwoFactorActivated => false;
        public string TwoFactorSecret => null;
        public bool TwoFactorOn => false;
        public string Instance => null;
    }
}
