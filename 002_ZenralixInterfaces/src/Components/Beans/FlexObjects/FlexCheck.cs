/*
 * Boolean flag element that tags itself as Check, turns text into a bool and prints it back as
 * "true" or "false".
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// флаг
[DataContract]
public class FlexCheck: FlexValue
{
    public FlexCheck(string id, string name = "", bool mandatory = false, bool lockFlex = false)
        : base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Check);
    }

    public override FlexType GetFlexType()
    {
        return FlexType.Check;
    }

    public override void SetValueFromString(string str)
    {
        try
        {
            // bool.Parse accepts "true" or "false" in any case, with surrounding spaces. Anything
            // else, including null, falls to false instead of throwing.
            Value = bool.Parse(str);
        }
        catch
        {
            Value = false;
        }
    }

    public override string ToString()
    {
        // Value must hold a boxed bool, otherwise the cast throws.
        if (!(bool)Value)
        {
            return "false";
        }

        return "true";
    }
}
