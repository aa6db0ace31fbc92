using Newtonsoft.Json;
using Xunit;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models.Dao;
using Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Streamline.Tests.Metadata;

/// <summary>
/// The rule the metadata sync rests on: storing a resource list replaces the object's entries in
/// SQLite and records the object's current hash for that resource, which GetHash then returns.
/// </summary>
public class ResourceModelTests
{
    [Fact]
    public void SetEntriesReplacesEntriesAndRecordsHash()
    {
        // Sets the logger factory only if no earlier test has set one.
        LoggerFactoryWrapper.LoggerFactory ??= new Network.TestLoggerFactory();
        // Each run gets its own database in a fresh folder, deleted in the finally block even when
        // an assertion fails.
        var folder = Directory.CreateTempSubdirectory("resources");
        try
        {
            var db = new DbManagerSqLiteNetPcl(Path.Combine(folder.FullName, "test.db3"));
            var coModel = new CustomObjectModelStandard(new CustomObjectDaoSqLiteNet(db));
            var metaInfo = new MetaInfoModelStandard(coModel, new MetaInfoDaoSqLiteNet(db));
            var model = new CustomUiRuleModelStandard(new CustomUiRuleDaoSqLiteNet(db), metaInfo, new FixedTime());

            // The hash SetEntries records is taken from the object's hashes.ui_rules, so the
            // object is stored first.
            coModel.SetCustomObject(CustomObjectWithUiRulesHash(7, "h1"));
            model.SetEntries(7, [Rule(1, "a"), Rule(2, "b")]);
            // Object 8's entries must survive replacing object 7's.
            model.SetEntries(8, [Rule(1, "other")]);
            Assert.Equal("h1", model.GetHash(7));

            coModel.SetCustomObject(CustomObjectWithUiRulesHash(7, "h2"));
            // Replacing with rule 3 drops rules 1 and 2 and records the new hash h2.
            model.SetEntries(7, [Rule(3, "c")]);

            var rule = Assert.Single(model.GetEntriesBy(7));
            Assert.Equal((3, "c", "on_load"), (rule.Id, rule.Name, rule.Event));
            // An entry's own hash is the time provider's seconds, not the object's hash.
            Assert.Equal(FixedTime.Seconds, rule.Hash);
            Assert.Null(model.GetEntryBy(7, 1));
            Assert.Equal("other", model.GetEntryBy(8, 1).Name);
            Assert.Equal("h2", model.GetHash(7));
            // Disposed before the folder is deleted so the database file is released.
            db.Dispose();
        }
        finally
        {
            folder.Delete(true);
        }
    }

    /// <summary>
    /// Built through JSON so the bean gets its values by the same JSON mapping as synced rules.
    /// </summary>
    private static CustomUIRule Rule(int id, string name) =>
        JsonConvert.DeserializeObject<CustomUIRule>(
            JsonConvert.SerializeObject(new { id, name, @event = CustomUIRule.OnLoadEvent, script = "1" }));

    private static CustomObjectStandard CustomObjectWithUiRulesHash(int id, string hash) =>
        JsonConvert.DeserializeObject<CustomObjectStandard>(
            JsonConvert.SerializeObject(new { id, alias = "co" + id, hashes = new { ui_rules = hash } }));

    private class FixedTime : IServerTimeProviderReadOnly
    {
        /// <summary>
        /// Ticks divided by 10,000,000 give whole seconds since 0001-01-01 for the same moment as
        /// CurrentTime.
        /// </summary>
        public static readonly long Seconds = new DateTime(2025, 1, 2).Ticks / 10000000;

        public DateTime CurrentTime => new(2025, 1, 2);
    }
}
