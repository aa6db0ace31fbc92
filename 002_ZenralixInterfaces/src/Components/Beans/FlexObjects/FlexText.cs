/*
 * Text flex field whose value is the given string itself.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

[DataContract]
public class FlexText : FlexValue
{
    public FlexText(string id, string name = "", bool mandatory = false, bool lockFlex = false)
        : base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Text);
    }

    public override FlexType GetFlexType()
    {
        return FlexType.Text;
    }

    public override void SetValueFromString(string str)
    {
        // Only the empty string is skipped; null passes this check and sets Value to null.
        if (str != string.Empty)
            Value = str;
    }
}
