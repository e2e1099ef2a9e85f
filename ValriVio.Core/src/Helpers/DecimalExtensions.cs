/*
 * Parses and formats decimals in the invariant culture, so "." is the decimal separator whatever
 * the device locale.
 */
using System.Globalization;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class DecimalExtensions
	{
		public static bool TryParse(string source, out decimal decimalValue)
		{
			// NumberStyles.Any also accepts currency symbols, thousands separators and exponents.
			// On failure decimalValue is zero.
			var result = decimal.TryParse(source, NumberStyles.Any, CultureInfo.InvariantCulture, out var decimalNum);

		    decimalValue = decimalNum;

			return result;
		}

		/// <summary>
		/// Always gives three decimals: 1.5 becomes "1.500".
		/// </summary>
		public static string ToHumanizedString(this decimal decimalValue) =>
			decimalValue.ToString("0.000", CultureInfo.InvariantCulture);
	}
}
