/*
 * Public numeric limits and a maximum length, declared as compile-time constants. The class holds
 * only these constants and contains no logic.
 */
namespace Zenralix.Interfaces.Components.Custom.Fields.Helpers
{
	public class FieldBoundaryValues
	{
		#region Constants

		//  Int32.MinValue, Int32.MaxValue
		public const long LongMin = -2147483648;
		public const long LongMax = 2147483647;
		public const int ShortMin = -32768; // Int16.MinValue
		public const int ShortMax = 32767; // Int16.MaxValue
		public const byte ByteMin = 0; // Byte.MinValue
		public const byte ByteMax = 255; // Byte.MaxValue
		/// <summary>
		/// A symmetric range of plus or minus 99999999.99, stored as a double.
		/// </summary>
		public const double DecimalMin = -99999999.99;
		public const double DecimalMax = 99999999.99;
		public const double SingleMin = -2147483648.0;
		public const double SingleMax = 2147483647.0;
		public const double DoubleMin = -9223372036854775808.0;
		public const double DoubleMax = 9223372036854775808.0;
		public const double FloatMin = -922337203685477.0;
		public const double FloatMax = 9223372036854776.0;
		/// <summary>
		/// Typed as byte, so any new value must stay between 0 and 255.
		/// </summary>
		public const byte MaxLength = 16;

		#endregion
	}
}
