using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class DecimalExtension
    {
        /// <summary>
        /// Invariant culture, dot as decimal separator, no group separators, e.g.
        /// -922337203685477 or 1.5.
        /// </summary>
        public static string ToDecimalString(this decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
