/*
 * Converts an AddressItemTable value into one of three values of type T, each assigned to the
 * property of the matching name, so a binding can pick a result per table kind; conversion runs
 * one way only.
 */
using FFImageLoading.Transformations;
using ValriVio.Core;
using ValriVio.Core.Models.API.Addresses;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValriVio.UI.Pages.Addresses
{
    /// <summary>
    /// Keeps all members from being stripped by the Xamarin linker, since bindings and XAML reach
    /// them only by reflection.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class AddressItemTableTemplatedConverter<T> : IValueConverter
    {
        public T QAdressDbf { get; set; }
        public T QAdressAqbez { get; set; }
        public T DomPersDb { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not an AddressItemTable, null included, yields null.
            if (value is AddressItemTable adressenDbConstField)
            {
                switch (adressenDbConstField)
                {
                    case AddressItemTable.QAdressDbf:
                        return QAdressDbf;
                    case AddressItemTable.QAdressAqbez:
                        return QAdressAqbez;
                    case AddressItemTable.DomPersDb:
                        return DomPersDb;
                    // Enum values other than these three also yield null.
                    default:
                        return default(object);
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
