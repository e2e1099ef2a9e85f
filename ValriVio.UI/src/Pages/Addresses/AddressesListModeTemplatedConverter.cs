/*
 * Maps an AddressesListMode value to one of four values of type T for one-way Xamarin.Forms
 * bindings. The four properties must be assigned before the converter is used, since Convert only
 * reads them and returns whichever one matches the bound mode.
 */
using System;
using System.Globalization;

using ValriVio.Core.ViewModels.Addresses;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValriVio.UI.Pages.Addresses
{
    /// <summary>
    /// Tells the Xamarin linker to keep every member of this class when it trims the app.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AddressesListModeTemplatedConverter<T> : IValueConverter
    {
        public T Default
        {
            get;
            set;
        }

        public T Addresses
        {
            get;
            set;
        }

        public T Persons
        {
            get;
            set;
        }

        public T Employees
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or any non-mode value, such as a string, yields Default instead of throwing.
            if (!(value is AddressesListMode))
            {
                return Default;
            }

            AddressesListMode mode = (AddressesListMode)value;

            switch (mode)
            {
                case AddressesListMode.Default:
                    return Default;

                case AddressesListMode.Addresses:
                    return Addresses;

                case AddressesListMode.Persons:
                    return Persons;

                case AddressesListMode.Employees:
                    return Employees;

                // Reached by integers cast to the enum that match none of the four named members.
                default:
                    return Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only, so a TwoWay binding that writes back hits this
            // exception.
            throw new NotSupportedException();
        }
    }
}
