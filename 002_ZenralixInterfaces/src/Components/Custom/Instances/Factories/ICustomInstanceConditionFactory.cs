/*
 * Builds ICondition filters for a coId: a list from one search dictionary, a single OR across
 * several dictionaries, and standalone order, equality and operand conditions on an alias.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Instances.Factories;

public interface ICustomInstanceConditionFactory
{
    public ICondition BuildDisjunctionCondition(int coId, IList<IDictionary<string, object>> searchArgs);

    public IList<ICondition> BuildConditions(int coId, IDictionary<string, object> searchArgs);

    public ICondition CreateOrderCondition(string alias, bool asc, bool isNumber);


    public ICondition CreateEqualCondition(string alias, object value);


    public ICondition CreateOperandCondition(string alias, string operand,
        string value);
}
