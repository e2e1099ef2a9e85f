using System;
using MvvmCross;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Returns the first day of the week that the specified date is in.
		/// </summary>
		/// <returns>The start of week.</returns>
		/// <param name="dt">Date.</param>
		/// <param name="startOfWeek">Start of week.</param>
		public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
		{
			// Adding 7 keeps the difference non-negative before the modulo. For example, Sunday
			// (0) with a Monday (1) start gives (7 - 1) % 7 = 6 days back.
			int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
			// .Date drops the time of day, so the result is midnight of the first day.
			return dt.AddDays(-1 * diff).Date;
		}

		/// <summary>
		/// Converts the valus of this instance to the number of miliseconds elapsed since
		/// 1970-01-01T00:00:00.000Z.
		/// </summary>
		/// <returns>The unix time milliseconds.</returns>
		/// <param name="dt">Dt.</param>
		public static long ToUnixTimeMilliseconds(this DateTime dt)
        {
			//
			// Remember that is undefined for MinValue. It could throw depending on offset,
			// so just return zero.
			//
			if (dt == DateTime.MinValue)
			{
				// MinValue maps to zero, not to a negative epoch offset.
				return 0;
			}

			// An Unspecified-kind value is treated as local time by this constructor.
			return new DateTimeOffset(dt).ToUnixTimeMilliseconds();
		}
	}
}
