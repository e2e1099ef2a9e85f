/*
 * Picks one of three values of type T set on the converter, based on a ProjectsListMode binding
 * value, so one binding can choose a different result per list mode. Any other input falls back to
 * Default, and conversion is one-way only.
 */
using System;
using System.Globalization;
using ValriVio.Core.ViewModels.Addresses.Projects;
using Xamarin.Forms;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ProjectsListModeTemplatedConverter<T> : IValueConverter
    {
        public T Default { get; set; }
        public T Active { get; set; }
        public T ActiveMain { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or a value of another type returns Default instead of throwing.
            if (!(value is ProjectsListMode listMode))
            {
                return Default;
            }

            switch (listMode)
            {
                case ProjectsListMode.Default:
                    return Default;
                case ProjectsListMode.Active:
                    return Active;
                case ProjectsListMode.ActiveMain:
                    return ActiveMain;
            }

            // Reached for enum values not named in the switch, such as a number cast to
            // ProjectsListMode.
            return Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter cannot write back to the source; any attempt throws.
            throw new NotSupportedException();
        }
    }
}
