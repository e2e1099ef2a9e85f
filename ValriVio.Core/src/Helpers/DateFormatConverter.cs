/*
 * Reads and writes dates with IsoDateTimeConverter, using the format string given to the
 * constructor.
 */
using MvvmCross;
using Newtonsoft.Json.Converters;

namespace ValriVio.Core.Helpers
{
	[Preserve(AllMembers = true)]
    public class DateFormatConverter : IsoDateTimeConverter
    {
        public DateFormatConverter(string format)
        {
            DateTimeFormat = format;
        }
    }
}
