/*
 * Fallback bounds for EnterValueValidator when a min or max string does not parse. Integer and
 * Long use LongMin/LongMax. Byte, Short, Decimal, Single and Double use their matching pairs.
 * FloatMin/FloatMax serve the engine-2 path for every decimal subtype.
 */
namespace Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers
{
    public static class FieldBoundaryValues
    {
        public const long LongMin = -2147483648;
        public const long LongMax = 2147483647;
        public const int ShortMin = -32768;
        public const int ShortMax = 32767;
        public const byte ByteMin = 0;
        public const byte ByteMax = 255;

        /// <summary>
        /// Typed double so they pass through ToDecimalBound along with the Decimal subtype's parsed
        /// bounds.
        /// </summary>
        public const double DecimalMin = -9.999999999E+07;
        public const double DecimalMax = 9.999999999E+07;

        public const decimal DoubleMin = -9223372036854775808M;
        public const decimal DoubleMax = 9223372036854775807M;

        public const double SingleMin = -2147483648.0D;
        public const double SingleMax = 2147483647.0D;

        public const decimal FloatMin = -922337203685477M;
        public const decimal FloatMax = 9223372036854775M;

        public const byte MaxLength = 16;
    }
}
