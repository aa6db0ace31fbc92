using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    /// <summary>
    /// Text form of doubles for stored and sent values. The distance and shift helpers on double
    /// are in PositioningExtension.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class DoubleExtension
    {
        /// <summary>
        /// Invariant culture, dot as decimal separator, never exponent notation and no trailing
        /// zeros: 55.75 gives "55.75", 2147483647 gives "2147483647", 1e16 gives
        /// "10000000000000000". Up to 15 significant digits are kept.
        /// </summary>
        public static string ToDoubleString(this double value)
        {
            return value.ToString("0.#################", CultureInfo.InvariantCulture);
        }
    }
}
