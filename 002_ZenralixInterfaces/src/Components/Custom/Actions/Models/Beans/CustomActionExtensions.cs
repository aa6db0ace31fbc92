/*
 * Tells whether an action's MC options set Exec to Only; a null action, null Options or null MC
 * all give false.
 */
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
  public static class CustomActionExtensions
  {
    public static bool IsExecOnly(this CustomAction action)
    {
      if (action == null)
        return false;

      return action.Options?.MC?.Exec == MCExec.Only;
    }
  }
}
