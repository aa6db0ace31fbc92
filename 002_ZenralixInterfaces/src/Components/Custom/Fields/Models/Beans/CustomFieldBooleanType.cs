namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// How a boolean field is shown: checkbox or pop up.
/// </summary>
public enum CustomFieldBooleanType: byte
{
   Checkbox = 0,

   PopUp = 1,
}
