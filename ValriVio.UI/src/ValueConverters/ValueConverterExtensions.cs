/*
 * Runs a converter outside binding with null target type, parameter and culture, casting the
 * result to T.
 */
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.ValueConverters
{
    [Preserve( AllMembers = true )]
    public static class ValueConverterExtensions
    {
        public static T SimpleConvert<T>( this IValueConverter converter , object value )
        {
            return (T)converter.Convert( value , null , null , null );
        }
    }
}
