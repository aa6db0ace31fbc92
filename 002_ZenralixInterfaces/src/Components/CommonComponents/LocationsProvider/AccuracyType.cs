namespace Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;

/// <summary>
/// Numeric values are metres where positive; Best and BestForNavigation use negative markers
/// instead.
/// </summary>
public enum AccuracyType: int
{
   [System.ComponentModel.Description("Best")] Best = -1,

   [System.ComponentModel.Description("HundredMeters")] HundredMeters = 100,

   [System.ComponentModel.Description("Kilometer")] Kilometer = 1000,

   [System.ComponentModel.Description("NearestTenMeters")] NearestTenMeters = 10,

   /// <summary>
   /// Reduced carries a very large distance value, unlike the other metre steps.
   /// </summary>
   [System.ComponentModel.Description("Reduced")] Reduced = 6380000,

   [System.ComponentModel.Description("ThreeKilometers")] ThreeKilometers = 3000,

   [System.ComponentModel.Description("BestForNavigation")] BestForNavigation = -2,

   // Other spellings from callers of other versions. They keep the Description of the member
   // they stand for, since settings store and offer the Description text. The settings presenter
   // lists all seven members in this order, with Current where Reduced stands.
   [System.ComponentModel.Description("Best")] AccuracyBest = Best,

   [System.ComponentModel.Description("HundredMeters")] AccuracyHundredMeters = HundredMeters,

   [System.ComponentModel.Description("HundredMeters")] Hundred = HundredMeters,

   [System.ComponentModel.Description("Kilometer")] AccuracyOneKilometer = Kilometer,

   [System.ComponentModel.Description("NearestTenMeters")] AccuracyNearestTenMeters = NearestTenMeters,

   [System.ComponentModel.Description("Reduced")] Current = Reduced,

   [System.ComponentModel.Description("ThreeKilometers")] AccuracyThreeKilometers = ThreeKilometers,

   [System.ComponentModel.Description("BestForNavigation")] AccuracyBestForNavigation = BestForNavigation,
}
