namespace Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;

/// <summary>
/// Values start at 1; there is no zero member.
/// </summary>
public enum ActivityType: byte
{
   [System.ComponentModel.Description("Other")] Other = 1,

   [System.ComponentModel.Description("AutomotiveNavigation")] AutomotiveNavigation = 2,

   [System.ComponentModel.Description("Fitness")] Fitness = 3,

   [System.ComponentModel.Description("OtherNavigation")] OtherNavigation = 4,

   [System.ComponentModel.Description("Airborne")] Airborne = 5,

   // Other spellings used by callers from other versions. Each alias repeats its target's
   // description, which is what settings store and parse.

   [System.ComponentModel.Description("Airborne")] AirborneNavigation = Airborne,

   /// <summary>
   /// The setting's general choice, listed next to the specific navigation kinds.
   /// </summary>
   [System.ComponentModel.Description("Other")] AllNavigation = Other,
}
