namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// How a boolean field is shown: checkbox or pop up.
/// </summary>
public enum CustomFieldBooleanType: byte
{
   Checkbox = 0,

   PopUp = 1,

   // Other spellings from callers of other versions: the parser gives Checkbox for "checkbox"
   // and Switch otherwise; the form opens the yes/no pop-up for Tristate.
   Switch = PopUp,
   Tristate = PopUp,
}
