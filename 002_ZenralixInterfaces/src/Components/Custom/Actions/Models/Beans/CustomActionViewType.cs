/*
 * Holds five flags for the layouts an action can be used in: grid, map, card, calendar and chart.
 * Contains tests a subset relation, while Equals and GetHashCode compare and hash all five flags
 * together, so equal objects hash alike.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans
{
  [DataContract]
  public class CustomActionViewType
  {
    private const string KeyGrid = "grid";
    private const string KeyMap = "map";
    private const string KeyCard = "card";
    private const string KeyCalendar = "calendar";
    private const string KeyChart = "chart";

    [DataMember(Name = KeyGrid)]
    public bool Grid;
    [DataMember(Name = KeyMap)]
    public bool Map;
    [DataMember(Name = KeyCard)]
    public bool Card;
    [DataMember(Name = KeyCalendar)]
    public bool Calendar;
    [DataMember(Name = KeyChart)]
    public bool Chart;

    /// <summary>
    /// The direction is the reverse of CustomActionViewMode.Contains: this returns true when every
    /// flag set here is also set in other. Example: this with Grid only and other with Grid and Map
    /// gives true; swapped, it gives false. The same reference gives true and a null other gives
    /// false.
    /// </summary>
    public bool Contains(CustomActionViewType other)
    {
      if (ReferenceEquals(this, other))
        return true;
      if (other == null)
        return false;
      if (Grid && !other.Grid)
        return false;
      if (Map && !other.Map)
        return false;
      if (Card && !other.Card)
        return false;
      if (Calendar && !other.Calendar)
        return false;
      if (Chart && !other.Chart)
        return false;
      return true;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (!(obj is CustomActionViewType))
        return false;

      var other = (CustomActionViewType) obj;

      if (Grid != other.Grid)
        return false;
      if (Map != other.Map)
        return false;
      if (Card != other.Card)
        return false;
      if (Calendar != other.Calendar)
        return false;
      if (Chart != other.Chart)
        return false;

      return true;
    }

    /// <summary>
    /// Folds the flags in the same order Equals checks them, multiplying by 31 at each step.
    /// </summary>
    public override int GetHashCode()
    {
      var hash = Grid.GetHashCode();
      hash = 31*hash + Map.GetHashCode();
      hash = 31*hash + Card.GetHashCode();
      hash = 31*hash + Calendar.GetHashCode();
      hash = 31*hash + Chart.GetHashCode();

      return hash;
    }
  }
}
